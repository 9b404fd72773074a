// Stand-in for Unity's UnityEngine.Gizmos: editor drawing, inert.
namespace UnityEngine
{
    public class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}
