using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static JobSteps;

// The player's looks: character creation in a new game, dress-up from the title menu, the
// tailor and the makeover, played through their screens' buttons and boxes.
[Collection("Engine")]
public class DressingJobsTests
{
    private const long DefaultHair = 25;
    private const long LongHair = 16014;
    private const long DarkSkin = 16012;
    private const long WorkDress = 16015;
    private const long FarmOveralls = 16016;
    private const long HeartsDye = 6;
    private const long StrawHat = 16032;
    private const long MillinerDoor = 206;
    private const long MakeoverVoucher = 4717;
    private const string Milliner = "Section_01_Milliner";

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
            // The screen opens on its outfit page: with the pad, its first slot box is selected.
            UsePad(run);
            run.RunFrames(1);
            Assert.Same(screen.Slots[0].ItemBox.gameObject, EventSystem.current.currentSelectedGameObject);
            // The developer controls are hidden: the character list is not shown, and a move left
            // from the first box stays there. B there asks to leave, as on the tabs; B again stays.
            Assert.False(screen.CharacterDropdown.gameObject.activeInHierarchy);
            PadMove(new Vector2(-1f, 0f));
            Assert.Same(screen.Slots[0].ItemBox.gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonEast");
            run.RunFrames(1);
            Assert.True(game.YesNoDialog.gameObject.activeSelf);
            Assert.Equal("Exit to the main menu?", game.YesNoDialog.DialogText.text);
            InputSystem.PressControl("<Gamepad>/buttonEast");
            run.RunFrames(1);
            Assert.False(game.YesNoDialog.gameObject.activeSelf);
            Assert.True(screen.gameObject.activeSelf);
            // Down the rows the d-pad reaches the dyes' second row, whose first dye A puts on the
            // clothes; back up the rows, it reaches the tabs, the body tab right of the outfit's.
            run.RunFrames(1);
            foreach (Vector2 way in new[] { Down, Down, Down })
            {
                PadMove(way);
            }
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            Assert.Equal(InkType.Carrots, player.CosmeticInks[CosmeticSlots.CLOTHES]);
            foreach (Vector2 way in new[] { Up, Up, Up, Up, Right })
            {
                PadMove(way);
            }
            Assert.Same(screen.Tabs[1].gameObject, EventSystem.current.currentSelectedGameObject);
            // A on the hair box opens its chooser; right along the hair colours, the d-pad goes on
            // to the chooser's boxes, the long hair worn and then the default hair, whose A wears
            // it; right of the boxes, the chooser's close, whose A closes the chooser.
            foreach (Vector2 way in new[] { Left, Down })
            {
                PadMove(way);
            }
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            Assert.True(screen.ItemChooserTab.activeSelf);
            Assert.Equal(LongHair, player.Cosmetics[CosmeticSlots.HAIR].Id);
            foreach (Vector2 way in new[] { Down, Right, Right, Right, Right, Right, Right })
            {
                PadMove(way);
            }
            Assert.Same(screen.ItemChooserContent.transform, EventSystem.current.currentSelectedGameObject.transform.parent);
            Assert.Equal(DefaultHair, EventSystem.current.currentSelectedGameObject.GetComponent<GenericItemBox>().BaseItem.Id);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            Assert.Equal(DefaultHair, player.Cosmetics[CosmeticSlots.HAIR].Id);
            PadMove(Right);
            Assert.Same(screen.ItemChooserClose.gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            Assert.False(screen.ItemChooserTab.activeSelf);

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

    [Fact]
    public void ANewGameOpensCharacterCreationAndTheLookAndNameChosenThereAreThePlayersInTheVillage()
    {
        using (GameRun run = GameRun.TitleMenu())
        {
            // By the pad alone: A on the title's New Game, selected first.
            void A() { Press("<Gamepad>/buttonSouth"); run.RunFrames(1); }
            UsePad(run);
            run.RunFrames(1);
            A();
            run.RunUntil(() => GameData.Instance != null && GameData.Instance.CharacterCreationOverlay.gameObject.activeInHierarchy && !GameFade.Instance.FadeOut, 1000);
            run.RunFrames(1);
            GameData game = run.Game;
            CharacterCreationOverlay creation = game.CharacterCreationOverlay;
            Assert.Equal(Scenes.IntroSection, game._atlas.CurrentScene);
            Assert.Equal(CutsceneMode.CHARACTER, game.CutsceneMode);

            // Long red hair, the farm overalls and the dark skin: from the first tab down to the
            // hair styles, right to the long hair; down to the colours, right twice to red; up to
            // the last tab, left to the outfits' tab, down to the overalls, down to the dyes and right to the third; up to the body's tab,
            // down to the skin tones (past the eyes and noses), right to the dark one; down to Confirm.
            Assert.Same(creation.Tabs[0].gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(Down);
            PadMove(Right);
            A();
            PadMove(Down);
            PadMove(Right);
            PadMove(Right);
            A();
            PadMove(Up);
            PadMove(Left);
            A();
            PadMove(Down);
            A();
            run.RunFrames(1);
            PadMove(Down);
            PadMove(Right);
            A();
            Assert.Equal(creation.OutfitPage.DyesParent.GetChild(2).GetComponent<DyeOption>().Dye, game.PlayerCharacter.CosmeticInks[CosmeticSlots.CLOTHES]);
            PadMove(Up);
            PadMove(Up);
            A();
            PadMove(Down);
            PadMove(Down);
            PadMove(Down);
            PadMove(Right);
            A();
            PadMove(Down);
            Assert.Same(creation.ConfirmButton.gameObject, EventSystem.current.currentSelectedGameObject);
            run.RunFrames(1);
            A();

            // B, then Esc, on the name overlay go back to the look (no pause menu), as its Back does.
            CharacterCreationNameOverlay names = game.NameOverlay;
            Assert.True(names.gameObject.activeSelf);
            Press("<Gamepad>/buttonEast");
            run.RunFrames(1);
            Assert.True(creation.gameObject.activeSelf);
            Assert.False(names.gameObject.activeSelf);
            run.RunFrames(1);
            Assert.Same(creation.ConfirmButton.gameObject, EventSystem.current.currentSelectedGameObject);
            A();
            Assert.True(names.gameObject.activeSelf);
            Press("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.True(creation.gameObject.activeSelf);
            Assert.False(names.gameObject.activeSelf);
            Assert.False(game.MainMenu.gameObject.activeSelf);
            Press(creation.ConfirmButton);

            // The random buttons fill the names from the name tables; while the last name is blank,
            // Confirm stays greyed. The first name is typed over.
            Press(names.RandomizeFirst);
            Assert.Contains(names.FirstName.text, Names.FemaleNames.Select(name => GameData.GetLocalizedString(name, StringTableId.FEMALE_NAMES)));
            names.FirstName.text = "Wren";
            Assert.False(names.ConfirmButton.interactable);
            Press(names.RandomizeLast);
            string surname = names.LastName.text;
            Assert.NotEmpty(surname);
            // With the pad: from the last name's dice, left to its field, up to the first name's,
            // down twice to Back, right to Confirm, and A goes on.
            UsePad(run);
            run.RunFrames(1);
            Assert.Same(names.RandomizeLast.gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(new Vector2(-1f, 0f));
            Assert.Same(names.LastName.gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(new Vector2(0f, 1f));
            Assert.Same(names.FirstName.gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(new Vector2(0f, -1f));
            PadMove(new Vector2(0f, -1f));
            Assert.Same(names.BackButton.gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(new Vector2(1f, 0f));
            Assert.Same(names.ConfirmButton.gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            Program.WalkThroughLondon(game, run.RunUntil);

            Assert.True(Arrived(game, Scenes.FirstSection));
            Assert.Equal(CutsceneMode.NONE, game.CutsceneMode);
            Character player = game.PlayerCharacter;
            Assert.Equal("Wren " + surname, player.FullName);
            Assert.Equal(surname, GameData.GetLocalizedString(player.LastNameToken, StringTableId.LAST_NAMES));
            Assert.Equal(LongHair, player.Cosmetics[CosmeticSlots.HAIR].Id);
            Assert.Equal(InkType.RED, player.CosmeticInks[CosmeticSlots.HAIR]);
            Assert.Equal(DarkSkin, player.Cosmetics[CosmeticSlots.SKIN].Id);
            Assert.Equal(FarmOveralls, player.Cosmetics[CosmeticSlots.CLOTHES].Id);
            Assert.Empty(run.Thrown);
        }
    }

    private static bool Arrived(GameData game, string section)
    {
        return SceneManager.GetActiveScene().name == section && game._atlas.CurrentScene == section && !game.UnloadingScene && !game.Fading;
    }

    // A worn slot's box opens its chooser, where the item's box is picked.
    private static GenericItemBox PickFromChooser(GenericItemBox slot, GameObject chooser, long item)
    {
        slot.OnPointerClick(true);
        GenericItemBox box = chooser.GetComponentsInChildren<GenericItemBox>().Single(b => b.BaseItem != null && b.BaseItem.Id == item);
        box.OnPointerClick(true);
        return box;
    }

    [Fact]
    public void TheTailorSellsAHatOnceThePlayerHasTheCoins()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Character tailor = game.CurrentSimulation.AllCharacters.Single(c => c.GivenName == "Mabel");
            Dictionary<StaticItem, int> stock = game.ProfessionData.Single(kvp => kvp.Key.name == "Tailor").Value.Inventory;
            // The tailor keeps the shop from nine.
            run.RunUntil(() => tailor.Location.First != null && tailor.Location.First.Name == "Tailor_Counter" && !tailor.Location.Traveling || run.Thrown.Count > 0, 6000);
            Assert.Equal("Tailor_Counter", tailor.Location.First.Name);
            Click(WorldObject(MillinerDoor));
            run.RunUntil(() => Arrived(game, Milliner) || run.Thrown.Count > 0, 600);
            Assert.Empty(run.Thrown);
            Assert.True(Arrived(game, Milliner));
            TailorScreen screen = game.TailorScreen;
            GenericItemBox hat = screen.Slots.Single(slot => slot.Slot == CosmeticSlots.HAT).ItemBox;
            Give(run, GameData.Coin.BaseItem.Id, 20);
            OpenTailor(run, game);

            // With the pad: right, up and right select the hat's box, whose chooser A opens on its
            // None entry; right and A try the straw hat on. Its price is more than the coins held:
            // Apply stays greyed out.
            UsePad(run);
            run.RunFrames(1);
            PadMove(new Vector2(1f, 0f));
            PadMove(new Vector2(0f, 1f));
            PadMove(new Vector2(1f, 0f));
            Assert.Same(hat.gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.True(screen.ItemChooserTab.activeSelf);
            Assert.Equal(BaseItem.NoneId, EventSystem.current.currentSelectedGameObject.GetComponent<GenericItemBox>().BaseItem.Id);
            PadMove(new Vector2(1f, 0f));
            GenericItemBox strawHat = EventSystem.current.currentSelectedGameObject.GetComponent<GenericItemBox>();
            Assert.Equal(StrawHat, strawHat.BaseItem.Id);
            Assert.Equal(30, strawHat.CoinValue);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.Equal(StrawHat, game.PlayerCharacter.Cosmetics[CosmeticSlots.HAT].Id);
            Assert.False(screen.ApplyButton.interactable);
            // B closes the chooser, and again leaves the tailor as its Cancel does: the hat tried
            // on is taken off, and nothing is bought.
            InputSystem.PressControl("<Gamepad>/buttonEast");
            run.RunFrames(1);
            Assert.False(screen.ItemChooserTab.activeSelf);
            Assert.True(screen.gameObject.activeSelf);
            InputSystem.PressControl("<Gamepad>/buttonEast");
            run.RunUntil(() => Arrived(game, Milliner) && game.CutsceneMode == CutsceneMode.NONE || run.Thrown.Count > 0, 600);
            Assert.True(Arrived(game, Milliner));
            Assert.False(game.MenuOpen);
            Assert.False(game.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.HAT));
            Assert.Equal(20, Count(game, GameData.Coin.BaseItem.Id));
            Assert.Equal(3, stock[new StaticItem(BaseItem.AllItemsById[StrawHat])]);

            // With the coins for it, the mouse buys it.
            Give(run, GameData.Coin.BaseItem.Id, 30);
            Give(run, HeartsDye, 1);
            OpenTailor(run, game);
            PickFromChooser(hat, screen.ItemChooserContent, StrawHat);
            Press(screen.ItemChooserClose);
            Press(screen.ApplyButton);
            Assert.Equal(20, Count(game, GameData.Coin.BaseItem.Id));
            Assert.Equal(StrawHat, game.PlayerCharacter.Cosmetics[CosmeticSlots.HAT].Id);
            Assert.Equal(2, stock[new StaticItem(BaseItem.AllItemsById[StrawHat])]);

            // The dress's box shows the dyes: the one in the bag dyes the dress, and is used up.
            screen.Slots.Single(slot => slot.Slot == CosmeticSlots.CLOTHES).ItemBox.OnPointerClick(true);
            Assert.True(screen.InksChooser.activeSelf);
            Press(screen.DyeColors.Single(dye => dye.Dye == InkType.Hearts).Button);
            Press(screen.ItemChooserClose);
            Press(screen.ApplyButton);
            Assert.Equal(WorkDress, game.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES].Id);
            Assert.Equal(InkType.Hearts, game.PlayerCharacter.CosmeticInks[CosmeticSlots.CLOTHES]);
            Assert.Equal(0, Count(game, HeartsDye));

            // Esc leaves it too, and opens no pause menu.
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunUntil(() => Arrived(game, Milliner) && game.CutsceneMode == CutsceneMode.NONE || run.Thrown.Count > 0, 600);
            Assert.True(Arrived(game, Milliner));
            Assert.False(game.MainMenu.gameObject.activeSelf);
            Assert.Equal(StrawHat, game.PlayerCharacter.Cosmetics[CosmeticSlots.HAT].Id);
            Assert.Empty(run.Thrown);
        }
    }

    // Coins that just cover the price buy the hat.
    [Fact]
    public void TheTailorSellsAHatForJustItsPrice()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Character tailor = game.CurrentSimulation.AllCharacters.Single(c => c.GivenName == "Mabel");
            run.RunUntil(() => tailor.Location.First != null && tailor.Location.First.Name == "Tailor_Counter" && !tailor.Location.Traveling || run.Thrown.Count > 0, 6000);
            Click(WorldObject(MillinerDoor));
            run.RunUntil(() => Arrived(game, Milliner) || run.Thrown.Count > 0, 600);
            TailorScreen screen = game.TailorScreen;
            Give(run, GameData.Coin.BaseItem.Id, 30);
            OpenTailor(run, game);
            PickFromChooser(screen.Slots.Single(slot => slot.Slot == CosmeticSlots.HAT).ItemBox, screen.ItemChooserContent, StrawHat);
            Press(screen.ItemChooserClose);
            Press(screen.ApplyButton);
            Assert.Equal(0, Count(game, GameData.Coin.BaseItem.Id));
            Assert.Equal(StrawHat, game.PlayerCharacter.Cosmetics[CosmeticSlots.HAT].Id);
            Assert.Empty(run.Thrown);
        }
    }

    // Mabel Thimble's Tailor choice opens the tailor's screen in her shop.
    private static void OpenTailor(GameRun run, GameData game)
    {
        Press(Choice(TalkTo(run, "Mabel Thimble"), "Dialog - Tailor"));
        run.RunUntil(() => game.TailorScreen.gameObject.activeInHierarchy && Arrived(game, "TailorShop") || run.Thrown.Count > 0, 600);
        run.RunFrames(1);
    }

    [Fact]
    public void AMakeoverVoucherGivenToAVillagerGivesThemANewLookChosenWithThePadAndAName()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, MakeoverVoucher, 2);
            Give(run, FarmOveralls, 1);
            Give(run, HeartsDye, 1);
            Character ben = Villager("Ben Marsh");
            Character gus = Villager("Gus Hollow");
            Dictionary<CosmeticSlots, BaseItem> look = new Dictionary<CosmeticSlots, BaseItem>(ben.Cosmetics);
            NewYouOverlay overlay = game.NewYouOverlay;
            NewYouTailorScreen page = overlay.TailorPage;
            GenericItemBox hair = page.Slots.Single(slot => slot.Slot == CosmeticSlots.HAIR).ItemBox;
            GenericItemBox outfit = page.Slots.Single(slot => slot.Slot == CosmeticSlots.CLOTHES).ItemBox;

            // Esc closes the hair's chooser, and again leaves the makeover as the tailor's Cancel
            // leaves the tailor: Ben keeps his look, and no pause menu opens.
            GiveVoucher(run, ben);
            PickFromChooser(hair, page.ItemChooserContent, LongHair);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(page.ItemChooserTab.activeSelf);
            Assert.True(overlay.gameObject.activeSelf);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunUntil(() => Arrived(game, Scenes.FirstSection) && game.CutsceneMode == CutsceneMode.NONE || run.Thrown.Count > 0, 600);
            Assert.True(Arrived(game, Scenes.FirstSection));
            Assert.False(overlay.gameObject.activeSelf);
            Assert.False(game.MainMenu.gameObject.activeSelf);
            Assert.Equal(look, ben.Cosmetics);
            CloseBubble(run);

            // Long red hair, by the pad: from the tailor page's tab, left to the first tab and down
            // to the hair's box, whose chooser A opens on the long hair, and A wears it; right to
            // the short hair, down to the hair colours, right thrice to red and A. B closes the
            // chooser. Right to the tailor page's tab and down to the outfit's box, whose chooser A
            // opens on the dress worn; right to the overalls from the bag, A wears them and goes to
            // the dyes' first, right to the hearts from the bag and A. B closes the chooser, and
            // down thrice from the first tab, A on Confirm.
            GiveVoucher(run, gus);
            void A() { Press("<Gamepad>/buttonSouth"); run.RunFrames(1); }
            UsePad(run);
            run.RunFrames(1);
            PadMove(Left);
            PadMove(Down);
            Assert.Same(hair.gameObject, EventSystem.current.currentSelectedGameObject);
            A();
            Assert.Equal(LongHair, EventSystem.current.currentSelectedGameObject.GetComponent<GenericItemBox>().BaseItem.Id);
            A();
            PadMove(Right);
            PadMove(Down);
            PadMove(Right);
            PadMove(Right);
            PadMove(Right);
            A();
            Press("<Gamepad>/buttonEast");
            run.RunFrames(2);
            PadMove(Right);
            PadMove(Down);
            Assert.Same(outfit.gameObject, EventSystem.current.currentSelectedGameObject);
            A();
            Assert.Equal(WorkDress, EventSystem.current.currentSelectedGameObject.GetComponent<GenericItemBox>().BaseItem.Id);
            PadMove(Right);
            A();
            Assert.True(page.InksChooser.activeSelf);
            PadMove(Right);
            Assert.Equal(InkType.Hearts, EventSystem.current.currentSelectedGameObject.GetComponentInParent<DyeOption>().Dye);
            A();
            Press("<Gamepad>/buttonEast");
            run.RunFrames(2);
            PadMove(Down);
            PadMove(Down);
            PadMove(Down);
            Assert.Same(overlay.ConfirmButton.gameObject, EventSystem.current.currentSelectedGameObject);
            A();
            CharacterCreationNameOverlay names = game.NameOverlay;
            Assert.True(names.gameObject.activeSelf);
            run.RunFrames(1);
            Assert.Equal("Gus", names.FirstName.text);
            names.FirstName.text = "Augustus";
            Press(names.ConfirmButton);
            run.RunUntil(() => Arrived(game, Scenes.FirstSection) && game.CutsceneMode == CutsceneMode.NONE || run.Thrown.Count > 0, 600);

            Assert.True(Arrived(game, Scenes.FirstSection));
            Assert.Equal("Augustus", gus.GivenName);
            Assert.Equal(LongHair, gus.Cosmetics[CosmeticSlots.HAIR].Id);
            Assert.Equal(InkType.RED, gus.CosmeticInks[CosmeticSlots.HAIR]);
            Assert.Equal(FarmOveralls, gus.Cosmetics[CosmeticSlots.CLOTHES].Id);
            Assert.Equal(InkType.Hearts, gus.CosmeticInks[CosmeticSlots.CLOTHES]);
            Assert.Equal(0, Count(game, FarmOveralls));
            Assert.Equal(0, Count(game, HeartsDye));
            Assert.Equal(1, Count(game, WorkDress));
            Assert.Equal(0, Count(game, MakeoverVoucher));
            Assert.Empty(run.Thrown);
        }
    }

    // The voucher given to the villager opens the makeover on its tailor page.
    private static void GiveVoucher(GameRun run, Character villager)
    {
        GameData game = run.Game;
        SpeechBubble2 bubble = TalkTo(run, villager.FullName);
        Press(Choice(bubble, "Dialog - Gift"));
        run.RunFrames(1);
        ItemChooserBox voucher = game.ItemChooser.Boxes.First(b => b.gameObject.activeSelf && b.StaticItem != null && b.StaticItem.BaseItem.Id == MakeoverVoucher);
        voucher.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        run.RunUntil(() => game.NewYouOverlay.gameObject.activeInHierarchy && Arrived(game, "NewYou") || run.Thrown.Count > 0, 600);
        run.RunFrames(1);
        Assert.Empty(run.Thrown);
        Assert.Same(villager, game.NewYouCharacter);
        Press(game.NewYouOverlay.Tabs[1]);
        run.RunFrames(1);
    }

    // A dye bought in the tailor's Trade dyes a villager's outfit in the makeover: the tailor
    // herself, given the voucher in her shop, gets her dress dyed with it, and the dye is used up.
    [Fact]
    public void ADyeBoughtInTheTailorsTradeDyesAVillagersOutfitInTheMakeover()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Character tailor = game.CurrentSimulation.AllCharacters.Single(c => c.GivenName == "Mabel");
            run.RunUntil(() => tailor.Location.First != null && tailor.Location.First.Name == "Tailor_Counter" && !tailor.Location.Traveling || run.Thrown.Count > 0, 6000);
            Click(WorldObject(MillinerDoor));
            run.RunUntil(() => Arrived(game, Milliner) || run.Thrown.Count > 0, 600);
            Assert.True(Arrived(game, Milliner));
            Give(run, MakeoverVoucher, 1);
            Give(run, GameData.Coin.BaseItem.Id, 20);

            Press(Choice(TalkTo(run, tailor.FullName), "Dialog - Trade"));
            run.RunFrames(2);
            Shop shop = game.ShopOverlay;
            TradeItemBox dye = shop.BuyableItems.GetComponentsInChildren<TradeItemBox>().Single(box => box.StaticItem != null && box.StaticItem.BaseItem.Id == HeartsDye);
            Assert.Equal(20, dye.CoinValue);
            dye.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Press(shop.TradeButton.GetComponent<UnityEngine.UI.Button>());
            Assert.Equal(1, Count(game, HeartsDye));
            Assert.Equal(0, Count(game, GameData.Coin.BaseItem.Id));
            Press(shop.CancelButtons[0].GetComponent<UnityEngine.UI.Button>());
            run.RunFrames(1);
            CloseBubble(run);

            GiveVoucher(run, tailor);
            NewYouTailorScreen page = game.NewYouOverlay.TailorPage;
            page.Slots.Single(slot => slot.Slot == CosmeticSlots.CLOTHES).ItemBox.OnPointerClick(true);
            Assert.True(page.InksChooser.activeSelf);
            Press(page.DyeColors.Single(option => option.Dye == InkType.Hearts).Button);
            Press(page.ItemChooserClose);
            Press(game.NewYouOverlay.ConfirmButton);
            run.RunFrames(1);
            Press(game.NameOverlay.ConfirmButton);
            run.RunUntil(() => Arrived(game, Milliner) && game.CutsceneMode == CutsceneMode.NONE || run.Thrown.Count > 0, 600);
            Assert.True(Arrived(game, Milliner));
            Assert.Equal(InkType.Hearts, tailor.CosmeticInks[CosmeticSlots.CLOTHES]);
            Assert.Equal(0, Count(game, HeartsDye));
            Assert.Empty(run.Thrown);
        }
    }
}
