/*
 * When back (Escape) is released and no menu is open, invokes the Button on this same object.
 */
using UnityEngine;
using Zenject;

public class AndroidBackButtonParentMenu : MonoBehaviour
{
    [Inject] private UIState uiState;

    // Backbutton
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && uiState.MenuOpen.Value == Menu.None)
            gameObject.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
    }
}
