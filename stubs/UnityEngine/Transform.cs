// Stand-in for the Unity engine (UnityEngine): Transform (hierarchy, local/world position, rotation, scale).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new List<Transform>();
        [NonSerialized] internal Vector3 _localPosition;
        [NonSerialized] internal Quaternion _localRotation = Quaternion.identity;
        [NonSerialized] internal Vector3 _localScale = Vector3.one;

        internal Transform() { }

        /// <summary>Setting keeps the world position, rotation and scale (Unity 4).</summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (ReferenceEquals(value, _parent)) return;
                for (Transform t = value; t != null; t = t._parent)
                {
                    if (ReferenceEquals(t, this)) return;
                }
                bool wasActive = gameObject.activeInHierarchy;
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                SetParentRaw(value);
                position = p;
                rotation = r;
                Vector3 ps = value == null ? Vector3.one : value.lossyScale;
                _localScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
                Loop.ActiveChanged(gameObject, wasActive);
            }
        }

        internal void SetParentRaw(Transform value)
        {
            if ((object)_parent != null) Loop.RemoveRef(_parent._children, this);
            _parent = value;
            if ((object)value != null) value._children.Add(this);
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }

        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = Normalized(value); } }

        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { _localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = Normalized(_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value); }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            // Multiplies the parent's lossy scale by the local scale axis by axis and ignores the
            // rotations between levels. Unity derives lossyScale from the world matrix, so the two
            // differ when a rotated child sits under a parent with non-uniform scale.
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        /// <summary>
        /// Setting forward turns the rotation by the shortest arc from the world forward axis.
        /// Unity's setter uses Quaternion.LookRotation, which keeps up near world up, so the same
        /// forward can end up with a different roll here.
        /// </summary>
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.FromToRotation(Vector3.forward, value); } }

        private static Quaternion Normalized(Quaternion q)
        {
            float n = (float)Math.Sqrt(Quaternion.Dot(q, q));
            return n > 0f ? new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n) : Quaternion.identity;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = _localPosition + _localRotation * Vector3.Scale(_localScale, position);
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = _parent == null ? position : _parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(_localRotation) * (p - _localPosition);
            return new Vector3(Div(p.x, _localScale.x), Div(p.y, _localScale.y), Div(p.z, _localScale.z));
        }

        /// <summary>Forward points at <paramref name="worldPosition"/>, up as close as possible to <paramref name="worldUp"/>.</summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 forward = worldPosition - position;
            if (forward.sqrMagnitude < 1E-12f) return;
            rotation = Quaternion.LookRotation(forward, worldUp);
        }

        public void Rotate(Vector3 eulerAngles) { localRotation = _localRotation * Quaternion.Euler(eulerAngles); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        /// <summary>
        /// Enumerates a copy of the child list taken when the loop starts, so children added or
        /// reparented during a foreach do not change what it visits. Unity's enumerator reads the
        /// live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }
    }
}
