using System;

/// <summary>
/// A code that the player can type in the options to receive items. An Unlimited code is never
/// recorded as used, so it works every time.
/// </summary>
[Serializable]
public class RedeemCode
{
    public string Code;
    public StartingInventory Items;
    public bool Unlimited;
}
