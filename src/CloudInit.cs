/*
 * At startup, initializes the Facebook SDK and, once that finishes, tries an automatic cloud sync.
 * The sync runs only when the network is reachable, the user is logged in to Facebook and the
 * injected data is PlayerData. Otherwise the init phase completes at once. Android JNI debug
 * output is switched off both before and after SDK init.
 */
using System.Linq;
using UniRx;
using UnityEngine; 
using Zenject;

public class CloudInit : IInitializable
{
    [Inject]
    private BaseData baseData;

    [Inject]
    private SaveLoad saveLoad;

    [Inject]
    private CloudSaveManager cloudSaveManager;

    [Inject("Root")]
    private GameObject root;

    /// <summary>
    /// Receives the value 70 and then completes when the init phase resolves.
    /// </summary>
    public Subject<float> cloudSyncResolved = new Subject<float>();

    public void Initialize()
    {
        disableAndroidDebug ();
		Facebook.Unity.FB.Init(OnInitComplete);
    }

    private void OnInitComplete()
    {
        disableAndroidDebug ();
        TryCloudSync ();
    }

    private void CompleteInitPhase()
    {
        cloudSyncResolved.OnNext(70);
        cloudSyncResolved.OnCompleted();
    }

    private void disableAndroidDebug()
    {
        AndroidJNIHelper.debug = false;
    }

    private void TryCloudSync()
    {
        var localGame = baseData as PlayerData;
        // no network, no cloudsync
        if (Application.internetReachability != NetworkReachability.NotReachable &&
            Facebook.Unity.FB.IsLoggedIn &&
            localGame != null)
        {
            var xpLevels = PlayerXPParser.parseLevels();
            var xpLevel = PlayerData.GetXpLevel(localGame, xpLevels);

            // The empty callback means a version conflict only shows the update dialog. Other
            // errors reach CatchIgnore, which still ends the init phase.
            cloudSaveManager.AutoCloudSync(localGame, xpLevels, () => { })
                .CatchIgnore((System.Exception e) => CompleteInitPhase())
                .Subscribe(autoSyncResult =>
                {
                    if (autoSyncResult == AutoSyncResult.AUTOSYNCED_FROM_CLOUD)
                    {
                        Debug.Log("Autosynced from cloud in initialize");
                    }
                    // Runs for every sync result, not only a load from the cloud.
                    CompleteInitPhase();
                })
                .AddTo(root);
        }
        else
            CompleteInitPhase();
    }
}
