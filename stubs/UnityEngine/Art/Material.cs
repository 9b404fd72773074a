// Stand-in for Unity's UnityEngine.Material and MaterialPropertyBlock: shader properties held in dictionaries by name.
using System.Collections.Generic;

namespace UnityEngine
{
    // Held properties; the owner lets a copy made by Instantiate (which shares this object) take its own copy before writing.
    internal class ShaderProperties
    {
        internal object owner;
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        internal void CopyFrom(ShaderProperties other)
        {
            floats.Clear();
            colors.Clear();
            textures.Clear();
            if (other == null)
            {
                return;
            }
            foreach (KeyValuePair<string, float> pair in other.floats)
            {
                floats[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, Color> pair in other.colors)
            {
                colors[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, Texture> pair in other.textures)
            {
                textures[pair.Key] = pair.Value;
            }
        }

        internal bool Has(string name)
        {
            return floats.ContainsKey(name) || colors.ContainsKey(name) || textures.ContainsKey(name);
        }
    }

    public class Material : Object
    {
        private ShaderProperties held;
        internal Renderer instanceOwner;

        internal Material()
        {
        }

        private ShaderProperties properties
        {
            get
            {
                if (held == null || !ReferenceEquals(held.owner, this))
                {
                    ShaderProperties copy = new ShaderProperties();
                    copy.CopyFrom(held);
                    copy.owner = this;
                    held = copy;
                }
                return held;
            }
        }

        public Material(Material source)
        {
            if (!ReferenceEquals(source, null))
            {
                name = source.name;
                shader = source.shader;
                properties.CopyFrom(source.held);
                mainTextureScale = source.mainTextureScale;
                mainTextureOffset = source.mainTextureOffset;
            }
        }

        public Shader shader { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        /// <summary>
        /// This is true only for names that were given a value on this material or copied into it.
        /// Unity asks the shader instead, so a property the shader declares but nobody set is true
        /// there and false here.
        /// </summary>
        public bool HasProperty(string name)
        {
            return properties.Has(name);
        }

        public void SetFloat(string name, float value)
        {
            properties.floats[name] = value;
        }

        public float GetFloat(string name)
        {
            properties.floats.TryGetValue(name, out float value);
            return value;
        }

        public void SetColor(string name, Color value)
        {
            properties.colors[name] = value;
        }

        public Color GetColor(string name)
        {
            properties.colors.TryGetValue(name, out Color value);
            return value;
        }

        public void SetTexture(string name, Texture value)
        {
            properties.textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            properties.textures.TryGetValue(name, out Texture value);
            return value;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly ShaderProperties properties = new ShaderProperties();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            properties.CopyFrom(other?.properties);
        }

        public void SetFloat(string name, float value)
        {
            properties.floats[name] = value;
        }

        public void SetColor(string name, Color value)
        {
            properties.colors[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            properties.textures[name] = value;
        }
    }
}
