/*
 * Shows this object only while the suitcase runner's HasSuitcases stream is true.
 */
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UniRx;

public class SuitcaseBadgeManager : MonoBehaviour
{
	[Inject]
	SuitcaseRunner suitcaseRunner;

	[PostInject]
	void Init()
	{
		suitcaseRunner.HasSuitcases.SubscribeToActive(gameObject).AddTo(this);
	}
}
