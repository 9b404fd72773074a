/// <summary>
/// What kind of scripted scene the game is in. NONE (0) is ordinary play, the state the game starts in.
/// </summary>
public enum CutsceneMode
{
    NONE = 0,
    TOTAL,
    CHARACTER,
    PLACEMENT,
    POST_PLACEMENT,
    FISHING,
    DRESS_UP,
    TAILOR,
}

/// <summary>
/// The kind of a DialogCutscenePiece, which says which of its fields are read.
/// </summary>
public enum DialogCutscenePieceType
{
    SPEECH,
    ANIMATE,
    TIME_SKIP,
}
