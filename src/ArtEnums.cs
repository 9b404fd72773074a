/// <summary>
/// One cell of a ground path pattern (GroundPatterns2), stored as an int: EITHER (0) accepts any
/// neighbour, MARKED needs a path tile there and UNMARKED needs none.
/// </summary>
public enum TILE_TYPE
{
    EITHER = 0,
    MARKED = 1,
    UNMARKED = 2,
}

/// <summary>
/// Where the palette swap tool keeps its palettes.
/// </summary>
public enum PaletteSwapSpace
{
    PROJECT,
}
