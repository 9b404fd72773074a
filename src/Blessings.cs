/*
 * Pairs a blessing id and duration with a character, held as a Character object or, in the save
 * form, an int.
 */
using SocialSimulator.Data;
using UnityEngine;

public class BlessingData
{
    public int Id;
    public int Duration;
    public Character Character;
}

public class BlessingDataSave
{
    public int Id;
    public int Duration;
    public int Character;
}
