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
/// The kind of a speech bubble. The bubble the player talks through is opened as TALK and its
/// choices are built for Dialog: both names are that one kind.
/// </summary>
public enum SpeechBubbleType
{
    TALK,
    Dialog = TALK,
}
