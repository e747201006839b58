/// <summary>
/// One button input event, holding its hold phase and an amount that defaults to 1.
/// </summary>
[System.Serializable]
public class ButtonHoldEvent
{
  public ButtonHoldType Type;

  public long Amount = 1;

  public bool isDownOrHold()
  {
    return Type == ButtonHoldType.Hold || Type == ButtonHoldType.Down;
  }
}
