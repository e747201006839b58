/*
 * Gem milestone marker: shows the amount, and on reaching this booster starts the manager's
 * GemsToCollected slerp from the marker.
 */
using UniRx;
using UnityEngine;

public class CarnivalRewardGems : CarnivalRewardManager
{
  protected override void bindUI()
  {
    AmountText.text = booster.Amount.ToString();
    bindClaimedSlerp();
  }

  protected void bindClaimedSlerp()
  {
    carnivalRunner.MilestoneReached.Where( m => m == booster ).Subscribe( _ => carnivalManager.GemsToCollected.SlerpFromHud( transform.position ) ).AddTo( this );
  }
}
