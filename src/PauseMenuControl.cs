/*
 * Shows and hides named child panels of a menu canvas, and in settings and credits swaps them
 * against the main-menu buttons and logo or the pause panel depending on the active scene. Every
 * lookup is by child name through transform.Find: the settings, pause and credits panels live
 * under this object, while Main_Menu is found under its parent. ResumeBattle and EndBattle only
 * forward to the BattleControl singleton.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/*
    PauseMenuControl

    Note:
        This is linked to both the main menu and pause menu, so they largely function the same.
 */

public class PauseMenuControl : MonoBehaviour
{
    public void ShowBackground()
    {
        transform.Find("Background").gameObject.SetActive(true);
    }

    public void HideBackground()
    {
        transform.Find("Background").gameObject.SetActive(false);
    }

    public void OpenPauseMenu()
    {
        transform.Find("Pause_Menu").gameObject.SetActive(true);
        // Settings is hidden too, so reopening the pause menu after backing out of settings leaves
        // only the pause panel on.
        transform.Find("Settings_Menu").gameObject.SetActive(false);
    }

    public void ClosePauseMenu()
    {
        transform.Find("Pause_Menu").gameObject.SetActive(false);
        transform.Find("Settings_Menu").gameObject.SetActive(false);
    }

    public void OpenSettingsMenu()
    {
        transform.Find("Settings_Menu").gameObject.SetActive(true);

        // Scene names are matched as exact strings; in any other scene only Settings_Menu changes.
        switch (SceneManager.GetActiveScene().name)
        {
            case "MainMenu":
                transform.parent.Find("Main_Menu/Menu_Buttons").gameObject.SetActive(false);
                transform.parent.Find("Main_Menu/Logo").gameObject.SetActive(false);
                break;
            case "Battle":
                transform.Find("Pause_Menu").gameObject.SetActive(false);
                break;
        }
    }

    public void CloseSettingsMenu()
    {
        transform.Find("Settings_Menu").gameObject.SetActive(false);

        switch (SceneManager.GetActiveScene().name)
        {
            case "MainMenu":
                transform.parent.Find("Main_Menu/Menu_Buttons").gameObject.SetActive(true);
                transform.parent.Find("Main_Menu/Logo").gameObject.SetActive(true);
                break;
            case "Battle":
                transform.Find("Pause_Menu").gameObject.SetActive(true);
                break;
        }
    }

    public void ToggleCreditsMenu()
    {
        GameObject creditsMenu = transform.Find("Credits_Menu").gameObject;
        creditsMenu.SetActive(!creditsMenu.activeSelf);

        switch (SceneManager.GetActiveScene().name)
        {
            case "MainMenu":
                // activeSelf is read after the flip, so the buttons and logo take the opposite
                // state: credits shown means buttons and logo hidden.
                transform.parent.Find("Main_Menu/Menu_Buttons").gameObject.SetActive(!creditsMenu.activeSelf);
                transform.parent.Find("Main_Menu/Logo").gameObject.SetActive(!creditsMenu.activeSelf);
                break;
        }
    }

    public void ResumeBattle()
    {
        BattleControl.instance.TogglePause();
    }

    public void EndBattle()
    {
        BattleControl.instance.EndBattle();
    }
}
