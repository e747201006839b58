/*
 * Drives a lot's profit display and collection. It binds visibility, profit text, a round-progress
 * slider and collect input to the lot state and economy runner. Each collected amount fans out to
 * coin effects, XP, particles and gold. Replacements and new milestones also send hearts or XP
 * toward the HUD. Every subscription is tied to this component's lifetime.
 */
using System;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ProfitManager: LotSpecificManager
{
	[Inject] GameInstantiator instantiator;
	[Inject] UIState uiState;
	[Inject] CarnivalRunner carnival;
	[Inject] PlayerData playerData;
	[Inject] GameSettings gameSettings;
	[Inject] GameService Game;
	[Inject] PlayerXpRunner PlayerXp;

	public Text ProfitAmount;
	public Image ProfitSlider;
	public GameObject ProfitSliderBG;
	public Button CollectButton;
	public ParticleSystem CoinParticles;

	public long HideSliderAtTicks = 4000000L;

	protected override void bindSubscriptions()
	{
		bindEnabled();
		bindProfitsVisibility();
		bindProfitText();
		bindSlider();
		bindCollecting();
		// After a 0.5s delay, sends 15 hearts spaced 0.05s apart, for i from 0 to 14. The last one
		// leaves 0.7s after the first.
		uiState.BuildingReplaced
			.Where(s => s.BlockSpot == myState.BlockSpot)
			.Delay(TimeSpan.FromSeconds(0.5))
			.SelectMany(_ => Enumerable.Range(0, 15))
			.SelectMany(i => Observable.Timer(TimeSpan.FromSeconds(i * 0.05)))
			.Subscribe(_ => uiState.FlyingHearts.OnNext(new FlyingCoin(transform.position, "Coinhit", 0.6f, FlyType.WorldToHud))).AddTo(this);
		uiState.BuildingReplaced
			.Where(s => s.BlockSpot == myState.BlockSpot)
			.Delay(TimeSpan.FromSeconds(0.5))
			.Subscribe(_ => PlayerXp.XpCollects.OnNext(new PlayerXpCollect(transform.position, PlayerXpSource.StructureReplaced,FlyType.WorldToHud))).AddTo(this);
		// Skip(1) ignores the first emission, so only later milestone changes award XP.
		economyRunner.AquiredPowerMilestones
			.Skip(1)
			.Subscribe(_ => PlayerXp.XpCollects.OnNext(new PlayerXpCollect(transform.position, PlayerXpSource.PowerMilestone, FlyType.WorldToHud))).AddTo(this);
		economyRunner.AquiredConstructionMilestones
			.Skip(1)
			.Subscribe(_ => PlayerXp.XpCollects.OnNext(new PlayerXpCollect(transform.position, PlayerXpSource.ConstructMilestone, FlyType.WorldToHud))).AddTo(this);
	}

	private void bindCollecting()
	{
		IObservable<bool> collectTriggers = CollectButton.ButtonDownsOrEnters();
		// Collect input is listened to only while profit is above 0. When profit drops to 0,
		// Switch replaces the button stream with an empty one, so presses are ignored.
		myState.AccumulatedProfit
			.Select(a => a > 0)
			.DistinctUntilChanged()
			.Select(enabled =>
			{
				if (enabled) {
					return collectTriggers;
				}
				else {
					return Observable.Empty<bool>();
				}
			})
			.Switch()
		.Subscribe(_ => economyRunner.collectProfits())
		.AddTo(this);

		economyRunner.MoneyCollects
			.Subscribe(_ =>uiState.FlyingCoins.OnNext(new FlyingCoin(gameObject.transform.position, "Coinhit", 0.6f, FlyType.WorldToHud)))
		.AddTo(this);

		economyRunner.MoneyCollects
			.Subscribe(_ => PlayerXp.XpCollects.OnNext(new PlayerXpCollect(transform.position, PlayerXpSource.ProfitsCollected, FlyType.WorldToHud)))
		.AddTo(this);

		economyRunner.MoneyCollects
		.Subscribe(_ =>
		{
			CoinParticles.Emit(1);
		})
		.AddTo(this);

		// Gold is added, and counted toward generation earnings, only while no carnival event is
		// running. The other MoneyCollects effects still play during one.
		economyRunner.MoneyCollects
			.Where(_ => !carnival.CarnivalEventOn.Value)
			.Subscribe(money =>
			{
				gameService.AddFundsGold(money);
				myState.GenerationEarnings.Value += money;
			})
			.AddTo(this);
	}

	void bindSlider()
	{

		// The slider is used only for rounds longer than HideSliderAtTicks. It is shown only while
		// time remains on such a round.
		var useSlider = economyRunner.fullRoundLength
		.Select(l => l > HideSliderAtTicks)
		.DistinctUntilChanged();

		var show = economyRunner.timeLeft.Select(tl => tl > 0).And(useSlider).DistinctUntilChanged();
		show.SubscribeToActive(ProfitSlider.gameObject)
		.AddTo(this);
		show.SubscribeToActive(ProfitSliderBG)
		.AddTo(this);

		IObservable<float> fillProgress = useSlider.Select(useFill =>
		{
			if (useFill)
			{
				// Fill is the elapsed fraction of the round. A length of 8,000,000 with 2,000,000
				// left gives 0.75. Short rounds use a constant 1.
				return economyRunner.fullRoundLength
						.CombineLatest(economyRunner.timeLeft, (length, left) => (float)(length - left) / length);
			}
			else
			{
				return Observable.Return(1f);
			}
		})
			.Switch();

		fillProgress.Subscribe(progress => ProfitSlider.fillAmount = progress)
			.AddTo(this);
	}

	void bindProfitText()
	{
		myState.AccumulatedProfit
			.Select(p => BigString.ToString(p, 2))
			.DistinctUntilChanged()
		.SubscribeToText(
			ProfitAmount
		)
		.AddTo(this);
	}

	void bindProfitsVisibility()
	{
		economyRunner.hasProfits
			.SubscribeToActive(ProfitAmount.gameObject)
			.AddTo(this);
	}

	void bindEnabled()
	{
		myState.Active
			.SubscribeToActive(gameObject)
			.AddTo(this);
	}
}
