/*
 * Plain data pairing an int State with a long NextEvent, with no behavior of its own.
 */
using SocialSimulator;
using SocialSimulator.Data;
using UnityEngine;

public class CattleState
{
    public int State;
    public long NextEvent;
}
