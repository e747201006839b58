/*
 * Plays a clip at the main camera's position only while the player's sound setting is on, and
 * fetches clips by name through the injected loader.
 */
using System;
using UnityEngine;
using UniRx;
using Zenject;

public class AudioService {
	[Inject]
	private BaseData player;
	[Inject]
	private AudioLoader loader;
	public void Play(AudioClip clip)
    {
        if(clip != null && this.player.SoundsOn.Value)
		AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
    } 

	public IObservable<AudioClip> Clip(string name) => loader.Load(name);
}
