// Stand-in for the audio-event toolkit (AudioController, AudioEvent, IEvent, IEventListener, AUDIOEVENTACTION): queued events are handed, by name, to the listeners registered for that name once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>SetValue marks an event that carries a value (a volume or a level) rather than a play or a stop.</summary>
public enum AUDIOEVENTACTION { Play, Stop, SetValue }

public interface IEvent
{
	string GetName();
	AUDIOEVENTACTION GetAudioEventAction();
}

public interface IEventListener
{
	bool HandleEvent(IEvent evt);
}

public class AudioEvent : IEvent
{
	readonly string name;
	readonly AUDIOEVENTACTION action;
	public readonly float Value;

	public AudioEvent(string name, AUDIOEVENTACTION action, GameObject target = null)
	{
		this.name = name;
		this.action = action;
	}

	public AudioEvent(string name, float value, GameObject target = null) : this(name, AUDIOEVENTACTION.SetValue, target) { Value = value; }

	public string GetName() => name;

	public AUDIOEVENTACTION GetAudioEventAction() => action;
}

public class AudioController
{
	static AudioController instance;
	List<IEvent> queue = new List<IEvent>();
	readonly Dictionary<string, List<IEventListener>> listeners = new Dictionary<string, List<IEventListener>>();

	public static AudioController Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new AudioController();
				Engine.Tick += instance.Dispatch;
			}
			return instance;
		}
	}

	public void QueueEvent(IEvent evt) { queue.Add(evt); }

	public void RegisterListener(IEventListener listener, string eventName)
	{
		List<IEventListener> list;
		if (!listeners.TryGetValue(eventName, out list)) listeners[eventName] = list = new List<IEventListener>();
		if (!list.Contains(listener)) list.Add(listener);
	}

	public void UnregisterListener(IEventListener listener, string eventName)
	{
		List<IEventListener> list;
		if (listeners.TryGetValue(eventName, out list)) list.Remove(listener);
	}

	// Events queued while handing out wait for the next frame.
	void Dispatch()
	{
		var events = queue;
		queue = new List<IEvent>();
		foreach (var evt in events)
		{
			List<IEventListener> list;
			if (!listeners.TryGetValue(evt.GetName(), out list)) continue;
			foreach (var listener in list.ToList())
				try { listener.HandleEvent(evt); }
				catch (Exception e) { Debug.LogException(e); }
		}
	}
}
