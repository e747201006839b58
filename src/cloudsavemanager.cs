/*
 * Syncs a player's save with a cloud service whose URL carries the Facebook app id, user id and
 * platform. AutoCloudSync fetches the cloud save, rejects versions newer than the game supports
 * and hands the result to MaybeSelectCloudProgress. Adopting cloud data copies device-specific
 * fields into it, saves it locally, pushes it back with forceSave and publishes a cloudSyncEvents
 * entry. Uploads wrap the save in an envelope with originator id, device ticks and version. On
 * load, server timing fields shift the timestamps toward the local clock. Init must run before
 * cloudSyncEvents is used.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Facebook.Unity;
using TheNextFlow.UnityPlugins;
using UniRx;
using UnityEngine;
using Zenject;

public class CloudSaveManager
{
    /// <summary>
    /// Called last in CloudJSONToBaseData with the computed offset, so callers can adjust further
    /// fields.
    /// </summary>
    public delegate BaseData TimeOffsetAdjuster(long offset, BaseData baseData);

    public const int CLOUD_TIMEOUT_S = 15;
    public const string PLATFORM = "android";

    [Inject]
    private SaveLoad saveLoad;

    [Inject]
    private LocalizationService loc;

    [Inject]
    private TimeService timeService;

    [Inject]
    private GameSettings settings;

    public ReactiveProperty<bool> reloadScene = new ReactiveProperty<bool>(false);

    /// <summary>
    /// Created in Init, so it stays null until injection finishes.
    /// </summary>
    public Subject<SyncConflictResolved> cloudSyncEvents;

    [PostInject]
    private void Init()
    {
        cloudSyncEvents = new Subject<SyncConflictResolved>();
    }

    public IObservable<AutoSyncResult> AutoCloudSync(PlayerData localGame, List<PlayerXpLevel> xpLevels, Action versionConflictCallback)
    {
        int localPlayerXp = PlayerData.GetXpLevel(localGame, xpLevels);

        // This 10 s timeout covers the whole fetch, so it fires before the 15 s per-request
        // timeout.
        return GetCloudSavedGame(localGame, PlayerData.CloudSaveOffsetAdjuster)
            .Timeout(TimeSpan.FromSeconds(10))
            .CatchIgnore((SaveFileVersionException sfve) =>
            {
                ShowForceUpdateDialog();
                versionConflictCallback();
            })
            .SelectMany((BaseData cloudGame) => MaybeSelectCloudProgress(localGame, cloudGame, localPlayerXp, PlayerData.GetXpLevel(cloudGame as PlayerData, xpLevels)));
    }

    public IObservable<AutoSyncResult> MaybeSelectCloudProgress(BaseData localGame, BaseData cloudGame, int localPlayerXpLevel, int cloudPlayerXpLevel)
    {
        // Compares only device names, and the value is used just for the published event.
        bool localMatchesCloud = cloudGame.DeviceName == localGame.DeviceName;
        // Equal originator ids mean this install wrote the cloud save last, so local progress is
        // kept.
        var cloudSavedLater = cloudGame.originatorId != localGame.originatorId;
        if (!cloudSavedLater)
        {
            // cloud data didn't change me
            Debug.Log("Will not autosync from cloud, continuing with local progress");
            return Observable.Return(AutoSyncResult.WONT_UPDATE);
        }

        // A conflict means local data was saved more than 10 s after this originator's last cloud
        // save recorded in the envelope.
        var cloudHasConflict = HasLocalProgress(localGame, cloudGame);
        if (cloudHasConflict)
        {
            Debug.Log("Cloud autosync local progress conflict");
            return Observable.Return(AutoSyncResult.LOCAL_PROGRESS_CONFLICT);
        }

        // FillInLocalBaseData changes cloudGame itself and returns it.
        var saveFile = FillInLocalBaseData(localGame, cloudGame) as PlayerData;
        saveLoad.SaveWithPreadjustedTime(saveFile, "select_cloud_progress_auto_init");

        // SaveToCloud emits PreconditionFailed without posting when there is no access token. That
        // value still passes through Do and maps to AUTOSYNCED_FROM_CLOUD.
        return SaveToCloud(saveFile, true)
            .Do(a => SyncConflictResolved(SyncSource.CLOUD, localPlayerXpLevel, cloudPlayerXpLevel, localMatchesCloud, false))
            .Select(save => AutoSyncResult.AUTOSYNCED_FROM_CLOUD)
            .Catch((Exception e) => Observable.Return(AutoSyncResult.SAVE_ERROR));
    }

    public IObservable<HttpStatusCode> SaveToCloud(BaseData player, bool forceSave = false)
    {
        if (AccessToken.CurrentAccessToken == null)
        {
            Debug.Log("Can't save to cloud, not logged on to facebook");
            return Observable.Return(HttpStatusCode.PreconditionFailed);
        }

        var saveSuffix = forceSave ? "&forceSave=true" : string.Empty;
        // LastSaved is stamped before serialization, so the uploaded body carries the upload time.
        player.LastSaved = timeService.NowTicks();

        var json = BaseDataToCloudJSON(player);
        // The URL already has a query string, so the suffix starts with '&'.
        var url = GetSavedGameURL() + saveSuffix;
        var headers = new Dictionary<string, string>();

        headers["Content-Type"] = "application/json";

        return ObservableWWW.PostWWW(url, Encoding.UTF8.GetBytes(json.ToString()), headers)
            .Timeout(TimeSpan.FromSeconds(CLOUD_TIMEOUT_S))
            .Select(www =>
            {
                Debug.Log("Saved to cloud for player " + player.LastSaved);
                return HttpStatusCode.OK;
            });
    }

    public JSONObject BaseDataToCloudJSON(BaseData baseData)
    {
        var jsonRoot = saveLoad.BaseDataToJSON(baseData);

        var jsonEnvelope = new JSONObject(JSONObject.Type.OBJECT);

        jsonEnvelope.AddField("Body", jsonRoot);
        // OriginatorId, SaveDeviceTicks and SaveFileVersion sit beside Body in the envelope.
        jsonEnvelope.AddField("OriginatorId", baseData.originatorId);
        jsonEnvelope.AddField("SaveDeviceTicks", timeService.NowTicks());
        jsonEnvelope.AddField("SaveFileVersion", baseData.SaveFileVersion);

        return jsonEnvelope;
    }

    public BaseData FillInLocalBaseData(BaseData localData, BaseData cloudData)
    {
        // Keeps this install's identity and notification choice instead of the other device's.
        cloudData.originatorId = localData.originatorId;
        cloudData.DeviceName = localData.DeviceName;
        cloudData.NotificationDecision = localData.NotificationDecision;

        return cloudData;
    }

    public IObservable<BaseData> GetCloudSavedGame(BaseData localData, TimeOffsetAdjuster adjuster)
    {
        if (AccessToken.CurrentAccessToken == null)
        {
            Debug.Log("Can't load from cloud, not logged on to facebook");
            return Observable.Empty<BaseData>();
        }

        var startTime = Time.time;

        var url = GetSavedGameURL();

        return ObservableWWW.GetWWW(url)
            .Timeout(TimeSpan.FromSeconds(CLOUD_TIMEOUT_S))
            .Select(www =>
                {
                    JSONObject jsonEnvelope = JSONObject.Create(www.text);
                    // The version is read from inside Body, not from the envelope's top-level
                    // SaveFileVersion field.
                    var saveFileVersion = SaveFileVersionFromJSON(JSONExtracting.asJSONObject(jsonEnvelope, "Body", JSONObject.Type.OBJECT));
                    Debug.Log("LOADED GAME WITH VERSION:" + saveFileVersion);
                    // Throwing inside Select turns the stream into a SaveFileVersionException
                    // error, which AutoCloudSync catches.
                    if (saveFileVersion > GameSettings.SAVE_FILE_VERSION)
                        throw new SaveFileVersionException("Received too new version: " + saveFileVersion + ", only support up to " + GameSettings.SAVE_FILE_VERSION);

                    var returnData = CloudJSONToBaseData(jsonEnvelope, localData, adjuster);
                    Debug.Log("Loaded cloud save in " + (Time.time - startTime));
                    return returnData;
                });
    }

    public long SaveFileVersionFromJSON(JSONObject BaseDataJSON)
    {
        return JSONExtracting.asLong(BaseDataJSON, "SaveFileVersion", () =>
        {
            // when version not found, it is from a time before there was a version. It will
            // be considered too old
            return 0L;
        });
    }

    public BaseData CloudJSONToBaseData(JSONObject envelope, BaseData localData, TimeOffsetAdjuster offsetAdjuster)
    {
        // Reads the key "OriginatorDeviceTicks-" plus this install's id. If it is missing, 0 is
        // used, so HasLocalProgress compares LastSaved against 0.
        var originatorLastSave = JSONExtracting.asLong(envelope, "OriginatorDeviceTicks-" + localData.originatorId, () =>
        {
            return 0L;
        });

        var baseData = saveLoad.JSONToBaseData(JSONExtracting.asJSONObject(envelope, "Body", JSONObject.Type.OBJECT));

        baseData.OriginatorLastSaveCloud = originatorLastSave;

        var now = timeService.NowTicks();

        // A missing server timestamp defaults to now, which makes clientLag 0.
        var serverTimestamp = JSONExtracting.asLong(envelope, "ServerTimestamp", () =>
        {
            return now;
        });

        var saveDeviceOffset = JSONExtracting.asLong(envelope, "SaveDeviceOffset", () =>
        {
            return 0L;
        });

        // Example: now 1000 and server 900 give lag 100, and SaveDeviceOffset 300 gives trueOffset
        // 200, so LastSaved 5000 becomes 4800. Values not above trueOffset are left unchanged.
        var clientLag = now - serverTimestamp;
        var trueOffset = saveDeviceOffset - clientLag;

        if (baseData.LastSaved > trueOffset)
            baseData.LastSaved -= trueOffset;

        if (baseData.LastSessionStart.Value > trueOffset)
            baseData.LastSessionStart.Value -= trueOffset;

        if (baseData.InstallTime > trueOffset)
            baseData.InstallTime -= trueOffset;

        // Ad watch times get the same shift, so they stay on the same clock as the other
        // timestamps.
        foreach (AdHistory adHistory in baseData.AdsWatched)
        {
            if (adHistory.time > trueOffset)
                adHistory.time -= trueOffset;
        }

        return offsetAdjuster(trueOffset, baseData);
    }

    public void SyncConflictResolved(SyncSource loadedFrom, int localLevel, int cloudLevel, bool localMatchesCloud, bool justConnected = false)
    {
        cloudSyncEvents.OnNext(new SyncConflictResolved(loadedFrom, localLevel, cloudLevel, localMatchesCloud, justConnected));
    }

    private string GetSavedGameURL()
    {
        var url = new StringBuilder();
        url.Append(settings.CloudSyncUrl);
        url.Append("saved-game/");
        url.Append(settings.FacebookAppId);
        url.Append("/");
        // This dereferences CurrentAccessToken, so callers check it for null first.
        url.Append(AccessToken.CurrentAccessToken.UserId);
        url.Append("/");
        url.Append(PLATFORM);
        url.Append("?access_token=");
        url.Append(AccessToken.CurrentAccessToken.TokenString);
        url.Append("&t=");
        // The current ticks make every request URL different.
        url.Append(timeService.NowTicks().ToString());

        return url.ToString();
    }

    public bool HasLocalProgress(BaseData local, BaseData cloud)
    {
        // TicksPerSecond * 10 is 100,000,000 ticks.
        return local.LastSaved - cloud.OriginatorLastSaveCloud > TimeSpan.TicksPerSecond * 10;
    }

    public void ShowForceUpdateDialog()
    {
        // The single button opens AndroidUpdateUrl.
        MobileNativePopups.OpenAlertDialog(
            loc.Text("ForceUpdate.Title"),
            loc.Text("ForceUpdate.Body"),
            loc.Text("ForceUpdate.Button"),
            () =>
            {
                Debug.Log("Update button was pressed. Sending player to " + settings.AndroidUpdateUrl);
                Application.OpenURL(settings.AndroidUpdateUrl);
            }
        );
    }
}
