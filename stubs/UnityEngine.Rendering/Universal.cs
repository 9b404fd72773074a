// Stand-in for URP's UnityEngine.Rendering.Universal: per-camera data (post-processing flag, camera stack, antialiasing) held; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// Holds URP camera settings as plain values, with nothing rendered; the extension adds the
    /// camera data component when the camera lacks one.
    /// </summary>
    public enum AntialiasingMode
    {
        None = 0,
        FastApproximateAntialiasing = 1,
        SubpixelMorphologicalAntiAliasing = 2
    }

    public enum AntialiasingQuality
    {
        High = 2
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public List<Camera> cameraStack { get; } = new List<Camera>();
        public AntialiasingMode antialiasing { get; set; }
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            UniversalAdditionalCameraData data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            if (data == null)
            {
                data = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            }
            return data;
        }
    }
}
