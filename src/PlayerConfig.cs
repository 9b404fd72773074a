/*
 * Holds the player's settings as one serializable object read by Newtonsoft.Json: volumes, display
 * and effect quality, gameplay toggles and a user identifier. Field initializers supply the
 * defaults of a new config.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class PlayerConfig
{
    public float MasterVolume = 1.0f;
    public float MusicVolume = 0.5f;
    public float SoundEffectVolume = 0.5f;
    public float AmbientVolume = 0.5f;
    public int VSyncCount = 1;
    public int Language = -1;

    public bool SmallpoxVisible = true;
    
    //Effects
    //Snow
    public SnowEffectsOptions SnowEffects = SnowEffectsOptions.HIGH;
    
    public float CaveBrightness;
    public bool Clock24;
    public int FishingMode;
    
    /// <summary>
    /// DefaultValue only informs Json.NET's default-value handling; fields without an initializer
    /// still start at the enum's zero value.
    /// </summary>
    [JsonProperty]
    [System.ComponentModel.DefaultValue(AgingMode.NORMAL)]
    public AgingMode Aging;
    
    public bool TaxesOff;
    public bool PlayerAgingOff;
    public bool HungerOff;
    public bool EnergyOff;
    
    [JsonProperty]
    [System.ComponentModel.DefaultValue(DiseasesMode.ON)]
    public DiseasesMode DiseasesMode;
    
    public bool ToolDurabilityOff;
    public bool ItemDecayOff;
    
    public bool FilesTransferred;
    
    //Backer content
    public bool BackerContent = true;
    
    [JsonProperty]
    [System.ComponentModel.DefaultValue(WaterQualityOptions.HIGH)]
    public WaterQualityOptions WaterQuality;

    public bool PetMenu = true;
    
    [JsonProperty]
    [System.ComponentModel.DefaultValue(VisiblePregnancy.ALL)]
    public VisiblePregnancy VisiblePregnancy;
    
    [JsonProperty]
    [System.ComponentModel.DefaultValue(AntiAliasingMode.SMAA)]
    public AntiAliasingMode AntiAliasing = AntiAliasingMode.SMAA;

    /// <summary>
    /// Stays Guid.Empty until something assigns an identifier; nothing here generates one.
    /// </summary>
    public Guid UserId = Guid.Empty;
}
