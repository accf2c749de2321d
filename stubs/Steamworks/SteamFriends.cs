// Stand-in for Steamworks.NET (the Steam client API): the overlay and the local user.
namespace Steamworks
{
    public static class SteamFriends
    {
        /// <summary>
        /// The page the last overlay call asked for; no overlay opens.
        /// </summary>
        public static string lastOverlayPage;

        public static void ActivateGameOverlayToWebPage(string pchURL)
        {
            lastOverlayPage = pchURL;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(76561197960265729UL);
        }
    }
}
