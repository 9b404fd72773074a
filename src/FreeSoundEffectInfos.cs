/*
 * Holds a Unity-created asset that stores free sound effect entries in one array.
 */
using SocialSimulator.Data;
using UnityEngine;

[CreateAssetMenu(fileName = "FreeSoundEffectInfos", menuName = "ScriptableObjects/FreeSoundEffectInfos", order = 1)]
public class FreeSoundEffectInfos : ScriptableObject
{
    public FreeSoundEffectInfo[] All;
}
