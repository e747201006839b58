// Stand-in for Unity's Resources folder: TextAssets and prefab texts read from <output folder>/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    // A prefab text (Resources/<path>.prefab) names one component type a line, or "Child: Name Type Type" (Name may be
    // "Parent/Name") for a named child
    // with those components; an empty file is a blank placeholder. The asset is made once per path, its null fields
    // filled by Engine.FillFields (a field named like a child points at that child).
    public sealed class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return (Object)LoadPrefab(path) ?? LoadText(path); }
        /// <summary>
        /// Casts whatever Load finds, and a prefab wins over a text, so where both share a path
        /// Load&lt;TextAsset&gt; gives null in this stub, while Unity looks only for an asset of
        /// type T.
        /// </summary>
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
        /// <summary>
        /// Does nothing and returns nothing in this stub, unlike Unity, which starts unloading
        /// unused assets and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        static TextAsset LoadText(string path)
        {
            var file = Path.Combine(Root, path);
            if (!File.Exists(file))
            {
                var dir = Path.GetDirectoryName(file);
                file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(file) + ".*").Where(f => !f.EndsWith(".prefab")).OrderBy(f => f).FirstOrDefault() : null;
            }
            return file == null ? null : new TextAsset { text = File.ReadAllText(file), name = Path.GetFileNameWithoutExtension(path) };
        }

        static GameObject LoadPrefab(string path)
        {
            GameObject go;
            if (prefabs.TryGetValue(path, out go)) return go;
            var file = Path.Combine(Root, path + ".prefab");
            if (!File.Exists(file)) return null;
            go = Engine.NewPrefab(Path.GetFileName(path));
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Trim();
                if (line.Length == 0) continue;
                if (line.StartsWith("Child:"))
                {
                    var parts = line.Substring(6).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    var child = go;
                    foreach (var name in parts[0].Split('/'))
                    {
                        var next = child.transform.Cast<Transform>().Select(k => k.gameObject).FirstOrDefault(k => k.name == name);
                        if (next == null) { next = Engine.NewPrefab(name); next.transform.SetParent(child.transform, false); }
                        child = next;
                    }
                    foreach (var t in parts.Skip(1)) child.AddComponent(Find(t));
                }
                else go.AddComponent(Find(line));
            }
            Engine.FillFields(go);
            return prefabs[path] = go;
        }

        static Type Find(string name)
        {
            Type t;
            if (types.TryGetValue(name, out t)) return t;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                t = all.FirstOrDefault(x => (x.FullName == name || x.Name == name) && typeof(Component).IsAssignableFrom(x));
                if (t != null) break;
            }
            if (t == null) throw new InvalidOperationException("Prefab text names an unknown component type: " + name);
            return types[name] = t;
        }
    }
}
