/*
 * Winter gala state: accepted and past-due flags, a total and the quest.
 */
using SocialSimulator.Data;

public class WinterGalaData
{
    public bool Accepted;
    public bool PastDue;
    public int Total;
    public Quest Quest;
}
