// Stand-in for Unity's physics module (Rigidbody, colliders, Physics queries, joints): plain bounds tests, no real simulation engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Rigidbody, the collider shapes and Physics queries: queries gather the enabled colliders on
    /// active objects, filter them by layer mask and trigger setting, cast against each shape's
    /// world bounds (spheres exactly), and sort hits nearest first. Bodies move only through
    /// Integrate, one explicit step per call. Ignored collider pairs are kept in both orders in one
    /// static set shared by all callers.
    /// </summary>
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    /// <summary>
    /// This class has no friction or bounciness settings, unlike Unity's PhysicMaterial, and the
    /// shown code never reads a collider's material.
    /// </summary>
    public class PhysicMaterial : Object
    {
    }

    /// <summary>
    /// Holds the body's state. Forces given with ForceMode.Force/Acceleration are kept until the next
    /// physics step consumes them (Integrate); Impulse/VelocityChange change the velocity at once.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        /// <summary>
        /// This setting is stored but never read, so poses are not smoothed between physics steps,
        /// unlike Unity, where Interpolate and Extrapolate smooth the rendered transform.
        /// </summary>
        public RigidbodyInterpolation interpolation = RigidbodyInterpolation.None;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        internal Vector3 pendingForce;
        internal Vector3 pendingAcceleration;
        internal Vector3 pendingTorque;
        internal bool sleeping;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>The centre of the attached colliders' world bounds, or the position when there are none.</summary>
        public Vector3 worldCenterOfMass
        {
            get
            {
                bool any = false;
                Bounds b = new Bounds();
                foreach (Collider c in GetComponentsInChildren<Collider>())
                {
                    if (!c.enabled || c.attachedRigidbody != this)
                    {
                        continue;
                    }
                    if (!any)
                    {
                        b = c.bounds;
                        any = true;
                    }
                    else
                    {
                        b.Encapsulate(c.bounds);
                    }
                }
                return any ? b.center : position;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            sleeping = false;
            switch (mode)
            {
                case ForceMode.Force:
                    pendingForce += force;
                    break;
                case ForceMode.Acceleration:
                    pendingAcceleration += force;
                    break;
                case ForceMode.Impulse:
                    velocity += force / (mass > 0f ? mass : 1f);
                    break;
                case ForceMode.VelocityChange:
                    velocity += force;
                    break;
            }
        }

        /// <summary>Torque in local axes; a unit inertia per unit mass is assumed.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            torque = transform.TransformDirection(torque);
            sleeping = false;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force:
                    pendingTorque += torque / m;
                    break;
                case ForceMode.Acceleration:
                    pendingTorque += torque;
                    break;
                case ForceMode.Impulse:
                    angularVelocity += torque / m;
                    break;
                case ForceMode.VelocityChange:
                    angularVelocity += torque;
                    break;
            }
        }

        public void Sleep()
        {
            sleeping = true;
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
        }

        public void WakeUp()
        {
            sleeping = false;
        }

        /// <summary>
        /// One plain integration step: gravity, kept forces, drag, then the position and rotation move.
        /// The frame loop calls it each FixedUpdate for non-kinematic bodies.
        /// </summary>
        internal void Integrate(float dt)
        {
            if (isKinematic || sleeping)
            {
                pendingForce = pendingAcceleration = pendingTorque = Vector3.zero;
                return;
            }
            float m = mass > 0f ? mass : 1f;
            Vector3 accel = pendingForce / m + pendingAcceleration;
            if (useGravity)
            {
                accel += Physics.gravity;
            }
            velocity += accel * dt;
            velocity *= Mathf.Clamp01(1f - drag * dt);
            angularVelocity += pendingTorque * dt;
            // Angular damping is a fixed 0.05 per second, with no angularDrag setting, unlike
            // Unity, where Rigidbody.angularDrag sets this damping.
            angularVelocity *= Mathf.Clamp01(1f - 0.05f * dt);
            pendingForce = pendingAcceleration = pendingTorque = Vector3.zero;
            transform.position += velocity * dt;
            float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(angle, angularVelocity.normalized) * transform.rotation;
            }
        }
    }

    public class Collider : Component
    {
        bool _enabled = true;
        public bool isTrigger;
        public PhysicMaterial material;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>The Rigidbody on this object or the nearest parent.</summary>
        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        /// <summary>World-space axis-aligned bounds of the shape.</summary>
        public Bounds bounds
        {
            get { return ComputeBounds(); }
        }

        internal virtual Bounds ComputeBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>Box in local space transformed to world space, as an axis-aligned box.</summary>
        internal Bounds LocalBoxToWorld(Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            Matrix4x4 m = transform.localToWorldMatrix;
            Bounds b = new Bounds(m.MultiplyPoint3x4(center - e), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
                b.Encapsulate(m.MultiplyPoint3x4(center + corner));
            }
            return b;
        }

        internal Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, position));
        }

        /// <summary>
        /// Casts a sphere of the given radius (0 for a ray) against this shape. Returns the travel
        /// distance to first contact; a shape that already contains the start is not hit.
        /// </summary>
        internal virtual bool Cast(Vector3 origin, Vector3 dir, float radius, out float distance, out Vector3 normal)
        {
            Bounds b = bounds;
            b.Expand(radius * 2f);
            return Physics.RayBox(b, origin, dir, out distance, out normal);
        }

        internal virtual bool OverlapsSphere(Vector3 center, float radius)
        {
            Vector3 p = ClosestPointOnBounds(center);
            return (p - center).sqrMagnitude <= radius * radius;
        }
    }

    /// <summary>
    /// A rotated box is tested as the axis-aligned box around its eight corners, so casts and
    /// overlaps can hit empty space near its corners, unlike Unity, which tests the oriented box.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Bounds ComputeBounds()
        {
            return LocalBoxToWorld(center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override Bounds ComputeBounds()
        {
            float r = WorldRadius;
            return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            return Physics.RaySphere(c, WorldRadius + radius, origin, dir, out distance, out normal);
        }

        internal override bool OverlapsSphere(Vector3 point, float r)
        {
            float sum = WorldRadius + r;
            return (transform.TransformPoint(center) - point).sqrMagnitude <= sum * sum;
        }
    }

    /// <summary>
    /// There is no Cast or OverlapsSphere override here, so queries use the axis-aligned box around
    /// the whole capsule, including the space beside its rounded ends, unlike Unity, which tests
    /// the capsule shape.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>Axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction = 1;

        internal override Bounds ComputeBounds()
        {
            Vector3 size = new Vector3(radius * 2f, radius * 2f, radius * 2f);
            float h = Mathf.Max(height, radius * 2f);
            if (direction == 0)
            {
                size.x = h;
            }
            else if (direction == 2)
            {
                size.z = h;
            }
            else
            {
                size.y = h;
            }
            return LocalBoxToWorld(center, size);
        }
    }

    /// <summary>A collider shaped by a mesh; here its shape is the mesh's bounds.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override Bounds ComputeBounds()
        {
            if (sharedMesh == null)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            Bounds local = sharedMesh.bounds;
            return LocalBoxToWorld(local.center, local.size);
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public Collider collider
        {
            get { return m_Collider; }
        }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal Collider m_ThisCollider;
        internal Collider m_OtherCollider;
        internal float m_Separation;

        internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider, float separation)
        {
            m_Point = point;
            m_Normal = normal;
            m_ThisCollider = thisCollider;
            m_OtherCollider = otherCollider;
            m_Separation = separation;
        }

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Collider thisCollider { get { return m_ThisCollider; } }
        public Collider otherCollider { get { return m_OtherCollider; } }
    }

    /// <summary>What OnCollisionEnter/Stay/Exit receive: the other collider and the contacts.</summary>
    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        internal Collision(Collider other, Vector3 relativeVelocity, ContactPoint[] contacts)
        {
            m_Collider = other;
            m_RelativeVelocity = relativeVelocity;
            m_Contacts = contacts ?? new ContactPoint[0];
        }

        public Collider collider { get { return m_Collider; } }
        public ContactPoint[] contacts { get { return m_Contacts; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        /// <summary>The other body's object when it has a rigidbody, else the other collider's object (as in Unity).</summary>
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : m_Collider != null ? m_Collider.gameObject : null; } }
    }

    /// <summary>
    /// A joint only holds its settings, and nothing here constrains the connected bodies, unlike
    /// Unity's joints.
    /// </summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 connectedAnchor;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        /// <summary>
        /// This flag is internal here, so game code cannot set it as it can Unity's public
        /// Physics.queriesHitTriggers.
        /// </summary>
        internal static bool queriesHitTriggers = true;

        static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null)
            {
                return;
            }
            if (ignore)
            {
                ignoredPairs.Add((collider1, collider2));
                ignoredPairs.Add((collider2, collider1));
            }
            else
            {
                ignoredPairs.Remove((collider1, collider2));
                ignoredPairs.Remove((collider2, collider1));
            }
        }

        internal static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return ignoredPairs.Contains((collider1, collider2));
        }

        internal static void ClearIgnored()
        {
            ignoredPairs.Clear();
        }

        /// <summary>Every collider that physics sees now: enabled, not destroyed, on an active object.</summary>
        internal static List<Collider> LiveColliders()
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c != null && c.enabled && c.gameObject.activeInHierarchy)
                {
                    result.Add(c);
                }
            }
            return result;
        }

        static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (((1 << c.gameObject.layer) & layerMask) == 0)
            {
                return false;
            }
            if (c.isTrigger)
            {
                return q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            }
            return true;
        }

        internal static bool CastAgainst(Collider c, Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float d;
            Vector3 n;
            if (!c.Cast(origin, dir, radius, out d, out n) || d > maxDistance)
            {
                return false;
            }
            hit.m_Collider = c;
            hit.distance = d;
            hit.normal = n;
            hit.point = origin + dir * d - n * radius;
            return true;
        }

        static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude == 0f)
            {
                return hits;
            }
            Vector3 dir = direction.normalized;
            foreach (Collider c in LiveColliders())
            {
                RaycastHit hit;
                if (Accepts(c, layerMask, q) && CastAgainst(c, origin, dir, radius, maxDistance, out hit))
                {
                    hits.Add(hit);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool CastFirst(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = CastAll(origin, direction, radius, maxDistance, layerMask, q);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastFirst(origin, direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastFirst(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Every hit along the ray, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastAll(origin, direction, 0f, maxDistance, layermask, queryTriggerInteraction).ToArray();
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return CastFirst(ray.origin, ray.direction, radius, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastAll(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in LiveColliders())
            {
                if (Accepts(c, layerMask, queryTriggerInteraction) && c.OverlapsSphere(position, radius))
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        /// <summary>Slab test of a ray against a box; no hit when the start is inside the box.</summary>
        internal static bool RayBox(Bounds b, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            int axisNear = -1;
            float signNear = 0f;
            Vector3 min = b.min;
            Vector3 max = b.max;
            for (int a = 0; a < 3; a++)
            {
                float o = origin[a];
                float d = dir[a];
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < min[a] || o > max[a])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[a] - o) / d;
                float t2 = (max[a] - o) / d;
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    axisNear = a;
                    signNear = s;
                }
                tFar = Mathf.Min(tFar, t2);
                if (tNear > tFar)
                {
                    return false;
                }
            }
            if (axisNear < 0 || tNear < 0f)
            {
                return false;
            }
            distance = tNear;
            Vector3 n = Vector3.zero;
            n[axisNear] = signNear;
            normal = n;
            return true;
        }

        /// <summary>Ray against a sphere; no hit when the start is inside.</summary>
        internal static bool RaySphere(Vector3 center, float radius, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 oc = origin - center;
            float b = Vector3.Dot(oc, dir);
            float c = oc.sqrMagnitude - radius * radius;
            if (c < 0f)
            {
                return false;
            }
            float disc = b * b - c;
            if (disc < 0f)
            {
                return false;
            }
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f)
            {
                return false;
            }
            distance = t;
            normal = (origin + dir * t - center).normalized;
            return true;
        }
    }
}
