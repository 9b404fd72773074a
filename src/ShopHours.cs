/*
 * Holds per-shop configuration as a ScriptableObject asset made from the Unity asset menu. Each
 * entry in All gives one shop's names, hours text, scene and exit, visit spots for shoppers and
 * the mayor, holiday handling, demo variants and an optional achievement.
 */
using UnityEngine;
using System;
using SocialSimulator.Data;
using ScriptableObjects;

[CreateAssetMenu(fileName = "ShopHours", menuName = "ScriptableObjects/ShopHours", order = 1)]
public class ShopHours : ScriptableObject {
    [Serializable]
    public class ShopHoursInfo {
        public string Name;
        public bool PlayerFacing;
        public bool Boots;
        public string ShopName;
        public string ShopHours;
        public string Scene;
        public string ExitScene;
        public string ExitLocation;
        public ShopHoursFragment[] Fragments;
        public ShopVisitSpot[] ShopVisitSpots;
        public string IfVisitLocationGroup;
        public ShopVisitSpot[] MayorVisitSpots;
        public string Holiday;
        public HolidayHours[] HolidayHours;
        public bool OpenOnHoliday;
        public bool AlwaysKicks;
        /// <summary>
        /// The demo values are separate fields kept next to the regular ShopHours, Name and
        /// AlwaysKicks; nothing in this class picks between the two sets.
        /// </summary>
        public string DemoShopHours;
        public string DemoName;
        public bool DemoAlwaysKicks;
        public int MapNum;
        public bool GivesAchievement;
        public Achievement Achievement;
    }

    public ShopHoursInfo[] All;
}
