/*
 * Stores the gem shortfall and the menu that was open, then switches to the NotEnoughGems menu.
 */
using UniRx;
using Zenject;

public class NotEnoughGemsRunner
{
    [Inject]
    private UIState uiState;

    public ReactiveProperty<long> MissingGems = new ReactiveProperty<long>();
    public ReactiveProperty<Menu> PreviousMenu = new ReactiveProperty<Menu>();

    public void NotEnoughGems(long missingAmount)
    {
        MissingGems.Value = missingAmount;
        // Read before MenuOpen is overwritten on the next line; otherwise it would record the
        // NotEnoughGems menu itself.
        PreviousMenu.Value = uiState.MenuOpen.Value;
        uiState.MenuOpen.Value = Menu.NotEnoughGems;
    }
}
