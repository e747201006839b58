/// <summary>
/// Multiplier marker labelled with the amount and "X", e.g. "2X".
/// </summary>
public class CarnivalRewardMultiplier : CarnivalRewardManager
{
  protected override void bindUI() => AmountText.text = booster.Amount + "X";
}
