// Stand-in for the Unity engine: GameObject (components, active state, tags, layers, lookups).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private static int nextEntityId;

        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfField = true;
        [NonSerialized] internal bool keptOnLoad;
        [NonSerialized] internal readonly bool isAsset;
        [NonSerialized] private Transform transformField;
        [NonSerialized] private readonly int entityId = ++nextEntityId;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            isAsset = Engine.AssetMode > 0;
            transformField = rectTransform ? new RectTransform() : new Transform();
            transformField.Attach(this);
            components.Add(transformField);
            Engine.Register(this);
        }

        public Transform transform => transformField;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && activeSelfField &&
            (transformField.parent == null || transformField.parent.gameObject.activeInHierarchy);
        internal bool InScene => !transformField.root.gameObject.isAsset;

        public int GetEntityId() => entityId;
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            var before = Engine.ActiveStates(this);
            activeSelfField = value;
            Engine.ActiveChanged(before);
        }

        // ---------------- Components ----------------
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transformField is RectTransform))
            {
                var rt = new RectTransform();
                transformField.MoveTo(rt);
                components[components.IndexOf(transformField)] = rt;
                transformField = rt;
                return rt;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in req.Types)
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = AddComponentRaw(type);
            Engine.Added(c);
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            Engine.FillSerializedCollections(c);
            Engine.Components.Add(c);
            c.OnAttached();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transformField; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.components.FirstOrDefault(x => !x.destroyed && x is T);
                if (c != null) return (T)(object)c;
            }
            return default;
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (!c.destroyed && c is T t) result.Add(t);
            foreach (var child in go.transformField.children) Collect(child.gameObject, includeInactive, result);
        }

        // ---------------- Lookup by tag ----------------
        public static GameObject FindWithTag(string tag) =>
            Engine.GameObjects.FirstOrDefault(g => !g.destroyed && g.InScene && g.activeInHierarchy && g.tag == tag);
        /// <summary>
        /// Any string works as a tag here, for this method and for FindWithTag: a tag that is not
        /// defined matches nothing and gives null. Unity instead throws a UnityException for a tag
        /// not defined in its Tag Manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
    }
}
