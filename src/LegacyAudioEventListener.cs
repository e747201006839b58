/*
 * Bridges AudioController events to AudioService. One Update frame after enabling, it builds a
 * name-to-clip table from the LegacyClips loader and registers for each clip name. Disabling
 * unregisters and clears the table. Play events look up the clip by event name and play it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class LegacyAudioEventListener : MonoBehaviour, IEventListener
{
	[Inject]
	private AudioService audioService;
	public AbstractDependencyInstaller LegacyClips;
	private Dictionary<string, AudioClip> _clips;
	bool IEventListener.HandleEvent(IEvent evt)
	{
		AUDIOEVENTACTION audioEvent = (AUDIOEVENTACTION)evt.GetAudioEventAction();
		string name = evt.GetName();
		// Any action other than Play throws instead of returning false.
		if (audioEvent != AUDIOEVENTACTION.Play)
		{
			throw new SystemException("Cannot handle event: " + audioEvent);
		}
		this.Play(name);
		return true;
	}
	private void OnEnable()
	{
		Observable.TimerFrame(1, FrameCountType.Update).Subscribe(delegate(long _)
		{
			this._clips = this.LegacyClips.Loader.Clips.ToDictionary((NamedClip nc) => nc.name, (NamedClip nc) => nc.clip);
			this.LegacyClips.Loader.Clips.ToList().ForEach(delegate(NamedClip nc)
			{
				AudioController.Instance.RegisterListener(this, nc.name);
			});
		});
	}
	private void OnDisable()
	{
		this.LegacyClips.Loader.Clips.ToList().ForEach(delegate(NamedClip nc)
		{
			AudioController.Instance.UnregisterListener(this, nc.name);
		});
		this._clips = null;
	}
	private void Play(string clipName)
	{
		this.audioService.Play(this._clips[clipName]);
	}
}
