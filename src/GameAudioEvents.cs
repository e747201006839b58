/*
 * Turns game and UI state into audio events once the component starts: touch activity, city
 * building progress, the share of open blocks, menu changes, sound and music settings and the
 * carnival event. Start wires every stream once, and each queues AudioEvent values on
 * AudioController.Instance; AddTo(this) ties the subscriptions to this component so they end with
 * it. Float streams go through publishFloated, which pairs each value with a named event, and
 * menuVolume maps the open menus to a City volume.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class GameAudioEvents : MonoBehaviour
{
    [Inject] PlayerData playerData;
    [Inject] GameService gameService;
    [Inject] Economies economies;
    [Inject] UIState uiState;
    [Inject] CarnivalRunner carnivalRunner;
    [Inject] TouchDetector touchDetector;

    /// <summary>
    /// Seconds after a touch before activity drops to 0.5; it reaches 0 after a further half of
    /// this time.
    /// </summary>
    public float ActivityFadeTimeSeconds = 10;
    public string ActivityEventName = "PlayerActivity";
    public string VisualProgressionEventName = "VisualProgression";
    public string BlocksOpenEventName = "BlocksOpen";
    public string BackToCityEventName = "ReturnToCity";

    private void Start()
    {
        // Concat runs the three steps in turn, so each touch gives 1, then 0.5 after
        // ActivityFadeTimeSeconds, then 0 after half that again; with the default 10 that is 1 at
        // the touch, 0.5 at 10 s and 0 at 15 s.
        var oneActivity = Observable.Concat(
            Observable.Return(1f),
            Observable.Return(0.5f).Delay(TimeSpan.FromSeconds(ActivityFadeTimeSeconds)),
            Observable.Return(0f).Delay(TimeSpan.FromSeconds(0.5f * ActivityFadeTimeSeconds)));

        // Switch drops a fade still running when a new touch arrives, so activity restarts at 1;
        // DistinctUntilChanged stops rapid touches from re-sending 1 while activity is already 1.
        var playerActivity = touchDetector.ScreenTouched
            .Select(a => oneActivity)
            .Switch()
            .DistinctUntilChanged();

        publishFloated(playerActivity, ActivityEventName);

        float maxBlocks = economies.BuildingSpots.Count();
        // Denominator for progress: every spot at the maximum visual level.
        float maxLevels = GameSettings.MAX_VISUAL_BUILDING_LEVEL * maxBlocks;

        // Inactive runners count as level 0 and active ones follow their current visual level;
        // CombineLatest waits until every runner has reported once, then the levels are summed.
        // E.g. 4 spots with a maximum level of 5 and active levels 3 and 2 give 5 / 20 = 0.25.
        var visualProgression = gameService.EconomyRunners.Values
            .Select(runner =>
                runner.myState.Active.Select(active =>
                {
                    if (!active)
                        return Observable.Return(0);
                    return runner.currentVisualLevel.AsObservable();
                }).Switch())
            .CombineLatest()
            .Select(lvls => lvls.Aggregate(0, (a, b) => a + b))
            .Select(lvls => lvls / maxLevels);

        publishFloated(visualProgression, VisualProgressionEventName);

        // Counts active runners and divides by the number of building spots, e.g. 3 open of 12
        // spots gives 0.25.
        var blocksOpen = gameService.EconomyRunners.Values
            .Select(runner => runner.myState.Active
                .Select(active => active ? 1 : 0))
            .CombineLatest()
            .Select(open => open.Aggregate(0, (a, b) => a + b))
            .Select(openCount => openCount / maxBlocks);

        publishFloated(blocksOpen, BlocksOpenEventName);

        // Skip(1) ignores the first time no menu is open, so ReturnToCity plays only when a later
        // change brings the player back to the city.
        uiState.MenuOpen.Where(m => m == Menu.None).Skip(1).Subscribe(_ =>
                AudioController.Instance.QueueEvent(new AudioEvent(BackToCityEventName, AUDIOEVENTACTION.Play)))
            .AddTo(this);

        // City volume depends on both the menu and its parent; DistinctUntilChanged queues an
        // event only when the volume actually changes.
        uiState.MenuOpen.CombineLatest(uiState.ParentMenuOpen, (m, p) => menuVolume(m, p))
            .DistinctUntilChanged()
            .Subscribe(val => AudioController.Instance.QueueEvent(new AudioEvent("City", val)))
            .AddTo(this);

        // Sound and music flags are sent as 1 or 0, each delivered one frame after the flag emits.
        playerData.SoundsOn.Select(isOn => isOn ? 1 : 0).DelayFrame(1)
            .Subscribe(val => AudioController.Instance.QueueEvent(new AudioEvent("Sounds", val))).AddTo(this);
        playerData.MusicOn.Select(isOn => isOn ? 1 : 0).DelayFrame(1)
            .Subscribe(val => AudioController.Instance.QueueEvent(new AudioEvent("Music", val))).AddTo(this);

        // Carnival music starts when the carnival event turns on and stops when it turns off.
        carnivalRunner.CarnivalEventOn.Select(isOn => isOn ? AUDIOEVENTACTION.Play : AUDIOEVENTACTION.Stop)
            .Subscribe(action => AudioController.Instance.QueueEvent(new AudioEvent("CarnivalMusic", action)))
            .AddTo(this);

        // Pairs each menu with the one before it and plays BasicButton whenever the menu returns
        // to None from Construct or Power.
        uiState.MenuOpen.CombineLatest(uiState.MenuOpen.Previous(),
                (m, p) => m == Menu.None && (p == Menu.Construct || p == Menu.Power))
            .Where(back => back == true)
            .Select(_ => new AudioEvent("BasicButton", AUDIOEVENTACTION.Play))
            .Subscribe(evt => AudioController.Instance.QueueEvent(evt)).AddTo(this);

        // Opening Construct queues ConstructToggle, opening Power queues PowerToggle, and a return
        // to None from either queues ButtonBasic, all through one merged subscription.
        uiState.MenuOpen.Where(m => m == Menu.Construct).Select(_ => "ConstructToggle")
            .Merge(uiState.MenuOpen.Where(m => m == Menu.Power).Select(_ => "PowerToggle"), uiState
                .MenuOpen
                .CombineLatest(uiState.MenuOpen.Previous(),
                    (m, p) => m == Menu.None && (p == Menu.Construct || p == Menu.Power))
                .Where(back => back == true)
                .Select(_ => "ButtonBasic"))
            .Select(e => new AudioEvent(e, AUDIOEVENTACTION.Play))
            .Subscribe(evt => AudioController.Instance.QueueEvent(evt)).AddTo(this);
    }

    /// <summary>
    /// An open parent menu mutes the city; otherwise no menu gives full volume, the building menus
    /// give half and any other menu gives silence.
    /// </summary>
    float menuVolume(Menu menu, Menu parentMenu)
    {
        if (parentMenu != Menu.None)
            return 0;

        switch (menu)
        {
            case Menu.None:
                return 1;
            case Menu.StructureSelect:
            case Menu.Construct:
            case Menu.Power:
                return 0.5f;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Names each float with eventName and queues it for as long as this component lives.
    /// </summary>
    void publishFloated(IObservable<float> stream, string eventName)
    {
        stream.Select(a => new AudioEvent(eventName, a))
            .Subscribe(evt => AudioController.Instance.QueueEvent(evt))
            .AddTo(this);
    }
}
