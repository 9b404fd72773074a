using System;

/// <summary>
/// How snow is drawn. A ChangeWithSeason object lists with OR the options under which it shows, so
/// each option is its own bit.
/// </summary>
[Flags]
public enum SnowEffectsOptions
{
    HIGH = 1 << 0,
    LOW = 1 << 1,
    OFF = 1 << 2,
}

/// <summary>
/// Water quality. HIGH (0) is the default of a new config.
/// </summary>
public enum WaterQualityOptions
{
    HIGH = 0,
    LOW,
}

/// <summary>
/// The game's anti-aliasing option, mapped to the camera's AntialiasingMode by CameraMagnet.
/// </summary>
public enum AntiAliasingMode
{
    OFF = 0,
    FXAA,
    SMAA,
}

/// <summary>
/// The Switch console's performance boost.
/// </summary>
public enum SwitchBoost
{
    OFF = 0,
    ON,
}
