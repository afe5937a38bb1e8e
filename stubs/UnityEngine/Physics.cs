// Stand-in for the Unity engine (UnityEngine): Physics queries and the per-step physics pass, Ray, RaycastHit, Collision data. Not Unity's code; written from what src calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    /// <summary>
    /// Unity's CollisionFlags also has Above = 2. This stub defines only None, Sides and Below, so
    /// Above cannot be tested here.
    /// </summary>
    [System.Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Below = 4 }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider thisCollider, otherCollider;
        public float separation;
    }

    /// <summary>Contact data handed to OnCollisionEnter/Stay/Exit; seen from the receiver, about the other collider.</summary>
    public class Collision
    {
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts;
        public Collider collider;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class ControllerColliderHit
    {
        public CharacterController controller;
        public Collider collider;
        public Vector3 point, normal, moveDirection;
        public float moveLength;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers = true;
        static readonly bool[,] ignored = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if ((uint)layer1 > 31 || (uint)layer2 > 31) { Debug.LogError("Layer numbers must be >= 0 and < 32"); return; }
            ignored[layer1, layer2] = ignore; ignored[layer2, layer1] = ignore;
        }
        internal static bool Ignored(Collider a, Collider b) => ignored[a.gameObject.layer & 31, b.gameObject.layer & 31];

        // ---- queries ----
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(ray, 0, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray, 0, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(ray, radius, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        /// <summary>As in Unity, colliders the sphere overlaps at the start are returned with distance 0 and point zero.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(new Ray(origin, direction), radius, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        // Sweeps a ray (radius 0) or a sphere along ray against every live collider's world bounds grown by the radius.
        static List<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, bool keepStartOverlaps)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var hits = new List<RaycastHit>();
            foreach (var c in LiveColliders())
            {
                if (((1 << c.gameObject.layer) & layerMask) == 0 || (c.isTrigger && !triggers)) continue;
                // Each collider counts as its world axis-aligned bounds, and a sphere cast counts
                // as a ray against that box grown by the radius on every axis. Unity tests the
                // collider's real shape, so a sphere, a capsule or a rotated box can be hit here
                // where Unity would miss it.
                var b = c.bounds;
                Vector3 r = new Vector3(radius, radius, radius);
                Vector3 mn = b.min - r, mx = b.max + r;
                if (!RayBox(ray.origin, ray.direction, mn, mx, out float t, out Vector3 n))
                {
                    if (keepStartOverlaps && Inside(ray.origin, mn, mx))
                        hits.Add(new RaycastHit { point = Vector3.zero, normal = -ray.direction, distance = 0, collider = c });
                    continue;
                }
                if (t > maxDistance) continue;
                hits.Add(new RaycastHit { point = ray.GetPoint(t) - n * radius, normal = n, distance = t, collider = c });
            }
            // Hits are sorted nearest first, so RaycastAll and SphereCastAll return ordered arrays
            // here. Unity gives no guaranteed order for them.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool Inside(Vector3 p, Vector3 mn, Vector3 mx)
            => p.x > mn.x && p.x < mx.x && p.y > mn.y && p.y < mx.y && p.z > mn.z && p.z < mx.z;

        static float AxisValue(Vector3 v, int a) => a == 0 ? v.x : a == 1 ? v.y : v.z;

        // Slab test. A ray that starts inside the box does not hit it (as Unity's casts).
        static bool RayBox(Vector3 o, Vector3 d, Vector3 mn, Vector3 mx, out float tNear, out Vector3 normal)
        {
            tNear = float.NegativeInfinity; normal = Vector3.zero;
            float tFar = float.PositiveInfinity; int axis = -1;
            for (int a = 0; a < 3; a++)
            {
                float oa = AxisValue(o, a), da = AxisValue(d, a), lo = AxisValue(mn, a), hi = AxisValue(mx, a);
                if (Mathf.Abs(da) < 1e-8f) { if (oa < lo || oa > hi) return false; continue; }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tNear) { tNear = t1; axis = a; }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar) return false;
            }
            if (axis < 0 || tNear < 0) return false;
            float sign = AxisValue(d, axis) > 0 ? -1 : 1;
            normal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
            return true;
        }

        internal static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (var go in GameObject.all.ToArray())
                if (go != null && go.activeInHierarchy)
                    foreach (var c in go.GetComponents<Collider>())
                        if (c.enabled) list.Add(c);
            return list;
        }

        // Outermost object in c's parent chain that holds a Rigidbody or an enabled CharacterController (null: static collider).
        internal static Transform BodyRoot(Component c)
        {
            Transform root = null;
            for (var t = c.transform; t != null; t = t.parent)
            {
                var cc = t.GetComponent<CharacterController>();
                if (t.GetComponent<Rigidbody>() != null || (cc != null && cc.enabled)) root = t;
            }
            return root;
        }

        // Object holding the nearest Rigidbody (else enabled CharacterController) of c, self included.
        static GameObject BodyObject(Collider c)
        {
            var rb = c.attachedRigidbody;
            if (rb != null) return rb.gameObject;
            for (var t = c.transform; t != null; t = t.parent)
            {
                var cc = t.GetComponent<CharacterController>();
                if (cc != null && cc.enabled) return t.gameObject;
            }
            return null;
        }

        static Vector3 VelocityOf(Collider c)
        {
            var rb = c.attachedRigidbody;
            if (rb != null) return rb.isKinematic ? rb.velocity : rb.stepVelocity;
            return c is CharacterController cc ? cc.velocity : Vector3.zero;
        }

        // ---- per-step pass ----
        sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) x, (Collider, Collider) y)
                => (ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2)) || (ReferenceEquals(x.Item1, y.Item2) && ReferenceEquals(x.Item2, y.Item1));
            public int GetHashCode((Collider, Collider) p) => RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
        }
        static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>(new PairComparer());

        /// <summary>Called by the frame loop after each FixedUpdate pass: moves rigidbodies, then sends trigger/collision messages.</summary>
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            var colliders = LiveColliders();
            foreach (var go in GameObject.all.ToArray())
                if (go != null && go.activeInHierarchy)
                    foreach (var rb in go.GetComponents<Rigidbody>())
                        if (!rb.isKinematic) Integrate(rb, colliders, dt);

            int n = colliders.Count;
            var bounds = new Bounds[n];
            var roots = new Transform[n];
            for (int i = 0; i < n; i++) { bounds[i] = colliders[i].bounds; roots[i] = BodyRoot(colliders[i]); }

            var now = new Dictionary<(Collider, Collider), bool>(new PairComparer());
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Any two overlapping bounds under different body roots form a pair. A
                    // kinematic Rigidbody resting against a static non-trigger collider therefore
                    // gets OnCollision messages here, while Unity sends collision messages only
                    // when a non-kinematic Rigidbody is involved.
                    if (roots[i] == roots[j] || !bounds[i].Intersects(bounds[j]) || Ignored(a, b)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && (a is CharacterController ca && !ca.detectCollisions || b is CharacterController cb && !cb.detectCollisions)) continue;
                    now[(a, b)] = trigger;
                }

            foreach (var p in now)
            {
                bool had = touching.TryGetValue(p.Key, out bool wasTrigger) && wasTrigger == p.Value;
                Notify(p.Key.Item1, p.Key.Item2, p.Value, had ? "Stay" : "Enter");
            }
            foreach (var p in touching)
            {
                if (now.TryGetValue(p.Key, out bool t) && t == p.Value) continue;
                if (p.Key.Item1 == null || p.Key.Item2 == null) continue; // destroyed: no Exit, as Unity
                Notify(p.Key.Item1, p.Key.Item2, p.Value, "Exit");
            }
            touching = now;
        }

        static void Notify(Collider a, Collider b, bool trigger, string phase)
        {
            Send(a, b, trigger, phase);
            Send(b, a, trigger, phase);
        }

        static void Send(Collider self, Collider other, bool trigger, string phase)
        {
            if (self == null || other == null) return;
            object arg = other;
            string msg = (trigger ? "OnTrigger" : "OnCollision") + phase;
            if (!trigger)
            {
                Bounds s = self.bounds, o = other.bounds;
                Vector3 mn = Max(s.min, o.min), mx = Min(s.max, o.max);
                // The stub reports one contact at the centre of the overlap of the two bounds,
                // with separation set to the negated smallest overlap depth. Unity reports the
                // contact points found by its solver, often several.
                arg = new Collision
                {
                    collider = other,
                    relativeVelocity = VelocityOf(other) - VelocityOf(self),
                    contacts = new[] { new ContactPoint { point = (mn + mx) * 0.5f, normal = Normal(s, o, mn, mx), thisCollider = self, otherCollider = other, separation = -Mathf.Min(mx.x - mn.x, Mathf.Min(mx.y - mn.y, mx.z - mn.z)) } }
                };
            }
            var go = self.gameObject;
            var body = BodyObject(self);
            if (go.activeInHierarchy) go.Send(msg, arg);
            if (body != null && body != go && body.activeInHierarchy) body.Send(msg, arg);
        }

        // Unit axis of least penetration, pointing from the other collider towards self.
        static Vector3 Normal(Bounds self, Bounds other, Vector3 mn, Vector3 mx)
        {
            Vector3 d = self.center - other.center, o = mx - mn;
            if (o.y <= o.x && o.y <= o.z) return new Vector3(0, d.y >= 0 ? 1 : -1, 0);
            if (o.x <= o.z) return new Vector3(d.x >= 0 ? 1 : -1, 0, 0);
            return new Vector3(0, 0, d.z >= 0 ? 1 : -1);
        }

        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));

        internal static bool OverlapXZ(Bounds a, Bounds b)
            => a.min.x < b.max.x && a.max.x > b.min.x && a.min.z < b.max.z && a.max.z > b.min.z;

        // Highest top of a blocking (non-trigger, other body, not ignored) collider under `own` whose top lies in [low, high].
        internal static Collider Ground(Component self, Bounds own, float low, float high, List<Collider> colliders, out float top)
        {
            Collider best = null; top = float.NegativeInfinity;
            var root = BodyRoot(self) ?? self.transform;
            foreach (var c in colliders)
            {
                if (c.isTrigger || IsUnder(c.transform, root)) continue;
                if (self is Collider sc && Ignored(sc, c)) continue;
                var b = c.bounds;
                if (!OverlapXZ(own, b) || b.max.y < low || b.max.y > high || b.max.y <= top) continue;
                best = c; top = b.max.y;
            }
            return best;
        }

        // A step into the side of a static blocking box (top more than a 0.3 step above the body's bottom) ends at the face,
        // touching it (Unity stops the body there); a body up to 0.1 past a face (turned into it) goes no deeper.
        // Boxes the body is further in or over are left to the rest.
        internal static Vector3 StopAtSides(Component self, Bounds own, Vector3 step, List<Collider> colliders)
        {
            const float e = 0.1f, touch = 0.001f;
            var root = BodyRoot(self) ?? self.transform;
            foreach (var c in colliders)
            {
                // Colliders under any Rigidbody or enabled CharacterController are skipped, so
                // bodies pass sideways through one another and only static boxes stop a side move.
                // In Unity, moving bodies collide with each other too.
                if (c.isTrigger || BodyRoot(c) != null || IsUnder(c.transform, root) || self is Collider sc && Ignored(sc, c)) continue;
                Bounds b = c.bounds, m = new Bounds(own.center + step, own.size);
                if (b.max.y <= own.min.y + 0.3f || b.min.y >= m.max.y || !OverlapXZ(m, b)) continue;
                if (own.max.x <= b.min.x + e) step.x = Mathf.Min(step.x, Mathf.Max(0, b.min.x + touch - own.max.x));
                else if (own.min.x >= b.max.x - e) step.x = Mathf.Max(step.x, Mathf.Min(0, b.max.x - touch - own.min.x));
                else if (own.max.z <= b.min.z + e) step.z = Mathf.Min(step.z, Mathf.Max(0, b.min.z + touch - own.max.z));
                else if (own.min.z >= b.max.z - e) step.z = Mathf.Max(step.z, Mathf.Min(0, b.max.z - touch - own.min.z));
            }
            return step;
        }

        internal static bool IsUnder(Transform t, Transform root)
        {
            for (; t != null; t = t.parent) if (t == root) return true;
            return false;
        }

        /// <summary>
        /// Only the position changes: there is no rotation or angular velocity, no bounce, and no
        /// push from one body onto another, unlike Unity's solver.
        /// </summary>
        static void Integrate(Rigidbody rb, List<Collider> colliders, float dt)
        {
            var v = rb.velocity;
            if (rb.useGravity) v += gravity * dt;
            if (rb.drag > 0) v *= Mathf.Clamp01(1 - rb.drag * dt);
            var f = rb.constraints;
            if ((f & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((f & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((f & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            rb.stepVelocity = v; // before landing, for Collision.relativeVelocity
            Vector3 step = MoveBody(rb, v * dt, colliders, out bool landed);
            if (step.x != v.x * dt) v.x = 0;
            if (step.z != v.z * dt) v.z = 0;
            if (landed)
            {
                v.y = 0;
                // Friction of the default material (0.6) slows what slides on the ground.
                float h = Mathf.Sqrt(v.x * v.x + v.z * v.z), k = h > 0 ? Mathf.Max(0, h + 0.6f * gravity.y * dt) / h : 0;
                v.x *= k; v.z *= k;
            }
            rb.velocity = v;
            rb.transform.position += step;
        }

        /// <summary>The step the body can take: stopped at the sides it meets; a step down ends on the top it reaches.</summary>
        internal static Vector3 MoveBody(Rigidbody rb, Vector3 step, List<Collider> colliders, out bool landed)
        {
            // Own non-trigger colliders give the body's box; without any, the pivot is the box.
            Vector3 from = rb.transform.position, mn = from, mx = from; bool any = false;
            foreach (var c in colliders)
                if (!c.isTrigger && c.attachedRigidbody == rb)
                {
                    var cb = c.bounds;
                    mn = any ? Min(mn, cb.min) : cb.min; mx = any ? Max(mx, cb.max) : cb.max;
                    any = true;
                }
            var own = new Bounds((mn + mx) * 0.5f, mx - mn);
            step = StopAtSides(rb, own, step, colliders);
            landed = false;
            if (step.y <= 0)
            {
                var moved = new Bounds(own.center + step, own.size);
                // A bottom sunk a little into a top is pushed back out onto it (depenetration).
                if (Ground(rb, moved, own.min.y + step.y, own.min.y + 0.1f, colliders, out float top) != null)
                {
                    step.y += top - moved.min.y;
                    landed = true;
                }
            }
            return step;
        }
    }
}
