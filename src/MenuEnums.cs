/// <summary>
/// How an item box is drawn: NORMAL (0) takes clicks and uses the normal colours, ACTIVE is
/// highlighted.
/// </summary>
public enum TradeItemBoxState
{
    NORMAL = 0,
    ACTIVE,
}

/// <summary>
/// The tabs of the tabbed menu, as indexes into TabbedMenu.Tabs.
/// </summary>
public enum TabState
{
    INVENTORY = 0,
}

/// <summary>
/// The tabs of the building menu.
/// </summary>
public enum BuildingCategory
{
    HOME = 0,
}

/// <summary>
/// Whose stock a shop entry comes from: the seller's own, the seller's profession, or items sold
/// back to the shop.
/// </summary>
public enum ShopSource
{
    PERSONAL,
    PROFESSION,
    RESELL,
}
