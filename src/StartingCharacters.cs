/*
 * Collects the starting character assets into one list.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StartingCharacters", menuName = "ScriptableObjects/StartingCharacters", order = 1)]
public class StartingCharacters : ScriptableObject {
    public StartingCharacter[] All;
}
