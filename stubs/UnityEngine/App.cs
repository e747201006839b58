// Stand-in for Unity's application services: Application, Debug, Screen, SystemInfo, Random, attributes, enums.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { Android = 11 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }
    public enum SystemLanguage { English = 10, French = 14, German = 15 }
    public enum Space { World = 0 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) { var h = logMessageReceived; if (h != null) h(condition, stackTrace, type); }

        public static string persistentDataPath { get { Directory.CreateDirectory(Engine.PersistentDataPath); return Engine.PersistentDataPath; } }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string version { get { return Engine.Version; } }
        public static string bundleIdentifier { get { return "com.company.product"; } }
        public static bool genuine { get { return true; } }
        public static bool genuineCheckAvailable { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        // The player's "network off" makes the device offline.
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English; // the device's language (a test may set it)
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Only writes the address to standard error; Unity opens it in the device's browser or in
        /// the app that handles it.
        /// </summary>
        public static void OpenURL(string url) { Console.Error.WriteLine("OpenURL: " + url); }
        public static void Quit() { Engine.Quit(); }
    }

    public sealed class Debug
    {
        /// <summary>
        /// Always false here, whereas Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        static void Write(LogType type, string text, string trace)
        {
            Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.RaiseLog(text, trace, type);
        }
        public static void Log(object message) { Write(LogType.Log, "" + message, ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, "" + message, ""); }
        public static void LogError(object message) { Write(LogType.Error, "" + message, ""); }
        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
            Console.Error.WriteLine(exception.StackTrace);
        }
    }

    public sealed class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1080 by 1920, unlike Unity, which reports the current
        /// screen size in pixels.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static int sleepTimeout { get; set; }
    }

    public sealed class SleepTimeout { public const int NeverSleep = -1; }

    public sealed class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in device"; } }
        public static string operatingSystem { get { return "Android OS (stand-in)"; } }
    }

    public static class AndroidJNIHelper { public static bool debug { get; set; } }

    public static class Random
    {
        static System.Random rng = new System.Random();
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        /// <summary>
        /// NextDouble never returns 1, so this gives values in [0, 1), while Unity's value can also
        /// return 1.0.
        /// </summary>
        public static float value { get { return (float)rng.NextDouble(); } }
        public static void InitState(int seed) { rng = new System.Random(seed); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; } }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName, int order) { } }
}

