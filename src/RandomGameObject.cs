/*
 * On Awake, deactivates the first pooled object and activates a randomly chosen one, which may be
 * that same first object.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class RandomGameObject : MonoBehaviour 
{
	public GameObject[] objectPool;
	private int currentIndex;

    private void Awake()
    {
        int newIndex = UnityEngine.Random.Range(0, objectPool.Length);
        objectPool[currentIndex].SetActive(false);
        currentIndex = newIndex;
        objectPool[currentIndex].SetActive(true);
    }
}
