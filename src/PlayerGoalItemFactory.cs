/*
 * Builds the tracker object for a player goal by switching on its requirement type. Counter goals
 * get a PlayerData value, menu-visit goals get UIState plus the menus that count, and game-state
 * goals get GameService. Dependencies are injected into fields after construction, so Create works
 * only on an injected instance. A type not handled here yields null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Zenject;

public class PlayerGoalItemFactory
{
    [Inject]
    private PlayerData m_playerData;

    [Inject]
    private GameService m_gameService;

    [Inject]
    private UIState m_uiState;

    public PlayerGoalItemFactory()
    {
    }

    public PlayerGoalItem Create(PlayerGoalData data)
    {
        switch (data.Requirement.Type)
        {
            case PlayerGoalTaskType.Build:
            {
                // The same PlayerGoalItemInt class serves the Build, CoinUpgrade, SuitcaseOpen and
                // LoveUpgrade goals. Only the PlayerData counter passed in differs.
                return new PlayerGoalItemInt(this.m_playerData.LifetimeConstructed, data);
            }
            case PlayerGoalTaskType.Taxbreaks:
            {
                return new PlayerGoalItemMenu(this.m_uiState, data, new List<Menu>() { Menu.TaxBreaks });
            }
            case PlayerGoalTaskType.PowerUnlocks:
            {
                return new PlayerGoalItemPowerUnlocks(this.m_gameService, data);
            }
            case PlayerGoalTaskType.ShortageCleared:
            {
                return new PlayerGoalItemNoShortages(this.m_gameService, data);
            }
            case PlayerGoalTaskType.Never:
            {
                // Takes no data source, only the goal data.
                return new PlayerGoalItemNever(data);
            }
            case PlayerGoalTaskType.Profits:
            {
                // Profits goals track Money through the BigDouble item.
                return new PlayerGoalItemBigDouble(this.m_playerData.Money, data);
            }
            case PlayerGoalTaskType.BestConstructionMilestone:
            {
                return new PlayerGoalItemBestConstructionMilestone(this.m_gameService, data);
            }
            case PlayerGoalTaskType.BestPowerMilestone:
            {
                return new PlayerGoalItemBestPowerMilestone(this.m_gameService, data);
            }
            case PlayerGoalTaskType.CoinUpgrade:
            {
                return new PlayerGoalItemInt(this.m_playerData.CoinUpgrades, data);
            }
            case PlayerGoalTaskType.Carnival:
            {
                return new PlayerGoalItemMenu(this.m_uiState, data, new List<Menu>() { Menu.Carnival });
            }
            case PlayerGoalTaskType.Facebook:
            {
                // Unlike the other menu goals, this one lists two menus: FacebookConnect and
                // Population.
                return new PlayerGoalItemMenu(this.m_uiState, data, new List<Menu>() { Menu.FacebookConnect, Menu.Population });
            }
            case PlayerGoalTaskType.SuitcaseOpen:
            {
                return new PlayerGoalItemInt(this.m_playerData.LifetimeSuitcases, data);
            }
            case PlayerGoalTaskType.ReplaceBuilding:
            {
                return new PlayerGoalItemReplaceBuilding(this.m_uiState, data);
            }
            case PlayerGoalTaskType.LoveUpgrade:
            {
                return new PlayerGoalItemInt(this.m_playerData.LoveUpgrades, data);
            }
        }
        // Reached for any requirement type without a case above, so callers must handle null.
        return null;
    }
}
