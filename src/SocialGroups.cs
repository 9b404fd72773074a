/*
 * Lists social groups as asset data, each naming a scene with the locations and tags that belong
 * to it.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "SocialGroups", menuName = "ScriptableObjects/SocialGroups", order = 1)]
public class SocialGroups : ScriptableObject {
    [Serializable]
    public class SocialGroup {
        public string Scene;
        public string[] Locations;
        public string[] Tags;
    }

    public SocialGroup[] All;
}
