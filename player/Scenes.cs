/*
 * Builds the Init and Main scene trees in code and hands them to Engine. Start prepares the save
 * and cloud folders, registers the servers and both scene builders, then loads Init. Every object
 * comes from Add, and an object whose top ancestor is not a scene root becomes a prefab, so
 * overlay and item templates can be assembled away from the scene. Managers are children named
 * after their type, which is how Get<T> finds them again. Fields are wired directly or through Set
 * by reflection. Engine.FillFields runs after the wiring, so only fields that are still null get
 * placeholders.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part of the scenes: builds the Init and Main scenes the way their Unity scenes hold
/// the game's components, with the stand-in servers registered. Fields left null get placeholder
/// children (Engine.FillFields).
/// </summary>
public static class Scenes {
  /// <summary>The cloud-save stand-in's address, as the bundled Settings name it.</summary>
  public const string CloudSyncUrl = "http://localhost/cloudsave/";

  /// <summary>Sets the save folder, registers the servers and the scenes, and loads Init.</summary>
  public static void Start(string data) {
    // The folder is created first, so the save path, made absolute, points to a real folder.
    Directory.CreateDirectory(data);
    Engine.PersistentDataPath = Path.GetFullPath(data);
    ConfigChannelServer.Register();
    // Cloud saves go to a "cloud" folder beside the save folder: a save path ending in runs/save
    // puts them in runs/cloud.
    CloudSaveServer.Register(CloudSyncUrl, Path.Combine(Path.GetDirectoryName(Engine.PersistentDataPath), "cloud"));
    Engine.RegisterScene("Init", BuildInit);
    Engine.RegisterScene("Main", BuildMain);
    // Init loads only after both builders are registered, so its build and any later switch to
    // Main can find them.
    SceneManager.LoadScene("Init");
  }

  static void BuildInit() {
    var root = Add(null, "Init", typeof(InitializeDependencyInstaller), typeof(InitializationManager));
    var cover = Add(null, "Cover", typeof(Animator)).GetComponent<Animator>();
    // The cover starts in CoveringScreenIdle, and the LoadingDone trigger moves it to ExitDone.
    cover.EnableState = "CoveringScreenIdle";
    cover.TriggerStates["LoadingDone"] = "ExitDone";
    cover.gameObject.SetActive(false);
    root.GetComponent<InitializationManager>().TransitionAnimator = cover;
    // Runs last, so the fields set above are no longer null and get no placeholder.
    Engine.FillFields(root);
  }

  static void BuildMain() {
    var root = Add(null, "Main", typeof(MainDependencyInstaller)).transform;

    var hud = Add(root, "HUD", typeof(HudManager)).GetComponent<HudManager>();
    hud.NotificationBanner = Prefab("NotificationBanner", typeof(NotificationItem));
    // One child per manager, each named after its type, so Get<T> can find it later.
    Children(hud.transform, typeof(TutorialGoalManager), typeof(PlayerXPManager), typeof(LevelUpManager),
      typeof(VisualCurrenciesRunner), typeof(FacebookManager), typeof(TaxBreaksWorldManager), typeof(CarnivalManager),
      typeof(TownUpgradeManager), typeof(SuitcaseBadgeManager), typeof(SuitcaseFoundManager), typeof(SuitcaseInfoManager),
      typeof(PowerWarningManager), typeof(PlantingTogglingManager), typeof(NotificationManager), typeof(AdManager),
      typeof(AndroidQuitButton), typeof(DebugManager), typeof(XPromoManager), typeof(ZaltatiaIndicatorManager),
      typeof(GameAudioEvents), typeof(SettingsPopupManager));
    // Adds a Panel child and sets the manager's Panel field to it. Then gives it GoalText,
    // ProgressSlider and ProgressText children, each typed by the field of that name.
    Group(Get<TutorialGoalManager>(hud.transform), "Panel", "GoalText", "ProgressSlider", "ProgressText");
    Group(Get<LevelUpManager>(hud.transform), "LevelUpEffect", "NewLevelNumberText", "NewTitleText").SetActive(false);
    var replace = Add(hud.transform, "StructureSelectButton", typeof(Button), typeof(TutorialSetActive));
    // The button opens the StructureSelect menu through the HUD.
    replace.GetComponent<Button>().onClick.AddListener(() => hud.OpenMenu("StructureSelect"));
    // Set writes the Step and Op fields by reflection, whether they are public or not.
    Set(replace.GetComponent<TutorialSetActive>(), "Step", "Replace1");
    Set(replace.GetComponent<TutorialSetActive>(), "Op", TutorialSetActiveOp.GreaterOrEq);
    Add(Get<VisualCurrenciesRunner>(hud.transform).transform, "VisualLoveText", typeof(Text), typeof(CurrencyRunner));
    Add(Get<CarnivalManager>(hud.transform).transform, "TimeLeft", typeof(Text), typeof(Button));
    // One overlay per booster type, each starting inactive.
    foreach (var type in new[] { RewardType.addToHours, RewardType.addToDays, RewardType.multiplyGlobal }) {
      var overlay = Add(hud.transform, "GemBoosterOverlay." + type, typeof(GemBoosterOverlay)).GetComponent<GemBoosterOverlay>();
      Set(overlay, "BoosterType", type);
      overlay.gameObject.SetActive(false);
      // The key ends in hours, days or global: RewardType.addToDays gives gemBooster.overlay.days.
      Set(overlay, "DescLocKey", "gemBooster.overlay." + (type == RewardType.addToHours ? "hours" : type == RewardType.addToDays ? "days" : "global"));
    }
    var dropdown = Add(Get<DebugManager>(hud.transform).transform, "LanguageDropdown", typeof(Dropdown)).GetComponent<Dropdown>();
    // Three options in this order, with the Label child as the caption.
    foreach (var language in new[] { "English", "German", "Default" }) dropdown.options.Add(new Dropdown.OptionData(language));
    dropdown.captionText = Add(dropdown.transform, "Label", typeof(Text)).GetComponent<Text>();
    var taxbreaks = Get<TaxBreaksWorldManager>(hud.transform);
    taxbreaks.TaxBreakEntry = Add(taxbreaks.transform, "TaxBreakEntry", typeof(Button)).GetComponent<Button>();
    // The tax break entry opens the TaxBreaks menu.
    taxbreaks.TaxBreakEntry.onClick.AddListener(() => hud.OpenMenu("TaxBreaks"));
    // The four cross-promotion contents start hidden.
    foreach (var content in new[] { "FARMAWAYPopupContent", "FARMAWAYButonContent", "MOREGAMESPopupContent", "MOREGAMESButonContent" })
      Add(Get<XPromoManager>(hud.transform).transform, content).SetActive(false);
    var settings = Get<SettingsPopupManager>(hud.transform);
    settings.SoundToggle = Add(settings.transform, "SoundToggle", typeof(Toggle)).GetComponent<Toggle>();
    // Any change of the toggle calls ToggleSounds and ignores the new value; the music toggle
    // below works the same way.
    settings.SoundToggle.onValueChanged.AddListener(_ => settings.ToggleSounds());
    settings.MusicToggle = Add(settings.transform, "MusicToggle", typeof(Toggle)).GetComponent<Toggle>();
    settings.MusicToggle.onValueChanged.AddListener(_ => settings.ToggleMusic());
    foreach (var name in new[] { "ConstructToggle", "PowerToggle" }) {
      var toggle = Add(Get<PlantingTogglingManager>(hud.transform).transform, name, typeof(Toggle), typeof(AndroidBackButtonForToggle));
      // Each toggle's back-key component points at its own Toggle.
      toggle.GetComponent<AndroidBackButtonForToggle>().toggle = toggle.GetComponent<Toggle>();
    }

    var city = Add(root, "City").transform;
    var facebook = Get<FacebookManager>(hud.transform);
    // Indexes 0 and 1 give SocialCar1 and SocialCar2.
    facebook.SocialCar1 = SocialCar(city, facebook, 0);
    facebook.SocialCar2 = SocialCar(city, facebook, 1);
    // The lot count is the number of rows in the structure_mapping resource minus the first row:
    // eleven rows make ten lots.
    var lots = TSVParser.parser.parseResource("structure_mapping").Skip(1).Count();
    var buildings = Add(city, "Buildings", typeof(BuildingManagerInstantiator)).transform;
    // Buildings gets children Lot1 to LotN, each with a BuildingManager.
    for (int i = 1; i <= lots; i++) Add(buildings, "Lot" + i, typeof(BuildingManager));
    Lots(city, "Profit", lots, typeof(ProfitManager));
    Lots(city, "Unlock", lots, typeof(UnlockManager), typeof(Button));
    Lots(city, "PowerUnlock", lots, typeof(PowerUnlockManager), typeof(Button));
    // The Construct and Power overlays sit under menu panels, so they show only while that menu is
    // open.
    Lots(Panel(city, "ConstructMenu", Menu.Construct).transform, "Construct", lots, typeof(ConstructManager), typeof(Button));
    Lots(Panel(city, "PowerMenu", Menu.Power).transform, "Power", lots, typeof(PowerManager), typeof(Button));
    // Lots keeps each overlay prefab on its instantiator, which is how the Shortage prefab is
    // fetched below.
    Lots(city, "Shortage", lots, typeof(PowerShortageNotificationManager), typeof(Animator));
    // The overlay's own animator plays ShortageCleared, whose clip ends with the overlay inactive.
    var shortage = city.Cast<Transform>().First(c => c.name == "Shortage").GetComponent<PlotSpecificInstantiator>().Prefab;
    var cleared = shortage.GetComponent<PowerShortageNotificationManager>().ShortageAnimator = shortage.GetComponent<Animator>();
    cleared.TriggerStates["ShortageCleared"] = cleared.InactiveState = "ShortageCleared";
    Lots(city, "StructureSelect", lots, typeof(StructureSelectManager));

    var menus = Add(root, "Menus").transform;
    Children(menus, typeof(InstaShortageManager), typeof(StructureSelectMenuManager), typeof(StructureIntroSequenceManager),
      typeof(StructureUpgradeSequenceManager), typeof(PlatinumStructureUpgradeSequenceManager), typeof(IAPShopManager),
      typeof(GemBoosterManager));
    // The three sequence menus start inactive.
    Get<StructureIntroSequenceManager>(menus).gameObject.SetActive(false);
    Get<StructureUpgradeSequenceManager>(menus).gameObject.SetActive(false);
    Get<PlatinumStructureUpgradeSequenceManager>(menus).gameObject.SetActive(false);
    Set(Get<IAPShopManager>(menus), "PrefabIAPShopItem", Prefab("IAPShopItem", typeof(IAPShopItem)).GetComponent<IAPShopItem>());
    var boosters = Get<GemBoosterManager>(menus);
    boosters.AddToHoursItem = BoosterItem("AddToHoursItem");
    boosters.AddToDaysItem = BoosterItem("AddToDaysItem");
    boosters.GlobalMultiplierItem = BoosterItem("GlobalMultiplierItem");
    Panel(menus, "TaxBreaks", Menu.TaxBreaks, typeof(TaxBreaksPopupManager));
    Panel(menus, "Carnival", Menu.Carnival, typeof(CarnivalInfoManager));
    Panel(menus, "CarnivalSuccessfull", Menu.CarnivalSuccessfull, typeof(CarnivalSuccessManager));
    Panel(menus, "Population", Menu.Population);
    // GiftingManager runs while the mailbox is closed too (it keeps the HUD's gift counter); the popup holds its lists.
    var mailbox = Add(menus, "GiftingManager", typeof(GiftingManager)).GetComponent<GiftingManager>();
    // Gift items are prefabs, not children of the mailbox, so the move below does not touch them.
    mailbox.ReceiveGiftListItem = GiftItem("ReceiveGiftListItem", typeof(GiftMenuItem));
    mailbox.DeveloperGift = GiftItem("DeveloperGift", typeof(GiftMenuItem));
    mailbox.SendGiftListItem = GiftItem("SendGiftListItem", typeof(SendGiftMenuItem));
    CloseButton(mailbox.transform, "BackButtonSpecial", typeof(AndroidBackButtonMailbox), () => hud.CloseMenus("CloseButton"));
    // Fills the mailbox's null fields before the move, so the placeholders made here move too.
    Engine.FillFields(mailbox.gameObject);
    var popup = Panel(menus, "MailboxPopup", Menu.MailboxPopup).transform;
    // Every child whose name does not start with Gift goes under the popup, including the back
    // button and the placeholders. It then shows only while the popup is open.
    foreach (Transform t in mailbox.transform) if (!t.name.StartsWith("Gift")) t.SetParent(popup, false);
    // The cloud-sync popup manager is handed the HUD directly.
    Get<CloudSyncPopupManager>(Panel(menus, "CloudSyncPopup", Menu.CloudSyncPopup, typeof(CloudSyncPopupManager)).transform).hud = hud;
    Panel(menus, "NotEnoughGems", Menu.NotEnoughGems, typeof(NotEnoughGemsManager));
    var opening = Get<NewSuitCaseOpeningManager>(Panel(menus, "SuitcaseOpening", Menu.SuitcaseOpening, typeof(NewSuitCaseOpeningManager)).transform);
    // Sets BluePrintLovePrefab, BluePrintCoinPrefab and BluePrintGemPrefab to resource prefabs.
    // The next loop sets the Common, Rare and Legendary card prefabs.
    foreach (var kind in new[] { "Love", "Coin", "Gem" }) Set(opening, "BluePrint" + kind + "Prefab", Prefab("BluePrint" + kind, typeof(BlueprintResourceManager)));
    foreach (var kind in new[] { "Common", "Rare", "Legendary" }) Set(opening, "BluePrint" + kind + "Prefab", BlueprintCard(kind));
    Panel(menus, "SuitcaseInfo", Menu.SuitcaseInfo, typeof(SuitcaseManager), typeof(PurchaseSuitcaseNormalManager),
      typeof(PurchaseSuitcaseSilverManager), typeof(PurchaseSuitcaseGoldManager));
    Panel(menus, "WelcomeBackPopup", Menu.WelcomeBackPopup, typeof(WelcomeBackManager));
    Panel(menus, "ReviewPopup", Menu.ReviewPopup, typeof(ReviewPopupManager));
    Panel(menus, "BlockingPopUp", Menu.BlockingPopUp);
    // Both ad popup panels are also handed to the HUD.
    hud.AdFailedPopup = Panel(menus, "AdFailedPopup", Menu.AdFailedPopup);
    hud.AdSkippedPopup = Panel(menus, "AdSkippedPopup", Menu.AdSkippedPopup);
    // The quit popup's button calls the HUD's AndroidQuitButton.Quit.
    Add(Panel(menus, "AndroidQuitPopup", Menu.AndroidQuitPopup).transform, "QuitButton", typeof(Button)).GetComponent<Button>().onClick.AddListener(Get<AndroidQuitButton>(hud.transform).Quit);
    Panel(menus, "CrossPromo", Menu.CrossPromo);
    var town = Add(menus, "TownUpgrades", typeof(ParentMenuOpener));
    // A ParentMenuOpener, not a MenuOpener, so this panel gets the parent menu's close button
    // below.
    town.GetComponent<ParentMenuOpener>().menus = new[] { Menu.TownUpgrades };
    Children(town.transform, typeof(CoinUpgradeManager), typeof(LoveUpgradeManager), typeof(LoveInfoManager));
    // true includes inactive children, so every UpgradeManager gets a BuyButton with an Animator.
    foreach (var upgrade in town.GetComponentsInChildren<UpgradeManager>(true)) Add(upgrade.transform, "BuyButton", typeof(Button), typeof(Animator));
    var briefcase = Add(menus, "BriefcasePopup", typeof(ParentMenuOpener));
    briefcase.GetComponent<ParentMenuOpener>().menus = new[] { Menu.BriefcasePopup };
    Children(briefcase.transform, typeof(CardCollectionManager), typeof(ZaltatiaPopupManager));
    // The Zaltatia popup's info pages: a toggle a level, 1 to 3.
    var zaltatia = Get<ZaltatiaPopupManager>(briefcase.transform);
    // The toggles are LevelToggle1 to LevelToggle3, in order.
    zaltatia.Toggles = Enumerable.Range(1, 3).Select(i => Add(zaltatia.transform, "LevelToggle" + i, typeof(Toggle)).GetComponent<Toggle>()).ToArray();
    // The parent menus' back buttons first: a back key that closes a popup leaves its parent menu open.
    foreach (var panel in menus.Cast<Transform>().OrderBy(p => p.GetComponent<ParentMenuOpener>() == null).ToList())
      if (panel.GetComponent<ParentMenuOpener>() != null) CloseButton(panel, "CloseButton", typeof(AndroidBackButtonParentMenu), () => hud.CloseParentMenu("CloseButton"));
      else if (panel.GetComponent<MenuOpener>() != null && panel.name != "BlockingPopUp" && panel.name != "MailboxPopup") CloseButton(panel, "CloseButton", typeof(AndroidBackButton), () => hud.CloseMenus("CloseButton"));

    // Runs after all wiring, close buttons included. The close-button loop above sorts false
    // before true and keeps ties in order, so parent menus come first and the rest keep their
    // order. BlockingPopUp and MailboxPopup get no close button, and neither does GiftingManager,
    // which has no opener.
    Engine.FillFields(root.gameObject);
    // Added after FillFields: nothing above sets CarnivalEntry, so only the placeholder exists to
    // attach the listener to.
    Get<CarnivalManager>(hud.transform).CarnivalEntry.onClick.AddListener(() => hud.OpenMenu("Carnival"));
  }

  /// <summary>A panel shown while its menu is open, with one child per manager.</summary>
  static GameObject Panel(Transform parent, string name, Menu menu, params Type[] managers) {
    var panel = Add(parent, name, typeof(MenuOpener));
    // The panel's opener is tied to this one menu.
    panel.GetComponent<MenuOpener>().menus = new[] { menu };
    Children(panel.transform, managers);
    return panel;
  }

  /// <summary>A popup's close button: a click closes the menu, and the back key clicks it.</summary>
  static void CloseButton(Transform panel, string name, Type back, UnityEngine.Events.UnityAction close) {
    // The back-key component is added beside the Button, on the same object.
    Add(panel, name, typeof(Button), back).GetComponent<Button>().onClick.AddListener(close);
  }

  /// <summary>An overlay per lot: one spot a lot under a PlotSpecificInstantiator of the prefab.</summary>
  static void Lots(Transform parent, string name, int lots, params Type[] prefab) {
    var instantiator = Add(parent, name, typeof(PlotSpecificInstantiator));
    // The prefab is named after the spot's name: Profit gives ProfitOverlay.
    instantiator.GetComponent<PlotSpecificInstantiator>().Prefab = Prefab(name + "Overlay", prefab);
    // One empty spot per lot: three lots give Lot1, Lot2 and Lot3.
    for (int i = 1; i <= lots; i++) Add(instantiator.transform, "Lot" + i);
  }

  /// <summary>The manager's child group set in its field of that name, holding the manager's fields of the given names.</summary>
  static GameObject Group(Component manager, string name, params string[] fields) {
    var group = Add(manager.transform, name);
    Set(manager, name, group);
    foreach (var field in fields) {
      // Each listed field must be a non-public instance field found on the manager's type, or
      // GetField gives null and the build throws.
      var type = manager.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).FieldType;
      Set(manager, field, Add(group.transform, field, type).GetComponent(type));
    }
    return group;
  }

  static GameObject BoosterItem(string name) {
    var item = Engine.NewPrefab(name);
    // BuyButton is a child of the item prefab, so Add makes it a prefab too.
    Add(item.transform, "BuyButton", typeof(Button), typeof(Animator));
    item.AddComponent<GemBoosterShopItem>();
    Engine.FillFields(item);
    return item;
  }

  /// <summary>A car that drives a friend's picture between two waypoints; hidden until FacebookManager shows it.</summary>
  static GameObject SocialCar(Transform city, FacebookManager facebook, int index) {
    var car = Add(city, "SocialCar" + (index + 1), typeof(TrafficMoveSocialCar)).GetComponent<TrafficMoveSocialCar>();
    car.fbm = facebook;
    car.CarIndex = index;
    // Each car gets two waypoints in the city, named like SocialCar1Waypoint0. The second sits at
    // x 10, and the first keeps the default position.
    car.wayPoints = Enumerable.Range(0, 2).Select(i => Add(city, car.name + "Waypoint" + i, typeof(TrafficWaypoint)).GetComponent<TrafficWaypoint>()).ToArray();
    car.wayPoints[1].transform.position = new Vector3(10f, 0f, 0f);
    car.gameObject.SetActive(false);
    return car.gameObject;
  }

  /// <summary>A mailbox item: its "OpenGift" clip ends with an animation event that calls AnimationEndCallback.</summary>
  static GameObject GiftItem(string name, Type item) {
    var go = Prefab(name, typeof(Animator), typeof(Button));
    var animator = go.GetComponent<Animator>();
    // Both gift triggers lead to the same Open state.
    animator.TriggerStates["OpenGift"] = animator.TriggerStates["OpenTimeGift"] = "Open";
    animator.StateEvents["Open"] = "AnimationEndCallback";
    // The item component is added after the Animator, so its Animator field can point at it.
    Set(go.AddComponent(item), "Animator", animator);
    Engine.FillFields(go);
    return go;
  }

  static GameObject BlueprintCard(string kind) {
    var card = Engine.NewPrefab("BluePrint" + kind);
    Add(card.transform, "SliderContainer", typeof(CardSliderManager));
    Add(card.transform, "PlatinumSliderContainer", typeof(PlatinumCardSliderManager));
    // Each text sits in a frame named without "Text": BusinessNameText goes in BusinessName, and
    // BlueprintAmountText in BlueprintAmount.
    var manager = card.AddComponent<BlueprintBuildingManager>();
    // The name and the amount sit in frames that the card hides and shows.
    foreach (var text in new[] { "BusinessNameText", "BlueprintAmountText" })
      Set(manager, text, Add(Add(card.transform, text.Replace("Text", "")).transform, text, typeof(Text)).GetComponent<Text>());
    Engine.FillFields(card);
    return card;
  }

  static void Children(Transform parent, params Type[] managers) {
    foreach (var type in managers) Add(parent, type.Name, type);
  }

  /// <summary>The manager child that Children made for type T.</summary>
  static T Get<T>(Transform parent) {
    // Throws if no child carries T's name.
    return parent.Cast<Transform>().First(c => c.name == typeof(T).Name).GetComponent<T>();
  }

  /// <summary>
  /// A prefab has no parent, so it stays off the scene roots.
  /// </summary>
  static GameObject Prefab(string name, params Type[] components) {
    var go = Engine.NewPrefab(name);
    foreach (var type in components) go.AddComponent(type);
    Engine.FillFields(go);
    return go;
  }

  static GameObject Add(Transform parent, string name, params Type[] components) {
    // Under a prefab, children become prefabs too; a null parent gives a plain object.
    var go = parent != null && IsPrefab(parent) ? Engine.NewPrefab(name) : new GameObject(name);
    // false keeps the local position as set, rather than the world position.
    if (parent != null) go.transform.SetParent(parent, false);
    foreach (var type in components) go.AddComponent(type);
    return go;
  }

  static bool IsPrefab(Transform t) {
    // An object belongs to a prefab when its top ancestor is not among Engine.Roots.
    return !Engine.Roots.Contains(t.root.gameObject);
  }

  static void Set(object target, string field, object value) {
    // Looks up both public and non-public instance fields; a wrong name gives null, and the call
    // throws.
    target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
  }
}
