/*
 * Drives the level-up display from the player XP runner. The level number and localized title
 * follow the current values. Each later level change shows the effect and hides it three seconds
 * afterwards.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class LevelUpManager : MonoBehaviour
{
    [Inject]
    private GameService Game;
    [Inject]
    private PlayerData Player;
    [Inject]
    private LocalizationService Localization;
    [Inject]
    private PlayerXpRunner PlayerXp;

    [SerializeField]
    private Text NewLevelNumberText;
    [SerializeField]
    private GameObject LevelUpEffect;
    [SerializeField]
    private Text NewTitleText;

    protected void Start()
    {
        // Skip(1) ignores the first emitted level, so only later changes show the effect.
        this.PlayerXp.PlayerLevel.Skip(1).Subscribe(_ => this.LevelUpEffect.SetActive(true)).AddTo(this);
        this.PlayerXp.PlayerLevel.Skip(1).Delay(System.TimeSpan.FromSeconds(3)).Subscribe(_ => this.LevelUpEffect.SetActive(false)).AddTo(this);
        this.PlayerXp.PlayerLevel.Subscribe(lvl => NewLevelNumberText.text = lvl.ToString()).AddTo(this);
        this.PlayerXp.CurrentLevel.Subscribe(lvl => this.NewTitleText.text = this.Localization.Text(lvl.titleKey)).AddTo(this);
    }
}
