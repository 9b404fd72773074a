using System;

// Baked distance data between destinations. The assets hold these arrays, but no code reads their
// contents, so the classes have no fields.

[Serializable]
public class PoolData
{
}

[Serializable]
public class PoolDistance
{
}

[Serializable]
public class DestinationsByDestination
{
}
