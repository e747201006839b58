/*
 * When Escape is released while the assigned toggle is on, sets the shared menu state to
 * Menu.None.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class AndroidBackButtonForToggle : MonoBehaviour
{
    [Inject]
    UIState uiState;
    public Toggle toggle;
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (toggle.isOn)
                uiState.MenuOpen.Value = Menu.None;
        }
    }
}
