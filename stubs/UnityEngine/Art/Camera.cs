// Stand-in for Unity's UnityEngine.Camera: held values and pinhole projection from the camera's transform; nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        private float FocalLength()
        {
            return Screen.height * 0.5f / (float)System.Math.Tan(fieldOfView * System.Math.PI / 360.0);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = FocalLength();
            float depth = local.z == 0f ? 1e-6f : local.z;
            return new Vector3(Screen.width * 0.5f + local.x * f / depth, Screen.height * 0.5f + local.y * f / depth, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float f = FocalLength();
            Vector3 local = new Vector3((position.x - Screen.width * 0.5f) / f, (position.y - Screen.height * 0.5f) / f, 1f);
            return new Ray(transform.position, (transform.rotation * local).normalized);
        }
    }
}
