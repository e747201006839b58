/*
 * Base behaviour for an upgrade purchase panel. Subclasses supply the affordability, next-item and
 * level streams in setFields, and the panel binds them to the buy button, description, price,
 * multiplier texts and booster icons. Init depends on its order: setFields must run before the
 * bind calls that read those fields. The Animator is fetched first because buy uses it. Holding
 * the buy button repeats purchases at a rate shaped by BuyingCurve.
 */
using System;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public abstract class UpgradeManager : MonoBehaviour
{
	[Inject] protected PlayerData playerData;
	[Inject] protected PlayerUpgrades playerUpgrades;
	[Inject] protected GameService gameService;
	[Inject] protected LocalizationService localization;
	[Inject] protected PlayerXpRunner xpRunner;
	[Inject] protected GameInstantiator instantiator;

	public Button BuyButton;
	public Text Description;
	public Text Price;

	public GameObject IconLove;
	public GameObject IconCutTime;
	public GameObject IconProfit;

	public Text LoveMultiplier;
	public Text ProfitMultiplier;

	protected IObservable<bool> canAfford;
	protected IObservable<UpgradeItem> nextItem;
	protected IObservable<int> upgradeLevel;
	/// <summary>
	/// Set by subclasses in setFields.
	/// </summary>
	protected string upgradeType;

	protected Animator buttonAnimator;

	[PostInject]
	void Init()
	{
		buttonAnimator = BuyButton.GetComponent<Animator>();
		setFields();
		bindCanAfford();
		bindDescription();
		bindPriceText();
		bindMultiplierTexts();
		bindIcons();
		bindBuying();
	}
	
	protected abstract void setFields();
	protected abstract void buy();

	/// <summary>
	/// Each emission of the held-button stream makes one buy call, so a long hold can buy several
	/// items in a row.
	/// </summary>
	protected void bindBuying()
		=> BuyButton
			.OnButtonHeldAsObservable(BuyingCurve)
			.Subscribe(_ => buy())
			.AddTo(this);

	/// <summary>
	/// The button is interactable only while canAfford's latest value is true.
	/// </summary>
	protected void bindCanAfford()
		=> canAfford.SubscribeToInteractable(BuyButton).AddTo(this);

	protected void bindDescription()
		=> nextItem.Select(i => upgradeDescription(i.booster)).SubscribeToText(Description).AddTo(this);

	protected void bindMultiplierTexts()
	{
		// One stream feeds both the love and profit multiplier texts. TakeUntilDestroy replaces
		// AddTo to end it with this object.
		var multiplierTexts = nextItem
			.Select(i => upgradeMultiplierText(i.booster))
			.TakeUntilDestroy(this);
		
		multiplierTexts.SubscribeToText(LoveMultiplier);
		multiplierTexts.SubscribeToText(ProfitMultiplier);
	}

	protected void bindPriceText()
		=> nextItem.Select(i => BigString.ToString(i.price)).SubscribeToText(Price).AddTo(this);

	/// <summary>
	/// The localization key is built from the booster type name, for example
	/// coinUpgrade.description.profit.
	/// </summary>
	string upgradeDescription(Booster booster) 
		=> localization.Text($"coinUpgrade.description.{booster.Type}", boosterMultiplierArgument(booster));
	
	string upgradeMultiplierText(Booster booster) 
		=> localization.Text($"coinUpgrade.multiplier.{booster.Type}", boosterMultiplierArgument(booster));

	protected void bindIcons()
	{
		bindIcon(BoosterType.cutTime, IconCutTime);
		bindIcon(BoosterType.profit, IconProfit);
		bindIcon(BoosterType.love, IconLove);
	}

	/// <summary>
	/// Each icon is active only while the next item's booster has that icon's type.
	/// DistinctUntilChanged skips repeated values.
	/// </summary>
	private void bindIcon(BoosterType type, GameObject go) 
		=> nextItem.Select(i => i.booster.Type == type).DistinctUntilChanged().SubscribeToActive(go).AddTo(this);

	/// <summary>
	/// Worked examples: cutTime 0.8 gives "20" (percent off), love 1.25 gives "25" (percent boost),
	/// and profit 2 gives "2" unchanged.
	/// </summary>
	public static string boosterMultiplierArgument(Booster booster)
	{
		switch (booster.Type)
		{
			case BoosterType.cutTime:
				return toDiscountPercentage(booster.Multiplier);
			case BoosterType.love:
				return seedBoostPercentage(booster.Multiplier);
			default:
				return booster.Multiplier.ToString();
		}
	}
	
	/// <summary>
	/// Both helpers round to a whole percent: 1.333 gives "33", and 0.75 as a discount gives "25".
	/// </summary>
	public static string seedBoostPercentage(float multiplier) => Mathf.Round((multiplier - 1) * 100).ToString();
	public static string toDiscountPercentage(float multiplier) => Mathf.Round((1 - multiplier) * 100).ToString();
	
	/**
	 * Our button grows in speed until it reaches maximum.
	 * This is the curve that describes how that speed increase will progress.
	 * It can be overwritten per instance to taste or effect.
	 */
	public AnimationCurve BuyingCurve = AnimationCurve.Linear(0, 2, 1, 30);
}
