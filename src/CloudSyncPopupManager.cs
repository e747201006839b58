/*
 * Runs the cloud-save conflict popup. When the player's conflict flag turns true, it records the
 * open menu and opens the popup. When the popup is enabled with a Facebook login, it tries a plain
 * cloud upload; on a 409 reply it fetches the cloud save and shows both saves side by side.
 * Choosing local force-saves the current player to the cloud, while choosing cloud replaces local
 * data with the fetched save, uploads it and reloads the Main scene. Both confirm handlers read
 * CloudGame, which only the 409 branch of SetupSyncDialog assigns.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

public class CloudSyncPopupManager : MonoBehaviour
{
    [Inject]
    private GameService game;
    [Inject]
    private CloudSaveManager cloudSaveManager;
    [Inject]
    private SaveLoad saveLoad;
    [Inject]
    private UIState uiState;
    [Inject]
    private FacebookService facebookService;
    [Inject]
    private LocalizationService localization;
    [Inject]
    private TimeService timeService;

    public HudManager hud;
    public GameObject LoadingPopup;
    public GameObject ReadyToSync;
    public GameObject ConfirmSelectionLocal;
    public GameObject ConfirmSelectionCloud;
    public GameObject SuccessfullySynced;
    public GameObject SyncFailed;

    public PlayerData CloudGame;
    public Text LocalXp;
    public Text LocalTime;
    public Text CloudXp;
    public Text CloudTime;

    private List<PlayerXpLevel> xpLevels;
    /// <summary>
    /// Menu that was open when the conflict arrived; None means there is nothing to restore after a
    /// local choice.
    /// </summary>
    private Menu PreviousMenu = Menu.None;

    [PostInject]
    public void Init()
    {
        xpLevels = PlayerXPParser.parseLevels();
        game.Player.CloudSyncConflict.Where(c => c).Subscribe(_ =>
        {
            PreviousMenu = uiState.MenuOpen.Value;
            hud.OpenMenu("CloudSyncPopup");
        }).AddTo(this);
        // Shows the loading panel while a requested scene reload is pending.
        cloudSaveManager.reloadScene.Where(r => r).Subscribe(_ => LoadingPopup.SetActive(true)).AddTo(this);
    }

    void OnEnable()
    {
        // Hides every panel so nothing from an earlier opening stays visible before the new state
        // is chosen.
        ClosePanels();

        if (facebookService.IsLoggedToFacebook.Value)
            SetupSyncDialog();
    }

    private void OnDisable()
    {
        // Resetting to false lets a later conflict change the value from false to true again, so
        // the Init subscription fires for it.
        game.Player.CloudSyncConflict.Value = false;
    }


    public void ConfirmLocalProgress()
    {
        LoadingPopup.SetActive(true);
        // Writes the local copy first, so it is stored even if the upload below fails.
        saveLoad.Save(game.Player, "select_local_progress");

        // Passes true here, unlike the false in SetupSyncDialog, where the server's 409 reply is
        // what reveals the conflict.
        cloudSaveManager
            .SaveToCloud(game.Player, true)
            .CatchIgnore((Exception e) =>
            {
                ClosePanels();
                SyncFailed.SetActive(true);
            })
            .Subscribe(_ =>
            {
                ClosePanels();
                SuccessfullySynced.SetActive(true);
                bool localMatchesCloud = CloudGame.DeviceName == game.Player.DeviceName;
                cloudSaveManager.SyncConflictResolved(SyncSource.LOCAL, PlayerData.GetXpLevel(game.Player, xpLevels), PlayerData.GetXpLevel(CloudGame, xpLevels), localMatchesCloud, false);

                // Restores the menu recorded in Init, then clears it so a later success does not
                // restore it twice.
                if (PreviousMenu != Menu.None)
                {
                    uiState.CloseMenus("Opened_" + PreviousMenu.ToString());
                    uiState.MenuOpen.Value = PreviousMenu;
                }

                PreviousMenu = Menu.None;
            }).AddTo(this);
    }

    public void ConfirmCloudProgress()
    {
        LoadingPopup.SetActive(true);

        cloudSaveManager
            .GetCloudSavedGame(game.Player, PlayerData.CloudSaveOffsetAdjuster)
            .CatchIgnore((SaveFileVersionException dve) => cloudSaveManager.ShowForceUpdateDialog())
            .CatchIgnore((Exception e) =>
            {
                ClosePanels();
                SyncFailed.SetActive(true);
            })
            .Subscribe(g =>
            {
                // Compared before FillInLocalBaseData builds the merged save from the player and
                // the fetched data.
                bool localMatchesCloud = g.DeviceName == game.Player.DeviceName;
                BaseData newSavedGame = cloudSaveManager.FillInLocalBaseData(game.Player, g);
                saveLoad.SaveWithPreadjustedTime(newSavedGame, "select_cloud_progress");
                // The player gets a fresh originatorId after the cloud data has been saved
                // locally.
                game.Player.originatorId = Guid.NewGuid().ToString();

                cloudSaveManager
                    .SaveToCloud(newSavedGame, true)
                    .CatchIgnore((Exception e) =>
                    {
                        ClosePanels();
                        SyncFailed.SetActive(true);
                    })
                    .Do(_ => cloudSaveManager.SyncConflictResolved(SyncSource.CLOUD, PlayerData.GetXpLevel(game.Player, xpLevels), PlayerData.GetXpLevel(CloudGame, xpLevels), localMatchesCloud, false))
                    .Subscribe(_ =>
                    {
                        // Marks resources as unsynced and flags the reload, which shows the
                        // loading panel, before the Main scene is loaded with the cloud data.
                        FacebookService.ResourcesUnsynced = true;
                        cloudSaveManager.reloadScene.Value = true;
                        SceneManager.LoadScene("Main");
                    }).AddTo(this);


            }).AddTo(this);
    }

    private void SetupSyncDialog()
    {
        LoadingPopup.SetActive(true);
        cloudSaveManager.SaveToCloud(game.Player, false)
            .CatchIgnore((WWWErrorException e) =>
            {
                // Only an error whose response text starts with "409" is treated as a conflict;
                // any other web error shows the failure panel.
                if (e.WWW != null && e.WWW.text.StartsWith("409"))
                {
                    cloudSaveManager
                        .GetCloudSavedGame(game.Player, PlayerData.CloudSaveOffsetAdjuster)
                        .CatchIgnore((SaveFileVersionException dve) => cloudSaveManager.ShowForceUpdateDialog())
                        .CatchIgnore((Exception e2) =>
                        {
                            ClosePanels();
                            SyncFailed.SetActive(true);
                        })
                        .Subscribe(cloudSave =>
                        {
                            // The as cast gives null if the fetched save is not a PlayerData.
                            CloudGame = cloudSave as PlayerData;
                            PopulateSaveGameTexts(game.Player, LocalXp, LocalTime, true);
                            PopulateSaveGameTexts(CloudGame, CloudXp, CloudTime, false);

                            ClosePanels();
                            ReadyToSync.SetActive(true);
                        }).AddTo(this);
                }
                else
                {
                    ClosePanels();
                    SyncFailed.SetActive(true);
                }
            })
            .CatchIgnore((Exception e) =>
            {
                ClosePanels();
                SyncFailed.SetActive(true);
            })
            .Subscribe(_ =>
            {
                ClosePanels();
                SuccessfullySynced.SetActive(true);
            }).AddTo(this);
    }


    public void OnClose()
    {
        hud.CloseMenus("CloudSyncDone");
    }

    private void ClosePanels()
    {
        LoadingPopup.SetActive(false);
        ReadyToSync.SetActive(false);
        ConfirmSelectionLocal.SetActive(false);
        ConfirmSelectionCloud.SetActive(false);
        SuccessfullySynced.SetActive(false);
        SyncFailed.SetActive(false);
    }

    private void PopulateSaveGameTexts(PlayerData player, Text xpText, Text timePlayedText, bool local)
    {
        int playerLevel = PlayerData.GetXpLevel(player, xpLevels);
        // D2 pads single-digit levels, so level 7 shows as "07".
        xpText.text = localization.Text("sync.Popup.Ready.Level", playerLevel.ToString("D2"));
        // The local save counts up to now, while the cloud save counts up to its LastSaved time.
        long nowTicks = local ? timeService.NowTicks() : player.LastSaved;
        long gamePlayTimeTics = nowTicks - player.LastSessionStart.Value;
        TimeSpan gamePlayTime = TimeSpan.FromTicks(player.SumOfPreviousSessionTimes.Value + gamePlayTimeTics);
        // Whole days are folded into hours, so 26.5 hours shows as "26h 30m", not "2h 30m".
        timePlayedText.text = (gamePlayTime.Days * 24 + gamePlayTime.Hours) + "h " + gamePlayTime.Minutes + "m";
    }
}
