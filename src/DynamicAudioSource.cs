/*
 * Binds an AudioSource to a named clip from AudioService, and mutes it by the sound or music
 * setting in BaseData. When a clip arrives, the source plays it only if playOnAwake is set and it
 * is not already playing. fadeTo moves the volume toward a target over a set time, one step per
 * frame.
 */
using System;
using UnityEngine;
using System.Linq;
using UniRx;

public class DynamicAudioSource : MonoBehaviour
{
    [Zenject.Inject] AudioService service;
    [Zenject.Inject] BaseData baseData;
    
	public bool isMusic;
    public string name;
    public AudioSource source;

    [Zenject.PostInject]
    public void Init()
    {
        // When no source is assigned, one is added with playOnAwake off, so a late-arriving clip
        // will not start on its own.
        if(source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
        }
        service.Clip(name).Subscribe(c => { 
            source.clip = c; 
            if(source.playOnAwake && !source.isPlaying)
                Play();
        }).AddTo(source.gameObject);

        // isMusic picks which setting controls muting: MusicOn for music, SoundsOn otherwise.
        var soundSetting = !isMusic ? baseData.SoundsOn : baseData.MusicOn;
        soundSetting.Subscribe(isOn => source.mute = !isOn).AddTo(source.gameObject);
    }

    public void Play()
    {
        if(source.isActiveAndEnabled)
            source.Play();
    }

    public void Stop() => source.Stop();

    /// <summary>
    /// Each frame adds deltaTime times the remaining gap divided by the duration. For example, 1.0
    /// to 0.0 over 2 seconds drops by 0.5 per second. After the duration, the exact target is
    /// emitted so per-frame rounding cannot leave the volume short.
    /// </summary>
    public void fadeTo(float volume, TimeSpan duration)
    {
        float vol = source.volume;
        float volumeDiff = volume - vol;
        float secs = (float)duration.TotalSeconds;

        Observable.Concat(
            Observable
                .EveryUpdate()
                .Select(a => Time.deltaTime * volumeDiff / secs)
                .Select(vd => source.volume + vd)
                .TakeUntil(Observable.Return(true).Delay(duration)),
            Observable.Return(volume))
            .Subscribe(vd => source.volume = vd)
			.AddTo(this);
    }
}
