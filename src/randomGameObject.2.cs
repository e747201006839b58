/*
 * On Awake, deactivates the pool element at currentIndex, which starts at zero. It then activates
 * one chosen at random.
 */
using UnityEngine;

public class randomGameObject : MonoBehaviour {
    public GameObject[] objectPool;
    private int currentIndex;
		
	void Awake ()
    {
        // The integer Random.Range excludes its upper bound, so the index stays within the pool.
        int randomIndex = Random.Range(0, objectPool.Length);
        objectPool[currentIndex].SetActive(false);
        currentIndex = randomIndex;
        objectPool[currentIndex].SetActive(true);
	}
}
