using Big;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Its Init does nothing; the injected fields are not used.
/// </summary>
public class PlayerGoalsRunner
{
    [Inject] private PlayerData Player;
    [Inject("Root")] private GameObject Root;
    [Inject] private Economies Economy;
    [Inject] private GameService Game;
    [Inject] private PlayerXpRunner PlayerXP;
    [Inject] private UIState UI;

    [PostInject]
    protected void Init()
    {
    }
}
