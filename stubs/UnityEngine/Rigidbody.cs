// Stand-in for the Unity engine (UnityEngine): Rigidbody, RigidbodyConstraints, ForceMode, Joint, CharacterJoint. Not Unity's code; written from what src calls.
namespace UnityEngine
{
    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    /// <summary>Body moved by Physics.Step: gravity, velocity, frozen axes, landing on colliders below.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public float drag;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        [System.NonSerialized] internal Vector3 stepVelocity;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>A move into a collider stops the body at it, as the physics step does.</summary>
        public void MovePosition(Vector3 position) => transform.position += Physics.MoveBody(this, position - transform.position, Physics.LiveColliders(), out _);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
            }
        }

        /// <summary>Force away from the point, falling off linearly to zero at the radius (0 = no falloff).</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 center = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = position - center;
            float dist = d.magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float k = explosionRadius > 0 ? 1 - dist / explosionRadius : 1;
            AddForce((dist > 0 ? d / dist : Vector3.up) * explosionForce * k, mode);
        }
    }

    public class Joint : Component { }

    public class CharacterJoint : Joint { }
}
