/*
 * Lists ink kinds as one enum, with NONE at zero for no ink.
 */
namespace SocialSimulator.Data
{
    public enum InkType
    {
        NONE = 0,
        /// <summary>
        /// The colours take 1 to 10, from RED to GREY.
        /// </summary>
        RED,
        BLUE,
        GREEN,
        PURPLE,
        PINK,
        BROWN,
        BLACK,
        YELLOW,
        WHITE,
        GREY,
        // Patterns named by GameData.InkToItem (which holds the colours too).
        Bunnies,
        Clovers,
        Eggs,
        Hearts,
        PurpleFlowers,
        Carrots,
        Pumpkins,
        BloodyBunnies,
        Bones,
        Ghosts,
        GreenClovers,
    }
}
