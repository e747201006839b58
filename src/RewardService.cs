/*
 * Applies rewards to the player's data: resources (gems, coins, love, suitcases, experience) and
 * boosters (time skips, global multiplier). Resource rewards go through a helper that reads the
 * resource before and after the grant and returns both values. Booster rewards return only the
 * reward. After injection it subscribes to completed purchases that carry a resource reward and
 * grants them as IAP income. A reward type it does not handle throws SystemException.
 */
using Big;
using System;
using UnityEngine;
using Zenject;
using UniRx;

public class RewardService
{ 
    [Inject] PlayerData playerData;
    [Inject] GameService gameService;
    [Inject("Root")] GameObject root;
    [Inject] PlayerData player;
    [Inject] IAPService iaps;
    [Inject] GameSettings settings;

    [PostInject]
    void Init()
    {
        // AddTo(root) disposes the subscription when the root object is destroyed.
        iaps.IAPCompleted.Where(iap => iap.Item.Reward.isResourceReward())
            .Subscribe(iap => AddResourceReward(iap.Item.Reward, IncomeType.IAP)).AddTo(root);
    }

    public ResourceRewardGiven AddResourceReward(Reward reward, IncomeType incomeType)
    {
        switch(reward.Type)
        {
            case RewardType.addToGems:
                return AddResourceReward(reward, 
                    () => playerData.Gems.Value, 
                    () => gameService.AddFundsGems(reward.Amount(), incomeType.ToString())
                );

            // Adds (Amount − 1) × current money, so the total ends near Amount × money: Amount 2
            // at 1000 gold adds 1000. GIFT and SUITCASE income get at least GiftMinCoins, all
            // other income at least 1, and the result then passes through RoundSmall(200).
            case RewardType.multiplyCoins:
                return AddResourceReward(reward, 
                    () => playerData.Money.Value,
                    () => gameService.AddFundsGold( BigDouble.Max(incomeType == IncomeType.GIFT || incomeType == IncomeType.SUITCASE ? settings.GiftMinCoins : 1, (double)(reward.Amount - 1f) * playerData.Money.Value ).RoundSmall(200) )
                );

            // Same rule as coins, applied to love with GiftMinLove as the floor for gifts and
            // suitcases.
            case RewardType.multiplyLove:
                return AddResourceReward(reward, 
                    () => playerData.Love.Value,
                    () => gameService.AddFundsLove( BigDouble.Max(incomeType == IncomeType.GIFT || incomeType == IncomeType.SUITCASE ? settings.GiftMinLove : 1, (double)(reward.Amount - 1f) * playerData.Love.Value ).RoundSmall(200) )
                );

            case RewardType.addToSuitcases:
                return AddResourceReward(reward, 
                    () => playerData.UnopenedSuitcases.Value,
                    () => gameService.AddSuitcase(reward.Amount())
                );

            case RewardType.addToExp:
                return AddResourceReward(reward,
                    () => playerData.Experience.Value,
                    () => gameService.AddXP(reward.Amount())
                );

            default:
                throw new SystemException("Don't know what to do with reward: " + reward.Type);
        }
    }

    public BoosterRewardGiven AddBoosterReward(Reward reward, IncomeType incomeType)
    {
        // An hours reward skips Amount hours, and a days reward skips 24 × Amount hours.
        if(reward.Type == RewardType.addToHours)
            return AddBoosterReward(reward, () => TimeSkip(reward.Amount()));
        else if(reward.Type == RewardType.addToDays)
            return AddBoosterReward(reward, () => TimeSkip(24 * reward.Amount()));
        else if(reward.Type == RewardType.multiplyGlobal)
        {
            // A multiplier of exactly 1 is replaced instead of summed: 1 with amount 3 becomes 3,
            // not 4, while 3 becomes 6.
            if(player.CityGlobalMultiplier.Value == 1) return AddBoosterReward(reward, () => player.CityGlobalMultiplier.Value = reward.Amount());
            else return AddBoosterReward(reward, () => player.CityGlobalMultiplier.Value += reward.Amount());
        }
        else throw new SystemException("Don't know what to do with reward: " + reward.Type);
    }

    void TimeSkip(int hours)
    {
        // Converts hours to ticks as 3600 × TicksPerSecond each; the long constant makes the whole
        // product long, so one hour is 36,000,000,000 ticks.
        foreach(LotEconomyRunner r in gameService.EconomyRunners.Values)
            r.TimeSkip( hours * (3600 * TimeSpan.TicksPerSecond) );
    }

    ResourceRewardGiven AddResourceReward(Reward reward, Func<BigDouble> getter, Action rewardAction)
    {
        // The value is read before and after the action so that the returned pair shows exactly
        // what rewardAction changed.
        var before = getter();
        rewardAction();
        var after = getter();

        return new ResourceRewardGiven { Reward = reward, Before = before, After = after };
    }

    BoosterRewardGiven AddBoosterReward(Reward reward, Action rewardAction)
    {
        rewardAction();

        return new BoosterRewardGiven { Reward = reward };
    }

}
