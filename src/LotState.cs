/*
 * Holds one lot's progress as reactive properties and writes the non-default values to JSON.
 */
using System;
using Big;
using UniRx;

[Serializable]
public class LotState
{
	public int BlockSpot;

	public ReactiveProperty<Building> Building = Observable.Never<Building>().ToReactiveProperty();
	public BigDoubleReactiveProperty GenerationEarnings = new BigDoubleReactiveProperty(0);
	public LongReactiveProperty ConstructionLevel = new LongReactiveProperty(0);
	public LongReactiveProperty PowerLevel = new LongReactiveProperty(0);
	public LongReactiveProperty Started = new LongReactiveProperty(-1);
	public BigDoubleReactiveProperty AccumulatedProfit = new BigDoubleReactiveProperty(0);
	public BigDoubleReactiveProperty UpgradeCostMultiplier = new BigDoubleReactiveProperty(1);
	public long PrestigesDone;
	public BoolReactiveProperty Active = new BoolReactiveProperty(false);
	public BoolReactiveProperty Automated = new BoolReactiveProperty(false);

	public LotState()
	{
		// Active and Automated follow ConstructionLevel and PowerLevel being above zero, so a
		// value set on them directly is overwritten at the next level change. Neither of them is
		// saved.
		ConstructionLevel.Select(l => l > 0).Subscribe(a => Active.Value = a);
		PowerLevel.Select(l => l > 0).Subscribe(a => Automated.Value = a);
	}

	public JSONObject toJSON()
	{
		JSONObject res = new JSONObject();
		res.AddField("BlockSpot", BlockSpot);
		// Building starts with no value, so a Building must be assigned before toJSON is called.
		res.AddField("Building", Building.Value.id);
		// Omitted fields: zero earnings, a Started value of zero or less (its default is -1), zero
		// levels, and a multiplier of 1 or less. BigDouble values are stored as strings.
		if (GenerationEarnings.Value > 0) res.AddField("GenerationEarnings", GenerationEarnings.Value.ToString());
		if (Started.Value > 0) res.AddField("Started", Started.Value);
		if (AccumulatedProfit.Value > 0) res.AddField("AccumulatedProfit", AccumulatedProfit.Value.ToString());
		if (ConstructionLevel.Value > 0) res.AddField("ConstructionLevel", ConstructionLevel.Value);
		if (PowerLevel.Value > 0) res.AddField("PowerLevel", PowerLevel.Value);
		if (UpgradeCostMultiplier.Value > 1) res.AddField("UpgradeCostMultiplier", UpgradeCostMultiplier.Value.ToString());
		res.AddField("PrestigesDone", PrestigesDone);
		return res;
	}
}
