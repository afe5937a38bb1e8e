// Stand-in for the Unity engine (UnityEngine): Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider, CharacterController. Not Unity's code; written from what src calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World-space axis-aligned bounds.</summary>
        public virtual Bounds bounds => WorldBox(Vector3.zero, Vector3.one);

        // AABB of a local box (center, size) taken through the transform (position, rotation, lossy scale).
        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            var t = transform;
            Vector3 e = size * 0.5f, mn = Vector3.zero, mx = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                var p = t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                mn = i == 0 ? p : Physics.Min(mn, p); mx = i == 0 ? p : Physics.Max(mx, p);
            }
            return new Bounds((mn + mx) * 0.5f, mx - mn);
        }

        internal static Vector3 Axis(int direction, float along, float across)
            => new Vector3(direction == 0 ? along : across, direction == 1 ? along : across, direction == 2 ? along : across);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        /// <summary>
        /// These bounds are computed even for a disabled collider or an inactive object; Unity
        /// gives empty bounds in those cases.
        /// </summary>
        public override Bounds bounds => WorldBox(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), new Vector3(2 * r, 2 * r, 2 * r));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction = 1;
        /// <summary>
        /// The bounds come from the box around the capsule, taken through the full scale. Unity
        /// scales the capsule's radius by the larger of the two cross-axis scales, so under uneven
        /// scale these bounds can differ from Unity's.
        /// </summary>
        public override Bounds bounds => WorldBox(center, Axis(direction, Mathf.Max(height, 2 * radius), 2 * radius));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public override Bounds bounds => sharedMesh != null ? WorldBox(sharedMesh.bounds.center, sharedMesh.bounds.size) : WorldBox(Vector3.zero, Vector3.one);
    }

    /// <summary>Upright capsule moved by Move; lands on the top of blocking colliders below it, stops at static boxes' sides (no solver).</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f;
        public bool detectCollisions = true;
        public bool isGrounded;
        public Vector3 velocity;
        public CollisionFlags collisionFlags;

        public override Bounds bounds => WorldBox(center, new Vector3(2 * radius, Mathf.Max(height, 2 * radius), 2 * radius));

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            var t = transform;
            Vector3 from = t.position;
            Bounds before = bounds;
            var colliders = Physics.LiveColliders();
            t.position = from + Physics.StopAtSides(this, before, motion, colliders);
            var hits = new List<ControllerColliderHit>();
            var flags = CollisionFlags.None;
            isGrounded = false;
            Collider ground = null;
            if (motion.y < 0)
            {
                Bounds after = bounds;
                ground = Physics.Ground(this, after, after.min.y, before.min.y + stepOffset, colliders, out float top);
                if (ground != null)
                {
                    t.position += new Vector3(0, top - after.min.y, 0);
                    isGrounded = true;
                    flags |= CollisionFlags.Below;
                    var p = t.position;
                    hits.Add(new ControllerColliderHit { collider = ground, point = new Vector3(p.x, top, p.z), normal = Vector3.up });
                }
            }
            // Blocking colliders the capsule now overlaps (or touches) at its sides are reported; static boxes stopped it above.
            Bounds own = bounds;
            var root = Physics.BodyRoot(this) ?? t;
            foreach (var c in colliders)
            {
                if (c == ground || c.isTrigger || Physics.IsUnder(c.transform, root) || Physics.Ignored(this, c)) continue;
                var b = c.bounds;
                if (!own.Intersects(b) || b.max.y <= own.min.y + 0.001f || b.min.y >= own.max.y - 0.001f) continue;
                Vector3 q = Physics.Max(b.min, Physics.Min(b.max, own.center));
                Vector3 d = own.center - q; d.y = 0;
                if (d.sqrMagnitude < 1e-8f) { d = own.center - b.center; d.y = 0; }
                flags |= CollisionFlags.Sides;
                hits.Add(new ControllerColliderHit { collider = c, point = q, normal = d.normalized });
            }
            velocity = Time.deltaTime > 0 ? (t.position - from) / Time.deltaTime : Vector3.zero;
            collisionFlags = flags;
            foreach (var h in hits)
            {
                h.controller = this; h.moveDirection = motion.normalized; h.moveLength = motion.magnitude;
                gameObject.Send("OnControllerColliderHit", h);
            }
            return flags;
        }
    }
}
