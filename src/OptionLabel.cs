using System;

/// <summary>
/// One option of the crafting screen's filter: the UI string id of its label, and the item tags it
/// filters by (empty for no filter).
/// </summary>
[Serializable]
public class OptionLabel
{
    public string Label;
    public string Tags;
}
