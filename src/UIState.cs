/*
 * Shared UI state: the open menu and a parent menu for overlay cases, plus streams for
 * notifications, flying rewards, prestige hearts, failed ads and building replacement. Closing
 * either menu first publishes a MenuClosed with the closing menu's name and the reason, then
 * resets it to None.
 */
using UnityEngine;
using UniRx;
using Zenject;

public class UIState {

	public ReactiveProperty<Menu> MenuOpen = new ReactiveProperty<Menu>(Menu.None);

	public Subject<string> Notifications = new Subject<string>();

	public Subject<FlyingCoin> FlyingCoins = new Subject<FlyingCoin>();
	public Subject<FlyingCoin> FlyingHearts = new Subject<FlyingCoin>();
	public Subject<FlyingCoin> FlyingXp = new Subject<FlyingCoin>();

	public Subject<ResourceRewardGiven> PrestigeHearts = new Subject<ResourceRewardGiven>();

	public Subject<AdService.V2PShowResult> FailedAds = new Subject<AdService.V2PShowResult>();

	public void CloseMenus(string ReasonForClosingMenu) {
		// Read before the reset, so the record names the menu being closed, not None.
		MenuCloses.Value = new MenuClosed(MenuOpen.Value.ToString(),ReasonForClosingMenu);
		MenuOpen.Value = Menu.None;
	}

	/// <summary>
	/// Starts with no value, so subscribers see only real closes.
	/// </summary>
	public ReactiveProperty<MenuClosed> MenuCloses = Observable.Never<MenuClosed>().ToReactiveProperty();

	public ReactiveProperty<LotState> BuildingToBeReplaced =  Observable.Never<LotState>().ToReactiveProperty();

	public Subject<LotState> BuildingReplaced = new Subject<LotState>();

	// ParentMenuOpen is used by special Cases e.g. an ad Reward has an Extra
	// menu and the color of the overlay should be lightgrey, not black
	public ReactiveProperty<Menu> ParentMenuOpen = new ReactiveProperty<Menu>(Menu.None);

	public void CloseParentMenu(string ReasonForClosingMenu) {
		MenuCloses.Value = new MenuClosed(ParentMenuOpen.Value.ToString(),ReasonForClosingMenu);
		ParentMenuOpen.Value = Menu.None;
	}
}
