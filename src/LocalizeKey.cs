/*
 * Gathers the localization key strings as public constants grouped by feature, and can list them
 * all through reflection, for example to dump them to the console.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;

public static class LocalizeKey
{
    // Booster
    public const string BoosterPlotProfitTitle = "CODE.Booster.Plot.Profit.Title";
    /// <summary>
    /// Each plot booster kind has a Title key here and a matching Text key below with the same
    /// middle segment.
    /// </summary>
    public const string BoosterPlotAddToStackTitle = "CODE.Booster.Plot.AddToStack.Title";
    public const string BoosterPlotUnlockAutomatorTitle = "CODE.Booster.Plot.UnlockAutomator.Title";
    public const string BoosterPlotCutPriceTitle = "CODE.Booster.Plot.CutPrice.Title";
    public const string BoosterPlotCutTimeTitle = "CODE.Booster.Plot.CutTime.Title";

    public const string BoosterPlotProfitText = "CODE.Booster.Plot.Profit.Text";
    public const string BoosterPlotAddToStackText = "CODE.Booster.Plot.AddToStack.Text";
    public const string BoosterPlotUnlockAutomatorText = "CODE.Booster.Plot.UnlockAutomator.Text";
    public const string BoosterPlotCutPriceText = "CODE.Booster.Plot.CutPrice.Text";
    public const string BoosterPlotCutTimeText = "CODE.Booster.Plot.CutTime.Text";

    /// <summary>
    /// Global boosters follow the same Title and Text pairing as the plot boosters above.
    /// </summary>
    public const string BoosterGlobalProfitTitle = "CODE.Booster.Global.Profit.Title";
    public const string BoosterGlobalCutTimeTitle = "CODE.Booster.Global.CutTime.Title";
    public const string BoosterGlobalSeedBoostTitle = "CODE.Booster.Global.SeedBoost.Title";

    public const string BoosterGlobalProfitText = "CODE.Booster.Global.Profit.Text";
    public const string BoosterGlobalCutTimeText = "CODE.Booster.Global.CutTime.Text";
    public const string BoosterGlobalSeedBoostText = "CODE.Booster.Global.SeedBoost.Text";

    /// <summary>
    /// Unlike the pairs above, the banner keys have only a Text form.
    /// </summary>
    public const string BoosterBannerGoldBought = "CODE.Booster.Banner.GoldBought.Text";
    public const string BoosterBannerSeedBought = "CODE.Booster.Banner.SeedBought.Text";

    // Facebook
    public const string FacebookAddedFarmer = "CODE.Facebook.AddedFarmerForPlot.Text";
    /// <summary>
    /// The Facebook keys all share the CODE.Facebook prefix and end in .Text.
    /// </summary>
    public const string FacebookLoginFailed = "CODE.Facebook.LoginFailed.Text";
    public const string FacebookLoggedIn = "CODE.Facebook.LoggedIn.Text";
    public const string FacebookLoggedOut = "CODE.Facebook.LoggedOut.Text";
    public const string FacebookSelectFarmers = "CODE.Facebook.SelectFarmersForPlot.Text";

    // Shop Item
    public const string IAPItemBuy = "CODE.IapItem.Price.Text";
    public const string IAPItemAmountOfGems = "CODE.IapItem.AmountOfGems.Text";

    // Milestones
    public const string MilestoneLevelUpProfit = "CODE.Milestones.Profit.Text";
    public const string MilestoneLevelUpCuttime = "CODE.Milestones.Cuttime.Text";

    // Welcome Back
    public const string WelcomeBackButtonAdAvailable = "CODE.WelcomeBack.AdAvailable.Button.Text";
    public const string WelcomeBackButtonNoAdAvailable = "CODE.WelcomeBack.NoAdAvailable.Button.Text";
    public const string HarvestNewHarvestText = "CODE.Harvest.NewHarvest.Text";

    /// <summary>
    /// These keys use a lowercase scheme without the CODE prefix, and each constant name mirrors
    /// its key.
    /// </summary>
    public const string purchaseWarningText01 = "boots.purchaseWarningText01";
    public const string purchaseWarningText02 = "boots.purchaseWarningText02";

    /// <summary>
    /// Tutorial goal keys are numbered; tutorialgoal032 sits between 03 and 04 in this declaration
    /// order.
    /// </summary>
    public const string tutorialgoal01 = "tutorial.goal.01";
    public const string tutorialgoal02 = "tutorial.goal.02";
    public const string tutorialgoal03 = "tutorial.goal.03";
    public const string tutorialgoal032 = "tutorial.goal.032";
    public const string tutorialgoal04 = "tutorial.goal.04";
    public const string tutorialgoal05 = "tutorial.goal.05";
    public const string tutorialgoal06 = "tutorial.goal.06";
    public const string tutorialgoal07 = "tutorial.goal.07";
    public const string tutorialgoal08 = "tutorial.goal.08";

    /// <summary>
    /// Notification keys share the Main.notification prefix, and the failure key extends the
    /// friendFarmerAdded key with .Failed.
    /// </summary>
    public const string friendFarmerAdded = "Main.notification.friendFarmerAdded.Text";
    public const string gemsBought = "Main.notification.gemsBought";
    public const string checkConnection = "Main.notification.checkConnection";
    public const string addingFriendFarmerFailed = "Main.notification.friendFarmerAdded.Failed.Text";

    public const string forceUpdateBody = "ForceUpdate.Body";
    public const string forceUpdateButton = "ForceUpdate.Button";
    public const string forceUpdateTitle = "ForceUpdate.Title";

    public const string ShoeboxFoundText = "CODE.ShoeboxFound.Text";

    /// <summary>
    /// These crop-name keys end in lowercase .text, unlike most of the CODE keys above.
    /// </summary>
    public const string CropNameLevelUp = "CODE.FarmMastery.CropNameLevelUp.text";
    public const string CropNameDiscovered = "CODE.FarmMastery.CropNameDiscovered.text";
    public const string CropNameFound = "CODE.FarmMastery.CropNameFound.text";
    public const string GemShoeboxBuy = "boots.purchaseThankYou07";
    public const string RudolfTimer = "Main.harvestMenuEntry.contentPanel.popupTable.watchToStartButton.eventTimer.eventTimer";

    /// <summary>
    /// Returns the value of every const field of this class. A newly added const is listed
    /// automatically, but a static readonly field would be skipped because only literals pass the
    /// IsLiteral filter.
    /// </summary>
    public static IEnumerable<string> Keys()
    {
        // GetFields with no arguments yields only public fields, in no guaranteed order. The as
        // string cast cannot give null here, because every constant is a string.
        return typeof(LocalizeKey).GetFields()
            .Where(p => p.IsLiteral)
            .Select(p => p.GetValue(null) as string);
    }

    /// <summary>
    /// Logs a single message: a header line followed by one key per line.
    /// </summary>
    public static void DumpToConsole()
    {
        Debug.Log("LOCALIZE KEYS\n" + string.Join("\n", Keys().ToArray()));
    }
}
