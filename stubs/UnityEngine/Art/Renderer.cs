// Stand-in for Unity's UnityEngine.Renderer, SpriteRenderer, MeshRenderer and ParticleSystemRenderer: materials, sprite and property blocks held; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material shared;
        private MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; }

        public Material material
        {
            get
            {
                if (shared == null || !ReferenceEquals(shared.instanceOwner, this))
                {
                    shared = shared == null ? new Material() : new Material(shared);
                    shared.instanceOwner = this;
                }
                return shared;
            }
            set
            {
                shared = value;
            }
        }

        public Material sharedMaterial
        {
            get { return shared; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(block);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }
}
