/*
 * Base for MonoBehaviour singletons that survive scene loads. Instance returns the cached object
 * or searches the scene for one. Awake keeps the first object to wake, or the one Instance already
 * found, and immediately destroys the GameObject of any later duplicate.
 */
using UnityEngine;

/// <summary>
/// SingletonBehavior generic class.
/// </summary>
public abstract class SingletonMonoPersistent<T> : MonoBehaviour
	where T : SingletonMonoPersistent<T>
{

	/// <summary>
	/// private instance
	/// </summary>
	private static T m_instance;

	protected SingletonMonoPersistent()
	{
	}

	/// <summary>
	/// public access to the private instance
	/// </summary>
	public static T Instance
	{
		get
		{
			// If _Instance is null, try to FindGameObjectOfType t first
			if (m_instance)
				return m_instance;

			// This can still be null when no T exists in the scene, because nothing is created
			// here.
			m_instance = FindObjectOfType(typeof (T)) as T;

			return m_instance;
		}

	}

	/// <summary>
	/// verify if the singleton has been created
	/// </summary>
	public static bool Created
	{
		get { return m_instance != null; }
	}

	protected virtual void Awake()
	{
		// Instance may already have found this object before its Awake.
		if (m_instance == null || m_instance == this)
		{
			// Make persistent
			m_instance = this as T;
			DontDestroyOnLoad(m_instance);
		}
		else
		{
			DestroyImmediate(gameObject);
		}

	}

	protected virtual void OnApplicationQuit()
	{
		m_instance = null;
	}
}
