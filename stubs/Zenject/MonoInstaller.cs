// Stand-in for Zenject 3.x's MonoInstaller and scene composition root: installs and injects each scene the engine builds.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        protected internal DiContainer Container { get; internal set; }

        public abstract void InstallBindings();
    }

    /// <summary>The container of the current scene (null when the scene has no installer).</summary>
    public static class SceneContainer
    {
        public static DiContainer Current { get; private set; }

#pragma warning disable CA2255 // the engine's scene events must be hooked as soon as the stand-ins load
        [ModuleInitializer]
        internal static void Register()
        {
            Engine.SceneBuilt += roots => Install(roots);
            Engine.SceneAwake += roots => {
                if (Current == null) return;
                foreach (var i in Current.ResolveAll(typeof(IInitializable)).Distinct(ReferenceEqualityComparer.Instance).ToList())
                    ((IInitializable)i).Initialize();
            };
        }

        // Installs the roots' installers, then injects every component of the scene, inactive ones
        // too, children before parents; the installers themselves are skipped.
        static void Install(IList<GameObject> roots)
        {
            var installers = roots.SelectMany(r => r.GetComponents<MonoInstaller>()).ToList();
            Current = installers.Count == 0 ? null : new DiContainer();
            if (Current == null) return;
            foreach (var installer in installers) {
                installer.Container = Current;
                installer.InstallBindings();
            }
            var behaviours = roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)).Where(b => !(b is MonoInstaller));
            foreach (var b in behaviours.OrderByDescending(Depth).ToList()) Current.Inject(b);
        }

        static int Depth(Component c)
        {
            int depth = 0;
            for (var t = c.transform.parent; t != null; t = t.parent) depth++;
            return depth;
        }
    }
}
