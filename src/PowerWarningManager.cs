using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;


public class PowerWarningManager : MonoBehaviour {

	[Inject] GameService gameService;

	[PostInject]
	void Init() =>
		// if there is any power shortage in the game.
		gameService.EconomyRunners.Values.Select(r => r.PowerShortage)
			.CombineLatest()
			.Select(bs => bs.Aggregate(false, (a,b) => a || b))
			.DistinctUntilChanged()
			.SubscribeToActive(gameObject)
			.AddTo(this);
}
