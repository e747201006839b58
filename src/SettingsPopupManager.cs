using UnityEngine;
using Zenject;
using UniRx;
using UnityEngine.UI;
using System;
using Big;

public class SettingsPopupManager : MonoBehaviour {

    [Inject] private AchievementService achis;
    [Inject] private GameService game;
    [Inject] private FacebookService facebook;
    [Inject] private IAPService iaps;
    [Inject] private LocalizationService loc;

    public Toggle SoundToggle;
    public Toggle MusicToggle;
    public Text AchievementButtonText;
    public Text PlayerIdText;
    public Text VersionText;

    public GameObject iOSAchiButton;
    public GameObject RestorePurchasesButton;
    public GameObject GoogleAchiButton;
    public GameObject FacebookLogOutButton;
    public GameObject CloudSyncButton;
    public GameObject CloudSyncButtonOffline;
    public GameObject TutorialCloudSyncButton;
    public GameObject TutorialCloudSyncButtonOffline;

    [PostInject]
    private void Init() {
        PlayerIdText.text = "id: " +  game.Player.playerId;
        VersionText.text = loc.Text("SettingsPopup.content.versionNumber",Application.version);

#if UNITY_EDITOR || UNITY_ANDROID
        iOSAchiButton.SetActive(false);
        GoogleAchiButton.SetActive(true);
        RestorePurchasesButton.SetActive(false);
#elif UNITY_IOS
        iOSAchiButton.SetActive(true);
        GoogleAchiButton.SetActive(false);
        RestorePurchasesButton.SetActive(true);
#endif

        // Observables for refreshing the status
        game.Player.SoundsOn.Where(isOn => isOn == SoundToggle.isOn).Subscribe(isOn => SoundToggle.isOn = !isOn).AddTo(this);
        game.Player.MusicOn.Where(isOn => isOn == MusicToggle.isOn).Subscribe(isOn => MusicToggle.isOn = !isOn).AddTo(this);

        facebook.IsLoggedToFacebook.Subscribe(logged => {
            FacebookLogOutButton.SetActive(logged);
            ToggleCloudSyncButtons(logged);
        }).AddTo(this);
    }

    public void ToggleCloudSyncButtons(bool loggedToFacebook) {
        if(loggedToFacebook) {
            CloudSyncButton.SetActive(true);
            CloudSyncButtonOffline.SetActive(false);
            TutorialCloudSyncButton.SetActive(false);
            TutorialCloudSyncButtonOffline.SetActive(false);
        }
        else {
            CloudSyncButton.SetActive(false);
            CloudSyncButtonOffline.SetActive(true);
            TutorialCloudSyncButton.SetActive(false);
            TutorialCloudSyncButtonOffline.SetActive(true);
        }
    }

    public void ShowAchievementUI() {
            achis.ShowAchievementsUI();
    }

    public void ToggleSounds() {
        game.Player.SoundsOn.Value = !SoundToggle.isOn;
    }

    public void ToggleMusic() {
        game.Player.MusicOn.Value = !MusicToggle.isOn;
    }

    public void FacebookLogOut() {
        facebook.Logout();
    }

    public void RestorePurchases() {
        iaps.RestorePurchases();
    }

    public void CloudSync() {
        game.Player.CloudSyncConflict.Value = true;
    }

}
