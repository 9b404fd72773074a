namespace SocialSimulator.Data
{
    public enum CosmeticSlots
    {
        /// <summary>
        /// AGE is 0; the other slots take implicit values in the order listed.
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
        NECKLACE
    }
}
