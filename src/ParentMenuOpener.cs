/*
 * Shows or hides this object according to whether the open parent menu is one of the listed menus;
 * activeWhenOpen inverts this.
 */
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ParentMenuOpener : MonoBehaviour
{
    [Inject] UIState uiState;

    public Menu[] menus;

    public bool activeWhenOpen = true;

    [PostInject]
    void Init()
    {
        // Listed menus that are not parent menus are ignored.
        var menuSet = menus.Where(m => m.isParentMenu()).ToSet();

        uiState
            .ParentMenuOpen
            .Select(m => menuSet.Contains(m) == activeWhenOpen)
            .TakeUntilDestroy(this)
            .DistinctUntilChanged()
            .SubscribeToActive(gameObject);
    }
}
