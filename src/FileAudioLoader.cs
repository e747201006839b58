/*
 * Loads audio clips from an OverrideAudio folder next to the application's data folder, and caches
 * them by name. LoadFromFile tries an .ogg file first, then a .wav, then the default loader. Init
 * loads every clip the default loader lists and fills the cache only once all of them complete.
 * Until then, Load goes to file each time without caching.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zenject;
using UnityEngine;
using UniRx;

public class FileAudioLoader : AudioLoader
{
    [Zenject.Inject]
    public DefaultAudioLoader defaultLoader;
    
	Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();

	public IObservable<AudioClip> Load(string name) 
		=> _clips.ContainsKey(name) ? Observable.Return(_clips[name]) : LoadFromFile(name).Select(nc => nc.clip);

    string BaseUrl(string name) 
        => "file://" + Application.dataPath.Substring(0, Application.dataPath.LastIndexOf("/")) + "/OverrideAudio/" + name;

    public IObservable<NamedClip> LoadFromFile(string name)
    {
        var url = BaseUrl (name);
        var uri = url + ".ogg";
        
        var wavUrl = url + ".wav";
        
        // The final Catch also handles errors from reading audioClip, so any failure falls back to
        // the default loader's clip under the same name.
        return ObservableWWW.GetWWW(uri).Catch<WWW, Exception>(_ => ObservableWWW.GetWWW(wavUrl))
            .Do(www => Debuggable.debug(this, "Loaded: " + www.url))
            .Select(www => www.audioClip).Catch<AudioClip, Exception>(e => defaultLoader.Load(name)).Select(c => new NamedClip{name = name, clip = c});
    }

    [PostInject]
    void Init()
    {
        // WhenAll emits only after every file load completes, and then writes all results into the
        // cache at once.
        defaultLoader
          .Clips
          .Select(nc => LoadFromFile(nc.name))
          .WhenAll()
          .Do(clips => 
              Debuggable.debug(this, "All Audio loaded:\n" + 
              clips.Aggregate(string.Empty, (a, c) => a + BaseUrl(c.name) + "\n")))
          .Subscribe(ncs => 
              ncs.ToList().ForEach(nc => _clips[nc.name] = nc.clip)
          );
    }
}
