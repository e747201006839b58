/*
 * Classifies rewards by type. Each blueprint rarity exists as a plain variant and a First variant,
 * and these helpers group the types by rarity, by being a blueprint at all, or by being a First
 * variant.
 */
using System;

public static class SuitcaseExt
{
	/// <summary>
	/// Throws for any reward that is not a blueprint; isBuildingReward is true for exactly the
	/// types handled here.
	/// </summary>
	public static BuildingRarity rarity(this Reward reward)
	{
		switch (reward.Type)
		{
			case RewardType.BlueprintCommon:
			case RewardType.FirstBlueprintCommon:
				return BuildingRarity.Common;
			case RewardType.BlueprintRare:
			case RewardType.FirstBlueprintRare:
				return BuildingRarity.Rare;
			case RewardType.BlueprintLegendary:
			case RewardType.FirstBlueprintLegendary:
				return BuildingRarity.Legendary;
			default:
				throw new SystemException("Rarity not applicable for reward: " + reward);
		}
	}

	public static bool isBuildingReward(this Reward reward)
	{
		switch (reward.Type)
		{
			case RewardType.BlueprintCommon:
			case RewardType.BlueprintRare:
			case RewardType.BlueprintLegendary:
			case RewardType.FirstBlueprintCommon:
			case RewardType.FirstBlueprintRare:
			case RewardType.FirstBlueprintLegendary:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// True only for the First variants, whereas isRare and isLegendary count both variants.
	/// </summary>
	public static bool isForLocked(this Reward reward)
	{
		switch (reward.Type)
		{
			case RewardType.FirstBlueprintCommon:
			case RewardType.FirstBlueprintRare:
			case RewardType.FirstBlueprintLegendary:
				return true;
			default:
				return false;
		}
	}

	public static bool isRare(this Reward reward)
	{
		switch (reward.Type)
		{
			case RewardType.BlueprintRare:
			case RewardType.FirstBlueprintRare:
				return true;
			default:
				return false;
		}
	}

	public static bool isLegendary(this Reward reward)
	{
		switch (reward.Type)
		{
			case RewardType.BlueprintLegendary:
			case RewardType.FirstBlueprintLegendary:
				return true;
			default:
				return false;
		}
	}
}
