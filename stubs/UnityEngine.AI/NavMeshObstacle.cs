// Stand-in for Unity's UnityEngine.AI.NavMeshObstacle and OffMeshLink: components that hold their values. An obstacle's box
// (its size about its transform) is carved out of the ground that an agent walks by its velocity; paths stay straight lines.
namespace UnityEngine.AI
{
    public class NavMeshObstacle : Behaviour
    {
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal static bool Carves(Vector3 point)
        {
            foreach (NavMeshObstacle obstacle in Object.FindObjectsOfType<NavMeshObstacle>())
            {
                Vector3 local = obstacle.transform.InverseTransformPoint(point);
                if (obstacle.isActiveAndEnabled && Mathf.Abs(local.x) < obstacle.size.x / 2f && Mathf.Abs(local.z) < obstacle.size.z / 2f)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class OffMeshLink : Behaviour
    {
        public Transform startTransform { get; set; }
        public Transform endTransform { get; set; }
    }
}
