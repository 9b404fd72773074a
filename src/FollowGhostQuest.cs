/*
 * State for following a ghost: the destinations to travel to, plus cutscene, alert and waiting
 * flags.
 */
using SocialSimulator.Data;
using System.Collections.Generic;
using UnityEngine;

public class FollowGhostQuest
{
    public Quest Quest;
    public bool CutscenePlayed = false;
    public bool AlertShown = false;
    public Character Ghost;
    public List<UnityDestination> TravelingTo;
    public bool Waiting;
}
