/*
 * Describes per-object seasonal changes and applies them when told. While enabled, each component
 * is registered with ChangeWithSeasonManager. The manager calls ChangeSeason with a season index
 * and the current snow-effects setting. The index selects an entry from each Season array for
 * toggles, materials, sprites and terrain layers. Snow particle systems are sized from the snow
 * setting alone. An entry whose array is too short for the index is skipped with a warning.
 */
using FMODUnity;
using UnityEngine;

[System.Serializable]
public class SeasonActivateToggle
{
    public GameObject ToActivate;
    /// <summary>
    /// One flag per season index; true keeps the object active in that season.
    /// </summary>
    public bool[] Season;
}

[System.Serializable]
public class SeasonMaterialChange
{
    public Renderer Renderer;
    public Material[] Season;
}

[System.Serializable]
public class SeasonSpriteChange
{
    public SpriteRenderer Renderer;
    public Sprite[] Season;
}

[System.Serializable]
public class TerrainChange
{
    public Terrain Terrain;
    /// <summary>
    /// Slot in the terrain's layer array that gets replaced.
    /// </summary>
    public int Index;
    public TerrainLayer[] Season;
}

[System.Serializable]
public class SnowSystem
{
    public ParticleSystem System;
    /// <summary>
    /// Particle limit and emission rate for each snow level.
    /// </summary>
    public int OffNum;
    public int LowNum;
    public int HighNum;
    public int OffRate;
    public int LowRate;
    public int HighRate;
}

public class ChangeWithSeason : MonoBehaviour
{
    /// <summary>
    /// Snow levels under which the toggles may be active, as flags; the default allows all three.
    /// </summary>
    public SnowEffectsOptions SnowOptions = SnowEffectsOptions.HIGH | SnowEffectsOptions.LOW | SnowEffectsOptions.OFF;
    public SeasonActivateToggle[] Toggles;
    public SeasonMaterialChange[] Materials;
    public SeasonSpriteChange[] Sprites;
    public TerrainChange[] Terrain;
    public SnowSystem[] SnowSystems;
    private void OnEnable()
    {
        ChangeWithSeasonManager.Register(this);
    }

    private void OnDisable()
    {
        ChangeWithSeasonManager.Unregister(this);
    }

    public void ChangeSeason(int newSeason, SnowEffectsOptions snowOptions)
    {
        if (SnowSystems != null)
        {
            foreach (SnowSystem s in SnowSystems)
            {
                ParticleSystem.MainModule ms = s.System.main;
                ParticleSystem.EmissionModule ems = s.System.emission;
                // Only an exact HIGH or LOW uses those numbers; any other value, including
                // combined flags, uses the Off numbers.
                if (snowOptions == SnowEffectsOptions.HIGH)
                {
                    ms.maxParticles = s.HighNum;
                    ems.rateOverTime = s.HighRate;
                }
                else if (snowOptions == SnowEffectsOptions.LOW)
                {
                    ms.maxParticles = s.LowNum;
                    ems.rateOverTime = s.LowRate;
                }
                else
                {
                    ms.maxParticles = s.OffNum;
                    ems.rateOverTime = s.OffRate;
                }
            }
        }
        
        for (int i = 0; i < Toggles.Length; i++)
        {
            if (newSeason < Toggles[i].Season.Length)
            {
                // Active only when this season's flag is set and SnowOptions contains every flag
                // in the current snow setting.
                Toggles[i].ToActivate.SetActive(Toggles[i].Season[newSeason] && (SnowOptions & snowOptions) == snowOptions);
            }
            else
            {
                Debug.LogWarning("Toggles does not cover current season",this);
            }
        }

        for (int i = 0; i < Materials.Length; i++)
        {
            if (newSeason < Materials[i].Season.Length)
            {
                Materials[i].Renderer.material = Materials[i].Season[newSeason];
            }
            else
            {
                Debug.LogWarning("Materials does not cover current season",this);
            }
        }

        for (int i = 0; i < Sprites.Length; i++)
        {
            if (newSeason < Sprites[i].Season.Length)
            {
                Sprites[i].Renderer.sprite = Sprites[i].Season[newSeason];
            }
            else
            {
                Debug.LogWarning("Sprites does not cover current season",this);
            }
        }

        for (int i = 0; i < Terrain.Length; i++)
        {
            if (newSeason < Terrain[i].Season.Length)
            {
                // Skips the rebuild when the slot already holds this season's layer.
                if (Terrain[i].Terrain.terrainData.terrainLayers[Terrain[i].Index] != Terrain[i].Season[newSeason])
                {
                    // Copies every layer into a new array, replaces the one slot and assigns the
                    // whole array back through the terrainLayers setter.
                    TerrainLayer[] layers = Terrain[i].Terrain.terrainData.terrainLayers;
                    TerrainLayer[] newLayers = new TerrainLayer[layers.Length];
                    for (int j = 0; j < newLayers.Length; j++)
                    {
                        newLayers[j] = layers[j];
                    }
                    newLayers[Terrain[i].Index] = Terrain[i].Season[newSeason];
                    Terrain[i].Terrain.terrainData.terrainLayers = newLayers;
                }
            }
            else
            {
                Debug.LogWarning("Sprites does not cover current season",this);
            }
        }
        
    }
}
