using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps copies of Prefab under this object and hands out one that is not in use (inactive),
/// making another copy when all are busy. Without a prefab a blank object stands in.
/// </summary>
public class PoolManager : MonoBehaviour
{
	public GameObject Prefab;

	private List<GameObject> pooled = new List<GameObject>();

	public T GetPooledComponent<T>() where T : Component
	{
		var go = pooled.FirstOrDefault(p => p != null && !p.activeSelf);
		if (go == null)
		{
			go = Prefab != null ? Instantiate(Prefab) : new GameObject(typeof(T).Name);
			go.transform.SetParent(transform, false);
			pooled.Add(go);
		}
		go.SetActive(true);
		var component = go.GetComponent<T>();
		return component != null ? component : go.AddComponent<T>();
	}
}

/// <summary>
/// Flies pooled particles to Target in time seconds and fires Trigger on Target when each lands.
/// </summary>
public class SlerpManager : PoolManager
{
	public float time = 0.6f;
	public Animator Target;
	public string Trigger = "Coinhit";
	public Camera UICamera;

	public void SlerpFromHud(Vector3 from)
		=> GetPooledComponent<SlerpParticle>().SlerpParticlesToUI(from, Target.transform.position, time, Target, Trigger);

	public void SlerpFromWorld(Vector3 from)
		=> GetPooledComponent<SlerpParticle>().SlerpParticlesToUI(from, Target.transform.position, time, Target, Trigger, UICamera);
}

/// <summary>
/// One particle in flight. It moves from its start to the end over the journey time, then fires
/// the trigger on the animator and goes back to its pool (inactive).
/// </summary>
public class SlerpParticle : MonoBehaviour
{
	private Vector3 from, to;
	private float journeyTime, elapsed;
	private Animator target;
	private string trigger;

	/// <summary>
	/// With a camera the start is a world point, seen through the main camera and placed on the
	/// UI drawn by this camera; without one it is already a UI point.
	/// </summary>
	public void SlerpParticlesToUI(Vector3 from, Vector3 to, float journeyTime, Animator target, string trigger, Camera camera = null)
	{
		if (camera != null && Camera.main != null)
			from = camera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(from));
		this.from = from;
		this.to = to;
		this.journeyTime = journeyTime;
		this.target = target;
		this.trigger = trigger;
		elapsed = 0;
		transform.position = from;
	}

	void Update()
	{
		if (target == null)
			return;
		elapsed += Time.deltaTime;
		var progress = journeyTime > 0 ? Mathf.Clamp01(elapsed / journeyTime) : 1f;
		transform.position = Vector3.Lerp(from, to, progress);
		if (progress < 1f)
			return;
		target.SetTrigger(trigger);
		target = null;
		gameObject.SetActive(false);
	}
}
