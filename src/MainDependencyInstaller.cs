/*
 * Registers the main scene's services, data loaders, ad providers and runners with the dependency
 * container. Most registrations go through bindSingle. Game settings and player data are produced
 * by factories instead of being constructed directly.
 */
using UniRx;


public class MainDependencyInstaller : AbstractDependencyInstaller
{

    public override void InstallBindings()
    {
        // Exposes this installer's GameObject under the id "Root", so components can request it by
        // that id.
        Container.Bind<UnityEngine.GameObject>("Root").ToInstance(gameObject);
        Container.Bind<GameInstantiator>().ToSingle();
        bindEncryptor();
        Container.Bind<GameSettings>().ToSingleFactory<GameSettingsFactory>();

        bindSingle<ConnectivityService>();
        bindSingle<TimeService>();
        bindSingle<LocalizationService>();

        bindSingle<Economies>();
        bindSingle<BuildingStateLoader>();
        bindSingle<PlayerDataLoader>();
        bindSingle<UpgradeParser>();
        bindSingle<PlayerUpgrades>();
        bindSingle<SuitCaseParser>();
        bindSingle<SuitcaseRunner>();

        bindSingle<BlueprintLevels>();
        bindSingle<SessionService>();
        bindSingle<SaveLoad>();
        bindSingle<StringCache>();
        // Requests for BaseData are served by PlayerDataFactory as PlayerData, and the next line
        // binds PlayerData itself through the same factory.
        Container.Bind<BaseData>().ToSingleFactory<PlayerDataFactory, PlayerData>();
        Container.Bind<PlayerData>().ToSingleFactory<PlayerDataFactory>();
        bindSingle<GameService>();
        bindSingle<MainSaver>();

        bindSingle<OmniataChannels>();
        bindSingle<IAPService>();
        bindSingle<ReviewAppService>();
        bindSingle<AnalyticsService>();
        bindSingle<GameAnalytics>();
        bindSingle<CarnivalRunner>();
        bindSingle<TaxbreakRunner>();
        bindSingle<NotEnoughGemsRunner>();
        bindSingle<PlayerXpRunner>();
        bindSingle<PlayerGoalsRunner>();
        bindSingle<TutorialRunner>(); 

        bindSingle<PlayerGoalItemFactory>();

        bindSingle<UnityAdProvider>();
        bindSingle<AdColonyProvider>();
        bindSingle<AppLovinProvider>();
        bindSingle<ChartboostProvider>();

        bindSingle<AdService>();
        bindSingle<FrequencyCaps>();

        bindSingle<NotificationService>();
        bindSingle<AchievementService>();

        bindSingle<FacebookAPIService>();
        bindSingle<FacebookService>();

        bindSingle<UIState>();
        bindSingle<SessionStartPopups>();

        bindSingle<GiftingService>();
        bindSingle<RewardService>();
        bindSingle<GemBoosterService>(); 

        bindAudio();

        bindSingle<TouchDetector>();

        bindSingle<CloudSaveManager>();

        bindSingle<TuneService>();

        bindSingle<ZaltatiaRunner>();

    }


}
