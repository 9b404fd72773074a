using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static JobSteps;

// The player's looks: dress-up from the title menu (A2), played through its screen's buttons and
// boxes.
[Collection("Engine")]
public class DressingJobsTests
{
    private const long DefaultHair = 25;
    private const long LongHair = 16014;

    // The hair box's chooser lists the hair items; the one picked is worn.
    private static void PickHair(DressUpScreen screen, long hair)
    {
        screen.Slots.Single(slot => slot.Slot == CosmeticSlots.HAIR).ItemBox.OnPointerClick(true);
        Assert.True(screen.ItemChooserTab.activeSelf);
        screen.ItemChooserContent.GetComponentsInChildren<GenericItemBox>().Single(box => box.BaseItem.Id == hair).OnPointerClick(true);
        Press(screen.ItemChooserClose);
    }

    private static void PickHairColor(DressUpScreen screen, InkType ink)
    {
        Press(screen.HairColors.Single(option => option.Ink == ink).SelectButton);
    }

    [Fact]
    public void DressUpFromTheTitleMenuChangesALookExportsAndImportsItAndGoesBackToTheTitle()
    {
        using (GameRun run = GameRun.TitleMenu())
        {
            Scenes.Press(run.Menu.ButtonListParent, "Dress Up");
            run.RunUntil(() => GameData.Instance != null && SceneManager.GetSceneByName("KS_DressUp").isLoaded && !GameFade.Instance.FadeOut || run.Thrown.Count > 0, 1000);
            run.RunFrames(1);
            GameData game = run.Game;
            DressUpScreen screen = game.DressUpScreen;
            Character player = game.PlayerCharacter;
            Assert.True(screen.gameObject.activeSelf);
            Assert.Equal(CutsceneMode.DRESS_UP, game.CutsceneMode);
            Press(game.AlertDialog.YesButton);

            // Red default hair: the hair box shows the red ink.
            PickHair(screen, DefaultHair);
            PickHairColor(screen, InkType.RED);
            Assert.Equal(DefaultHair, player.Cosmetics[CosmeticSlots.HAIR].Id);
            Assert.Equal(InkType.RED, player.CosmeticInks[CosmeticSlots.HAIR]);
            Assert.Same(GameData.InkToItem[InkType.RED], screen.Slots.Single(slot => slot.Slot == CosmeticSlots.HAIR).ItemBox.Ink);

            // The look's code goes to the clipboard; after another look, the import brings it back.
            Press(screen.ExportButton);
            string code = GUIUtility.systemCopyBuffer;
            Assert.StartsWith("01", code);
            Press(game.AlertDialog.YesButton);
            PickHair(screen, LongHair);
            PickHairColor(screen, InkType.BLACK);
            Press(screen.ImportButton);
            Assert.False(game.AlertDialog.gameObject.activeSelf);
            Assert.Equal(DefaultHair, player.Cosmetics[CosmeticSlots.HAIR].Id);
            Assert.Equal(InkType.RED, player.CosmeticInks[CosmeticSlots.HAIR]);

            // The stand turns; the player shows as a ghost and back; the child look comes and goes.
            UnityDestination stand = game._atlas.DestinationsBySceneAndName["KS_DressUp"]["Stand"];
            Facing facing = stand.Facing;
            Press(screen.FlipButton);
            Assert.NotEqual(facing, stand.Facing);
            CharacterSpriteReferences sprites = Object.FindObjectOfType<CharacterSpriteReferences>();
            Press(screen.GhostButton);
            Assert.True(sprites.Ghost);
            Press(screen.HumanButton);
            Assert.False(sprites.Ghost);
            Press(screen.ChildButton);
            Assert.Equal(Character.KidItemId, player.Cosmetics[CosmeticSlots.AGE].Id);
            Press(screen.ChildButton);
            Assert.False(player.Cosmetics.ContainsKey(CosmeticSlots.AGE));

            Press(screen.MenuButton);
            run.RunFrames(1);
            Press(game.YesNoDialog.YesButton);
            run.RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded || run.Thrown.Count > 0, 1000);
            Assert.Null(GameData.Instance);
            Assert.False(SceneManager.GetSceneByName("KS_DressUp").isLoaded);
            Assert.Empty(run.Thrown);
        }
    }
}
