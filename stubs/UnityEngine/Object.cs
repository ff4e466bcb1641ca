// Stand-in for the Unity engine (UnityEngine): Object (null for destroyed objects, Destroy, Instantiate, Find) and the attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal string _name = "";
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] internal bool _destroyPending;

        public string name
        {
            get
            {
                var c = this as Component;
                return c != null ? c.gameObject._name : _name;
            }
            set
            {
                var c = this as Component;
                if (c != null) c.gameObject._name = value;
                else _name = value;
            }
        }

        private static bool IsNull(Object o) { return (object)o == null || o._destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public override bool Equals(object other)
        {
            if (other == null) return _destroyed;
            var o = other as Object;
            return (object)o != null && this == o;
        }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>Clone of the original's whole GameObject tree; returns the clone's counterpart of <paramref name="original"/>.</summary>
        public static Object Instantiate(Object original) { return Cloner.Instantiate(original); }

        /// <summary>Destroyed at the end of the frame (OnDisable, OnDestroy), then == null.</summary>
        public static void Destroy(Object obj)
        {
            // Destroying a Transform is silently ignored here, unlike Unity, which logs an error
            // and keeps the component.
            if (IsNull(obj) || obj._destroyPending || obj is Transform) return;
            obj._destroyPending = true;
            Loop.PendingDestroy.Add(obj);
        }

        /// <summary>Components (or GameObjects) of the type on objects active in the hierarchy; the array's element type is <paramref name="type"/>.</summary>
        public static Object[] FindObjectsOfType(Type type) { return Find(type, false); }

        internal static Object[] Find(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (GameObject go in Loop.Objects)
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go._components)
                {
                    if (type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            var result = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
            found.CopyTo(result);
            return result;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
