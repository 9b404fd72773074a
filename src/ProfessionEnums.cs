/// <summary>
/// A worker's rank in a profession, from lowest to highest. Saves store it as a number.
/// </summary>
public enum ProfessionRanking
{
    APPRENTICE,
    WORKER,
    HEAD,
}

/// <summary>
/// The salary band of a profession, which scales the pay of every rank.
/// </summary>
public enum ProfessionSalary
{
    MAYOR,
    HIGH,
    MIDDLE,
    LOW,
}

/// <summary>
/// When a piece of a profession's stock is offered: in its season, on its holidays or on its days
/// of the week.
/// </summary>
public enum ProfessionInventoryPieceType
{
    SEASONAL,
    HOLIDAY,
    DAILY,
}
