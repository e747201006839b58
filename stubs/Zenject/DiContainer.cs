// Stand-in for Zenject 3.x's DiContainer: a small reflection container (bindings, singletons, field injection, [PostInject]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ModestTree;
using UnityEngine;

namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }

    public interface IFactory
    {
    }

    public interface IFactory<T> : IFactory
    {
        T Create();
    }

    public class BinderGeneric<TContract>
    {
        readonly DiContainer container;
        readonly string id;

        internal BinderGeneric(DiContainer container, string id)
        {
            this.container = container;
            this.id = id;
        }

        public void ToSingle()
        {
            container.Add(typeof(TContract), id, () => container.Single(typeof(TContract)));
        }

        public void ToInstance(TContract instance)
        {
            container.Add(typeof(TContract), id, () => instance);
        }

        public void ToSingleFactory<TFactory>() where TFactory : IFactory<TContract>
        {
            container.Add(typeof(TContract), id, () => container.Product<TFactory, TContract>());
        }

        public void ToSingleFactory<TFactory, TConcrete>() where TFactory : IFactory<TConcrete> where TConcrete : TContract
        {
            container.Add(typeof(TContract), id, () => container.Product<TFactory, TConcrete>());
        }
    }

    /// <summary>
    /// Singletons are made lazily, one per concrete type (or per factory type), and registered
    /// before their fields are filled, so cycles through fields resolve. [PostInject] methods run
    /// once the outermost injection has filled every field it reached: each object's field
    /// dependencies first, except where that would run in a cycle.
    /// </summary>
    public class DiContainer
    {
        class Binding
        {
            public Type Contract;
            public string Id;
            public Func<object> Get;
        }

        // State 0: fields being filled; 1: filled, [PostInject] pending; 2: [PostInject] running.
        class Node
        {
            public int State;
            public List<object> Deps = new List<object>();
        }

        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, (List<(FieldInfo field, string id)> fields, List<MethodInfo> posts)> members =
            new Dictionary<Type, (List<(FieldInfo, string)>, List<MethodInfo>)>();

        readonly List<Binding> bindings = new List<Binding>();
        readonly Dictionary<Type, object> singles = new Dictionary<Type, object>();
        readonly Dictionary<Type, object> products = new Dictionary<Type, object>();
        readonly Dictionary<object, Node> nodes = new Dictionary<object, Node>(ReferenceEqualityComparer.Instance);
        int depth;

        public DiContainer()
        {
            Add(typeof(DiContainer), null, () => this);
        }

        public BinderGeneric<T> Bind<T>(string id = null)
        {
            return new BinderGeneric<T>(this, id);
        }

        public void BindAllInterfacesToSingle<T>()
        {
            foreach (var i in typeof(T).GetInterfaces()) Add(i, null, () => Single(typeof(T)));
        }

        public T Instantiate<T>()
        {
            // Here, as in Single, only a parameterless constructor is called and nothing is passed
            // to it, while Zenject resolves the chosen constructor's parameters from the bindings.
            var o = (T)Activator.CreateInstance(typeof(T), true);
            Inject(o);
            return o;
        }

        // The game injects a whole tree, inactive objects too.
        public void InjectGameObject(GameObject go, bool recursive, bool includeInactive)
        {
            // In this stub both flags are ignored and every MonoBehaviour in the tree is injected,
            // while Zenject skips child objects when recursive is false and inactive ones when
            // includeInactive is false.
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true)) Inject(b);
        }

        /// <summary>Resolves a bound service (for the player and tests).</summary>
        public T Resolve<T>()
        {
            var o = Resolve(typeof(T), null, "Resolve<" + typeof(T).Name + ">");
            if (depth == 0) Finish(o);
            return (T)o;
        }

        /// <summary>Fills the fields marked with an InjectAttributeBase, then runs [PostInject].</summary>
        public void Inject(object o)
        {
            var node = nodes[o] = new Node();
            var type = o.GetType();
            depth++;
            try {
                foreach (var f in Members(type).fields) {
                    var value = Resolve(f.field.FieldType, f.id, "field '" + f.field.Name + "' of " + type.Name);
                    f.field.SetValue(o, value);
                    node.Deps.AddRange(value as IEnumerable<object> ?? new[] { value });
                }
            } finally {
                depth--;
            }
            node.State = 1;
            if (depth == 0) Finish(o);
        }

        internal void Add(Type contract, string id, Func<object> get)
        {
            bindings.Add(new Binding { Contract = contract, Id = id, Get = get });
        }

        internal object Single(Type type)
        {
            object o;
            if (!singles.TryGetValue(type, out o)) {
                singles[type] = o = Activator.CreateInstance(type, true);
                Inject(o);
            }
            return o;
        }

        internal object Product<TFactory, TConcrete>() where TFactory : IFactory<TConcrete>
        {
            object o;
            if (!products.TryGetValue(typeof(TFactory), out o)) {
                var factory = Instantiate<TFactory>();
                Finish(factory);
                products[typeof(TFactory)] = o = factory.Create();
            }
            return o;
        }

        internal List<object> ResolveAll(Type contract)
        {
            var all = bindings.Where(b => b.Contract == contract && b.Id == null).ToList().Select(b => b.Get()).ToList();
            if (depth == 0) all.ForEach(Finish);
            return all;
        }

        object Resolve(Type type, string id, string site)
        {
            var found = bindings.Where(b => b.Contract == type && b.Id == id).ToList();
            if (found.Count == 1) return found[0].Get();
            if (found.Count == 0 && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var b in bindings.Where(b => b.Contract == type.GetGenericArguments()[0] && b.Id == id).ToList()) list.Add(b.Get());
                return list;
            }
            throw new Exception((found.Count == 0 ? "No binding" : "Several bindings") + " for type " + type.Name
                + (id == null ? "" : " with id '" + id + "'") + " while resolving " + site);
        }

        // Runs the pending [PostInject] methods of o after those of its field dependencies; an object
        // still being filled or already running its [PostInject] (a cycle) is passed over.
        void Finish(object o)
        {
            Node node;
            if (o == null || !nodes.TryGetValue(o, out node) || node.State != 1) return;
            node.State = 2;
            foreach (var d in node.Deps) Finish(d);
            foreach (var m in Members(o.GetType()).posts) m.Invoke(o, BindingFlags.DoNotWrapExceptions, null, null, null);
            nodes.Remove(o);
        }

        // Base class members first; [PostInject] is known by its attribute's name, as the attribute
        // lives in the game's assembly.
        static (List<(FieldInfo field, string id)> fields, List<MethodInfo> posts) Members(Type type)
        {
            (List<(FieldInfo field, string id)> fields, List<MethodInfo> posts) found;
            if (members.TryGetValue(type, out found)) return found;
            found = (new List<(FieldInfo, string)>(), new List<MethodInfo>());
            var chain = new List<Type>();
            for (var t = type; t != null; t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain) {
                // Only fields are gathered in this stub, so a property marked for injection stays
                // unset, while Zenject also injects marked properties.
                foreach (var f in t.GetFields(Declared)) {
                    var inject = f.GetCustomAttribute<InjectAttributeBase>();
                    if (inject != null) found.fields.Add((f, inject.Identifier));
                }
                found.posts.AddRange(t.GetMethods(Declared).Where(m => m.GetCustomAttributes().Any(a => a.GetType().Name == "PostInjectAttribute")));
            }
            return members[type] = found;
        }
    }
}
