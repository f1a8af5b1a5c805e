// Stand-in for the Unity engine (UnityEngine): a plain object model that lets the game's scripts
// run. Objects, components and the lifecycle as the engine runs them; no rendering, no physics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>
        /// Takes effect at the end of the frame, as the engine does it.
        /// </summary>
        public static void Destroy(Object obj) => EngineLoop.Destroy(obj);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Clones the original's object tree and its components; references inside the tree point
        /// at the clones.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // A Component gives its GameObject, and anything else is cast to GameObject, so
            // instantiating another kind of Object, such as a ScriptableObject, throws
            // InvalidCastException here, while Unity clones it.
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            EngineLoop.Cloning = true;
            GameObject clone = source.CloneTree(map);
            foreach (Component component in map.Values.OfType<Component>())
            {
                component.RemapFields(map);
            }
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            EngineLoop.Cloning = false;
            EngineLoop.Activated(clone);
            return (T)map[original];
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public string tag { get; set; } = "Untagged";

        public Transform transform { get; }

        public GameObject gameObject => this;

        /// <summary>
        /// The public constructor gives every new object a RectTransform, whereas in Unity a new
        /// GameObject gets a plain Transform.
        /// </summary>
        public GameObject(string name = "New Game Object") : this(name, new RectTransform()) { }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            this.transform = transform;
            transform.gameObject = this;
            components.Add(transform);
            EngineLoop.Register(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed &&
            (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            EngineLoop.Activated(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            EngineLoop.Activated(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants(includeInactive).SelectMany(o => o.components.OfType<T>()).ToArray();

        /// <summary>
        /// Walks from this object up to the root without checking whether each object is active,
        /// whereas Unity's GetComponentInParent skips inactive objects unless told to include them.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public bool CompareTag(string other) => tag == other;

        /// <summary>
        /// This object and every object below it, in hierarchy order.
        /// </summary>
        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive = true)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transform.Children)
            {
                foreach (GameObject o in child.gameObject.SelfAndDescendants(includeInactive))
                {
                    yield return o;
                }
            }
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var transformCopy = (Transform)transform.ShallowCopy();
            transformCopy.ResetHierarchy();
            var clone = new GameObject(name, transformCopy) { tag = tag, active = active };
            map[this] = clone;
            map[transform] = transformCopy;
            foreach (Component component in components.Skip(1))
            {
                var copy = (Component)component.ShallowCopy();
                copy.gameObject = clone;
                (copy as MonoBehaviour)?.ResetLifecycle();
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (Transform child in transform.Children)
            {
                child.gameObject.CloneTree(map).transform.SetParent(transformCopy, false);
            }
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        /// <summary>
        /// After a clone: fields that point into the original tree point at the clones, and events
        /// start without the original's runtime listeners.
        /// </summary>
        internal void RemapFields(Dictionary<Object, Object> map)
        {
            for (Type type = GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(this);
                    if (value is Object reference && map.TryGetValue(reference, out Object clone))
                    {
                        field.SetValue(this, clone);
                    }
                    else if (value is Events.UnityEventBase)
                    {
                        field.SetValue(this, Activator.CreateInstance(value.GetType()));
                    }
                }
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain property: setting it runs no OnEnable or OnDisable, unlike Unity, which calls
        /// them on a MonoBehaviour whose object is active.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal void ResetLifecycle()
        {
            awoken = false;
            started = false;
        }

        /// <summary>
        /// Runs the routine at once up to its first yield; the frame loop steps it from there.
        /// </summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
    }
}
