// Stand-in for the Unity engine: colliders, rigidbodies and the character controller; no physics engine runs.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds => new Bounds { center = transform.position };
    }

    public class BoxCollider : Collider { }
    public class CapsuleCollider : Collider { }

    /// Collisions don't fire by themselves here.
    public class Collision
    {
        public GameObject gameObject { get; }
    }

    public enum CollisionFlags { None = 0, Sides = 1 }

    public class CharacterController : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 velocity { get; private set; }

        public bool isGrounded { get; private set; }

        /// Moves by the whole motion; no obstacles but the ground, a flat plane at y = 0.
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 p = transform.position + motion;
            isGrounded = p.y <= 0f && motion.y <= 0f;
            if (isGrounded) p.y = 0f;
            transform.position = p;
            velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
            // This is always None here, even when grounded; Unity reports Below for a ground
            // contact.
            return CollisionFlags.None;
        }
    }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionX = 2, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezeRotation = 112, FreezeAll = 126
    }

    public enum ForceMode { Force = 0 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public void MovePosition(Vector3 position) { transform.position = position; }
        /// <summary>
        /// The force goes straight into velocity, ignoring mass and time step; Unity's default mode
        /// scales it by both.
        /// </summary>
        public void AddForce(Vector3 force) { velocity = velocity + force; }
        public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z)); }
        public void AddTorque(Vector3 torque) { }
    }

    public struct RaycastHit
    {
        public Transform transform { get; }
    }

    public static class Physics
    {
        /// <summary>
        /// Casts never hit here, unlike Unity, where they test the scene's colliders.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layermask) => new RaycastHit[0];
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layermask) => false;
    }
}
