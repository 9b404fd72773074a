/*
 * Lists the cosmetic slots as one enum of 36 members, numbered from zero.
 */
namespace SocialSimulator.Data
{
    public enum CosmeticSlots
    {
        /// <summary>
        /// The upper-case slots run from AGE at zero to NECKLACE at 11.
        /// </summary>
        AGE = 0,
        BEARD,
        CLOTHES,
        HAIR,
        HAT,
        HEAD,
        SHOES,
        SKIN,
        GLASSES,
        NOSE,
        EARRINGS,
        NECKLACE,
        // Slots named by GameData.DefaultClothing.
        Legs,
        Top,
        Bottom,
        Gloves,
        Eyes,
        Cheeks,
        Mouth,
        Ears,
        Face,
        Strobe,
        Feature,
        Pattern,
        Chest,
        Belly,
        LegLeft,
        LegRight,
        FootLeft,
        FootRight,
        TailBase,
        TailTip,
        FeatureMask,
        Skirt,
        Teeth,
        Tongue,
    }
}
