/*
 * Saves player progress locally and to the cloud around app lifecycle events, and pulls cloud
 * progress. Initialize saves locally and then attempts a cloud save whenever the app pauses, runs
 * a cloud sync on every resume, and runs one sync at once. The Android quit path saves the same
 * way before quitting. Subscriptions live as long as the Root object.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;


public class MainSaver : IInitializable
{
    [Inject] private SaveLoad saveLoad;
    [Inject] private PlayerData player;
    [Inject] private GameService game;
    [Inject] private CloudSaveManager cloudSaveManager;
    [Inject] private ConnectivityService connection;
    [Inject("Root")] private GameObject root;

    public void Initialize()
    {
        Observable.EveryApplicationPause().Where(p => p).Subscribe(_ =>
        {
            saveLoad.Save(player, "app_pause");
            TryCloudSave();
        }).AddTo(root);

        Observable.EveryApplicationPause().Where(p => !p).Subscribe(_ =>
        {
            TryCloudSync();
        }).AddTo(root);

        TryCloudSync();
    }

    public void QuitApplicationFromAndroidQuitMenu()
    {
        saveLoad.Save(player, "app_quit");
        TryCloudSave();
        Application.Quit();
    }
    
    // Cloud related

    private void TryCloudSave()
    {
        // A cloud save runs only when the connectivity service reports internet; any error is
        // logged and swallowed.
        if (connection.InternetConnectionAvailable.Value)
            cloudSaveManager.SaveToCloud(player, false).CatchIgnore((Exception e) => Debug.Log("Can't save to cloud")).Subscribe().AddTo(root);
    }

    /// <summary>
    /// A sync needs network reachability, a Facebook login and a non-null player. Syncing from the
    /// cloud or a save error sets reloadScene and reloads the Main scene; a local conflict is
    /// flagged on the player with a forced notify; WONT_UPDATE changes nothing. Sync errors are
    /// logged and swallowed.
    /// </summary>
    private void TryCloudSync()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable &&
            Facebook.Unity.FB.IsLoggedIn && player != null)
        {
            var levels = PlayerXPParser.parseLevels();
            int xplevel = PlayerData.GetXpLevel(player, levels);

            cloudSaveManager.AutoCloudSync(player, levels, () =>
            {
            }).CatchIgnore((Exception e) => Debug.Log("Could not perform cloud autosync: " + e.Message))
                .Subscribe((autoSyncResult) =>
                {
                    switch (autoSyncResult)
                    {
                        case AutoSyncResult.AUTOSYNCED_FROM_CLOUD:
                            cloudSaveManager.reloadScene.Value = true;
                            SceneManager.LoadScene("Main");
                            break;
                        case AutoSyncResult.LOCAL_PROGRESS_CONFLICT:
                            game.Player.CloudSyncConflict.SetValueAndForceNotify(true);
                            break;
                        case AutoSyncResult.SAVE_ERROR:
                            cloudSaveManager.reloadScene.Value = true;
                            SceneManager.LoadScene("Main");
                            break;
                        case AutoSyncResult.WONT_UPDATE:
                            break;
                    }
                }).AddTo(root);
        }
    }
}
