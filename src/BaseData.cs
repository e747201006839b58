using System;
using UniRx;
using UnityEngine;

/// <summary>
/// The saved data every scene shares: identity, settings, sessions, reviews and ads. The
/// constructor gives a new player's values; PlayerData adds the game's progress.
/// </summary>
public class BaseData
{
	public enum ReviewStates { Pending, Reviewed, NeedsImprovement }

	public string playerId = Guid.NewGuid().ToString();
	/// <summary>0 for a save made before data versions; SaveLoad stamps GameSettings.DATA_VERSION.</summary>
	public long dataVersion;
	/// <summary>Names the device that saved, so the cloud save can tell whether another one saved last.</summary>
	public string originatorId = Guid.NewGuid().ToString();
	public string DeviceName = SystemInfo.deviceModel;
	/// <summary>Null until the player picks a language.</summary>
	public string Language;
	public ReactiveProperty<bool> SoundsOn = new ReactiveProperty<bool>(true);
	public ReactiveProperty<bool> MusicOn = new ReactiveProperty<bool>(true);

	public ReactiveProperty<int> SessionNumber = new ReactiveProperty<int>(0);
	public ReactiveProperty<ReviewStates> ReviewState = new ReactiveProperty<ReviewStates>(ReviewStates.Pending);
	public string LastVersionReviewed = string.Empty;
	public ReactiveProperty<bool> HasReviewed = new ReactiveProperty<bool>(false);

	// Times are UTC ticks from TimeService.
	public long LastSaved;
	public string LastSavedBy = string.Empty;
	public ReactiveProperty<long> LastSessionStart = new ReactiveProperty<long>(0);
	/// <summary>Play time of every session before the current one, in ticks.</summary>
	public ReactiveProperty<long> SumOfPreviousSessionTimes = new ReactiveProperty<long>(0);
	public long InstallTime;
	public ReactiveProperty<int> DaysRetained = new ReactiveProperty<int>(0);

	public ReactiveCollection<AdHistory> AdsWatched = new ReactiveCollection<AdHistory>();
	public int AdsInSession;
	public int AdsInLifetime;

	public ReactiveProperty<bool> NotificationDecision = new ReactiveProperty<bool>(false);
	/// <summary>Not saved: raised while a cloud save conflicts with this one.</summary>
	public ReactiveProperty<bool> CloudSyncConflict = new ReactiveProperty<bool>(false);
	public ReactiveProperty<string> FBId = new ReactiveProperty<string>(string.Empty);
	public ReactiveProperty<int> PurchasesMade = new ReactiveProperty<int>(0);
	/// <summary>Not saved: this originator's last upload time, read from the cloud envelope.</summary>
	public long OriginatorLastSaveCloud;
	/// <summary>0 for a save made before file versions; SaveLoad stamps GameSettings.SAVE_FILE_VERSION.</summary>
	public long SaveFileVersion;
	public bool TuneIsOldUser;

	public BaseData(long nowUtcTicks)
	{
		InstallTime = nowUtcTicks;
		LastSaved = nowUtcTicks;
		LastSessionStart.Value = nowUtcTicks;
	}
}
