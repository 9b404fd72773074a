// Stand-in for Unity's physics: Collider and its kinds, Rigidbody, CharacterController, Collision, RaycastHit and Physics. Values are held and nothing is simulated; a ray hits the enabled colliders on active objects (but those on the Ignore Raycast layer) whose world bounds it passes through, in no order (a terrain's bounds are the flat ground at its height, with no edge).
namespace UnityEngine
{
    public class Collider : Component
    {
        // Every collider made (on an object, a prefab or a clone), for the ray casts.
        internal static readonly System.Collections.Generic.List<Collider> all = new System.Collections.Generic.List<Collider>();

        public Collider()
        {
            all.Add(this);
        }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal virtual Vector3 LocalCenter
        {
            get { return Vector3.zero; }
        }

        internal virtual Vector3 LocalSize
        {
            get { return Vector3.zero; }
        }

        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 size = LocalSize;
                return new Bounds(transform.TransformPoint(LocalCenter), new Vector3(System.Math.Abs(size.x * scale.x), System.Math.Abs(size.y * scale.y), System.Math.Abs(size.z * scale.z)));
            }
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            Bounds b = bounds;
            Vector3 min = b.min;
            Vector3 max = b.max;
            return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 LocalCenter
        {
            get { return center; }
        }

        internal override Vector3 LocalSize
        {
            get { return size; }
        }
    }

    public class SphereCollider : Collider
    {
        internal override Vector3 LocalSize
        {
            get { return Vector3.one; }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class TerrainCollider : Collider
    {
        internal override Vector3 LocalSize
        {
            get { return new Vector3(float.PositiveInfinity, 0f, float.PositiveInfinity); }
        }
    }

    public class CharacterController : Collider
    {
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
        }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }
    }

    public static class Physics
    {
        // The Ignore Raycast layer, which Unity's default raycast layers leave out.
        private const int IgnoreRaycast = 2;

        public static bool queriesHitBackfaces { get; set; }
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            Collider.all.RemoveAll(collider => collider == null);
            System.Collections.Generic.List<RaycastHit> hits = new System.Collections.Generic.List<RaycastHit>();
            foreach (Collider collider in Collider.all)
            {
                float distance;
                if (collider.enabled && !collider.gameObject.IsAsset && collider.gameObject.activeInHierarchy && collider.gameObject.layer != IgnoreRaycast && Enters(ray, collider.bounds, out distance))
                {
                    hits.Add(new RaycastHit { collider = collider, point = ray.origin + ray.direction * distance, distance = distance });
                }
            }
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
        {
            return RaycastAll(new Ray(origin, direction));
        }

        // Where the ray enters the box, at or ahead of its origin (one that starts inside misses it).
        private static bool Enters(Ray ray, Bounds box, out float distance)
        {
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;
            Vector3 min = box.min;
            Vector3 max = box.max;
            float near = 0f;
            float far = float.PositiveInfinity;
            distance = 0f;
            bool inside = origin.x > min.x && origin.x < max.x && origin.y > min.y && origin.y < max.y && origin.z > min.z && origin.z < max.z;
            if (inside || !Slab(origin.x, direction.x, min.x, max.x, ref near, ref far) || !Slab(origin.y, direction.y, min.y, max.y, ref near, ref far) || !Slab(origin.z, direction.z, min.z, max.z, ref near, ref far))
            {
                return false;
            }
            distance = near;
            return near <= far;
        }

        // Narrows the ray's stretch [near, far] to where it lies between the box's faces on one axis.
        private static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (direction == 0f)
            {
                return origin >= min && origin <= max;
            }
            float t1 = (min - origin) / direction;
            float t2 = (max - origin) / direction;
            near = System.Math.Max(near, System.Math.Min(t1, t2));
            far = System.Math.Min(far, System.Math.Max(t1, t2));
            return true;
        }
    }
}
