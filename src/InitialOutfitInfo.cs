/*
 * Serializable settings linking an item box to an outfit id and its inks.
 */
using SocialSimulator;
using SocialSimulator.Data;
using System;
using UnityEngine;

[Serializable]
public class InitialOutfitInfo
{
    public TradeItemBox ItemBox;
    public long OutfitId;
    public InkType[] AllowedInks;
    public InkType DefaultInk;
}
