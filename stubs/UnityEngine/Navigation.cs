// Stand-in for the Unity engine: the navigation agent, moved only by what it is told (no nav mesh, no steering).
namespace UnityEngine
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; }
    }

    public class NavMeshAgent : Behaviour
    {
        public Vector3 destination { get; set; }
        public float speed { get; set; } = 3.5f;
        public bool pathPending => false;
        public bool isOnOffMeshLink => false;
        public float remainingDistance => (destination - transform.position).magnitude;
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; return true; }
        public void Move(Vector3 offset) { transform.position = transform.position + offset; }
        /// <summary>
        /// Always reports a complete path in this stub, unlike Unity, which returns false when no
        /// path is found.
        /// </summary>
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { path.status = NavMeshPathStatus.PathComplete; return true; }
        public void CompleteOffMeshLink() { }
        public void Stop(bool stopUpdates) { }
        public void Resume() { }
    }
}
