// Stand-in for the Unity engine (UnityEngine): colliders, Collision and the XY overlap tests that send trigger/collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        private static int _nextId;

        [SerializeField] private bool m_Enabled = true;
        public bool isTrigger;
        [NonSerialized] internal int _id;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        internal bool IsLive { get { return !_destroyed && !_destroyPending && m_Enabled && !gameObject._destroyPending && gameObject.activeInHierarchy; } }

        /// <summary>Rigidbody on this object or the nearest parent.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t._parent)
                {
                    var body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        internal override void OnAttached()
        {
            _id = ++_nextId;
            Physics.Colliders.Add(this);
        }

        internal override void OnDestroyed() { Loop.RemoveRef(Physics.Colliders, this); }

        /// <summary>World shape: convex core (1, 2 or 4 points in XY) grown by a radius, and its z range.</summary>
        internal virtual Shape GetShape() { return null; }

        internal static float MaxAbs(float a, float b) { return Math.Max(Math.Abs(a), Math.Abs(b)); }
    }

    internal sealed class Shape
    {
        public Vector2[] Core;
        public float Radius;
        public float ZMin, ZMax;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Shape GetShape()
        {
            Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
            // The radius scales by the larger of the x and y scale only, unlike Unity, which takes
            // the largest of all three axes, so a z scale never grows the sphere here.
            float r = radius * MaxAbs(s.x, s.y);
            return new Shape { Core = new Vector2[] { c }, Radius = r, ZMin = c.z - r, ZMax = c.z + r };
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>0 = x, 1 = y, 2 = z.</summary>
        public int direction = 1;

        internal override Shape GetShape()
        {
            Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
            float along = Math.Abs(direction == 0 ? s.x : direction == 1 ? s.y : s.z);
            // The radius scales by one in-plane axis (y for an x capsule, x for a y capsule),
            // unlike Unity, which takes the larger of the two axes across the capsule, z included;
            // only a z capsule uses both x and y.
            float r = radius * (direction == 0 ? Math.Abs(s.y) : direction == 1 ? Math.Abs(s.x) : MaxAbs(s.x, s.y));
            float half = Math.Max(0f, height * along * 0.5f - r);
            if (direction == 2) return new Shape { Core = new Vector2[] { c }, Radius = r, ZMin = c.z - half - r, ZMax = c.z + half + r };
            Vector2 axis = transform.rotation * (direction == 0 ? Vector3.right : Vector3.up) * half;
            return new Shape { Core = new[] { (Vector2)c - axis, (Vector2)c + axis }, Radius = r, ZMin = c.z - r, ZMax = c.z + r };
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Shape GetShape()
        {
            Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
            Quaternion q = transform.rotation;
            Vector2 ax = q * Vector3.right * Math.Abs(size.x * s.x * 0.5f), ay = q * Vector3.up * Math.Abs(size.y * s.y * 0.5f);
            Vector2 c2 = c;
            float hz = Math.Abs(size.z * s.z * 0.5f);
            return new Shape { Core = new[] { c2 + ax + ay, c2 - ax + ay, c2 - ax - ay, c2 + ax - ay }, ZMin = c.z - hz, ZMax = c.z + hz };
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        /// <summary>
        /// This always gives the hit collider's object, unlike Unity, which gives the object of the
        /// hit Rigidbody when there is one, so the two differ for a collider on a child of its
        /// body.
        /// </summary>
        public GameObject gameObject { get { return collider.gameObject; } }
        public Rigidbody rigidbody { get; internal set; }
    }

    public static partial class Physics
    {
        internal static readonly List<Collider> Colliders = new List<Collider>();
        private static Dictionary<long, bool> _triggers = new Dictionary<long, bool>();
        private static Dictionary<long, bool> _collisions = new Dictionary<long, bool>();

        private enum Kind { Enter, Stay, Exit, Collision }

        private struct Contact
        {
            public Kind Kind;
            public Collider A, B;
        }

        /// <summary>
        /// Overlapping pairs of live colliders (layer matrix, a Rigidbody on one side at least): trigger
        /// Enter/Stay/Exit; non-trigger pairs with a non-kinematic body: OnCollisionEnter once and a push-out.
        /// </summary>
        private static void Overlaps()
        {
            var live = Colliders.FindAll(c => c.IsLive);
            var shapes = new Shape[live.Count];
            var bodies = new Rigidbody[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                shapes[i] = live[i].GetShape();
                bodies[i] = live[i].attachedRigidbody;
            }
            var triggers = new Dictionary<long, bool>();
            var collisions = new Dictionary<long, bool>();
            var contacts = new List<Contact>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if ((ra == null && rb == null) || (ra != null && ReferenceEquals(ra, rb))) continue;
                    if (!LayersCollide(a.gameObject.layer, b.gameObject.layer)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool dynA = ra != null && !ra.isKinematic, dynB = rb != null && !rb.isKinematic;
                    if (!trigger && !dynA && !dynB) continue;
                    Vector2 normal;
                    float depth;
                    if (!Overlap(shapes[i], shapes[j], out normal, out depth)) continue;
                    long key = a._id < b._id ? ((long)a._id << 32) | (uint)b._id : ((long)b._id << 32) | (uint)a._id;
                    if (trigger)
                    {
                        triggers[key] = true;
                        contacts.Add(new Contact { Kind = _triggers.ContainsKey(key) ? Kind.Stay : Kind.Enter, A = a, B = b });
                        continue;
                    }
                    collisions[key] = true;
                    // Only OnCollisionEnter is sent, once when a pair starts touching, unlike
                    // Unity, which also sends OnCollisionStay each step while they touch and
                    // OnCollisionExit when they part.
                    if (!_collisions.ContainsKey(key)) contacts.Add(new Contact { Kind = Kind.Collision, A = a, B = b });
                    float share = dynA && dynB ? 0.5f : 1f;
                    if (dynA) PushOut(ra, -normal, depth * share);
                    if (dynB) PushOut(rb, normal, depth * share);
                }
            }
            foreach (long key in _triggers.Keys)
            {
                if (triggers.ContainsKey(key)) continue;
                Collider a = Colliders.Find(c => c._id == (int)(key >> 32)), b = Colliders.Find(c => c._id == (int)key);
                if (a != null && b != null) contacts.Add(new Contact { Kind = Kind.Exit, A = a, B = b });
            }
            _triggers = triggers;
            _collisions = collisions;
            foreach (Contact contact in contacts)
            {
                if (!contact.A.IsLive || !contact.B.IsLive) continue;
                if (contact.Kind == Kind.Collision)
                {
                    Rigidbody ra = contact.A.attachedRigidbody, rb = contact.B.attachedRigidbody;
                    SendTo(contact.A, ra, "OnCollisionEnter", new Collision { collider = contact.B, rigidbody = rb });
                    SendTo(contact.B, rb, "OnCollisionEnter", new Collision { collider = contact.A, rigidbody = ra });
                    continue;
                }
                string message = contact.Kind == Kind.Enter ? "OnTriggerEnter" : contact.Kind == Kind.Stay ? "OnTriggerStay" : "OnTriggerExit";
                SendTo(contact.A, contact.A.attachedRigidbody, message, contact.B);
                if (contact.B.IsLive && contact.A.IsLive) SendTo(contact.B, contact.B.attachedRigidbody, message, contact.A);
            }
        }

        /// <summary>Every behaviour on the collider's object and on its Rigidbody's object (even disabled ones, like Unity).</summary>
        private static void SendTo(Collider collider, Rigidbody body, string message, object argument)
        {
            var objects = new List<GameObject> { collider.gameObject };
            if (body != null && !ReferenceEquals(body.gameObject, collider.gameObject)) objects.Add(body.gameObject);
            foreach (GameObject go in objects)
            {
                foreach (Component c in go._components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if ((object)mb != null && mb._awoken && !mb._destroyed && go.activeInHierarchy) Loop.Send(mb, message, argument);
                }
            }
        }

        /// <summary>Moves the body out along the normal and removes its velocity into the contact.</summary>
        private static void PushOut(Rigidbody body, Vector2 normal, float depth)
        {
            body.transform.position += (Vector3)(normal * depth);
            Vector3 v = body.velocity;
            float into = -Vector2.Dot(v, normal);
            if (into > 0f) body.velocity = v + (Vector3)(normal * into);
        }

        private static bool Overlap(Shape a, Shape b, out Vector2 normal, out float depth)
        {
            normal = Vector2.up;
            depth = 0f;
            if (a.ZMax < b.ZMin || b.ZMax < a.ZMin) return false;
            Vector2 pa, pb;
            float distance = CoreDistance(a.Core, b.Core, out pa, out pb);
            float reach = a.Radius + b.Radius;
            if (distance >= reach && !(reach == 0f && distance == 0f)) return false;
            if (distance > 1E-05f)
            {
                normal = (pb - pa) / distance;
                depth = reach - distance;
                return true;
            }
            Vector2 d = Centroid(b.Core) - Centroid(a.Core);
            if (d.sqrMagnitude > 1E-10f) normal = d.normalized;
            depth = reach;
            return true;
        }

        private static Vector2 Centroid(Vector2[] points)
        {
            Vector2 sum = Vector2.zero;
            foreach (Vector2 p in points) sum += p;
            return sum / points.Length;
        }

        /// <summary>Distance between two convex point sets (point, segment or rectangle), 0 when they intersect.</summary>
        private static float CoreDistance(Vector2[] a, Vector2[] b, out Vector2 pa, out Vector2 pb)
        {
            pa = a[0];
            pb = b[0];
            if ((b.Length > 2 && Inside(a[0], b)) || (a.Length > 2 && Inside(b[0], a))) return 0f;
            float best = float.MaxValue;
            for (int i = 0; i < a.Length; i++)
            {
                for (int j = 0; j < b.Length; j++)
                {
                    Vector2 a0 = a[i], a1 = a[(i + 1) % a.Length], b0 = b[j], b1 = b[(j + 1) % b.Length];
                    if (a.Length > 1 && b.Length > 1 && Cross(a0, a1, b0, b1)) return 0f;
                    Vector2 q = Closest(a0, b0, b1);
                    float d = (q - a0).magnitude;
                    if (d < best) { best = d; pa = a0; pb = q; }
                    q = Closest(b0, a0, a1);
                    d = (q - b0).magnitude;
                    if (d < best) { best = d; pa = q; pb = b0; }
                }
            }
            return best;
        }

        private static Vector2 Closest(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float sq = ab.sqrMagnitude;
            return sq < 1E-12f ? a : a + ab * Mathf.Clamp01(Vector2.Dot(p - a, ab) / sq);
        }

        private static float Side(Vector2 a, Vector2 b, Vector2 p) { return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x); }

        private static bool Cross(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
        {
            return Side(q1, q2, p1) * Side(q1, q2, p2) < 0f && Side(p1, p2, q1) * Side(p1, p2, q2) < 0f;
        }

        private static bool Inside(Vector2 p, Vector2[] polygon)
        {
            bool pos = false, neg = false;
            for (int i = 0; i < polygon.Length; i++)
            {
                float s = Side(polygon[i], polygon[(i + 1) % polygon.Length], p);
                pos |= s > 0f;
                neg |= s < 0f;
            }
            return (pos || neg) && !(pos && neg);
        }
    }
}
