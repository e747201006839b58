/*
 * Schedules local reminders while the app is paused and clears them when it resumes. Init reads
 * message types and localization keys from the LocalNotifications table, along with a list of
 * delays in hours. When the app pauses, generateLocalNotifications projects gold, unlockable plots
 * and affordable coin upgrades forward to each delay, then picks one random eligible message for
 * each delay. It adds a deliveries message timed just before the tax-break timer runs out, and the
 * set is passed to NotificationService. The tax-breaks button stays hidden once the player has
 * decided about notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;
using System.Runtime.CompilerServices;

public class NotificationManager : MonoBehaviour
{

    [Inject]
    GameService game;
    [Inject]
    LocalizationService loc;
    [Inject]
    TimeService timeService;
    [Inject]
    NotificationService notifService;
    [Inject]
    BaseData Data;
    [Inject]
    UIState uiState;
    [Inject]
    SuitcaseRunner suitcaseRunner;
    [Inject]
    Economies economies;
    [Inject]
    protected PlayerUpgrades playerUpgrades;
    [Inject("Root")]
    GameObject root;


    public GameObject NotifyTaxBreaksButton;
    public GameObject NotifySuitcasesButton;


    /// <summary>
    /// Delays in hours, one per table row that has a positive value in column 3.
    /// </summary>
    List<int> m_messageTimings = new List<int>();


    public enum MessageType
    {
		generic,
		goldAmount,
		numberOfPlots,
		friendAction,
		numberOfupgrades,
		nameOfUpgradeName,
		suitcaseWating,
		suitcaseTimerStartable,
		deliveries
    }



    List<LocalNotificationItem> Items = new List<LocalNotificationItem>();

    [PostInject]
    void Init()
    {

        Debuggable.debug(this, "Initialising NotificationService.");

        // Both lists come from the same resource but are filtered separately, so a row can add a
        // message template without adding a delay.
        m_messageTimings = parseTimings();

        Items = parseLocalNotifications();

        Data
            .NotificationDecision
            .Subscribe(decidedOnNotifications => NotifyTaxBreaksButton.SetActive(!decidedOnNotifications))
            .AddTo(root);

        // On resume every scheduled reminder is cancelled; on pause a fresh set is built, so the
        // set always reflects the latest state.
        Observable.EveryApplicationPause()
            .Where(p => !p)
            .Subscribe(_ => CancelLocalNotifications())
            .AddTo(root);

		Observable.EveryApplicationPause()
            .Where(p => p)
            .Subscribe(_ => SetLocalNotifications())
            .AddTo(root);


        // Clears any reminders left from an earlier run, since no pause has rebuilt them yet.
        CancelLocalNotifications();
    }

    List<LocalNotificationItem> parseLocalNotifications()
    {
        var data = TSVParser.parser.parseResource("LocalNotifications").Skip(1);
        
        // Column 0 must match a MessageType name exactly. Enum.Parse throws on an unknown name,
        // which stops parsing of the whole table.
        return data
            .Select(line => new LocalNotificationItem((MessageType)Enum.Parse(typeof(MessageType), line[0]), line[1]))
            .ToList();
    }

    List<int> parseTimings()
    {
        var data = TSVParser.parser.parseResource("LocalNotifications").Skip(1);

        // Cells that cannot be read fall back to 0, and any delay of 0 or less is dropped.
        return data.Select(line => TSVExtracting.asInt(line, 3, _ => 0))
                   .Where(t => t > 0)
                   .ToList();

    }




    public void RequestPermissionForNotifications() => notifService.RequestPermissionForNotifications();

    public void SetLocalNotifications()
    {
        // Cancels first so that repeated pauses replace the earlier set instead of adding to it.
        CancelLocalNotifications();
        List<Message> messages = generateLocalNotifications();
		notifService.SetLocalNotifications(messages);
    }

    public void CancelLocalNotifications() => notifService.CancelLocalNotifications();

	List<Message> generateLocalNotifications()
    {
        List<Message> notifications = new List<Message>();
        List<string> friends = new List<string>();
        // Friend names are gathered in their own try block, so a failure here still lets the other
        // messages be built, with whatever names were added before the error.
        try 
        {
        
            foreach (var p in game.Player.FBPlayers)
            {
                friends.Add(p.Value.Name);
            }
        } 
        catch (Exception e)
        {
            Debug.Log("Something went wrong getting FB friend names for local notifications:" + e.ToString());
        }

        // The next coin upgrade's booster supplies the text for nameOfUpgradeName messages. It is
        // computed once and shared by every delay.
        var upgradeBooster = playerUpgrades.NextCoinItem.Value.booster;

        var nextBoosterDescrption = loc.Text($"coinUpgrade.description.{upgradeBooster.Type}", UpgradeManager.boosterMultiplierArgument(upgradeBooster));

        // Any exception from here on drops every message, and an empty list is scheduled.
        try
        {

            foreach (var messageTiming in m_messageTimings)
            {
                var time = TimeSpan.FromHours(messageTiming);

                var message = createDayRetainedMessage(time, friends, nextBoosterDescrption);

                if (message != null)
                    notifications.Add(message);
            }


            // Adding deliveries done
            if(game.Player.TaxbreakTimer.Value > 0)
            {
                // Fires 30 seconds before the tax-break timer ends. A timer of 3600 seconds gives
                // a delay of 3570 seconds.
                var message = createDeliveriesDone(TimeSpan.FromSeconds(game.Player.TaxbreakTimer.Value).Subtract(TimeSpan.FromSeconds(30)));
                
                if (message != null)
                    notifications.Add(message);
            }
            

            return notifications;

        } 
        catch (Exception error) 
        {

            Debug.Log("Error generating local notifications:" + error.ToString());
            return new List<Message>();
        }

        
    }

    /// <summary>
    /// Returns null when no template qualifies, and the caller skips it.
    /// </summary>
    Message createDayRetainedMessage(TimeSpan time, List<string> friends, String nameOfNextUpgrade)
    {

        var goldAvailable = new Big.BigDouble(0);

        // Future profit is measured from the moment the notification would fire, not from now.
        var startTime = timeService.NowTicks() + time.Ticks;

        // Offline earnings are capped by the remaining tax-break time. For a 24-hour delay with 2
        // hours left on the timer, only 2 hours of profit are counted.
        var offlineTime = (long)Mathf.Min(time.Ticks, TimeSpan.FromSeconds(game.Player.TaxbreakTimer.Value).Ticks);
        

        // calculate available gold
        foreach (var runner in game.EconomyRunners.Values)
        {
            goldAvailable += runner.myState.AccumulatedProfit.Value;
            goldAvailable += runner.calculateFutureProfits(offlineTime, startTime);
        }

        // count the plots upgradeable
        int numberOfPlotsCanUnlock = game.EconomyRunners.Values.Where(runner => !runner.myState.Active.Value).Where(runner => runner.ConstructUnlockPrice.Value < goldAvailable).Count();

        // count the upgradesd available
        int numberOfUpgradesPossible = economies.CoinUpgrades.upgradeItems().Skip(game.Player.CoinUpgrades.Value).TakeWhile(upgrade => upgrade.price < goldAvailable).Count();


        // Drops every template whose figure would be zero or empty, so no message says zero plots
        // or names a missing friend. Deliveries templates are left out because they are timed on
        // their own.
        IEnumerable<LocalNotificationItem> eligibleLocalNotifications =
		    Items.Where(
                item => !(item.type == MessageType.goldAmount && goldAvailable <= 0)
            ).Where(
                item => !(item.type == MessageType.numberOfPlots && numberOfPlotsCanUnlock <= 0)
            ).Where(
                item => !(item.type == MessageType.friendAction && friends.Count() <= 0)
            ).Where(
                item => !(item.type == MessageType.numberOfupgrades && numberOfUpgradesPossible <= 0)
            ).Where(
                item => !(item.type == MessageType.nameOfUpgradeName && numberOfUpgradesPossible <= 0)
            ).Where(
                item => !(item.type == MessageType.deliveries) // Excluding this messager for generic day retianed message types
            ).Select(item => item).ToList();

        var messages = new List<Message>();
        foreach (var item in eligibleLocalNotifications)
        {

            switch (item.type)
            {
                case MessageType.generic: messages.Add(new Message(time, loc.Text(item.locKey))); break;
                case MessageType.goldAmount: messages.Add(new Message(time, loc.Text(item.locKey, Big.BigString.ToString(goldAvailable, 2)))); break;
                case MessageType.numberOfPlots: messages.Add(new Message(time, loc.Text(item.locKey, numberOfPlotsCanUnlock.ToString()))); break;
                case MessageType.friendAction: messages.Add(new Message(time, loc.Text(item.locKey, friends[UnityEngine.Random.Range(0, friends.Count())]))); break;
                case MessageType.numberOfupgrades: messages.Add(new Message(time, loc.Text(item.locKey, numberOfUpgradesPossible.ToString()))); break;
                case MessageType.nameOfUpgradeName: messages.Add(new Message(time, loc.Text(item.locKey, nameOfNextUpgrade))); break;
                default: Debug.Log($"Localnotification type not recognised for a retained day message: {item.type}"); break;
            }


        }

        var message = null as Message;


        if (messages.Count > 0)
        {
            // One template is chosen at random among the eligible ones. Random.Range with int
            // arguments excludes the upper bound.
            message = messages[UnityEngine.Random.Range(0, messages.Count)];
        }
        else
        {
            Debug.Log($"Failed to generate any notifications for time: {time.ToString()}");
        }

        return message;


    }


    /// <summary>
    /// Creates a message landing to notify the user that their employees arrived with a deliveyr
    /// </summary>
    /// <param name="time"></param>
    /// <returns></returns>
    Message createDeliveriesDone(TimeSpan time) {

        // Chooses one deliveries template at random, or returns null when the table has none.
        var messages = Items.Where(item => item.type == MessageType.deliveries)
                            .Select(item => new Message(time, loc.Text(item.locKey)))
                            .ToList();



        var message = null as Message;

        if (messages.Count > 0)
        {
            message = messages[UnityEngine.Random.Range(0, messages.Count)];
        }
        else
        {
            Debug.Log($"Failed to generate any notifications for deliveries done");
        }

        return message;
    }
}

/// <summary>
/// Pairs a message type with the localization key of its text.
/// </summary>
public class LocalNotificationItem
{
    public NotificationManager.MessageType type;
    public string locKey;

    public LocalNotificationItem(NotificationManager.MessageType type, string localizedStringKey)
    {
        this.type = type;
        this.locKey = localizedStringKey;
    }
}
