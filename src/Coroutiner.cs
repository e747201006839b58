/*
 * Lets code that is not a MonoBehaviour run a coroutine by creating a new GameObject with a
 * CoroutinerInstance and starting the work on it. The host object destroys itself once the
 * coroutine ends, so each call gets its own host.
 */
using UnityEngine;
using System.Collections;

public class Coroutiner
{
    public static Coroutine StartCoroutine(IEnumerator iterationResult)
    {
        GameObject instanceMaker = new GameObject("Coroutiner");
        var CoroutinerInstance = instanceMaker.AddComponent(typeof(CoroutinerInstance)) as CoroutinerInstance;
        return CoroutinerInstance.ProcessWork(iterationResult);
    }
}

public class CoroutinerInstance : MonoBehaviour
{
    void Awake()
    {
        // Keeps the host through scene loads so a running coroutine is not stopped when its scene
        // unloads.
        DontDestroyOnLoad(this);
    }

    public Coroutine ProcessWork(IEnumerator iterationResult)
    {
        return StartCoroutine(DestroyWhenComplete(iterationResult));
    }

    public IEnumerator DestroyWhenComplete(IEnumerator iterationResult)
    {
        // Waits for the wrapped coroutine to finish before destroying the host.
        yield return StartCoroutine(iterationResult);
        Destroy(gameObject);
    }
}
