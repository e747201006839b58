using Big;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Its Init does nothing; the injected fields are not used by the shown code.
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
