/*
 * Points the shared upgrade button logic at the love upgrade track.
 */
using Big;
using UnityEngine;
using Zenject;

public class LoveUpgradeManager : UpgradeManager
{

    protected override void setFields()
    {
        canAfford = playerUpgrades.IsAllowedToBuyNextLoveItem;
        nextItem  = playerUpgrades.NextLoveItem;
        upgradeLevel = playerData.LoveUpgrades;
        upgradeType  = "loveUpgrade";
    }

    protected override void buy()
    {
        // Spends love on the next item's price; only on success does the callback raise the level,
        // play the purchase animation and emit an XP collect from this button's position.
        gameService.BuyWithLove(playerUpgrades.NextLoveItem.Value.price, () => {
            playerData.LoveUpgrades.Value = playerData.LoveUpgrades.Value + 1;
            buttonAnimator.SetTrigger("Purchased");
            xpRunner.XpCollects.OnNext(new PlayerXpCollect(this.transform.position, PlayerXpSource.LoveUpgrade, FlyType.HudToHud));
        });
    }
}
