// Stand-in for Unity's physics simulation step (plain): bodies integrate, overlapping bounds are pushed apart, collision and trigger messages are sent.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Runs once per fixed step, before the scripts' FixedUpdate. Every collider is its world bounds
    /// (a terrain is its heights). As in Unity, a pair needs a rigidbody to be seen: a trigger pair at
    /// least one body, a collision pair at least one awake non-kinematic body; colliders of the same
    /// body never meet.
    /// </summary>
    internal static class PhysicsStep
    {
        /// <summary>Bounds closer than this count as touching, so a body resting on a surface stays in contact.</summary>
        const float Skin = 0.001f;

        class Shape
        {
            public Collider collider;
            public Rigidbody body;
            public Bounds bounds;
            /// <summary>How far the body's own motion moved it this step: bounds minus this is where it was before.</summary>
            public Vector3 moved;
        }

        struct Contact
        {
            public Collider a, b;
            public bool trigger;
            public Vector3 point, normal, relativeVelocity;
            public float depth;
        }

        /// <summary>The pairs that touched after the last step, with whether they were a trigger pair.</summary>
        static Dictionary<(Collider, Collider), bool> s_Touching = new Dictionary<(Collider, Collider), bool>();

        [ModuleInitializer]
        internal static void Register()
        {
            Engine.PhysicsStep += Step;
            Engine.Resetting += () => { s_Touching.Clear(); Physics.ClearIgnored(); };
        }

        static void Step()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f)
            {
                return;
            }
            var moved = new Dictionary<Rigidbody, Vector3>();
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                Vector3 before = rb.position;
                rb.Integrate(dt);
                moved[rb] = rb.position - before;
            }

            var shapes = new List<Shape>();
            foreach (Collider c in Physics.LiveColliders())
            {
                Rigidbody rb = c.attachedRigidbody;
                if (rb != null && !rb.detectCollisions)
                {
                    continue;
                }
                Vector3 m;
                shapes.Add(new Shape { collider = c, body = rb, bounds = c.bounds, moved = rb != null && moved.TryGetValue(rb, out m) ? m : Vector3.zero });
            }

            // Sorted along x, each shape meets only those that start before it ends; two static shapes never meet.
            shapes.Sort((p, q) => p.bounds.min.x.CompareTo(q.bounds.min.x));
            var contacts = new List<Contact>();
            for (int i = 0; i < shapes.Count; i++)
            {
                for (int j = i + 1; j < shapes.Count && shapes[j].bounds.min.x <= shapes[i].bounds.max.x + Skin; j++)
                {
                    if (shapes[i].body != null || shapes[j].body != null)
                    {
                        Pair(shapes, shapes[i], shapes[j], contacts);
                    }
                }
            }

            var now = new Dictionary<(Collider, Collider), bool>();
            foreach (Contact c in contacts)
            {
                bool stay = s_Touching.ContainsKey((c.a, c.b)) || s_Touching.ContainsKey((c.b, c.a));
                now[(c.a, c.b)] = c.trigger;
                if (c.trigger)
                {
                    Send(c.a, stay ? "OnTriggerStay" : "OnTriggerEnter", c.b);
                    Send(c.b, stay ? "OnTriggerStay" : "OnTriggerEnter", c.a);
                }
                else
                {
                    var pa = new ContactPoint(c.point, c.normal, c.a, c.b, -c.depth);
                    var pb = new ContactPoint(c.point, -c.normal, c.b, c.a, -c.depth);
                    Send(c.a, stay ? "OnCollisionStay" : "OnCollisionEnter", new Collision(c.b, c.relativeVelocity, new[] { pa }));
                    Send(c.b, stay ? "OnCollisionStay" : "OnCollisionEnter", new Collision(c.a, -c.relativeVelocity, new[] { pb }));
                }
            }
            // A pair that stopped touching exits; one whose collider went away (destroyed, disabled,
            // deactivated) or that is now ignored is dropped without a message, as in Unity 5.
            foreach (var old in s_Touching)
            {
                Collider a = old.Key.Item1, b = old.Key.Item2;
                if (now.ContainsKey((a, b)) || now.ContainsKey((b, a)) || !Live(a) || !Live(b) || Physics.GetIgnoreCollision(a, b))
                {
                    continue;
                }
                if (old.Value)
                {
                    Send(a, "OnTriggerExit", b);
                    Send(b, "OnTriggerExit", a);
                }
                else
                {
                    Send(a, "OnCollisionExit", new Collision(b, Vector3.zero, null));
                    Send(b, "OnCollisionExit", new Collision(a, Vector3.zero, null));
                }
            }
            s_Touching = now;
        }

        static void Pair(List<Shape> shapes, Shape a, Shape b, List<Contact> contacts)
        {
            Vector3 apart = Overlaps(a.bounds, b.bounds);
            if (a.body == b.body || apart.x < -Skin || apart.y < -Skin || apart.z < -Skin || Physics.GetIgnoreCollision(a.collider, b.collider))
            {
                return;
            }
            bool trigger = a.collider.isTrigger || b.collider.isTrigger;
            float ia = InverseMass(a.body), ib = InverseMass(b.body);
            if (!trigger && ia + ib <= 0f)
            {
                return;
            }
            Vector3 normal, point, away;
            float depth;
            if (!Overlap(a, b, out normal, out away, out depth, out point))
            {
                return;
            }
            Vector3 va = a.body != null ? a.body.velocity : Vector3.zero;
            Vector3 vb = b.body != null ? b.body.velocity : Vector3.zero;
            contacts.Add(new Contact { a = a.collider, b = b.collider, trigger = trigger, point = point, normal = normal, depth = depth, relativeVelocity = va - vb });
            if (trigger)
            {
                return;
            }
            // Pushed apart by inverse mass; the speed into each other is taken out.
            Vector3 push = away * Mathf.Max(depth, 0f);
            Move(shapes, a, push * (ia / (ia + ib)));
            Move(shapes, b, -push * (ib / (ia + ib)));
            float into = Vector3.Dot(va - vb, away);
            if (into < 0f)
            {
                float j = -into / (ia + ib);
                if (ia > 0f)
                {
                    a.body.velocity += away * (j * ia);
                }
                if (ib > 0f)
                {
                    b.body.velocity -= away * (j * ib);
                }
            }
        }

        /// <summary>Zero for no body, a kinematic or a sleeping one: those are not pushed.</summary>
        static float InverseMass(Rigidbody rb)
        {
            if (rb == null || rb.isKinematic || rb.sleeping)
            {
                return 0f;
            }
            return 1f / (rb.mass > 0f ? rb.mass : 1f);
        }

        static void Move(List<Shape> shapes, Shape s, Vector3 delta)
        {
            if (delta == Vector3.zero)
            {
                return;
            }
            s.body.position += delta;
            foreach (Shape o in shapes)
            {
                if (o.body == s.body)
                {
                    o.bounds.center += delta;
                }
            }
        }

        /// <summary>
        /// Whether a touches b; normal is the way b's surface faces a, away the way a is moved out of b,
        /// depth how far it is in, point is on b's surface. Against a box the axis is the one a came in
        /// through this step (the smallest overlap among them), so a fast body does not come out on the
        /// far side; against a terrain a goes up to the surface.
        /// </summary>
        static bool Overlap(Shape a, Shape b, out Vector3 normal, out Vector3 away, out float depth, out Vector3 point)
        {
            if (b.collider is TerrainCollider)
            {
                return OnTerrain(a.bounds, (TerrainCollider)b.collider, out normal, out away, out depth, out point);
            }
            if (a.collider is TerrainCollider)
            {
                bool hit = OnTerrain(b.bounds, (TerrainCollider)a.collider, out normal, out away, out depth, out point);
                normal = -normal;
                away = -away;
                return hit;
            }
            normal = away = point = Vector3.zero;
            depth = 0f;
            Bounds A = a.bounds, B = b.bounds;
            Vector3 over = Overlaps(A, B);
            if (over.x < -Skin || over.y < -Skin || over.z < -Skin)
            {
                return false;
            }
            Vector3 ca = A.center - a.moved, cb = B.center - b.moved;
            Vector3 before = Overlaps(new Bounds(ca, A.size), new Bounds(cb, B.size));
            int axis = -1;
            for (int k = 0; k < 3; k++)
            {
                if (before[k] <= Skin && (axis < 0 || over[k] < over[axis]))
                {
                    axis = k;
                }
            }
            for (int k = 0; axis < 0 && k < 3; k++)
            {
                if (over[k] <= over[0] && over[k] <= over[1] && over[k] <= over[2])
                {
                    axis = k;
                }
            }
            float side = ca[axis] != cb[axis] ? Mathf.Sign(ca[axis] - cb[axis]) : Mathf.Sign(A.center[axis] - B.center[axis]);
            normal[axis] = side;
            away = normal;
            depth = over[axis];
            point = (Vector3.Max(A.min, B.min) + Vector3.Min(A.max, B.max)) * 0.5f;
            point[axis] = side > 0f ? B.max[axis] : B.min[axis];
            return true;
        }

        static Vector3 Overlaps(Bounds a, Bounds b)
        {
            return Vector3.Min(a.max, b.max) - Vector3.Max(a.min, b.min);
        }

        /// <summary>A body is on the terrain when its lowest point is at or under the height below its centre; it goes straight up out of it.</summary>
        static bool OnTerrain(Bounds body, TerrainCollider terrain, out Vector3 normal, out Vector3 away, out float depth, out Vector3 point)
        {
            float h;
            point = Vector3.zero;
            away = Vector3.up;
            depth = 0f;
            if (!terrain.SurfaceAt(body.center.x, body.center.z, out h, out normal) || body.min.y > h + Skin)
            {
                return false;
            }
            depth = h - body.min.y;
            point = new Vector3(body.center.x, h, body.center.z);
            return true;
        }

        static bool Live(Collider c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        /// <summary>To the collider's object, and to its body's object when that is a parent.</summary>
        static void Send(Collider self, string message, object arg)
        {
            if (self == null)
            {
                return;
            }
            GameObject go = self.gameObject;
            Messages.Send(go, message, arg);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != go)
            {
                Messages.Send(rb.gameObject, message, arg);
            }
        }
    }
}
