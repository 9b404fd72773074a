/*
 * Holds fall festival state for a grange contest, an animal contest and three worker roles. The
 * save form stores each Character as an int and each Character array as an int array.
 */
using SocialSimulator.Data;

public class FallFestivalData
{
    public Character GrangeJudge;
    public bool GrangeAccepted;
    public bool GrangeReward;
    public Character[] GrangeContestants;

    public Character AnimalJudge;
    /// <summary>
    /// AnimalChosen is a single Character, so the save form stores it as one int.
    /// </summary>
    public Character AnimalChosen;
    public bool AnimalResults;
    public Character[] AnimalContestants;
    public Character[] Animals;
    public bool ShowAnimals;
    public bool ReturnedAnimals;

    public Character WitchWorker;
    public Character FoodWorker;
    public Character FarmWorker;
}

public class FallFestivalDataSave
{
    public int GrangeJudge;
    public bool GrangeAccepted;
    public bool GrangeReward;
    public int[] GrangeContestants;

    public int AnimalJudge;
    public int AnimalChosen;
    public bool AnimalResults;
    public int[] AnimalContestants;
    public int[] Animals;
    public bool ShowAnimals;
    public bool ReturnedAnimals;

    public int WitchWorker;
    public int FoodWorker;
    public int FarmWorker;
}
