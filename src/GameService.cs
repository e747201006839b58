/*
 * Wires up the game's economy and currencies once injection finishes: Init builds one
 * LotEconomyRunner per building spot, pairs each saved lot with its runner, counts lots that
 * become active and sums all runners' earnings into TotalEarningsPerSecond. The rest of the game
 * credits and spends gold, love and gems through this class, and each gem change is also published
 * on GemTransactions. Two static helpers return random numbers under locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UnityEngine;
using Zenject;
using UniRx;
using UnityEngine.SceneManagement;

public class GameService : IInitializable {

	[Inject] public GameSettings settings;

	[Inject] public PlayerData Player;
	[Inject] Economies economies;

	[Inject] DiContainer Container;

	[Inject("Root")]
	public GameObject root;

	[Inject] LocalizationService localization;
	[Inject] public UIState UI;

	/// <summary>
	/// Keyed by spot id, so ToDictionary throws if two building spots share an id.
	/// </summary>
	public Dictionary<int, LotEconomyRunner> EconomyRunners;
	public Dictionary<int, StructureSelectInfo> StructureSelectInfos;

	public ReactiveProperty<BigDouble> TotalEarningsPerSecond;

	/// <summary>
	/// Built from Observable.Never, so this starts with no value and subscribers see only values
	/// set later.
	/// </summary>
	public ReactiveProperty<bool> SceneStarted = Observable.Never<bool>().ToReactiveProperty();
	public ReactiveProperty<GemTransaction> GemTransactions = Observable.Never<GemTransaction>().ToReactiveProperty();

	private static readonly System.Random random = new System.Random();
	private static readonly object syncLock = new object();

	private static readonly System.Random randomDouble = new System.Random();
	private static readonly object syncLockDouble = new object();

	[PostInject]
	private void Init() {
		EconomyRunners = economies.BuildingSpots.ToDictionary(spot => spot.id, spot => {
			LotEconomyRunner runner = new LotEconomyRunner(spot);
			Container.Inject(runner);
			runner.Initialize();
			return runner;
		});

		// Each saved lot's BlockSpot must match a spot id, or the runner lookup throws
		// KeyNotFoundException.
		StructureSelectInfos = Player.CityState.ToDictionary(state => state.BlockSpot, state => {
			return Container.Instantiate<StructureSelectInfo>().Init(state, EconomyRunners[state.BlockSpot]);
		});

		EconomyRunners.ToList().ForEach(KVP => {
			// Skip(1) drops the first value Active emits, so only later changes to true raise
			// BuildingsErected.
			KVP.Value.myState.Active.Skip(1).Where(active => active).Subscribe(_ => {
				Player.BuildingsErected.Value++;
			}).AddTo(root);
		});

		// CombineLatest emits only after every runner has reported once, then re-sums on each
		// change: runners at 2 and 3 give 5.
		TotalEarningsPerSecond = EconomyRunners.Values.Select(r => r.EarnigsPerSecond.AsObservable()).CombineLatest().Select(earnings => {
			return earnings.Aggregate((a, b) => a + b);
		}).ToReactiveProperty();

		AssertLocalizations();
	}

	private void AssertLocalizations() {
		// Each key is looked up only for the call's side effect; the returned text is discarded.
		economies.Buildings.Select(b => "businessName." + b.id).ToList().ForEach(key => localization.Text(key));
	}

	public int SecondsToGems(float seconds) {
		// The value of settings.TimeToGems at the given seconds is rounded up, so 2.1 becomes 3
		// gems.
		return (int)(Math.Ceiling(settings.TimeToGems.Evaluate(seconds)));
	}

	public void Initialize() {
		Debuggable.debug(this, "Initialize");

		SceneStarted.Subscribe(_ => Debuggable.debug(this, "Game started")).AddTo(root);
		// Only the first start counts: one second after it, unused assets are unloaded once.
		SceneStarted.Delay(TimeSpan.FromSeconds(1)).Take(1).Subscribe(_ => Resources.UnloadUnusedAssets()).AddTo(root);
	}

	public void AddFundsGold(BigDouble amount) {
		Player.LifetimeMoney.Value += amount;
		Player.Money.Value += amount;
	}

	public void AddFundsLove(BigDouble amount) {
		Player.LifetimeLove.Value += amount;
		Player.Love.Value += amount;
	}

	public void AddFundsGems(long amount, string reason) {
		Player.LifetimeGems.Value += amount;
		// The transaction is published before Gems changes, so its subscribers still see the old
		// balance.
		GemTransactions.Value = new GemTransaction(amount, "addFunds", reason);
		Player.Gems.Value += amount;
	}

	public void AddXP(long amount) {
		Player.Experience.Value += amount;
	}

	public void AddSuitcase(int amount) {
		Player.LifetimeSuitcasesFound.Value += amount;
		Player.UnopenedSuitcases.Value += amount;
	}

	/// <summary>
	/// Funds are deducted before the action runs, and nothing changes when they are short: with
	/// 100, buying at 30 leaves 70 and returns true, while 150 returns false.
	/// </summary>
	private bool buyWith(ReactiveProperty<BigDouble> currency, BigDouble amount, Action a) {
		if(currency.Value >= amount) {
			currency.Value -= amount;
			a.Invoke();
			return true;
		} else {
			return false;
		}
	}

	public bool BuyWithGold(BigDouble amount, Action a) {
		return buyWith(Player.Money, amount, a);
	}

	public bool BuyWithLove(BigDouble amount, Action a) {
		return buyWith(Player.Love, amount, a);
	}

	public bool BuyWithGems(long amount, string reason, Action action) {
		if(Player.Gems.Value >= amount) {
			Player.Gems.Value -= amount;
			// Published after the deduction but before the action, unlike AddFundsGems.
			GemTransactions.Value = new GemTransaction(amount, "spendFunds", reason);
			action.Invoke();
			return true;
		}
		return false;
	}

	public class GemTransaction {
		public long amount;
		public string transaction;
		public string reason;
		public GemTransaction(long a, string t, string r) {
			amount = a;
			transaction = t;
			reason = r;
		}
		public Dictionary<string, string> asDictionary() {
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			try {
				dictionary.Add("Amount", amount.ToString());
				dictionary.Add("Transaction", transaction);
				dictionary.Add("Reason", reason);
			} catch (Exception e) {
				dictionary.Add("Error", e.Message);
			}
			return dictionary;
		}
	}

	public static int RandomNumber(int min, int max) {
		lock(syncLock) { // synchronize
			// Next excludes max, so (1, 4) yields 1, 2 or 3; the lock is there because
			// System.Random isn't thread-safe.
			return random.Next(min, max);
		}
	}

	public static double RandomDouble(double min, double max) {
		lock (syncLockDouble) { // synchronize
			// The result lies in [min, max): with min 2, max 5 and a draw of 0.5 it is 3.5.
			return min + randomDouble.NextDouble() * (max - min);
		}
	}
}
