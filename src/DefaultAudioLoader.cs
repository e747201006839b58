/*
 * Serves audio clips by name from a serializable list, returning each as a single-value
 * observable.
 */
using UniRx;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

[System.Serializable]
public class DefaultAudioLoader : AudioLoader {

	public NamedClip[] Clips = new NamedClip[0];
	private Dictionary<string, AudioClip> _clips;
    public IObservable<AudioClip> Load(string name)
	{
        // The lookup is built once on first request, so later edits to Clips are not seen;
        // ToDictionary throws on duplicate names.
        if(_clips == null) _clips = Clips.ToDictionary(nc => nc.name, nc => nc.clip);
        if(!_clips.ContainsKey(name)) Debuggable.debug(this, "Audioclip not defined for key: " + name);
        return Observable.Return(_clips[name]);
	}
}
