// Stand-in for the Unity engine (UnityEngine): Instantiate's deep clone of a GameObject tree with its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Assembly Engine = typeof(Object).Assembly;

        /// <summary>
        /// Clones the original's whole GameObject at the scene root (original world position and rotation), named
        /// "name(Clone)"; references into the original tree point into the clone. Active clones get Awake and
        /// OnEnable at once after Loop.StartScene.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            var component = original as Component;
            GameObject source = (object)component != null ? component.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, null, map);
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            t._localPosition = source.transform.position;
            t._localRotation = source.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
            }
            if (Loop.Started && clone.activeInHierarchy) Loop.ActiveChanged(clone, false);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.layer = source.layer;
            clone._activeSelf = source._activeSelf;
            map[source] = clone;
            Transform from = source.transform, to = clone.transform;
            map[from] = to;
            to.SetParentRaw(parent);
            to._localPosition = from._localPosition;
            to._localRotation = from._localRotation;
            to._localScale = from._localScale;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in from._children.ToArray())
            {
                CloneTree(child.gameObject, to, map);
            }
            return clone;
        }

        /// <summary>Engine classes: every field not [NonSerialized]; game classes: public or [SerializeField] ones (not readonly).</summary>
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == Engine;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    object value;
                    if (TryCopy(f.GetValue(source), f.FieldType, map, depth, out value)) f.SetValue(target, value);
                }
            }
        }

        private static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (typeof(Delegate).IsAssignableFrom(type) || depth > 10) return false;
            // A null field of a [Serializable] class type stays null in the clone, while Unity's
            // serializer gives such a field a new instance.
            if (value == null) return true;
            var obj = value as Object;
            if ((object)obj != null)
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped)) result = mapped;
                return true;
            }
            Type vt = value.GetType();
            // Any struct is copied as-is here, even one without [Serializable], and a list or
            // array inside it stays shared with the original; Unity copies only structs it can
            // serialize and deep-copies their contents.
            if (vt.IsPrimitive || vt.IsEnum || vt == typeof(string) || vt.IsValueType) return true;
            // Arrays of arrays and lists of lists are copied here, whereas Unity's serializer does
            // not support such nested collections.
            if (vt.IsArray)
            {
                var source = (Array)value;
                Array copy = Array.CreateInstance(vt.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object element;
                    if (!TryCopy(source.GetValue(i), vt.GetElementType(), map, depth + 1, out element)) return false;
                    copy.SetValue(element, i);
                }
                result = copy;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elementType = vt.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value)
                {
                    object element;
                    if (!TryCopy(item, elementType, map, depth + 1, out element)) return false;
                    copy.Add(element);
                }
                result = copy;
                return true;
            }
            if (!vt.IsDefined(typeof(SerializableAttribute), false) || vt.Assembly.GetName().Name.StartsWith("System")) return false;
            result = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(vt, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
            CopyFields(value, result, map, depth + 1);
            return true;
        }
    }
}
