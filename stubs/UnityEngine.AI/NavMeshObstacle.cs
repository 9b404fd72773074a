// Stand-in for Unity's UnityEngine.AI.NavMeshObstacle and OffMeshLink: components that hold their values; nothing is carved.
namespace UnityEngine.AI
{
    public class NavMeshObstacle : Behaviour
    {
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
    }

    public class OffMeshLink : Behaviour
    {
        public Transform startTransform { get; set; }
        public Transform endTransform { get; set; }
    }
}
