// Stand-in for Unity's UnityEngine.Sprite: a rect of a texture with pivot and pixels per unit; the physics shape is the rect's outline, as Unity's fallback shape.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            return sprite;
        }

        public Bounds bounds
        {
            get
            {
                // The bounds always cover the whole rect, while a sprite with a tight mesh in
                // Unity can have smaller bounds that follow its opaque pixels.
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public int GetPhysicsShapeCount()
        {
            return rect.width > 0f && rect.height > 0f ? 1 : 0;
        }

        /// <summary>
        /// The shapeIdx argument is ignored, so every index gives the same rectangle, while Unity
        /// returns the shape at that index.
        /// </summary>
        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            physicsShape.Clear();
            float left = -pivot.x / pixelsPerUnit;
            float bottom = -pivot.y / pixelsPerUnit;
            float right = (rect.width - pivot.x) / pixelsPerUnit;
            float top = (rect.height - pivot.y) / pixelsPerUnit;
            physicsShape.Add(new Vector2(left, bottom));
            physicsShape.Add(new Vector2(left, top));
            physicsShape.Add(new Vector2(right, top));
            physicsShape.Add(new Vector2(right, bottom));
            return physicsShape.Count;
        }
    }
}
