/*
 * Lists the kinds of animal, human included; members count up by one from HUMAN at zero, so
 * PET_PIG is 19.
 */
namespace SocialSimulator.Data
{
    public enum AnimalType
    {
        HUMAN = 0,
        BEAR,
        CAT,
        CHICKEN,
        COW,
        CROW,
        DEER,
        DOG,
        GOAT,
        GOOSE,
        PIG,
        PIGEON,
        RACCOON,
        SEAGULL,
        SHEEP,
        TURKEY,
        MERMAID,
        RAINBOW_GOAT,
        MIDNIGHT_GOAT,
        PET_PIG
    }
}
