using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SocialSimulator.Data;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// The player dies when the simulation gives them the Death task (old age and a fatal
    /// disease bring their Health to 0, an empty stomach their Hunger). With a descendant or a
    /// housemate to continue as, the death dialog is flagged; with no one, the game is over and
    /// the death screen follows.
    /// </summary>
    void CheckPlayerDeath()
    {
        if (_deathOpen || GameOver || PlayerCharacter.CurrentTask == null || PlayerCharacter.CurrentTask.BaseTask != BaseTask.Death)
        {
            return;
        }
        if (HasHeir())
        {
            _deathOpen = true;
        }
        else
        {
            GameOver = true;
            StartCoroutine(ShowDeathScreenAfterDelay());
        }
    }

    /// <summary>
    /// Whether OpenDeathDialog would offer anyone: a living descendant of the player, or someone
    /// living in the player's house.
    /// </summary>
    bool HasHeir()
    {
        List<Character> queue = new List<Character> { PlayerCharacter };
        while (queue.Count > 0)
        {
            Character next = queue[0];
            queue.RemoveAt(0);
            if (next != PlayerCharacter && !next.LivesOff)
            {
                return true;
            }
            queue.AddRange(Family[next].Where(relation => relation.Item2 == "Child").Select(relation => relation.Item1));
        }
        return CurrentSimulation.Characters.Any(c => c != PlayerCharacter && CharacterToHouses.ContainsKey(c) && CharacterToHouses[c] == PlayerHouse);
    }
}
