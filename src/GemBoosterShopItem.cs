/*
 * Runs one booster's shop entry: it shows localized title, description and price, and handles the
 * buy button. A click checks the player's gems at that moment. It either buys through GameService
 * with GiveBoost as the callback or sends the shortfall to NotEnoughGemsRunner. GiveBoost grants
 * the reward, shows a thank-you and publishes the purchase on GemBoosterService. It then sends an
 * XP collect from this item's position. SetupBooster must run before Start, because Start reads
 * Booster.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class GemBoosterShopItem : MonoBehaviour
{

    [Inject]
    private PlayerData Player;
    [Inject]
    private LocalizationService Localization;
    [Inject]
    private GameService Game;
    [Inject]
    private UIState UI;
    [Inject]
    private PlayerXpRunner XpRunner;
    [Inject]
    private NotEnoughGemsRunner GemsRunner;
    [Inject]
    private RewardService rewardService;
    [Inject]
    private GemBoosterService gemBoosterService;

    [Header("Setup")]
    [SerializeField] private Button BuyButton;

    [Header("Texts")]
    [SerializeField] private Text DescText;
    [SerializeField] private Text PurchasePriceText;
    [SerializeField] private Text TitleText;
    [SerializeField] private Animator buttonAnimator;

    private GemBooster Booster;

    protected void Start()
    {
        // Affordability is decided at click time, not at subscription time, so later gem changes
        // count.
        this.BuyButton
            .OnClickAsObservable()
            .Select(_ => this.Player.Gems.Value >= this.Booster.Price)
            .Subscribe(canAfford =>
            {
                if (canAfford)
                {
                    this.Game.BuyWithGems(this.Booster.Price, "gem booster", () => GiveBoost());
                    // The trigger fires right after BuyWithGems is called, whether or not
                    // GiveBoost has run yet.
                    this.buttonAnimator.SetTrigger("Purchased");
                }
                else this.GemsRunner.NotEnoughGems(this.Booster.Price - this.Player.Gems.Value);
            })
            .AddTo(this);

        SetupTexts();
    }

    public void SetupBooster(GemBooster b)
    {
        Booster = b;
    }

    private void GiveBoost()
    {
        // Only booster-type rewards are supported; anything else throws before the notification,
        // publish and XP steps.
        if (Booster.Reward.isBoosterReward())
        {
            rewardService.AddBoosterReward(Booster.Reward, IncomeType.UPGRADE);
        }
        else throw new System.SystemException("Unsupported GemBoosterType");

        ThankYouNotification();
        // Force-notify makes a repeat purchase of the same reward still publish. GemBoosterManager
        // may destroy this item in response, but Unity's deferred Destroy leaves transform
        // readable on the next line.
        gemBoosterService.GemBoosterPurchased.SetValueAndForceNotify(Booster.Reward);

        XpRunner.XpCollects.OnNext(new PlayerXpCollect(transform.position, PlayerXpSource.GemBooster, FlyType.HudToHud));
    }

    private void ThankYouNotification()
    {
        switch (Booster.Reward.Type)
        {
            case RewardType.addToHours:
            case RewardType.addToDays:
                UI.Notifications.OnNext(Localization.Text(Booster.ThankYouText, Booster.Reward.Amount.ToString()));
                break;
            default:
                UI.Notifications.OnNext(Localization.Text(Booster.ThankYouText));
                break;
        }
    }

    /// <summary>
    /// Hours and days rewards put the amount into both title and description. A global multiplier
    /// keeps the description updated live with the amount and the player's current multiplier,
    /// shown as 1 when it is zero or negative. For other types only the price is set.
    /// </summary>
    private void SetupTexts()
    {
        switch (Booster.Reward.Type)
        {
            case RewardType.addToHours:
            case RewardType.addToDays:
                TitleText.text = Localization.Text(Booster.TitleText, Booster.Reward.Amount.ToString());
                DescText.text = Localization.Text(Booster.DescText, Booster.Reward.Amount.ToString());
                break;
            case RewardType.multiplyGlobal:
                TitleText.text = Localization.Text(Booster.TitleText);
                Player.CityGlobalMultiplier
                    .Select(mult =>
                        Localization.Text(Booster.DescText, Booster.Reward.Amount, Player.CityGlobalMultiplier.Value <= 0 ? 1 : Player.CityGlobalMultiplier.Value))
                    .SubscribeToText(DescText)
                    .AddTo(this);
                break;
        }

        PurchasePriceText.text = Booster.Price.ToString();
    }
}
