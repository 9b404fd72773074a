/// <summary>
/// The kind of a scheduled social event between NPCs. Its values come from the data only
/// (SocialParameters.NPCSocialInteraction.Type and saves); the code only compares them.
/// </summary>
public enum SocialEventType
{
}

/// <summary>
/// A social action of the player toward a character.
/// </summary>
public enum PlayerSocialInteractionType
{
    TALK,
    INSULT,
}

/// <summary>
/// The kind of a speech bubble: one that the player talks through, or a dialog line.
/// </summary>
public enum SpeechBubbleType
{
    TALK,
    Dialog,
}
