/*
 * When back (Escape) is released and neither a menu nor a parent menu is open, opens the quit
 * popup; Quit saves progress and exits through MainSaver.
 */
using UnityEngine;
using Zenject;

public class AndroidQuitButton : MonoBehaviour
{
    [Inject] private UIState uiState;
    [Inject] private MainSaver saver;

    // Backbutton
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && uiState.MenuOpen.Value == Menu.None && uiState.ParentMenuOpen.Value == Menu.None)
            uiState.MenuOpen.Value = Menu.AndroidQuitPopup;
    }

    public void Quit()
    {
        saver.QuitApplicationFromAndroidQuitMenu();
    }
}
