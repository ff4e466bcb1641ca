// Stand-in for the Unity engine (UnityEngine): Physics (fixed step in the XY plane), Rigidbody, ConstantForce, joints, LayerMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum ConfigurableJointMotion
    {
        Locked = 0,
        Limited = 1,
        Free = 2
    }

    [Serializable]
    public struct SoftJointLimit
    {
        public float limit;
    }

    public struct LayerMask
    {
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", null, null, null, "PlayerBody", "PlayerBodyCollision" };

        public static int NameToLayer(string layerName) { return Array.IndexOf(Names, layerName); }
    }

    public static partial class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        internal static readonly List<Joint> Joints = new List<Joint>();

        internal static void Clear()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            Bodies.Clear();
            Joints.Clear();
            Colliders.Clear();
            _triggers.Clear();
            _collisions.Clear();
        }

        /// <summary>Layer PlayerBodyCollision (9) collides only with PlayerBody (8); all other layers with each other.</summary>
        internal static bool LayersCollide(int a, int b)
        {
            if (a == 9) return b == 8;
            if (b == 9) return a == 8;
            return true;
        }

        /// <summary>Velocities (forces, gravity, drag), joint limits on them, positions, joint limits on those, then overlap tests and their messages.</summary>
        internal static void Step(float dt)
        {
            Rigidbody[] bodies = Bodies.FindAll(b => !b._destroyed && b.gameObject.activeInHierarchy).ToArray();
            ConfigurableJoint[] joints = Joints.FindAll(j => !j._destroyed && !j._destroyPending && j.gameObject.activeInHierarchy).ConvertAll(j => j as ConfigurableJoint).ToArray();
            foreach (Rigidbody body in bodies) body.UpdateVelocity(dt);
            foreach (ConfigurableJoint joint in joints)
            {
                if ((object)joint != null) joint.Constrain(false);
            }
            foreach (Rigidbody body in bodies) body.Move(dt);
            foreach (ConfigurableJoint joint in joints)
            {
                if ((object)joint != null) joint.Constrain(true);
            }
            Overlaps();
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        [SerializeField] private bool _isKinematic;
        [NonSerialized] private Vector3 _velocity;
        [NonSerialized] private Vector3 _force;
        [NonSerialized] private Vector3 _velocityChange;
        [NonSerialized] private bool _sleeping;

        public bool isKinematic
        {
            get { return _isKinematic; }
            set
            {
                _isKinematic = value;
                _sleeping = false;
            }
        }

        public Vector3 velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
                if (value != Vector3.zero) _sleeping = false;
            }
        }

        /// <summary>Accumulated and applied at the next physics step.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: _force += force; break;
                case ForceMode.Acceleration: _force += force * mass; break;
                case ForceMode.Impulse: _velocityChange += force / mass; break;
                default: _velocityChange += force; break;
            }
            if (force != Vector3.zero) _sleeping = false;
        }

        /// <summary>Stops the body until a force or a velocity wakes it.</summary>
        public void Sleep()
        {
            _sleeping = true;
            _velocity = _force = _velocityChange = Vector3.zero;
        }

        internal override void OnAttached() { Physics.Bodies.Add(this); }
        internal override void OnDestroyed() { Loop.RemoveRef(Physics.Bodies, this); }

        internal bool IsMoving { get { return !_isKinematic && !_sleeping; } }

        internal void UpdateVelocity(float dt)
        {
            var constant = GetComponent<ConstantForce>();
            if (constant != null && constant.enabled && constant.force != Vector3.zero) AddForce(constant.force);
            if (IsMoving)
            {
                Vector3 v = _velocity + _velocityChange + (_force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
                _velocity = v * Mathf.Clamp01(1f - drag * dt);
            }
            _force = _velocityChange = Vector3.zero;
        }

        internal void Move(float dt)
        {
            if (IsMoving) transform.position += _velocity * dt;
        }
    }

    public class ConstantForce : Behaviour
    {
        public Vector3 force;
    }

    public class Joint : Component
    {
        public Vector3 axis = Vector3.right;
        [SerializeField] private Vector3 _anchor;
        [NonSerialized] internal Vector2 _worldAnchor;
        [NonSerialized] internal float _restDistance;

        /// <summary>Setting it also fixes the world point it is at now (the connected anchor) and the body's distance to it.</summary>
        public Vector3 anchor
        {
            get { return _anchor; }
            set
            {
                _anchor = value;
                _worldAnchor = transform.TransformPoint(value);
                _restDistance = (_worldAnchor - (Vector2)transform.position).magnitude;
            }
        }

        internal override void OnAttached()
        {
            anchor = _anchor;
            Physics.Joints.Add(this);
        }

        internal override void OnDestroyed() { Loop.RemoveRef(Physics.Joints, this); }
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion = ConfigurableJointMotion.Free;
        public SoftJointLimit linearLimit = new SoftJointLimit { limit = float.PositiveInfinity };

        [NonSerialized] private Vector2 _direction;   // from the anchor point to the body before the move
        [NonSerialized] private bool _taut;

        /// <summary>
        /// The body swings round the anchor's world point like Unity's joint with free rotation: its distance to
        /// the point stays within rest distance ± linearLimit.limit (Limited yMotion; Locked = 0). Before the move
        /// a body on the band's edge loses the radial velocity pointing out of the band; after the move it is put
        /// back on the edge, its velocity turned with it (so a swing keeps its speed); a body that only reaches
        /// the edge in this step loses the outward radial velocity.
        /// </summary>
        internal void Constrain(bool afterMove)
        {
            if (yMotion == ConfigurableJointMotion.Free) return;
            var body = GetComponent<Rigidbody>();
            if (body == null || !body.IsMoving) return;
            float limit = yMotion == ConfigurableJointMotion.Locked ? 0f : linearLimit.limit;
            float lo = Mathf.Max(0f, _restDistance - limit), hi = _restDistance + limit;
            Vector3 position = transform.position;
            Vector2 offset = (Vector2)position - _worldAnchor;
            float distance = offset.magnitude;
            if (distance < 1E-06f) return;
            Vector2 n = offset / distance;
            Vector3 v = body.velocity;
            float vn = Vector2.Dot(v, n);
            const float slack = 1E-04f;
            if (!afterMove)
            {
                _direction = n;
                bool outer = distance >= hi - slack * hi, inner = distance <= lo + slack * lo;
                _taut = outer || inner;
                if ((outer && vn > 0f) || (inner && vn < 0f)) body.velocity = new Vector3(v.x - n.x * vn, v.y - n.y * vn, v.z);
                return;
            }
            if (distance <= hi && distance >= lo) return;
            Vector2 target = _worldAnchor + n * (distance > hi ? hi : lo);
            transform.position = new Vector3(target.x, target.y, position.z);
            if (_taut)
            {
                float cos = Vector2.Dot(_direction, n), sin = _direction.x * n.y - _direction.y * n.x;
                body.velocity = new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
            }
            else if (distance > hi ? vn > 0f : vn < 0f)
            {
                body.velocity = new Vector3(v.x - n.x * vn, v.y - n.y * vn, v.z);
            }
        }
    }
}
