/*
 * Listens for the Steam overlay opening or closing, pausing a running battle when it opens and
 * telling GamepadCursorControl whether the overlay is up.
 */
using Steamworks;
using UnityEngine;

public class SteamController : MonoBehaviour
{
    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

    void OnEnable()
    {
        if (SteamManager.Initialized)
        {
            // The callback is registered only when Steam initialized, and it is kept in a field so
            // the registration stays referenced.
            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        }
    }

    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        if (pCallback.m_bActive != 0)
        {
            GameObject battleControlObject = GameObject.Find("BattleControl");
            if (battleControlObject != null)
            {
                BattleControl battleControl = battleControlObject.GetComponent<BattleControl>();
                if (!battleControl.paused)
                {
                    battleControl.TogglePause();
                }
            }
            GamepadCursorControl.steamOverlayActive = true;
        }
        else
        {
            GamepadCursorControl.steamOverlayActive = false;
        }
    }
}
