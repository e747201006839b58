/*
 * Animates a currency label so that it counts up from a reward's Before value to its After value.
 * SetRollResourceText starts a roll and Update advances it every frame. ForceEnd stops the roll on
 * its final value, and SetupVisualCurrency stops it and writes the given text directly.
 */
using Big;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyRunner : MonoBehaviour 
{
  [SerializeField] Text VisualCurrencyText;
  RewardGiven m_rollingReward;
  bool m_roll = false;
  BigDouble m_rollTarget = new BigDouble(0);
  BigDouble m_rollValue = new BigDouble(0);
  BigDouble m_rollSpeed = new BigDouble(0);

  public void SetupVisualCurrency(string s)
  {
    ResetRollSequenceVariables();
    VisualCurrencyText.text = s;
  }

  void ResetRollSequenceVariables()
  {
    m_roll = false;
    m_rollTarget = new BigDouble(0);
    m_rollValue = new BigDouble(0);
    m_rollSpeed = new BigDouble(0);
    m_rollingReward = null;
  }

  public void SetRollResourceText(RewardGiven r)
  {
    // A roll that is still running is snapped to its final value before the new reward replaces
    // it.
    if(m_rollingReward != null)
    {
      m_rollValue = m_rollingReward.After;
      SetResourceText(m_rollValue);
    }

    m_rollingReward = r;

    m_rollTarget = r.After;
    m_rollValue = r.Before;
    // The speed is twice the gap per second, so a roll lasts about half a second. For example, 100
    // to 300 moves at 400 per second.
    m_rollSpeed = (r.After - r.Before) * 2;
    SetResourceText(m_rollValue);
    m_roll = true;
  }

  public void ForceEnd()
  {
    if(m_rollingReward != null)
    {
      m_rollValue = m_rollingReward.After;
      SetResourceText(m_rollValue);
      ResetRollSequenceVariables();
    }
  }

	void Update () 
  {
    if(m_roll && m_rollingReward != null)
    {
      m_rollValue += m_rollSpeed * (BigDouble)Time.deltaTime;
      // Clamping stops an overshoot on a long frame exactly at the target, which lets the equality
      // check below end the roll.
      m_rollValue = m_rollValue < m_rollTarget ? m_rollValue : m_rollTarget;
      SetResourceText(m_rollValue);

      if(m_rollValue == m_rollTarget)
        m_roll = false;
    }
	}

  void SetResourceText(BigDouble b)
  {
    // Reads m_rollingReward, so call this only while a reward is set. Multiply rewards show two
    // decimals through BigString, and all other rewards show a whole number.
    VisualCurrencyText.text = !RewardExt.isMultiplyReward(m_rollingReward.Reward) ? b.ToInt().ToString() : BigString.ToString(b.Floor(2));
  }
}
