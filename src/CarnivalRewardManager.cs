/*
 * Base for milestone markers on the tap bar. Init must come after injection because it reads
 * carnivalRunner. It pins the marker horizontally at TriggerPoint as an anchor fraction, so 0.5
 * centres it, and keeps the vertical anchors. It then wires the claim animation and the subclass's
 * bindUI.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public abstract class CarnivalRewardManager : MonoBehaviour
{
  [ Inject ]
  protected CarnivalRunner  carnivalRunner;
  [ Inject ]
  protected GameSettings    gameSettings;
  
  protected CarnivalBooster booster;
  protected CarnivalManager carnivalManager;
  
  public    Text            AmountText;

  public void Init( CarnivalBooster booster, CarnivalManager carnivalManager )
  {
    this.booster            = booster;
    this.carnivalManager    = carnivalManager;

    var position = booster.TriggerPoint;
    var rectTransform      = transform.GetComponent<RectTransform>();
    rectTransform.anchorMin = new Vector2( position, rectTransform.anchorMin.y );
    rectTransform.anchorMax = new Vector2( position, rectTransform.anchorMax.y );
    
    bindClaimedTrigger();
    bindUI();
  }
  protected abstract void bindUI();

  protected void bindClaimedTrigger()
  {
    var animator = GetComponent<Animator>();
    // Matching is by reference, so only the marker created for this exact booster instance
    // animates.
    carnivalRunner.MilestoneReached.Where( m => m == booster ).Subscribe( _ => animator.SetTrigger( "RewardClaimed" ) ).AddTo( this );
  }
}
