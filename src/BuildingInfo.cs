/*
 * Describes a building's name, string-table details and animals; the save form keeps the animals
 * as an int array instead of Character objects.
 */
using SocialSimulator.Data;
using System.Collections.Generic;


public class BuildingInfo
{
    public string Name;
    public bool IsStringId;
    public StringTableId StringTable;
    public List<Character> Animals;
}


public class BuildingInfoSave
{
    public string Name;
    public bool IsStringId;
    public StringTableId StringTable;
    public int[] Animals;
}
