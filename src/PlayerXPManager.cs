/*
 * Binds the XP runner to the HUD. Level progress drives the slider, and the level number and the
 * current level's localized title fill text fields. AddTo ties each subscription to this
 * component's lifetime.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PlayerXPManager : MonoBehaviour {

	[Inject]
	GameService Game;
	[Inject]
	LocalizationService Localization;
	[Inject]
	PlayerXpRunner PlayerXp;

	[SerializeField] Text PlayerLevel;
	[SerializeField] Slider XPSlider;
	[SerializeField] Text LevelTitle;

	void Start() {

		PlayerXp.LevelProgress.Subscribe(value => XPSlider.value = value)
			.AddTo(this);
		PlayerXp.PlayerLevel
			.Select(level => level)
			.SubscribeToText(PlayerLevel)
			.AddTo(this);
		// The title is looked up by the level's titleKey each time the current level changes.
		PlayerXp.CurrentLevel
			.Select(lvl => Localization.Text(lvl.titleKey))
			.SubscribeToText(LevelTitle)
			.AddTo(this);
	}
}
