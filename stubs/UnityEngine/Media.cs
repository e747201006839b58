// Stand-in for Unity's animation, audio, particles, camera, textures, sprites and immediate-mode GUI: they hold state, nothing is drawn or played.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
    }

    // The controller is a small map the scene builder or prefab gives: EnableState is reached on enable, TriggerStates[trigger] on that trigger.
    public class Animator : Behaviour
    {
        public string EnableState;
        public string InactiveState; // a state whose clip ends by keying the animator's object inactive
        public Dictionary<string, string> TriggerStates = new Dictionary<string, string>();
        // StateEvents[state] names the method that an animation event at the end of that state's clip calls on this object's behaviours, EventDelay s after the state is reached while the Animator runs.
        public Dictionary<string, string> StateEvents = new Dictionary<string, string>();
        const float EventDelay = 1f;
        string state;
        float eventTime = -1f;

        void Update()
        {
            if (eventTime < 0f || Time.time < eventTime) return;
            eventTime = -1f;
            foreach (var b in gameObject.GetComponents<MonoBehaviour>()) Engine.Send(b, StateEvents[state]);
        }

        void OnEnable() { if (EnableState != null) state = EnableState; }

        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (char c in name) h = (h ^ c) * 16777619; return h; }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { fullPathHash = state == null ? 0 : StringToHash("Base Layer." + state) }; }
        public void SetTrigger(string name)
        {
            string s;
            if (!TriggerStates.TryGetValue(name, out s)) return;
            state = s;
            eventTime = StateEvents.ContainsKey(s) ? Time.time + EventDelay : -1f;
            if (s == InactiveState) gameObject.SetActive(false);
        }
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioListener : Behaviour { public static bool pause { get; set; } }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public sealed class ParticleSystem : Component
    {
        public void Emit(int count) { }
    }

    // Screen and world coordinates are the same.
    public sealed class Camera : Behaviour
    {
        public static Camera main { get { return (Camera)Object.FindObjectOfType(typeof(Camera)); } }
        public float orthographicSize { get; set; } = 5f;
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    // Keeps the PNG bytes it was given; width and height come from the PNG header.
    public sealed class Texture2D : Texture
    {
        byte[] png;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            png = (byte[])data.Clone();
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
        public byte[] EncodeToPNG() { return png == null ? null : (byte[])png.Clone(); }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
    }

    public sealed class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
    }
    public sealed class GUISkin : Object { public GUIStyle box { get; set; } = new GUIStyle(); }
    public sealed class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color backgroundColor { get; set; }
        public static Color contentColor { get; set; }
        public static void Box(Rect position, string text) { }
    }
}
