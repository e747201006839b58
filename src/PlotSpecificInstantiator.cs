using Zenject;
using System.Linq;
using UnityEngine;


public class PlotSpecificInstantiator : MonoBehaviour {

	// prefab for the unlock-point instantiation
	public GameObject Prefab;
	[Inject] GameInstantiator instantiator; 

	[PostInject]
	void Init() {
		GameObject[] unlockSpots = gameObject.Children().ToArray();
		// Lot ids start at 1 and follow the order of the child objects, so reordering the children
		// changes which lot each spot gets.
		for(int i=0; i< unlockSpots.Count(); i++)
			InitSingle(i+1, unlockSpots[i]);
	}

	// for use in Init()
	void InitSingle(int id, GameObject unlockSpot) {
		// Instantiate prefab and set its parent unlock-point GameObject
		GameObject instance = instantiator.Instantiate(Prefab);
		// With false, the prefab keeps its local transform under the spot instead of keeping its
		// world position.
		instance.transform.SetParent(unlockSpot.transform,false);
		// Initialize the LotSpecificManager of each prefab with its lot number
		LotSpecificManager manager = instance.GetComponent<LotSpecificManager>();
		// Init must run after the parent is set, and the prefab must have a LotSpecificManager.
		manager.Init(id);
	}
}
