/*
 * Shows or hides this GameObject from the UI state's open menu: each value is checked against the
 * configured menus and activeWhenOpen, repeats are dropped, and the result goes to
 * SubscribeToActive until the object is destroyed.
 */
using UnityEngine;
using UniRx;
using System.Linq;
using Zenject;

/// <summary>
/// Opens or closes panels according to which menus are showing.
/// </summary>
public class MenuOpener : MonoBehaviour {
    [Inject]
    private UIState uiState;

    public Menu[] menus;
    public bool activeWhenOpen = true;

    [PostInject]
    void Init() {
        var menuSet = menus.ToSet();
        // When None is the only listed menu, the parent menu also counts: with activeWhenOpen
        // true, the object shows only while both menus are None.
        if (menuSet.Count() == 1 && menuSet.Contains(Menu.None)) {
            uiState.MenuOpen.Select(m => menuSet.Contains(m) == activeWhenOpen)
                .CombineLatest(uiState.ParentMenuOpen, (a, b) => a && (b == Menu.None == activeWhenOpen))
                .TakeUntilDestroy(this)
                .DistinctUntilChanged()
                .SubscribeToActive(gameObject);
        } else {
            uiState.MenuOpen.Select(m => menuSet.Contains(m) == activeWhenOpen)
                .TakeUntilDestroy(this)
                .DistinctUntilChanged()
                .SubscribeToActive(gameObject);
        }
    }
}
