// Stand-in for the Post Processing package's UnityEngine.Rendering.PostProcessing.PostProcessLayer: an inert component.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour
    {
    }
}
