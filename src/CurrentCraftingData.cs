/*
 * Records whether crafting of a blueprint has started and how much time remains.
 */
using SocialSimulator.Data;

public class CurrentCraftingData
{
    public bool Started = false;
    public Blueprint Blueprint;
    public long RemainingTime;
}
