// Stand-in for Unity's UnityEngine.Terrain, TerrainData and TerrainLayer: a flat terrain at height 0 with held layers.
namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        public static Terrain activeTerrain
        {
            get { return FindObjectOfType<Terrain>(); }
        }

        public float SampleHeight(Vector3 worldPosition)
        {
            return 0f;
        }
    }

    public sealed class TerrainData : Object
    {
        public TerrainLayer[] terrainLayers { get; set; } = new TerrainLayer[0];
    }

    public sealed class TerrainLayer : Object
    {
    }
}
