/*
 * Pairs item tags with a Show flag and display text as asset data, so each tag can be shown with
 * its own wording or hidden.
 */
using SocialSimulator.Data;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "UserFriendlyItemTags", menuName = "ScriptableObjects/UserFriendlyItemTags", order = 1)]
public class UserFriendlyItemTags : ScriptableObject {
    [Serializable]
    public class UserFriendlyItemTag {
        public string Tag;
        public bool Show;
        public string Text;
    }

    public UserFriendlyItemTag[] Tags;
}
