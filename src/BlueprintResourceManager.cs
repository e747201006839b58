/*
 * Shows a reward's amount and then plays a short burst of particles that slerp from this object's
 * position, using the SlerpManager passed to Setup.
 */
using System;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class BlueprintResourceManager : MonoBehaviour
{

    [SerializeField]
    private Text Amount;

	[SerializeField]
	private int MinimumParticleAmount = 10;

	[SerializeField]
	private float InitialParticleSpawningDelay = 1f;

	[SerializeField]
	private int FrameDelayBetweenParticles = 3;

    private SlerpManager m_slerpmanager;
    private BigDouble m_rewardAmount;

    public void Setup(RewardGiven r, SlerpManager s)
    {
        m_slerpmanager = s;
        m_rewardAmount = r.After - r.Before;
        
        // Multiply rewards show the gain computed above, After minus Before; other rewards show
        // their own Amount.
        if (r.Reward.isMultiplyReward())
            Amount.text = BigString.ToString(m_rewardAmount);
        else 
            Amount.text = r.Reward.Amount().ToString();
    }

    void Start()
    {
        // Setup must run before Start, or no particles spawn. The particle count is capped at
        // MinimumParticleAmount, so with the default a reward of 4 gives 4 particles and one of
        // 500 gives 10.
        if(m_slerpmanager != null)
			Observable.Return(true).Delay(TimeSpan.FromSeconds(InitialParticleSpawningDelay)).Take(1).Subscribe(_ =>
				RewardParticles(BigDouble.Min(MinimumParticleAmount,m_rewardAmount).ToInt())).AddTo(this);
    }

	private void RewardParticles(int amount) {
		Observable.IntervalFrame(FrameDelayBetweenParticles).Take(amount).Subscribe(_ =>
			m_slerpmanager.SlerpFromHud(transform.position)).AddTo(this);
	}
}
