/*
 * Hides its game object whenever the chosen economy runner collects money, and shows it again once
 * no collect has arrived for the configured delay in seconds.
 */
using System;
using Zenject;
using UnityEngine;
using UniRx;

public class HideAfterCollect : MonoBehaviour
{
	[Inject]
	private GameService m_gameService;

	[SerializeField] private int m_delay;

	[SerializeField] private int m_spotIndex;

	[PostInject]
	public void Init()
	{

		var hideSignal = m_gameService.EconomyRunners[m_spotIndex].MoneyCollects.Select(_ => false);
		var visibleSignal = m_gameService.EconomyRunners[m_spotIndex].MoneyCollects.Throttle(TimeSpan.FromSeconds(m_delay))
		  .Select(_ => true);

		Observable.Merge(hideSignal, visibleSignal).SubscribeToActive(gameObject).AddTo(gameObject);
	}

}
