// Stand-in for the Unity engine (UnityEngine): GameObject (components, activation, lookup).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Loop.Objects.Add(this);
        }

        public int layer { get; set; }

        public Transform transform { get { return (Transform)_components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t._parent)
                {
                    if (!t.gameObject._activeSelf) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf || _destroyed) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            Loop.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>Adds the [RequireComponent] types first; after Loop.StartScene an active object gets Awake and OnEnable at once.</summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
                }
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            // Before Loop.StartScene, no Awake or OnEnable is sent here. Unity, by contrast, sends
            // them during AddComponent on an active object. StartScene sends them later for
            // everything that is active by then.
            if (Loop.Started && activeInHierarchy) Loop.Activate(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            c.OnAttached();
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        /// <summary>First match on this object or its descendants that are active in the hierarchy (Unity 4).</summary>
        public T GetComponentInChildren<T>()
        {
            var list = new List<T>();
            if (activeInHierarchy) Collect(list, false);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(list, includeInactive);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive)
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed && c is T) list.Add((T)(object)c);
            }
            foreach (Transform child in transform._children)
            {
                if (includeInactive || child.gameObject._activeSelf) child.gameObject.Collect(list, includeInactive);
            }
        }

        /// <summary>Active object by name, or by path "A/B/C" ("/A/B" starts at a root object).</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Loop.Objects)
            {
                if (go._destroyed || !go.activeInHierarchy || go.name != parts[0]) continue;
                if (name.StartsWith("/") && go.transform._parent != null) continue;
                Transform t = go.transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                {
                    Transform next = null;
                    foreach (Transform child in t._children)
                    {
                        if (child.gameObject._activeSelf && child.name == parts[i])
                        {
                            next = child;
                            break;
                        }
                    }
                    t = next;
                }
                if (t != null) return t.gameObject;
            }
            return null;
        }
    }
}
