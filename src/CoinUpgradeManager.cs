/// <summary>
/// Binds the shared upgrade panel to coin upgrades. It feeds in the coin streams from
/// PlayerUpgrades, and a paid purchase raises the level, plays the button animation and sends out
/// an XP flight.
/// </summary>
public class CoinUpgradeManager : UpgradeManager
{
	protected override void setFields()
	{
		canAfford = playerUpgrades.CanAffordNextCoinItem;
		nextItem = playerUpgrades.NextCoinItem;
		upgradeLevel = playerData.CoinUpgrades;
		upgradeType = "coinUpgrade";
	}

	protected override void buy()
	{
		gameService.BuyWithGold(playerUpgrades.NextCoinItem.Value.price, () => {
			playerData.CoinUpgrades.Value++;
			buttonAnimator.SetTrigger("Purchased");
			xpRunner.XpCollects.OnNext(new PlayerXpCollect(transform.position, PlayerXpSource.CoinUpgrade, FlyType.HudToHud));
		});
	}
}
