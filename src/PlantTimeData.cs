/// <summary>
/// Plain progress records: roll counts, spoken and obtained flags, quest-chain and meeting flags,
/// and a spoken time with a letter flag.
/// </summary>
public class LemonData
{
    public int TimesRolled;
    public bool SpokenAlive;
    public bool SpokenDead;

    public bool HatObtained;
    public bool ClothesObtained;
    public bool BootsObtained;
}

public class NapoleonData
{
    public int TimesRolled;
    public bool QuestChainComplete;
    public bool MeetOnce;
}

public class RickettsData
{
    public long TimeSpoken;
    public bool LetterSent;
}
