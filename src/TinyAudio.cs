/*
 * Playable components that play clips through AudioService. DynamicClip loads one named clip.
 * RandomClip loads several clips and plays a random one among those already loaded.
 */
using UnityEngine;
using System.Linq;
using UniRx;

public class DynamicClip : MonoBehaviour, Playable
{
    [Zenject.Inject] AudioService service;

    public string name;
    private AudioClip clip;

    [Zenject.PostInject]
    private void Init()
        => service.Clip(name).Subscribe(c => clip = c).AddTo(this);

    public void Play() => service.Play(clip);
}

public class RandomClip : MonoBehaviour, Playable
{
    [Zenject.Inject] AudioService service;

    /// <summary>
    /// Names listed more than once share a single dictionary entry, so each distinct name is
    /// equally likely.
    /// </summary>
    public string[] clips = new string[0];
    private System.Collections.Generic.Dictionary<string, AudioClip> loadedClips =
        new System.Collections.Generic.Dictionary<string, AudioClip>();

    public void Play()
    {
        int numberOfLoaded = loadedClips.Count();
        // When no clips have loaded yet, Play does nothing.
        if (numberOfLoaded > 0)
        {
            // The integer Random.Range excludes its upper bound, so the index is always a valid
            // position in the dictionary.
            int randomIndex = UnityEngine.Random.Range(0, numberOfLoaded);
            var clip = loadedClips.ElementAt(randomIndex);
            service.Play(clip.Value);
        }
    }

    [Zenject.PostInject]
    private void Init()
        => clips.ToList().ForEach(name =>
                    service.Clip(name)
                        .Subscribe(c => loadedClips[name] = c)
                        .AddTo(this)
          );
}
