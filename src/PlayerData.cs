/*
 * Holds the player's saved state: current and lifetime currencies, counters, tutorial progress,
 * lot and building lists, gift timestamps and social players, mostly as reactive properties that
 * other services change and observe. Two static helpers work on a loaded instance: one moves
 * stored tick timestamps by a cloud-save offset, the other turns experience into a level.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Big;
using UniRx;
using Zenject;

public class PlayerData : BaseData {
	public ReactiveProperty<BigDouble> Money = new ReactiveProperty<BigDouble>(0);
	public LongReactiveProperty Gems = new LongReactiveProperty(0);

	public ReactiveProperty<BigDouble> Love = new ReactiveProperty<BigDouble>(0);

	/// <summary>
	/// Lifetime totals only grow as GameService adds funds; spending lowers just the current
	/// values.
	/// </summary>
	public ReactiveProperty<BigDouble> LifetimeMoney = new ReactiveProperty<BigDouble>(0);
	public LongReactiveProperty LifetimeGems = new LongReactiveProperty(0);
	public ReactiveProperty<BigDouble> LifetimeLove = new ReactiveProperty<BigDouble>(0);
	public IntReactiveProperty LifetimeSuitcasesFound = new IntReactiveProperty(0);

	public IntReactiveProperty LifetimeSuitcases = new IntReactiveProperty(0);
	public IntReactiveProperty LifetimeInvestments = new IntReactiveProperty(0);
	public IntReactiveProperty LifetimePowers = new IntReactiveProperty(0);
	public IntReactiveProperty LifetimeTaxbreaks = new IntReactiveProperty(0);
	public IntReactiveProperty LifetimeCarnivals = new IntReactiveProperty(0);
	public IntReactiveProperty LifetimeConstructed = new IntReactiveProperty(0);

	public ReactiveProperty<int> TutorialStep = new IntReactiveProperty(0);
	/// <summary>
	/// Raised by GameService.AddXP and turned into a level by GetXpLevel.
	/// </summary>
	public ReactiveProperty<float> Experience = new ReactiveProperty<float>(0f);
	public bool AchievementServicePermissionState;

	public List<LotState> CityState = new List<LotState>();
	public List<BuildingState> BuildingStates = new List<BuildingState>();

	public LongReactiveProperty FriendsInvited = new LongReactiveProperty();

	public ReactiveCollection<string> UnlockedAchievementIDs = new ReactiveCollection<string>();
	public string AchievementPermissionAskedVersion = "none";

	public int LifeTimeGiftsSent;
	public int LifeTimeGiftsOpened;
	public long GiftsPopUpTimeStamp;
	public IntReactiveProperty CoinUpgrades = new IntReactiveProperty();
	public IntReactiveProperty LoveUpgrades = new IntReactiveProperty();
	public IntReactiveProperty BuildingsErected = new IntReactiveProperty();
	public Dictionary<string, FBPlayer> FBPlayers;

	/// <summary>
	/// Seconds of taxbreak left; TaxbreakRunner counts it down, and any value above 0 means the
	/// event is on.
	/// </summary>
	public FloatReactiveProperty TaxbreakTimer = new FloatReactiveProperty(0f);
	/// <summary>
	/// Starts at 1 so it leaves TaxbreakBonusX unchanged until raised.
	/// </summary>
	public FloatReactiveProperty DurableTaxbreakMultiplier = new FloatReactiveProperty(1f);
	public IntReactiveProperty UnopenedSuitcases = new IntReactiveProperty(0);
	/// <summary>
	/// Starts at 1 rather than 0.
	/// </summary>
	public BigDoubleReactiveProperty SuitcasePrice = new BigDoubleReactiveProperty(1);
	public IntReactiveProperty CityGlobalMultiplier = new IntReactiveProperty(1);
	public List<string> DevGiftsOpened = new List<string>();

	public ReactiveProperty<int> ZaltatiaInfoSeen = new ReactiveProperty<int>(-1); // we have to increment it by one, becuase -1 mean never seen, 0 means taxbreak seen, 1 means Replace seen....

	/// <summary>
	/// The tick value is passed unchanged to BaseData.
	/// </summary>
	public PlayerData(long nowUtcTicks) : base (nowUtcTicks) {

	}

	/// <summary>
	/// Shifts stored tick timestamps back by offset. Values not greater than offset are left as is,
	/// so none turns zero or negative: offset 100 turns 150 into 50 but leaves 80 at 80. A lot's
	/// Started of 0 or less is left as is for a negative offset too.
	/// </summary>
	public static BaseData CloudSaveOffsetAdjuster(long offset, BaseData baseData) {
		// Throws InvalidCastException when given BaseData that isn't PlayerData.
		PlayerData playerData = (PlayerData)baseData;

		if (playerData.GiftsPopUpTimeStamp > offset) {
			playerData.GiftsPopUpTimeStamp -= offset;
		}

		foreach (LotState state in playerData.CityState) {
			if (state.Started.Value > 0 && state.Started.Value > offset) {
				state.Started.Value -= offset;
			}
		}

		// FBPlayers has no initializer, so it must be assigned before this runs or the loop
		// throws.
		foreach (FBPlayer player in playerData.FBPlayers.Values) {
			if (player.GiftTimeStamp > offset) {
				player.GiftTimeStamp -= offset;
			}
		}

		return playerData;
	}

	public static int GetXpLevel(PlayerData player, List<PlayerXpLevel> xpLevels) {
		var xp = player.Experience.Value;
		// Counts leading entries whose level is at most xp and stops at the first larger one, so
		// the list must be in ascending order: thresholds 0, 100, 250 with 120 xp give 2, and an
		// empty list gives 0.
		return xpLevels.TakeWhile(xpl => xpl.level <= xp).ToArray().Length;	
	}
}
