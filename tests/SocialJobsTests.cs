using System;
using System.Collections.Generic;
using System.Linq;
using ScriptableObjects;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static JobSteps;

// Social life and family as the player reaches them in a new game: the player clicks a villager,
// walks up, and presses the speech bubble's choices (Talk, Gift, Insult, Date, Propose, Adopt,
// Collect, Innoculate); the screens these open (the item chooser, the date planner) finish the
// job, and the nights that follow bring the game's own dialogs (the wedding day's move-in).
// The new game's Ben Marsh may be asked on a date, Hazel Moss is the doctor (the journeyman
// under Silas Crane, the practice's head) and Pip Wren an orphan; the gifts, rings and adoption
// papers are items of the base data.
[Collection("Engine")]
public class SocialJobsTests
{
    private const long SilverRing = 9600;
    private const long GoldRing = 9601;
    private const long Scarf = 9602;
    private const long Toy = 9603;
    private const long Apple = 16311;
    private const long AdoptionPapers = 3378;
    private const long DeathCake = 4413;
    private const long Matchmaking = 4718;
    private const long TownHallDoor = 214;
    private const long Bed = 9001;
    private const long StrawHat = 16032;
    private const long Hoe = 9210;
    private const long TurnipSeeds = 9212;
    private const long Turnip = 9213;
    private const long WateringCan = 2501;
    private const long WorkerChest = 10330;
    private const long WaterSoil = 9112;
    private const long Harvest = 9113;

    // How many of this item the chest holds.
    private static int SlotCount(Entity chest, long itemId)
    {
        return chest.EntityState.Inventory.Sum(slot => slot.Value.Where(stack => stack.Item1.BaseItem.Id == itemId).Sum(stack => stack.Item2));
    }

    private static int Score(GameData game, Character c)
    {
        return game.RelationsScore.TryGetValue(c, out int score) ? score : 0;
    }

    private static int Coins(GameData game)
    {
        return Count(game, GameData.Coin.BaseItem.Id);
    }

    // The shown choice whose label starts with this text, or null.
    private static Button FindChoice(SpeechBubble2 bubble, string label)
    {
        label = GameData.GetLocalizedUIString(label);
        foreach (Transform child in bubble.ButtonList)
        {
            if (child.gameObject.activeSelf && child.GetComponentInChildren<TextMeshProUGUI>().text.StartsWith(label))
            {
                return child.GetComponent<Button>();
            }
        }
        return null;
    }

    // The player takes the bubble's choice and picks the item's box in the item chooser it opens.
    private static void Pick(GameRun run, SpeechBubble2 bubble, string choice, long itemId)
    {
        Press(Choice(bubble, choice));
        run.RunFrames(1);
        ItemChooserPopup chooser = run.Game.ItemChooser;
        Assert.True(chooser.gameObject.activeSelf);
        ItemChooserBox box = chooser.Boxes.First(b => b.gameObject.activeSelf && b.StaticItem != null && b.StaticItem.BaseItem.Id == itemId);
        box.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        run.RunFrames(1);
    }

    private static void Close(GameRun run, SpeechBubble2 bubble)
    {
        Press(bubble.CloseButton);
        Press(bubble.DialogContinueButton);
        run.RunFrames(1);
    }

    // A day's courting: two talks and a gift from the chooser.
    private static SpeechBubble2 Court(GameRun run, string name, long gift)
    {
        SpeechBubble2 bubble = TalkTo(run, name);
        Press(Choice(bubble, "Dialog - Talk"));
        Press(Choice(bubble, "Dialog - Talk"));
        run.RunFrames(1);
        Pick(run, bubble, "Dialog - Gift", gift);
        return bubble;
    }

    // The player walks into the door of this name and arrives in the section it leads to.
    private static void WalkInto(GameRun run, string door, string section)
    {
        GameData game = run.Game;
        Vector3 at = GameObject.Find(door).transform.position;
        run.RunFrames(10);
        ClickGround(at);
        run.RunUntil(() => (game._atlas.CurrentScene == section && !game.UnloadingScene && !game.Fading) || run.Thrown.Count > 0, 1000);
        run.RunFrames(2);
        Assert.Empty(run.Thrown);
        Assert.Equal(section, game._atlas.CurrentScene);
    }

    // The matchmaking letter given to the villager in a talk pairs them with the one chosen from
    // those its chooser offers; the days pass (thirty at most) until one of the couple is pregnant,
    // who is returned (null if neither is).
    private static Character MatchUntilPregnant(GameRun run, string name, Func<IEnumerable<Character>, Character> choose, out Character spouse)
    {
        Give(run, Matchmaking, 1);
        SpeechBubble2 bubble = TalkTo(run, name);
        Pick(run, bubble, "Dialog - Gift", Matchmaking);
        spouse = choose(run.Game.CharacterChooser.CharacterPrefabs.Keys);
        Press(run.Game.CharacterChooser.CharacterPrefabs[spouse].Item2.Button);
        run.RunFrames(1);
        Close(run, bubble);
        Character[] couple = { bubble.Character, spouse };
        Character pregnant = null;
        for (int day = 0; day < 30 && pregnant == null; day++)
        {
            RunToNextDay(run);
            pregnant = couple.FirstOrDefault(c => c.HasStat("Pregnant"));
        }
        return pregnant;
    }

    private static void Play(Action<GameRun, GameData> test)
    {
        using (GameRun run = GameRun.NewGame())
        {
            test(run, run.Game);
            Assert.Empty(run.Thrown);
        }
    }

    // With the mouse alone, a gift through the bubble's Gift and the chooser's box of the scarf.
    [Fact]
    public void TheMouseGivesAGiftByTheBubblesGiftAndTheChoosersBox()
    {
        Play((run, game) =>
        {
            Give(run, Scarf, 1);
            SpeechBubble2 bubble = TalkTo(run, "Cora Flint");
            MouseClick(run, Choice(bubble, "Dialog - Gift"));
            ItemChooserPopup chooser = game.ItemChooser;
            Assert.True(chooser.gameObject.activeSelf);
            MouseClick(run, chooser.Boxes.First(box => box.gameObject.activeSelf && box.StaticItem != null && box.StaticItem.BaseItem.Id == Scarf));
            Assert.False(chooser.gameObject.activeSelf);
            Assert.Equal(0, Count(game, Scarf));
        });
    }

    // With the pad, B in a talk opens the bag and B again closes it: the pad's focus is back on the
    // bubble's choices, where down and A choose Gift.
    [Fact]
    public void ThePadsFocusComesBackToTheBubbleWhenTheBagOpenedInATalkCloses()
    {
        Play((run, game) =>
        {
            Give(run, Scarf, 1);
            TalkTo(run, "Cora Flint");
            UsePad(run);
            Press("<Gamepad>/buttonEast");
            run.RunFrames(3);
            Assert.True(game.TabbedMenu.gameObject.activeInHierarchy);
            Press("<Gamepad>/buttonEast");
            run.RunFrames(3);
            PadMove(Down);
            Press("<Gamepad>/buttonSouth");
            run.RunFrames(3);
            Assert.True(game.ItemChooser.gameObject.activeSelf);
        });
    }

    // Talking and a gift priced over 100 raise the relationship; an insult lowers it and
    // greys out the friendly choices; the matchmaking letter pairs its receiver with a villager.
    [Fact]
    public void TalkAndGiftsRaiseTheRelationshipWhileAnInsultLowersIt()
    {
        Play((run, game) =>
        {
            Give(run, Scarf, 1);
            Give(run, Toy, 1);
            Give(run, Matchmaking, 2);
            SpeechBubble2 bubble = Court(run, "Cora Flint", Scarf);
            Character cora = bubble.Character;
            Assert.Equal(5 + 5 + 15, Score(game, cora));
            Assert.Equal(2, game.Talked[cora]);
            Assert.Contains(cora, game.GivenGoodGift);
            Assert.Equal(0, Count(game, Scarf));
            run.RunFrames(1);
            Assert.False(Choice(bubble, "Dialog - Talk").interactable);
            Assert.False(Choice(bubble, "Dialog - Gift").interactable);
            Close(run, bubble);

            // A toy is a poor gift for an adult.
            bubble = TalkTo(run, "Edgar Rickett");
            Character edgar = bubble.Character;
            Pick(run, bubble, "Dialog - Gift", Toy);
            Assert.Contains(edgar, game.GivenBadGift);
            Press(Choice(bubble, "Dialog - Insult"));
            run.RunFrames(1);
            Assert.Equal(-10 - 10, Score(game, edgar));
            Assert.Equal(1, game.Insulted[edgar]);
            Assert.False(Choice(bubble, "Dialog - Talk").interactable);
            Close(run, bubble);
            Assert.Null(UnityEngine.Object.FindObjectOfType<SpeechBubble2>());

            // A matchmaking letter asks whom the villager should be matched with.
            bubble = TalkTo(run, "Hazel Moss");
            Character hazel = bubble.Character;
            Pick(run, bubble, "Dialog - Gift", Matchmaking);
            CharacterChooser chooser = game.CharacterChooser;
            Assert.True(chooser.gameObject.activeInHierarchy);
            Character ben = Villager("Ben Marsh");
            Press(chooser.CharacterPrefabs[ben].Item2.Button);
            run.RunFrames(1);
            Assert.False(chooser.gameObject.activeInHierarchy);
            Assert.Contains(new Tuple<Character, Character>(hazel, ben), game.Matchmade);
            Close(run, bubble);

            // The chooser's second opening records the match once.
            bubble = TalkTo(run, "Ada Barley");
            Character ada = bubble.Character;
            Pick(run, bubble, "Dialog - Gift", Matchmaking);
            Assert.True(chooser.gameObject.activeInHierarchy);
            Press(chooser.CharacterPrefabs[ben].Item2.Button);
            run.RunFrames(1);
            Assert.Single(game.Matchmade, match => match.Item1 == ada);
        });
    }

    // Once the relationship passes the proposal threshold, Date opens the date planner;
    // the day and place chosen there by the mouse are booked.
    [Fact]
    public void AskingAVillagerOutBooksTheDateOnTheChosenDayAndPlace()
    {
        Play((run, game) =>
        {
            Give(run, Scarf, 1);
            SpeechBubble2 bubble = Court(run, "Ben Marsh", Scarf);
            Character ben = bubble.Character;
            run.RunFrames(1);

            MouseClick(run, Choice(bubble, "Dialog - Date"));
            DateOverlay overlay = game.DateOverlay;
            Assert.True(overlay.gameObject.activeSelf);
            MouseClick(run, overlay.DatePlus);
            MouseClick(run, overlay.LocationPlus);
            Assert.False(overlay.LocationPlus.interactable);
            MouseClick(run, overlay.AcceptButton);

            long day = game.CurrentSimulation.CurrentTime.GetTotalDay() + 2;
            Assert.Equal(new Tuple<Character, int>(ben, 1), game.Dates[day]);
            Assert.False(overlay.gameObject.activeSelf);
            Assert.Null(FindChoice(bubble, "Dialog - Date"));
        });
    }

    // Ben courted (two talks and a scarf), asked out for the next day at the square, proposed
    // to there with the gold ring; the next day is the wedding, whose move-in dialog is
    // confirmed, and at its hour the player picks the first outfit and goes through the
    // ceremony at the town hall. Illness is off: a cold's bed rest could upset the date, the
    // wedding or the days after it.
    private static Character Marry(GameRun run)
    {
        GameData game = run.Game;
        TurnIllnessOff(run);
        Give(run, Scarf, 1);
        Give(run, GoldRing, 1);
        SpeechBubble2 bubble = Court(run, "Ben Marsh", Scarf);
        Character ben = bubble.Character;
        run.RunFrames(1);
        Press(Choice(bubble, "Dialog - Date"));
        run.RunFrames(1);
        Press(game.DateOverlay.AcceptButton);
        run.RunFrames(1);
        Close(run, bubble);

        NextMorning(run);
        long dateTime = game.ConfigData.DatesInfo.All[0].Time;
        run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= dateTime || run.Thrown.Count > 0, 3000);
        bubble = TalkTo(run, "Ben Marsh");
        Pick(run, bubble, "Dialog - Propose", GoldRing);
        long weddingDay = game.CurrentSimulation.CurrentTime.GetTotalDay() + 1;
        Assert.Equal(new Tuple<Character, Character>(game.PlayerCharacter, ben), game.Weddings[weddingDay]);
        Assert.Equal(0, Count(game, GoldRing));
        Close(run, bubble);

        RunToNextDay(run);
        MoveInOverlay dialog = game.MoveInDialog;
        run.RunUntil(() => dialog.gameObject.activeSelf || run.Thrown.Count > 0, 3000);
        run.RunFrames(1);
        Assert.True(dialog.gameObject.activeSelf);
        Assert.Same(game.PlayerHouse, game.CharacterToHouses[ben]);
        Assert.Contains(new Tuple<Character, string>(ben, "Spouse"), game.Family[game.PlayerCharacter]);
        Press(dialog.ConfirmButton);
        run.RunFrames(1);
        Assert.False(dialog.gameObject.activeSelf);

        WeddingDressOverlay dress = game.WeddingDressOverlay;
        run.RunUntil(() => dress.gameObject.activeSelf || run.Thrown.Count > 0, 6000);
        Assert.True(dress.gameObject.activeSelf);
        // The clock holds at the wedding's start until the outfit is chosen; the player, dressed
        // in it, is taken to the town hall, where the partner says their line, and the clock
        // goes on from the wedding's end.
        long held = game.CurrentSimulation.CurrentTime.CurrentTime;
        Assert.InRange(held % GameData.SECONDS_IN_A_DAY, game.ConfigData.SocialParameters.WeddingStartTime, game.ConfigData.SocialParameters.WeddingStartTime + 60);
        run.RunFrames(30);
        Assert.Equal(held, game.CurrentSimulation.CurrentTime.CurrentTime);
        Press(dress.LeftButton);
        run.RunUntil(() => (game.CutsceneMode == CutsceneMode.TOTAL && UnityEngine.Object.FindObjectOfType<SpeechBubble2>() != null && !game.Fading) || run.Thrown.Count > 0, 900);
        Assert.Equal("Section_01_TownHall", game._atlas.CurrentScene);
        Assert.Equal("Wedding", game.CurrentCutscene.DialogCutscene.name);
        Assert.Equal((int)Outfit.WEDDING_1, Player().GetComponent<WalkingScript>().SpriteReferences.WeddingOverride);
        Assert.Equal((int)Outfit.WEDDING_1, UnityEngine.Object.FindObjectsOfType<WalkingScript>().Single(walking => walking.Character == ben).SpriteReferences.WeddingOverride);
        List<Tuple<Character, string>> lines = new List<Tuple<Character, string>>();
        for (int line = 0; line < 3 && game.CutsceneMode == CutsceneMode.TOTAL; line++)
        {
            SpeechBubble2 said = UnityEngine.Object.FindObjectOfType<SpeechBubble2>();
            lines.Add(new Tuple<Character, string>(said.Character, said.DialogText.text));
            run.RunUntil(() => !said.Talking, 100);
            if (said.CloseButton.gameObject.activeInHierarchy)
            {
                Press(said.CloseButton);
                run.RunUntil(() => !said.Talking, 100);
            }
            Press("<Keyboard>/e");
            run.RunFrames(2);
        }
        Assert.Equal(CutsceneMode.NONE, game.CutsceneMode);
        // The partner's vow, then the player's own.
        Assert.Equal(new[] { new Tuple<Character, string>(ben, "I do."), new Tuple<Character, string>(game.PlayerCharacter, "I do.") }, lines.Skip(lines.Count - 2));
        Assert.Equal(game.ConfigData.SocialParameters.WeddingEndTime, game.CurrentSimulation.CurrentTime.GetTimeOfDay());

        // The player walks out of the town hall, back to the village.
        WalkInto(run, "Section_00_Transition", Scenes.FirstSection);
        return ben;
    }

    // On the date the player proposes with a ring from the chooser; the next day is the
    // wedding, whose move-in dialog moves the spouse into the player's house; at the wedding's
    // hour the player chooses the outfit and the ceremony is held at the town hall.
    [Fact]
    public void AProposalOnTheDateLeadsToTheWeddingAndTheSpouseMovesInAndEarnsForTheHousehold()
    {
        Play((run, game) =>
        {
            Character ben = Marry(run);

            // The spouse, the shop's head, now earns for the household overnight; the player
            // collects it from them.
            // The coins are counted once the bubble is open: a friend may hand over a gift
            // (coins among them) as the talk begins.
            NextMorning(run);
            SpeechBubble2 bubble = TalkTo(run, "Ben Marsh");
            int coins = Coins(game);
            Press(Choice(bubble, "Dialog - Collect"));
            Assert.Equal(coins + 30 * 2, Coins(game));
            Assert.False(ben.HasStat("Salary"));
            Close(run, bubble);

            // In the family tab the player puts a straw hat from the bag on the spouse (a
            // click on the spouse's hat box opens the bag's hats, and the clothes box does not
            // offer it); the day after the wedding the player may kick the spouse out there.
            Give(run, StrawHat, 1);
            FamilyTab tab = FamilyTabShowing(run, ben);
            Press(tab.Members[1].Button);
            tab.Cosmetics.Single(box => box.CosmeticSlot == CosmeticSlots.CLOTHES).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            run.RunFrames(1);
            Assert.True(game.ItemChooser.gameObject.activeSelf);
            Assert.DoesNotContain(game.ItemChooser.Boxes, box => box.StaticItem != null && box.StaticItem.BaseItem.Id == StrawHat);
            Press(game.ItemChooser.CloseButton);
            run.RunFrames(1);
            CosmeticItemBox hat = tab.Cosmetics.Single(box => box.CosmeticSlot == CosmeticSlots.HAT);
            hat.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            run.RunFrames(1);
            game.ItemChooser.Boxes.Single(box => box.gameObject.activeSelf && box.StaticItem != null && box.StaticItem.BaseItem.Id == StrawHat).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            run.RunFrames(1);
            Assert.Equal(StrawHat, ben.Cosmetics[CosmeticSlots.HAT].Id);
            Assert.Equal(0, Count(game, StrawHat));
            Press(tab.KickOutButton);
            run.RunFrames(1);
            Assert.True(game.YesNoDialog.gameObject.activeSelf);
            Press(game.YesNoDialog.YesButton);
            run.RunFrames(1);
            Assert.NotSame(game.PlayerHouse, game.CharacterToHouses[ben]);
            Assert.False(tab.Members[1].Outer.activeSelf);
        });
    }

    // Married and sleeping at home, one night the couple may wish for a baby; the player
    // carries it, and three nights on the birth dialog asks its name, which may not be blank.
    [Fact]
    public void AMarriedCoupleHasABabyThatThePlayerNames()
    {
        Play((run, game) =>
        {
            TurnHungerOff(run);
            Character ben = Marry(run);
            BabyDialog baby = game.BabyDialog;
            // The wish comes by chance (a quarter a night): forty nights leave it nearly sure.
            for (int night = 0; night < 40 && !baby.gameObject.activeSelf && run.Thrown.Count == 0; night++)
            {
                SleepTheNight(run);
            }
            Assert.Empty(run.Thrown);
            Assert.True(baby.gameObject.activeSelf);
            Press(baby.YesButton);
            Press(baby.PregnantButton);
            Press(baby.PlayerButton);
            Assert.False(baby.gameObject.activeSelf);
            Assert.Equal(3, game.PlayerCharacter.GetStat("Pregnant"));

            BirthDialog birth = game.BirthDialog;
            run.RunUntil(() => birth.gameObject.activeSelf || run.Thrown.Count > 0, 30000);
            run.RunFrames(1);
            Assert.True(birth.gameObject.activeSelf);
            Character child = birth._c;
            Assert.True(child.IsBaby());
            Assert.Same(game.PlayerHouse, game.CharacterToHouses[child]);
            Assert.Contains(new Tuple<Character, string>(child, "Child"), game.Family[ben]);
            birth.FirstName.text = "";
            Assert.False(birth.YesButton.interactable);
            birth.FirstName.text = "Wren";
            Press(birth.YesButton);
            run.RunFrames(1);
            Assert.Equal("Wren", child.GivenName);
            Assert.False(birth.gameObject.activeSelf);
        });
    }

    // F opens the family tab, whose second row is the household's new member.
    private static FamilyTab FamilyTabShowing(GameRun run, Character member)
    {
        Press("<Keyboard>/f");
        run.RunFrames(2);
        FamilyTab tab = run.Game.TabbedMenu.Tabs[1].GetComponent<FamilyTab>();
        Assert.Equal(member.FullName, tab.Members[1].Name.text);
        return tab;
    }

    // Two days' friendship with the orphan Pip, then the adoption papers: Pip's relationship
    // must pass the ally threshold.
    private static Character Adopt(GameRun run)
    {
        Give(run, Toy, 1);
        Give(run, AdoptionPapers, 1);
        SpeechBubble2 bubble = Court(run, "Pip Wren", Toy);
        Character pip = bubble.Character;
        Close(run, bubble);
        NextMorning(run);

        bubble = TalkTo(run, "Pip Wren");
        Press(Choice(bubble, "Dialog - Talk"));
        Press(Choice(bubble, "Dialog - Talk"));
        run.RunFrames(1);
        Press(Choice(bubble, "Dialog - Adopt"));
        run.RunFrames(1);
        Close(run, bubble);
        // A village schoolchild may be taken on as an apprentice by chance (3% a night) before
        // the adoption; the player then sends the child back to school in the family tab.
        GameData game = run.Game;
        if (game.Professions[pip] != game.Student)
        {
            FamilyTab family = FamilyTabShowing(run, pip);
            Press(family.Members[1].Button);
            family.Dropdown.value = family.Dropdown.options.FindIndex(option => option.text == game.Student.DisplayName);
            Press(family.Parent.CloseButtons[0]);
            NextMorning(run);
            // As on the days this branch is not taken, the player has just talked with the child:
            // they stand by him, and no part of the closed menu stays selected.
            Close(run, TalkTo(run, "Pip Wren"));
        }
        return pip;
    }

    // The player opens the family tab (the pad's LB, the Family button) on the housemate's page
    // and chooses Farmhand for her next job with the pad; the tab stays open.
    private static FamilyTab ChooseFarmhand(GameRun run, Character pip)
    {
        GameData game = run.Game;
        Profession farmhand = game.ConfigData.SocialParameters.Farmhand;
        UsePad(run);
        Press("<Gamepad>/leftShoulder");
        run.RunFrames(2);
        FamilyTab tab = game.TabbedMenu.Tabs[1].GetComponent<FamilyTab>();
        Assert.True(tab.gameObject.activeInHierarchy);
        Assert.Equal(pip.FullName, tab.Members[1].Name.text);
        Press(tab.Members[1].Button);
        Assert.Same(pip, tab.DetailCharacter);
        Assert.True(tab.ProfessionPanel.activeSelf);
        Press(tab.FamilyTreeButton);
        run.RunFrames(1);
        Assert.True(game.FamilyTreeOverlay.gameObject.activeSelf);
        // B closes the family tree, and not the tabbed menu under it; the pad's selection is
        // back on the family tab's button.
        InputSystem.PressControl("<Gamepad>/buttonEast");
        run.RunFrames(2);
        Assert.False(game.FamilyTreeOverlay.gameObject.activeSelf);
        Assert.True(tab.gameObject.activeInHierarchy);
        Assert.Same(game.TabbedMenu.TabButtons[1].gameObject, EventSystem.current.currentSelectedGameObject);
        // With the pad: down to the first member and left to the family tree button, down to
        // the job dropdown; A opens its list, B closes the list alone and A opens it again;
        // down moves to Farmhand and A chooses it, and the selection stays on the dropdown.
        PadMove(new Vector2(0f, -1f));
        PadMove(new Vector2(-1f, 0f));
        Assert.Same(tab.FamilyTreeButton.gameObject, EventSystem.current.currentSelectedGameObject);
        PadMove(new Vector2(0f, -1f));
        InputSystem.PressControl("<Gamepad>/buttonSouth");
        run.RunFrames(1);
        InputSystem.PressControl("<Gamepad>/buttonEast");
        run.RunFrames(2);
        Assert.True(tab.gameObject.activeInHierarchy);
        Assert.Empty(ListItems(tab.Dropdown));
        Assert.Equal("Student", tab.Dropdown.captionText.text);
        InputSystem.PressControl("<Gamepad>/buttonSouth");
        run.RunFrames(1);
        Assert.Equal(new[] { "Student", "Farmhand" }, ListItems(tab.Dropdown).Select(item => item.GetComponentInChildren<TMP_Text>().text));
        PadMove(new Vector2(0f, -1f));
        InputSystem.PressControl("<Gamepad>/buttonSouth");
        run.RunFrames(2);
        Assert.Same(tab.Dropdown.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal("Farmhand", tab.Dropdown.captionText.text);
        Assert.Same(farmhand, game.NextDayProfessions[pip]);
        return tab;
    }

    // The spouse sent in the family tab to look for a job leaves the shop with no adult;
    // that night the shop's new head is sought among the retired and found in the spouse.
    [Fact]
    public void TheSpouseSentToLookForAJobLeavesTheShopWhoseHeadTheNightFinds()
    {
        Play((run, game) =>
        {
            Character ben = Marry(run);
            Profession shop = game.Professions[ben];
            Press("<Keyboard>/f");
            run.RunFrames(2);
            FamilyTab tab = game.TabbedMenu.Tabs[1].GetComponent<FamilyTab>();
            Press(tab.Members[1].Button);
            Click(tab.Dropdown);
            Click(ListItem(tab.Dropdown, "Look for a job"));
            run.RunFrames(1);
            Assert.Same(game.Retired, game.NextDayProfessions[ben]);
            Press(tab.Parent.CloseButtons[0]);
            run.RunFrames(1);

            RunToNextDay(run);
            Assert.Empty(run.Thrown);
            Assert.Same(shop, game.Professions[ben]);
            Assert.Equal(ProfessionRanking.HEAD, game.ProfessionData[shop].CharacterData[ben].Ranking);
        });
    }

    // An orphan who is the player's ally takes the adoption papers and moves in.
    [Fact]
    public void AdoptionPapersBringAnOrphanIntoThePlayersHouse()
    {
        Play((run, game) =>
        {
            Character pip = Adopt(run);

            Assert.Same(game.PlayerHouse, game.CharacterToHouses[pip]);
            Assert.Contains(new Tuple<Character, string>(game.PlayerCharacter, "Parent"), game.Family[pip]);
            Assert.Equal(0, Count(game, AdoptionPapers));
        });
    }

    // The adopted boy is the player's son: the family tab names the relation on his page.
    [Fact]
    public void TheFamilyTabNamesTheAdoptedBoyTheSon()
    {
        Play((run, game) =>
        {
            Character pip = Adopt(run);
            FamilyTab tab = FamilyTabShowing(run, pip);
            Press(tab.Members[1].Button);
            Assert.Same(pip, tab.DetailCharacter);
            Assert.Equal("Son", tab.Relation.text);
        });
    }

    // A housemate's job chosen in the family tab (the Family key) is their job the next day;
    // the villagers tab shows the housemate among the villagers met; a farmhand's farm tasks are
    // switched on and off there, and the farmhand does those left on in its hours, on the
    // player's tiles, with what the farm's worker chest holds: with only Water on it waters the
    // planted tile and tills none; with Harvest on it harvests the ripe turnip; with Till
    // switched on while she is at a pastime, she leaves it and tills the bare tile; the turnip is
    // in the worker chest the next day.
    [Fact]
    public void AHousematesJobChosenInTheFamilyTabIsTheirJobTheNextDay()
    {
        Play((run, game) =>
        {
            // A cold would keep Pip in bed on her working day.
            TurnIllnessOff(run);
            // The player tills and plants the first tile of the farm plot, before which the game
            // starts; the second stays untilled.
            Plot plot = game.CurrentSimulation.Plots.Single(p => p.Base.Name == "Farm Plot");
            Entity planted = plot.Entities[0][0];
            Entity bare = plot.Entities[0][1];
            // The hoe and the can are the starting bag's, in the hotbar's last two boxes.
            Give(run, TurnipSeeds, 3);
            UsePad(run);
            Work(run, "<Keyboard>/9", () => planted.EntityState.Status["Hoed"] == 1);
            Work(run, "<Keyboard>/1", () => planted.EntityState.Status["Produce"] == Turnip);

            Character pip = Adopt(run);
            Profession farmhand = game.ConfigData.SocialParameters.Farmhand;
            Assert.NotSame(farmhand, game.Professions[pip]);

            FamilyTab tab = ChooseFarmhand(run, pip);
            Press(game.TabbedMenu.TabButtons[3]);
            run.RunFrames(1);
            VillagersTab villagers = game.TabbedMenu.Tabs[3].GetComponent<VillagersTab>();
            Assert.True(villagers.gameObject.activeInHierarchy);
            Assert.True(villagers.CharacterPrefabs[pip].Item1.activeInHierarchy);
            Press(tab.Parent.CloseButtons[0]);
            run.RunFrames(1);
            Assert.False(game.MenuOpen);

            // The player puts the hoe, the seeds and the can in the worker chest on the farm's grid.
            WalkThrough(run, new Vector3(-50f, 0f, -50f), "Section_02");
            Interactable workerChest = WorldObject(WorkerChest);
            Entity chest = workerChest.Data.Entity;
            Click(run, workerChest, () => game.ChestScreen.gameObject.activeSelf);
            foreach (long item in new[] { Hoe, TurnipSeeds, WateringCan })
            {
                game.ChestScreen.SellableItems.GetComponentsInChildren<ItemBox>().First(box => box.GetBaseItem() != null && box.GetBaseItem().Id == item).OnPointerClick(true);
            }
            Press(game.ChestScreen.CancelButtons[0].GetComponent<Button>());
            Assert.Equal(0, Count(game, WateringCan));

            NextMorning(run);
            Assert.Same(farmhand, game.Professions[pip]);

            // A farmhand's page shows a button for each farm task, by name, all on; a press
            // switches one off: all but Water.
            Press("<Keyboard>/f");
            run.RunFrames(2);
            Press(tab.Members[1].Button);
            Assert.Equal("Farmhand", tab.JobName.text);
            Assert.True(tab.FarmTasksPanel.activeSelf);
            Assert.Equal(new[] { "Till", "Plant", "Water", "Harvest" }, tab.FarmWorkButtons.Where(b => b.gameObject.activeSelf).Select(b => b.Text.text));
            Assert.Equal(1, pip.GetStat("Farmhand:Water"));
            foreach (string task in new[] { "Till", "Plant", "Harvest" })
            {
                Press(tab.FarmWorkButtons.Single(b => b.Task.Name == task).Button);
                Assert.Equal(0, pip.GetStat("Farmhand:" + task));
            }
            Assert.Equal(1, pip.GetStat("Farmhand:Water"));
            Press(tab.Parent.CloseButtons[0]);
            run.RunFrames(1);

            // In her hours Pip takes the can from the chest and waters the dry planted tile, the
            // turnip ripens, and the bare tile stays untilled.
            HashSet<long> done = new HashSet<long>();
            Func<bool> working = () =>
            {
                if (pip.CurrentTask != null && (pip.CurrentTask.TargetEntity == planted || pip.CurrentTask.TargetEntity == bare))
                {
                    done.Add(pip.CurrentTask.BaseTask.Id);
                }
                return run.Thrown.Count > 0;
            };
            run.RunUntil(() => working() || (done.Contains(WaterSoil) && planted.EntityState.Status["Water"] > 0), 2500);
            Assert.Equal(new HashSet<long> { WaterSoil }, done);
            Assert.True(planted.EntityState.Status["Water"] > 0);
            Assert.Equal(0, SlotCount(chest, WateringCan));
            Assert.Equal(1, SlotCount(chest, Hoe));
            run.RunUntil(() => working() || planted.EntityState.Status["Ripe"] == 1, 100);
            Assert.Equal(1, planted.EntityState.Status["Ripe"]);
            Assert.Equal(new HashSet<long> { WaterSoil }, done);
            Assert.Equal(0, bare.EntityState.Status["Hoed"]);

            // Harvest switched on, she harvests it.
            Press("<Keyboard>/f");
            run.RunFrames(2);
            Press(tab.Members[1].Button);
            Press(tab.FarmWorkButtons.Single(b => b.Task.Name == "Harvest").Button);
            Press(tab.Parent.CloseButtons[0]);
            run.RunFrames(1);
            run.RunUntil(() => working() || planted.EntityState.Status["Produce"] == 0, 300);
            Assert.Contains(Harvest, done);
            Assert.Equal(0, planted.EntityState.Status["Produce"]);
            Assert.Equal(0, bare.EntityState.Status["Hoed"]);

            // Till switched on while she is at a pastime in her hours (berries, fishing: a task
            // her mind picks), she leaves it for the farm work before it would have ended, takes
            // the hoe from the worker chest and tills the bare tile before her hours end.
            Func<long> now = () => game.CurrentSimulation.CurrentTime.CurrentTime;
            Func<bool> inHours = () => game.GetCurrentSlot(pip, now())?.Type == ScheduleSlotType.PROFESSION;
            run.RunUntil(() => working() || (pip.CurrentTask != null && pip.CurrentTask.BaseTask.Tags != null && pip.CurrentTask.BaseTask.Tags.Intersect(new[] { "Gather", "Fishing" }).Any() && pip.CurrentTask.TargetEntity != null && pip.TaskTime > 120), 1000);
            Assert.True(inHours());
            long pastimeEnds = now() + pip.TaskTime;
            Press("<Keyboard>/f");
            run.RunFrames(2);
            Press(tab.Members[1].Button);
            Press(tab.FarmWorkButtons.Single(b => b.Task.Name == "Till").Button);
            Press(tab.Parent.CloseButtons[0]);
            run.RunUntil(() => working() || (pip.CurrentTask != null && (pip.CurrentTask.TargetEntity == bare || pip.CurrentTask.Destination == bare.Destination)) || now() >= pastimeEnds, 300);
            Assert.True(now() < pastimeEnds);
            run.RunUntil(() => working() || bare.EntityState.Status["Hoed"] == 1 || !inHours(), 3000);
            Assert.Equal(1, bare.EntityState.Status["Hoed"]);
            Assert.Equal(0, SlotCount(chest, Hoe));

            // The next day the turnip is in the worker chest, and the can is back.
            RunToNextDay(run);
            Assert.Equal(1, SlotCount(chest, Turnip));
            Assert.Equal(1, SlotCount(chest, WateringCan));
        });
    }

    // Tom Flint, the smith's apprentice, takes the player's schoolchild on as an apprentice;
    // the family tab shows the child's next job, and the next day the child is an apprentice
    // smith.
    [Fact]
    public void AnApprenticeTakesOnTheHousematesChildWhoLearnsTheTradeTheNextDay()
    {
        Play((run, game) =>
        {
            Character pip = Adopt(run);
            SpeechBubble2 bubble = TalkTo(run, "Tom Flint");
            Profession smith = game.Professions[bubble.Character];
            Press(Choice(bubble, "Dialog - Apprentice"));
            run.RunFrames(1);
            Assert.Same(smith, game.NextDayProfessions[pip]);
            Assert.Null(FindChoice(bubble, "Dialog - Apprentice"));
            Close(run, bubble);

            Press("<Keyboard>/f");
            run.RunFrames(2);
            FamilyTab tab = game.TabbedMenu.Tabs[1].GetComponent<FamilyTab>();
            Press(tab.Members[1].Button);
            Assert.Equal(smith.DisplayName, tab.Dropdown.options[tab.Dropdown.value].text);
            Press(tab.Parent.CloseButtons[0]);
            run.RunFrames(1);

            RunToNextDay(run);
            Assert.Same(smith, game.Professions[pip]);
            Assert.Equal(ProfessionRanking.APPRENTICE, game.ProfessionData[smith].CharacterData[pip].Ranking);
        });
    }

    // With the mouse alone: Tom Flint stands at the forge with his mother Cora, who works there in
    // the morning; the player walks up and clicks him, and Tom, not Cora, answers.
    [Fact]
    public void TheMouseTalksToTomWhileHeStandsAtTheForgeWithCora()
    {
        Play((run, game) =>
        {
            FestivalJobsTests.RunToTimeOfDay(run, 9 * 3600);
            WalkingScript[] smiths = new[] { "Tom Flint", "Cora Flint" }.Select(name => GameObject.Find(name).GetComponent<WalkingScript>()).ToArray();
            Func<bool> atTheForge = () => smiths.All(w => w.Character.Location.First?.Name == "Forge" && !w._agent.hasPath);
            run.RunUntil(() => atTheForge() || run.Thrown.Count > 0, 3000);
            Assert.True(atTheForge(), "Tom and Cora are at " + string.Join(", ", smiths.Select(w => w.Character.Location.First?.Name)));
            Vector3 near = smiths[0].transform.position + new Vector3(0f, 0f, -2f);
            UseMouse(run, near);
            WalkUntilShown(run, () => near);
            ClickGround(near);
            run.RunUntil(() => Vector3.Distance(Player().transform.position, near) < 0.5f || run.Thrown.Count > 0, 300);
            Assert.True(atTheForge());
            Assert.True(Vector3.Distance(smiths[0].transform.position, smiths[1].transform.position) < 1.5f, "Tom stands apart from Cora");
            Click(smiths[0]);
            run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() != null || run.Thrown.Count > 0, 3000);
            Assert.Same(smiths[0].Character, UnityEngine.Object.FindObjectOfType<SpeechBubble2>()?.Character);
        });
    }

    // At three on the first afternoon the villagers at the square (its shopkeepers, the doctors,
    // the schoolchild) stand round its one spot, and keep their places over a second of frames
    // (three).
    [Fact]
    public void TheVillagersStandingAtTheSquareKeepTheirPlaces()
    {
        Play((run, game) =>
        {
            FestivalJobsTests.RunToTimeOfDay(run, 15 * 3600);
            WalkingScript[] standing = UnityEngine.Object.FindObjectsOfType<WalkingScript>().Where(w => w.Character.Location.First?.Name == "Square" && !w.Character.Location.Traveling).ToArray();
            Vector3[] places = standing.Select(w => w.transform.position).ToArray();
            run.RunFrames(3);
            Assert.True(standing.Length > 2, standing.Length + " stand at the square");
            Assert.All(standing.Zip(places), w => Assert.True(Vector3.Distance(w.First.transform.position, w.Second) < 0.001f, w.First.Character.FullName + " moved"));
        });
    }

    // The farmhouse's chores go to the household: the adopted child, made Farmhand in the
    // family tab, is given the day's chore at the pasture. On mornings when it comes before her
    // shift, she is there at its time and stays there until her move out of it.
    [Fact]
    public void AHousemateDoesTheFarmhousesChoresAtTheirTime()
    {
        Play((run, game) =>
        {
            TurnHungerOff(run);
            TurnIllnessOff(run);
            Character pip = Adopt(run);
            Press(ChooseFarmhand(run, pip).Parent.CloseButtons[0]);
            run.RunFrames(1);
            UnityDestination pasture = game._atlas.DestinationsBySceneAndName[Scenes.FirstSection]["Pasture"];
            int mornings = 0;
            for (int days = 0; mornings < 3 && days < 20; days++)
            {
                RunToNextDay(run);
                run.RunUntil(() => !game.NeedScheduleCalculate, 100);
                Assert.Same(game.ConfigData.SocialParameters.Farmhand, game.Professions[pip]);
                Tuple<long, long, ScheduleSlot> chore = game.Scheduler.Schedule[pip].Single(slot => slot.Item3.Type == ScheduleSlotType.CHORES);
                Assert.Equal("Pasture", chore.Item3.Chore.Location);
                if (chore.Item1 >= 8 * 3600)
                {
                    continue;
                }
                mornings++;
                // A walk leaves on the frame its time comes: at most a minute late.
                FestivalJobsTests.RunToTimeOfDay(run, chore.Item1 + 60);
                Assert.Same(pasture, pip.Location.First);
                Assert.False(pip.Location.Traveling);
                run.RunUntil(() => game.CurrentSlot[pip].Location != "Pasture" || pip.Location.First != pasture || pip.Location.Traveling || run.Thrown.Count > 0, 6000);
                Assert.NotEqual("Pasture", game.CurrentSlot[pip].Location);
            }
            Assert.Equal(3, mornings);
        });
    }

    // The next day the doctor, still the journeyman under the practice's head, inoculates
    // the player for her fee.
    [Fact]
    public void InoculationChargesTheFeeAndMakesThePlayerImmune()
    {
        Play((run, game) =>
        {
            // A cold caught overnight would bring Diagnose to the bubble.
            TurnIllnessOff(run);
            DiseaseInfo diseases = game.ConfigData.DiseaseInfo;
            NextMorning(run);
            Give(run, GameData.Coin.BaseItem.Id, 50);

            SpeechBubble2 bubble = TalkTo(run, "Hazel Moss");
            Assert.Null(FindChoice(bubble, "Diagnose"));
            Press(FindChoice(bubble, "Inoculate"));
            run.RunFrames(1);

            Assert.Equal(50 - diseases.InnoculateCost, Coins(game));
            Assert.Equal(1, game.PlayerCharacter.GetStat("Immune" + diseases.InnoculateId));
            Assert.Equal("There you are: you are inoculated now.", bubble.DialogText.text);
            Assert.Null(FindChoice(bubble, "Inoculate"));
        });
    }

    // A death cake given as a gift kills the villager overnight; the funeral is booked and
    // its invitation comes by mail.
    [Fact]
    public void ADeathCakeGiftKillsTheVillagerOvernightAndBooksTheirFuneral()
    {
        Play((run, game) =>
        {
            Give(run, DeathCake, 1);
            SpeechBubble2 bubble = TalkTo(run, "Ben Marsh");
            Character ben = bubble.Character;
            string[] labels = bubble.ButtonList.Cast<Transform>().Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();
            Assert.Contains("Talk", labels);
            Assert.DoesNotContain(labels, label => label.Contains(" - "));
            Pick(run, bubble, "Dialog - Gift", DeathCake);
            Close(run, bubble);

            RunToNextDay(run);

            Assert.True(ben.LivesOff);
            Assert.Equal((long)DeathReason.POISON, ben.GetStat("DeathReason"));
            Assert.Equal(ben, game.Funerals[game.CurrentSimulation.CurrentTime.GetTotalDay() + 1]);
            Assert.Contains(game.Mail, mail => mail.MailType == MailType.FUNERAL && mail.Sender == ben);
        });
    }

    // The shopkeeper and the butcher dead of the death cake (the doctors do not die of it) leave
    // their places open; the next boat (the Bake-Off's day) brings a new grown villager whom the
    // game makes for it (the children born in the village meanwhile are no newcomers), who from
    // the next morning walks through the day that the schedule gives them: at ten they are at
    // their work's place in the square, where the player finds them.
    [Fact]
    public void TheVillagerWhomTheBoatBringsAfterADeathGoesAboutTheirDayFromTheNextMorning()
    {
        Play((run, game) =>
        {
            FestivalJobsTests.NeedsOff(run);
            // A cold would keep the newcomer in bed on their first working day.
            TurnIllnessOff(run);
            List<Character> first = game.CurrentSimulation.AllCharacters.ToList();
            Give(run, DeathCake, 2);
            foreach (string name in new[] { "Ben Marsh", "Gus Hollow" })
            {
                SpeechBubble2 bubble = TalkTo(run, name);
                Pick(run, bubble, "Dialog - Gift", DeathCake);
                Close(run, bubble);
            }

            FestivalJobsTests.RunToDayOfYear(run, 34);
            Character made = Assert.Single(game.Professions.Keys, c => !first.Contains(c) && c.IsAdult());
            // Villagers' weddings come by chance, and one may take the newcomer as a guest through its hours.
            while (game.Weddings.ContainsKey(game.CurrentSimulation.CurrentTime.GetTotalDay()) && run.Thrown.Count == 0)
                RunToNextDay(run);
            FestivalJobsTests.RunToTimeOfDay(run, 10 * 3600);
            ScheduleSlot work = game.Scheduler.Schedule[made].Single(slot => slot.Item1 <= 10 * 3600 && 10 * 3600 < slot.Item2).Item3;
            Assert.Equal(ScheduleSlotType.PROFESSION, work.Type);
            Assert.Equal(work.Slot.Location, made.Location.First.Name);
            Assert.Same(made, TalkTo(run, made.FullName).Character);
        });
    }

    // Cora Flint dies of the death cake; on her funeral day her son Tom walks to the
    // graveyard, where he speaks, and the other mourners have their places there through the
    // funeral's hours. The player goes through the graveyard gate in the morning and waits: Tom
    // walks in, is seen there and takes the speaker's place; after the funeral he walks out and
    // is gone. Illness is off: a mourner kept in bed misses the funeral.
    [Fact]
    public void OnTheFuneralDayTheMournersGoToTheGraveyardWhereThePlayerAttends()
    {
        Play((run, game) =>
        {
            TurnIllnessOff(run);
            Give(run, DeathCake, 1);
            SpeechBubble2 bubble = TalkTo(run, "Cora Flint");
            Character cora = bubble.Character;
            Character tom = Villager("Tom Flint");
            Pick(run, bubble, "Dialog - Gift", DeathCake);
            Close(run, bubble);
            RunToNextDay(run);
            Assert.Equal(cora, game.Funerals[game.CurrentSimulation.CurrentTime.GetTotalDay() + 1]);
            NextMorning(run);

            SocialParameters social = game.ConfigData.SocialParameters;
            WalkInto(run, "Section_05_Graveyard_Transition", "Section_05_Graveyard");
            Assert.NotEqual("Section_05_Graveyard", tom.Location.Scene);
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= social.FuneralStartTime + 1800 || run.Thrown.Count > 0, 6000);

            Tuple<long, long, ScheduleSlot>[] funeral = game.Scheduler.Schedule.Values.SelectMany(slots => slots).Where(slot => slot.Item3.Type == ScheduleSlotType.FUNERAL).ToArray();
            Assert.InRange(funeral.Length, social.MinFuneral, social.MaxFuneral);
            Assert.All(funeral, slot => Assert.Equal("Section_05_Graveyard", slot.Item3.Slot.Scene));
            Assert.All(funeral, slot => Assert.Equal(new Tuple<long, long>(social.FuneralStartTime, social.FuneralEndTime), new Tuple<long, long>(slot.Item1, slot.Item2)));
            Assert.Equal("Funeral_Speaker", funeral.Single(slot => slot.Item3.Character == tom).Item3.Slot.Location);
            Assert.Equal("Funeral_Speaker", tom.Location.First.Name);
            Assert.False(tom.Location.Traveling);
            Assert.NotNull(UnityEngine.Object.FindObjectsOfType<WalkingScript>().SingleOrDefault(walking => walking.Character == tom));

            // The grown mourners are drawn in the adult funeral clothes and shoes for their
            // outfit. The new game's villagers hold plain scores for each other: none has come
            // to like or dislike her, so her son mourns her as her kin, in sorrow, and the
            // others show indifference.
            T Drawn<T>(object owner, string field) => (T)owner.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
            // A mourner who walks in at that moment is given their mood and drawn in their first
            // frames there (a new one's drawing is blank until its first frame): the player waits
            // until each there has them.
            run.RunUntil(() => UnityEngine.Object.FindObjectsOfType<WalkingScript>().Where(walking => funeral.Any(slot => slot.Item3.Character == walking.Character)).All(walking => Drawn<bool>(walking, "_graveyardSet") && Drawn<Dictionary<CosmeticSlots, BaseItem>>(walking.SpriteReferences, "_oldCosmetics") != null), 30);
            run.RunFrames(1);
            WalkingScript[] mourners = UnityEngine.Object.FindObjectsOfType<WalkingScript>().Where(walking => funeral.Any(slot => slot.Item3.Character == walking.Character)).ToArray();
            Assert.True(mourners.Length >= 2);
            Assert.All(mourners.Where(walking => !walking.Character.IsKid()), walking =>
            {
                Dictionary<CosmeticSlots, BaseItem> worn = Drawn<Dictionary<CosmeticSlots, BaseItem>>(walking.SpriteReferences, "_oldCosmetics");
                Assert.Equal(walking.Character.GetOutfit() == Gender.FEMALE ? social.FuneralClothesFemaleAdult : social.FuneralClothesMaleAdult, worn[CosmeticSlots.CLOTHES].Id);
                Assert.Equal(social.FuneralShoes, worn[CosmeticSlots.SHOES].Id);
            });
            Assert.Contains(mourners, walking => walking.Character == tom);
            Assert.All(mourners, walking => Assert.True(walking.Character == tom
                ? Drawn<bool>(walking, "_graveyardSad") && !Drawn<bool>(walking, "_graveyardMeh")
                : Drawn<bool>(walking, "_graveyardMeh") && !Drawn<bool>(walking, "_graveyardSad"), walking.Character.FullName));
            run.RunUntil(() => tom.Location.Scene != "Section_05_Graveyard" || run.Thrown.Count > 0, 6000);
            Assert.Null(UnityEngine.Object.FindObjectsOfType<WalkingScript>().SingleOrDefault(walking => walking.Character == tom));
        });
    }

    // The slots of today's schedule that are still to come, of this type.
    private static List<Tuple<long, long, ScheduleSlot>> Coming(GameData game, ScheduleSlotType type)
    {
        long now = game.CurrentSimulation.CurrentTime.GetTimeOfDay();
        return game.Scheduler.Schedule.Values.SelectMany(slots => slots).Where(slot => slot.Item3.Type == type && slot.Item1 > now + 600).ToList();
    }

    // The days pass (hunger and taxes off), up to this many, until today's schedule holds what
    // is looked for.
    private static T DayWith<T>(GameRun run, int days, Func<T> find) where T : class
    {
        FestivalJobsTests.NeedsOff(run);
        T found = null;
        for (int day = 0; day < days && found == null; day++)
        {
            if (day > 0)
            {
                RunToNextDay(run);
            }
            run.RunUntil(() => !run.Game.NeedScheduleCalculate || run.Thrown.Count > 0, 100);
            Assert.Empty(run.Thrown);
            found = find();
        }
        Assert.NotNull(found);
        return found;
    }

    // The villager walks to the slot's place and is there, no longer walking, before it ends.
    private static void WaitThere(GameRun run, Tuple<long, long, ScheduleSlot> slot)
    {
        Character c = slot.Item3.Character;
        bool There() => c.Location.First != null && c.Location.First.Name == slot.Item3.Slot.Location && c.Location.Scene == slot.Item3.Slot.Scene && !c.Location.Traveling;
        run.RunUntil(() => There() || run.Game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= slot.Item2 || run.Thrown.Count > 0, 6000);
        Assert.Empty(run.Thrown);
        Assert.True(There(), c.FullName + " is at " + c.Location.First?.Name);
        Assert.True(run.Game.CurrentSimulation.CurrentTime.GetTimeOfDay() < slot.Item2);
    }

    // Two villagers are booked for a meeting at the two places of the square's meeting group, in
    // its hours, and walk there; the meeting is the day's social event of the kind whose range
    // holds their compatibility, and the next morning each one's score for the other has changed
    // by that kind's success or failure change.
    [Fact]
    public void TwoVillagersMeetOnTheSquareAndTheNextMorningTheirScoresForEachOtherHaveChanged()
    {
        Play((run, game) =>
        {
            SocialParameters social = game.ConfigData.SocialParameters;
            SocialParameters.SocialLocationGroupInfo group = Assert.Single(social.SocialLocationGroups);
            string[] places = ScheduleSlot.FindLocationGroupDestinations(group.LocationGroup).Select(place => place.Name).ToArray();
            // A meeting of a pair who meet once today, with each one's slot.
            Tuple<SocialEvent, Tuple<long, long, ScheduleSlot>[]> meeting = DayWith(run, 14, () =>
            {
                List<Tuple<long, long, ScheduleSlot>> coming = Coming(game, ScheduleSlotType.SOCIAL);
                foreach (SocialEvent e in game.Scheduler.SocialEvents)
                {
                    Character[] pair = e.Characters.Select(c => c.Item1).ToArray();
                    if (game.Scheduler.SocialEvents.Count(other => pair.All(c => other.Characters.Any(o => o.Item1 == c))) > 1)
                    {
                        continue;
                    }
                    Tuple<long, long, ScheduleSlot> first = coming.FirstOrDefault(slot => slot.Item3.Character == pair[0] && slot.Item3.Slot.Location == places[0]
                        && coming.Any(other => other.Item3.Character == pair[1] && other.Item1 == slot.Item1 && other.Item3.Slot.Location == places[1]));
                    if (first != null)
                    {
                        return Tuple.Create(e, new[] { first, coming.Single(other => other.Item3.Character == pair[1] && other.Item1 == first.Item1) });
                    }
                }
                return null;
            });
            Character a = meeting.Item2[0].Item3.Character;
            Character b = meeting.Item2[1].Item3.Character;
            Assert.All(meeting.Item2, slot =>
            {
                Assert.Equal("Section_00", slot.Item3.Slot.Scene);
                Assert.InRange(slot.Item1, group.StartTime, group.EndTime);
                Assert.InRange(slot.Item2, group.StartTime, group.EndTime);
                Assert.InRange(slot.Item2 - slot.Item1, social.MinSocialStay, social.MaxSocialStay);
            });
            SocialParameters.NPCSocialInteraction kind = social.NPCSocialInteractions.Single(k => k.Type == meeting.Item1.Type);
            int compatibility = game.CalculateCompatibility(a, b);
            Assert.InRange(compatibility, kind.MinCompatibility, kind.MaxCompatibility);

            foreach (Tuple<long, long, ScheduleSlot> slot in meeting.Item2)
            {
                WaitThere(run, slot);
            }
            int ab = game.AllRelationsScore[a][b];
            int ba = game.AllRelationsScore[b][a];
            NextMorning(run);
            Assert.Contains(game.AllRelationsScore[a][b] - ab, new[] { kind.SuccessChange, kind.FailureChange });
            Assert.Contains(game.AllRelationsScore[b][a] - ba, new[] { kind.SuccessChange, kind.FailureChange });
        });
    }

    // A villager whose work leaves part of the shop's hours free (Hazel, whom the weekly program
    // sets to mind her counter where her day's plan leaves her free) is booked at the Milliner's
    // customer place in its opening hours, walks in through its door to that place, and still
    // stands there halfway through her visit.
    [Fact]
    public void AVillagerVisitsTheMillinerInItsOpeningHours()
    {
        Play((run, game) =>
        {
            ShopHours.ShopHoursInfo milliner = game.ConfigData.ShopHours.All.Single(shop => shop.Name == "Milliner");
            ShopVisitSpot spot = Assert.Single(milliner.ShopVisitSpots);
            Tuple<long, long, ScheduleSlot> visit = DayWith(run, 14, () => Coming(game, ScheduleSlotType.VISIT_STORE).FirstOrDefault(slot => slot.Item3.Character.FullName == "Hazel Moss"));
            Assert.Equal(spot.VisitScene, visit.Item3.Slot.Scene);
            Assert.Equal(spot.VisitLocation, visit.Item3.Slot.Location);
            ShopHoursFragment hours = Assert.Single(milliner.Fragments);
            Assert.InRange(visit.Item1, hours.Start, hours.End);
            Assert.InRange(visit.Item2, hours.Start, hours.End);

            WaitThere(run, visit);
            FestivalJobsTests.RunToTimeOfDay(run, (visit.Item1 + visit.Item2) / 2);
            Assert.Equal(spot.VisitLocation, visit.Item3.Character.Location.First.Name);
            Assert.False(visit.Item3.Character.Location.Traveling);
        });
    }

    // A player back from a makeover (the voucher given to Gus, left with Esc) has no place of
    // their own; Ben courted, that player marries him, and says their line at the ceremony while
    // guests from far off are still on their way: the wedding ends with no exception.
    [Fact]
    public void APlayerBackFromAMakeoverSaysTheirLineAtTheirWedding()
    {
        Play((run, game) =>
        {
            const long makeoverVoucher = 4717;
            Give(run, makeoverVoucher, 1);
            Pick(run, TalkTo(run, "Gus Hollow"), "Dialog - Gift", makeoverVoucher);
            run.RunUntil(() => game._atlas.CurrentScene == "NewYou" && game.NewYouOverlay.gameObject.activeInHierarchy && !game.Fading || run.Thrown.Count > 0, 600);
            Press("<Keyboard>/escape");
            run.RunUntil(() => Loaded(run, Scenes.FirstSection) && game.CutsceneMode == CutsceneMode.NONE || run.Thrown.Count > 0, 600);
            CloseBubble(run);
            Marry(run);
        });
    }

    // The villager whose tags hold the painting hobby spends a stay, of the hobby's length, at
    // its place in its hours: there from the stay's start until its end, or until they set off in
    // time for their next slot (bed time, booked last, counts no walk when the stay is placed).
    [Fact]
    public void APainterSpendsAStayAtThePaintingPlace()
    {
        Play((run, game) =>
        {
            HobbyInfo painting = game.ConfigData.HobbyInfos.All.Single(hobby => hobby.Tag == "Painting");
            string[] places = painting.LocationGroups.SelectMany(g => ScheduleSlot.FindLocationGroupDestinations(g)).Select(place => place.Name).ToArray();
            Tuple<long, long, ScheduleSlot> stay = DayWith(run, 14, () => Coming(game, ScheduleSlotType.HOBBY).FirstOrDefault());
            Assert.Contains("Painting", game.Tags[stay.Item3.Character]);
            Assert.Contains(stay.Item3.Slot.Location, places);
            Assert.InRange(stay.Item1, painting.StartTime, painting.EndTime);
            Assert.InRange(stay.Item2, painting.StartTime, painting.EndTime);
            Assert.InRange(stay.Item2 - stay.Item1, painting.MinStay, painting.MaxStay);

            WaitThere(run, stay);
            FarmTime now = game.CurrentSimulation.CurrentTime;
            long setsOff = game.NextMove[stay.Item3.Character].Item1 - now.CurrentTime + now.GetTimeOfDay();
            FestivalJobsTests.RunToTimeOfDay(run, Math.Min(stay.Item2, setsOff) - 60);
            Assert.Equal(stay.Item3.Slot.Location, stay.Item3.Character.Location.First.Name);
            Assert.False(stay.Item3.Character.Location.Traveling);
        });
    }

    // Hazel, matched with Ben by the matchmaking letter, marries him overnight; on the wedding
    // day the player goes through the town hall's door, where through the wedding's hours the
    // couple stand at their places in the wedding clothes and the guests at theirs.
    [Fact]
    public void OnAVillagersWeddingDayTheCoupleAndTheGuestsGoToTheTownHall()
    {
        Play((run, game) =>
        {
            Give(run, Matchmaking, 1);
            SpeechBubble2 bubble = TalkTo(run, "Hazel Moss");
            Character hazel = bubble.Character;
            Character ben = Villager("Ben Marsh");
            Pick(run, bubble, "Dialog - Gift", Matchmaking);
            Press(game.CharacterChooser.CharacterPrefabs[ben].Item2.Button);
            run.RunFrames(1);
            Close(run, bubble);
            RunToNextDay(run);
            Assert.Equal(new Tuple<Character, Character>(hazel, ben), game.Weddings[game.CurrentSimulation.CurrentTime.GetTotalDay() + 1]);
            NextMorning(run);

            SocialParameters social = game.ConfigData.SocialParameters;
            Click(run, WorldObject(TownHallDoor), () => game._atlas.CurrentScene == "Section_01_TownHall" && !game.UnloadingScene && !game.Fading);
            Assert.NotEqual("Section_01_TownHall", hazel.Location.Scene);
            Tuple<long, long, ScheduleSlot>[] wedding = game.Scheduler.Schedule.Values.SelectMany(slots => slots).Where(slot => slot.Item3.Type == ScheduleSlotType.WEDDING).ToArray();
            // Those who come from far off arrive a while after the start.
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= social.WeddingStartTime && wedding.All(slot => slot.Item3.Character.Location.Scene == "Section_01_TownHall" && !slot.Item3.Character.Location.Traveling)
                || game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= social.WeddingEndTime || run.Thrown.Count > 0, 6000);
            Assert.True(game.CurrentSimulation.CurrentTime.GetTimeOfDay() < social.WeddingEndTime);
            Assert.InRange(wedding.Length - 2, social.WeddingMin, social.WeddingMax);
            Assert.Equal("Wedding_Player", wedding.Single(slot => slot.Item3.Character == hazel).Item3.Slot.Location);
            Assert.Equal("Wedding_Partner", wedding.Single(slot => slot.Item3.Character == ben).Item3.Slot.Location);
            WalkingScript[] there = UnityEngine.Object.FindObjectsOfType<WalkingScript>();
            Assert.All(wedding, slot =>
            {
                Assert.Equal(new Tuple<long, long>(social.WeddingStartTime, social.WeddingEndTime), new Tuple<long, long>(slot.Item1, slot.Item2));
                Assert.Equal("Section_01_TownHall", slot.Item3.Character.Location.Scene);
                Assert.Equal(slot.Item3.Slot.Location, slot.Item3.Character.Location.First.Name);
                Assert.False(slot.Item3.Character.Location.Traveling);
                Assert.Contains(there, walking => walking.Character == slot.Item3.Character);
            });
            Assert.All(new[] { hazel, ben }, c => Assert.Equal((int)Outfit.WEDDING_1, there.Single(walking => walking.Character == c).SpriteReferences.WeddingOverride));
        });
    }

    // Hazel, matched with Ben by the matchmaking letter, marries him; the couple, in his house,
    // have a baby: one of them is pregnant one morning, and three nights later the baby is born
    // into their family and their house.
    [Fact]
    public void AMarriedVillagerCoupleHasABaby()
    {
        Play((run, game) =>
        {
            FestivalJobsTests.NeedsOff(run);
            Character hazel = Villager("Hazel Moss");
            Character ben = Villager("Ben Marsh");
            Character pregnant = MatchUntilPregnant(run, "Hazel Moss", offered => ben, out _);
            Assert.Empty(run.Thrown);
            Assert.NotNull(pregnant);
            Assert.Equal(3, pregnant.GetStat("Pregnant"));
            Assert.DoesNotContain(game.Family[hazel], relation => relation.Item2 == "Child");

            for (int night = 0; night < 3; night++)
            {
                RunToNextDay(run);
            }
            Assert.Empty(run.Thrown);
            Assert.False(pregnant.HasStat("Pregnant"));
            Character baby = Assert.Single(game.Family[hazel], relation => relation.Item2 == "Child").Item1;
            Assert.True(baby.IsBaby());
            Assert.Contains(baby, game.CurrentSimulation.Characters);
            Assert.Contains(new Tuple<Character, string>(baby, "Child"), game.Family[ben]);
            Assert.Contains(new Tuple<Character, string>(hazel, "Parent"), game.Family[baby]);
            Assert.Same(game.CharacterToHouses[hazel], game.CharacterToHouses[baby]);
        });
    }

    // The adopted Pip grows up in the player's house (ageing left on), is matched by the
    // matchmaking letter with the youngest the chooser offers, who moves in; the couple have a
    // baby there: the night it is born passes, and the baby lives in the player's house, its crib
    // at the house's place for a baby, by its bed.
    [Fact]
    public void TheGrownSonMarriedInThePlayersHouseHasABabyThereWithItsCribByTheBed()
    {
        Play((run, game) =>
        {
            GameplayOptions(run, gameplay =>
            {
                gameplay.HungerDropdown.value = 1;
                gameplay.EnergyDropdown.value = 1;
                gameplay.TaxesDropdown.value = 1;
                gameplay.DiseasesDropdown.value = 2;
            });
            Character pip = Adopt(run);
            for (int day = 0; day < 40 && !pip.IsAdult(); day++)
            {
                RunToNextDay(run);
            }
            Assert.True(pip.IsAdult());

            Character pregnant = MatchUntilPregnant(run, "Pip Wren", offered => offered.OrderBy(c => c.GetStat("Age")).First(), out Character spouse);
            Assert.NotNull(pregnant);
            Assert.Same(game.PlayerHouse, game.CharacterToHouses[pip]);
            Assert.Same(game.PlayerHouse, game.CharacterToHouses[spouse]);

            for (int night = 0; night < 3; night++)
            {
                RunToNextDay(run);
            }
            run.RunFrames(100);
            Assert.Empty(run.Thrown);
            Character baby = Assert.Single(game.Family[pip], relation => relation.Item2 == "Child").Item1;
            Assert.True(baby.IsBaby());
            Assert.Contains(baby, game.CurrentSimulation.Characters);
            Assert.Same(game.PlayerHouse, game.CharacterToHouses[baby]);
            IEnumerable<Entity> cribs = game.CurrentSimulation.EntitiesByEntityState.Where(kvp => kvp.Key.Base.Id == 22).SelectMany(kvp => kvp.Value);
            Assert.Contains(cribs, crib => crib.Destination.Scene == game.PlayerHouse.BedScene && crib.Destination.Name == game.PlayerHouse.BedLocation);
        });
    }

    // A player who never eats starves (illness off: one who dies ill dies of the illness); the
    // adopted kid is offered as the heir, chosen by the pad (A on the heir's row, selected first,
    // then right to Yes and A), and the game goes on as them: after the night the heir wakes in
    // the house and walks out of it.
    [Fact]
    public void WhenThePlayerDiesTheGameGoesOnAsTheChosenHeir()
    {
        Play((run, game) =>
        {
            TurnIllnessOff(run);
            Character player = game.PlayerCharacter;
            Character pip = Adopt(run);
            DeathDialog dialog = game.DeathDialog;
            run.RunUntil(() => dialog.gameObject.activeSelf || run.Thrown.Count > 0, 40000);
            run.RunFrames(1);

            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal((long)DeathReason.HUNGER, player.GetStat("DeathReason"));
            Assert.Same(pip, dialog.Choices[0].Character);
            UsePad(run);
            run.RunFrames(1);
            Assert.Same(dialog.Choices[0].Selectable.gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            PadMove(Right);
            Assert.Same(dialog.YesButton.gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);

            Assert.False(dialog.gameObject.activeSelf);
            Assert.Same(pip, game.PlayerCharacter);
            Assert.True(player.LivesOff);
            Assert.Contains(game.Mail, mail => mail.MailType == MailType.FUNERAL && mail.Sender == player);

            run.RunUntil(() => !game.Sleeping || run.Thrown.Count > 0, 3000);
            run.RunUntil(() => !game.UnloadingScene && !game.Fading || run.Thrown.Count > 0, 1000);
            Assert.Empty(run.Thrown);
            Assert.False(game.Sleeping);
            Assert.Equal(game.HouseScene, game._atlas.CurrentScene);
            Assert.Equal(game.HouseScene, pip.Location.Scene);

            // The heir is the player now: a ground click takes her out of the house, and nothing
            // gives her a villager's task.
            WalkThrough(run, new Vector3(-50f, 0f, -50f), "Section_02");
            run.RunFrames(100);
            Assert.Null(pip.CurrentTask);
        });
    }

    // With no one to continue as, the player's death ends the game on the death screen.
    [Fact]
    public void WithNoHeirThePlayersDeathEndsTheGame()
    {
        Play((run, game) =>
        {
            run.RunUntil(() => game.GameOverOverlay.activeSelf || run.Thrown.Count > 0, 40000);

            Assert.True(game.GameOverOverlay.activeSelf);
            Assert.True(game.GameOver);
            Assert.False(game.DeathDialog.gameObject.activeSelf);
        });
    }

    // Whether the two sleep within ten paces of each other, the reach within which the night
    // counts the ill as meeting those near them: their houses' beds, as the world places them.
    private static bool SleepBeside(GameData game, Character one, Character other)
    {
        House first = game.CharacterToHouses[one];
        House second = game.CharacterToHouses[other];
        return first.BedScene == second.BedScene && Vector3.Distance(game._atlas.DestinationsBySceneAndName[first.BedScene][first.BedLocation].Position, game._atlas.DestinationsBySceneAndName[second.BedScene][second.BedLocation].Position) < 10f;
    }

    private class PlayerImmune : Exception
    {
    }

    private static void PlayUntilIll(Action<GameRun, GameData> test)
    {
        for (int newGame = 1; ; newGame++)
        {
            try
            {
                Play(test);
                return;
            }
            catch (PlayerImmune) when (newGame < 10)
            {
            }
        }
    }

    private static bool Ill(GameData game, Character character)
    {
        return game.Diseases.Any(d => d.Character == character);
    }

    // The player sleeps each night until they wake with an illness. One whom the game's
    // inoculation (a roll for each, on the first day and on each month's first) has made immune
    // to the cold cannot catch it: PlayUntilIll then starts the game anew.
    private static void SleepUntilThePlayerIsIll(GameRun run)
    {
        GameData game = run.Game;
        for (int night = 0; night < 200 && !Ill(game, game.PlayerCharacter); night++)
        {
            if (game.PlayerCharacter.GetStat("Immune" + game.ConfigData.DiseaseInfo.InnoculateId, 0) == 1)
            {
                throw new PlayerImmune();
            }
            SleepTheNight(run);
            Assert.Empty(run.Thrown);
        }
        Assert.True(Ill(game, game.PlayerCharacter));
    }

    // A villager falls ill by the day's roll (the first of the game, with nobody ill to
    // catch it from), and night after night one who sleeps beside one who is ill catches it from
    // them. The doctors' household is immune, so at the start the one pair that sleeps beside
    // each other is the Flints: one falls ill by the roll, and the other (whom the roll, at most
    // one of the whole village a night, seldom picks) catches it the night after.
    [Fact]
    public void AVillagerFallsIllByTheDailyRollAndOneSleepingBesideThemCatchesIt()
    {
        Play((run, game) =>
        {
            TurnHungerOff(run);
            Character byTheRoll = null;
            Character caught = null;
            string caughtName = null;
            for (int night = 0; night < 200 && (byTheRoll == null || caught == null); night++)
            {
                Character[] before = game.Diseases.Select(d => d.Character).ToArray();
                SleepTheNight(run);
                Assert.Empty(run.Thrown);
                Character[] fell = game.Diseases.Select(d => d.Character).Where(c => !before.Contains(c)).ToArray();
                if (byTheRoll == null && before.Length == 0)
                {
                    byTheRoll = fell.FirstOrDefault(c => c != game.PlayerCharacter && !c.LivesOff);
                }
                if (caught == null)
                {
                    caught = fell.FirstOrDefault(c => c != game.PlayerCharacter && !c.LivesOff && before.Any(ill => SleepBeside(game, ill, c)));
                    caughtName = game.Diseases.FirstOrDefault(d => d.Character == caught)?.Disease.Name;
                }
            }
            Assert.NotNull(byTheRoll);
            Assert.NotNull(caught);
            Assert.Equal("Cold", caughtName);
        });
    }

    // The player who wakes ill is offered Diagnose by the journeyman doctor, greyed while
    // the fee is more than their coins; with the fee it is paid, the doctor tells the cold, and
    // Diagnose is not offered again.
    [Fact]
    public void TheIllPlayerIsDiagnosedByTheJourneymanDoctorForTheFeeOnce()
    {
        PlayUntilIll((run, game) =>
        {
            DiseaseInfo diseases = game.ConfigData.DiseaseInfo;
            TurnHungerOff(run);
            SleepUntilThePlayerIsIll(run);
            string journeyman = game.ProfessionData.Single(kvp => kvp.Key.ProfessionName == "Doctor").Value.CharacterData.Single(kvp => kvp.Value.Ranking == ProfessionRanking.WORKER).Key.FullName;

            Assert.True(Coins(game) < diseases.DiagnoseCost);
            SpeechBubble2 bubble = TalkTo(run, journeyman);
            Assert.Equal("Diagnose (10 coins)", FindChoice(bubble, "Diagnose").GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.False(FindChoice(bubble, "Diagnose").interactable);
            Close(run, bubble);

            int coins = Coins(game);
            Give(run, GameData.Coin.BaseItem.Id, diseases.DiagnoseCost);
            bubble = TalkTo(run, journeyman);
            Press(FindChoice(bubble, "Diagnose"));
            run.RunFrames(1);
            Assert.Equal(coins, Coins(game));
            Assert.Equal("You have a cold. Rest in bed and it will pass.", bubble.DialogText.text);
            Assert.True(game.Diseases.Single(d => d.Character == game.PlayerCharacter).Known);
            Assert.Null(FindChoice(bubble, "Diagnose"));
        });
    }

    // The orphan taken in is inoculated by the doctor at the player's asking, and sleeps
    // beside the player through the nights the player is ill without catching it (uninoculated,
    // it catches it on most such nights).
    [Fact]
    public void AVillagerInoculatedByTheDoctorDoesNotCatchTheColdFromTheIllPlayerBesideThem()
    {
        PlayUntilIll((run, game) =>
        {
            DiseaseInfo diseases = game.ConfigData.DiseaseInfo;
            TurnHungerOff(run);
            Character pip = Adopt(run);
            Give(run, GameData.Coin.BaseItem.Id, diseases.InnoculateCost);
            SpeechBubble2 bubble = TalkTo(run, "Hazel Moss");
            Press(FindChoice(bubble, "Inoculate"));
            run.RunFrames(1);
            Press(game.CharacterChooser.CharacterPrefabs[pip].Item2.Button);
            run.RunFrames(1);
            Assert.Equal(1, pip.GetStat("Immune" + diseases.InnoculateId));
            Close(run, bubble);
            Assert.True(SleepBeside(game, pip, game.PlayerCharacter));

            // The player is ill two nights at least (the first day that may cure them is the
            // second), and may be for more.
            SleepUntilThePlayerIsIll(run);
            int nights = 0;
            for (; nights < 10 && Ill(game, game.PlayerCharacter); nights++)
            {
                SleepTheNight(run);
                Assert.Empty(run.Thrown);
                Assert.False(Ill(game, pip));
            }
            Assert.True(nights >= 2);
        });
    }

    private const long Soap = 4709;
    private const long ColdRemedy = 4719;

    // The player sleeps each night until a villager's illness is as asked.
    private static DiseaseState SleepUntilAVillagerIs(GameRun run, Func<DiseaseState, bool> ill)
    {
        DiseaseState found = SleepUntilAVillagerIs(run, ill, 200);
        Assert.NotNull(found);
        return found;
    }

    // The same for up to this many nights; null where none is.
    private static DiseaseState SleepUntilAVillagerIs(GameRun run, Func<DiseaseState, bool> ill, int nights)
    {
        GameData game = run.Game;
        DiseaseState found = null;
        for (int night = 0; night < nights && found == null; night++)
        {
            SleepTheNight(run);
            Assert.Empty(run.Thrown);
            found = game.Diseases.FirstOrDefault(d => d.Character != game.PlayerCharacter && !d.Character.LivesOff && ill(d));
        }
        return found;
    }

    // The villager's bed is in the village, where the player finds one kept in it, and the
    // villager is there (one whom the player's sleep left elsewhere stays there that day).
    private static bool BedInTheVillage(GameData game, Character c)
    {
        return game.CharacterToHouses[c].BedScene == Scenes.FirstSection && c.Location.Scene == Scenes.FirstSection;
    }

    // In her hours at the square, the journeyman doctor's Trade sells the player one of the item.
    private static void BuyFromTheDoctor(GameRun run, long item)
    {
        GameData game = run.Game;
        FestivalJobsTests.RunToTimeOfDay(run, 9 * 3600);
        // If she is not at the square at nine (a guest of a villager's wedding is at the town
        // hall, and walks through the square on the way), the player waits until she stands
        // there; a failure names where she is.
        Character hazel = game.CurrentSimulation.Characters.Single(c => c.FullName == "Hazel Moss");
        run.RunUntil(() => GameObject.Find(hazel.FullName) != null && (hazel.CurrentTask == null || hazel.CurrentTask.BaseTask != BaseTask.Move) || run.Thrown.Count > 0, 6000);
        Assert.True(GameObject.Find(hazel.FullName) != null, hazel.FullName + " is at " + hazel.Location.Scene + " " + hazel.Location.First?.Name + ", " + string.Join(",", game.Tags[hazel]));
        Give(run, GameData.Coin.BaseItem.Id, 100);
        SpeechBubble2 bubble = TalkTo(run, "Hazel Moss");
        Press(Choice(bubble, "Dialog - Trade"));
        run.RunFrames(2);
        Shop shop = game.ShopOverlay;
        shop.BuyableItems.GetComponentsInChildren<TradeItemBox>().First(box => box.StaticItem != null && box.StaticItem.BaseItem.Id == item).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        Press(shop.TradeButton.GetComponent<Button>());
        Press(shop.CancelButtons[0].GetComponent<Button>());
        run.RunFrames(1);
        Close(run, bubble);
        Assert.Equal(1, Count(game, item));
    }

    // A villager kept in bed by the cold (the day's roll keeps half of the ill there) is not
    // at their work through its hours that day.
    [Fact]
    public void AnIllVillagerKeptInBedMissesThatDaysWork()
    {
        Play((run, game) =>
        {
            TurnHungerOff(run);
            ProfessionSlot work = null;
            Character kept = SleepUntilAVillagerIs(run, d => d.Bedridden && (work = WorkToday(game, d.Character)) != null).Character;
            bool atWork = false;
            run.RunUntil(() =>
            {
                atWork |= kept.Location.First != null && kept.Location.First.Name == work.Location;
                return game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= work.EndTime || run.Thrown.Count > 0;
            }, 6000);
            Assert.Empty(run.Thrown);
            Assert.True(game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= work.EndTime);
            Assert.False(atWork, kept.FullName + " went to " + work.Location);
        });
    }

    // I4b: a villager whom the night's roll keeps in bed, and whom the player wakes to find out
    // of it (a walk of their own, begun before the roll, took them elsewhere), goes to bed and
    // lies there through the day's work hours, while one whom the roll left up keeps to the day's
    // work.
    [Fact]
    public void AVillagerKeptInBedWhomTheNightLeftElsewhereLiesInBedThroughTheWorkHours()
    {
        Play((run, game) =>
        {
            TurnHungerOff(run);
            ProfessionSlot work = null;
            Character kept = SleepUntilAVillagerIs(run, d => d.Bedridden && (work = WorkToday(game, d.Character)) != null && BedInTheVillage(game, d.Character) && (d.Character.Location.First.Name != game.CharacterToHouses[d.Character].BedLocation || d.Character.CurrentTask != null && d.Character.CurrentTask.BaseTask == BaseTask.Move)).Character;
            Character up = game.Professions.Keys.First(c => c != kept && c != game.PlayerCharacter && !c.LivesOff && !game.Diseases.Any(d => d.Character == c && d.Bedridden) && WorkToday(game, c) != null && BedInTheVillage(game, c));
            ProfessionSlot upWork = WorkToday(game, up);
            // The bed of last night's house, where the day's plan keeps them (one moving in with
            // another household sleeps there).
            string bed = ScheduleSlot.GetCharacterHouse(kept, game.CurrentSimulation.CurrentTime.CurrentTime / 86400, true).BedLocation;
            bool outOfBed = false;
            bool atWork = false;
            run.RunUntil(() =>
            {
                long time = game.CurrentSimulation.CurrentTime.GetTimeOfDay();
                outOfBed |= time >= work.StartTime && time < work.EndTime && kept.Location.First.Name != bed;
                atWork |= up.Location.First != null && up.Location.First.Name == upWork.Location;
                return time >= Math.Max(work.EndTime, upWork.EndTime) || run.Thrown.Count > 0;
            }, 6000);
            Assert.Empty(run.Thrown);
            Assert.False(outOfBed, kept.FullName + " left " + bed + " for " + kept.Location.First.Name);
            Assert.True(atWork, up.FullName + " did not go to " + upWork.Location);
        });
    }

    // The villager's work at a place of its own today, if any.
    private static ProfessionSlot WorkToday(GameData game, Character c)
    {
        FLAGGED_DAY_OF_WEEK today = FarmTime.FlaggedDaysOfWeek[game.CurrentSimulation.CurrentTime.GetDay()];
        return game.Professions.TryGetValue(c, out Profession job) && job.ProfessionSlots != null ? job.ProfessionSlots.FirstOrDefault(slot => slot.LocationType == SlotType.LOCATION && (slot.DaysOfWeek & today) == today) : null;
    }

    // A cold remedy bought from the doctor and given to a villager on the first day of their
    // cold (which lasts a villager three days) cures them that night.
    [Fact]
    public void ARemedyGivenToAnIllVillagerCuresThemThatNight()
    {
        Play((run, game) =>
        {
            TurnHungerOff(run);
            Character ill = SleepUntilAVillagerIs(run, d => d.Duration == 0 && d.Bedridden && BedInTheVillage(game, d.Character)).Character;
            BuyFromTheDoctor(run, ColdRemedy);
            SpeechBubble2 bubble = TalkTo(run, ill.FullName);
            Pick(run, bubble, "Dialog - Gift", ColdRemedy);
            Close(run, bubble);
            SleepTheNight(run);
            Assert.False(Ill(game, ill));
            Assert.Equal(1, ill.GetStat("Immune" + game.ConfigData.DiseaseInfo.InnoculateId, 0));
        });
    }

    // Soap bought from the doctor and given to one who sleeps beside a villager on the first
    // day of their cold keeps them from catching it the two nights after (without it they catch
    // it the first, whose roll spreads the day's contacts before any cure). The boat's visitors,
    // who sleep on board and sail on, are passed over, and so is a baby born in the village,
    // whom the cold passes over and who lies in its crib, not up to be talked to. Such a first
    // day is not in every world (the ill may sleep alone, and the immune grow month by month):
    // a world with none in its first month is left for a new game.
    [Fact]
    public void SoapGivenToAVillagerKeepsThemWellThroughTheNextNights()
    {
        bool given = false;
        for (int world = 0; world < 5 && !given; world++)
        {
            Play((run, game) =>
            {
                TurnHungerOff(run);
                Character beside = null;
                if (SleepUntilAVillagerIs(run, d => d.Duration == 0 && !game.CurrentSimulation.PirateBills.Contains(d.Character) && (beside = game.CurrentSimulation.Characters.FirstOrDefault(c => c != d.Character && c != game.PlayerCharacter && !c.IsBaby() && game.CharacterToHouses.ContainsKey(c) && SleepBeside(game, c, d.Character) && game.CharacterToHouses[c].BedScene == Scenes.FirstSection && !Ill(game, c) && c.GetStat("Immune" + d.Disease.Id, 0) == 0)) != null, 30) == null)
                {
                    return;
                }
                BuyFromTheDoctor(run, Soap);
                run.RunUntil(() => GameObject.Find(beside.FullName) != null, 6000);
                SpeechBubble2 bubble = TalkTo(run, beside.FullName);
                Pick(run, bubble, "Dialog - Gift", Soap);
                Close(run, bubble);
                for (int night = 0; night < 2; night++)
                {
                    SleepTheNight(run);
                    Assert.False(Ill(game, beside));
                }
                given = true;
            });
        }
        Assert.True(given);
    }

    // A villager ill with the cold asks for the remedy; the player takes the request from
    // their bubble, buys the remedy from the doctor and hands it in, and they are well the next
    // morning.
    [Fact]
    public void ASickVillagersRequestForTheRemedyIsTakenAndHandedIn()
    {
        Play((run, game) =>
        {
            TurnHungerOff(run);
            Character sick = SleepUntilAVillagerIs(run, d => d.Bedridden && BedInTheVillage(game, d.Character) && game.PeopleQuests.Any(q => q.Quest.DiseaseQuest && q.Quest.QuestGiver == d.Character)).Character;
            Quest request = game.PeopleQuests.Single(q => q.Quest.QuestGiver == sick).Quest;
            Assert.Equal(ColdRemedy, request.Requirements.Single().Item.BaseItem.Id);
            BuyFromTheDoctor(run, ColdRemedy);

            Press(Choice(TalkTo(run, sick.FullName), "Dialog - View Quest"));
            Assert.Equal("A Cure for My Cold", game.QuestDescriptionOverlay.QuestTitle.text);
            run.RunFrames(1);
            Press(game.QuestDescriptionOverlay.AcceptButton);
            CloseBubble(run);
            Assert.Equal(QuestStatus.ACTIVE, request.Status);
            SpeechBubble2 bubble = TalkTo(run, sick.FullName);
            Press(Choice(bubble, "Dialog - Turn in Quest"));
            Close(run, bubble);
            Assert.Equal(QuestStatus.COMPLETED, request.Status);
            Assert.Equal(0, Count(game, ColdRemedy));
            SleepTheNight(run);
            Assert.False(Ill(game, sick));
        });
    }

    // The first day's inoculation makes everyone in the doctors' house immune to the cold;
    // those in the other houses only by the chance of InoculateRate.
    [Fact]
    public void TheDoctorsHouseholdIsImmuneFromTheFirstDay()
    {
        Play((run, game) =>
        {
            House doctors = game.CharacterToHouses[Villager("Hazel Moss")];
            Assert.Equal(4, game.CharacterToHouses.Count(kvp => kvp.Value == doctors));
            Assert.All(game.CharacterToHouses.Where(kvp => kvp.Value == doctors), kvp => Assert.Equal(1, kvp.Key.GetStat("Immune" + game.ConfigData.DiseaseInfo.InnoculateId, 0)));
        });
    }

    // The painter Silas Crane, stopped at the bridge in his painting hours, sets up his easel, and
    // the mouse over his portrait on the villagers page then shows his hobby.
    [Fact]
    public void ThePainterAtTheBridgeShowsAnEaselAndHisCardThenNamesPainting()
    {
        Play((run, game) =>
        {
            // Some evenings he meets others on the square instead.
            for (int day = 0; day < 5 && GameObject.Find("Silas Crane")?.GetComponent<WalkingScript>().CurrentEasel == null && run.Thrown.Count == 0; day++)
            {
                run.RunUntil(() => GameObject.Find("Silas Crane")?.GetComponent<WalkingScript>().CurrentEasel != null || run.Thrown.Count > 0 || game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= 20 * 3600, 6000);
                if (GameObject.Find("Silas Crane")?.GetComponent<WalkingScript>().CurrentEasel == null)
                {
                    NextMorning(run);
                }
            }
            WalkingScript silas = GameObject.Find("Silas Crane").GetComponent<WalkingScript>();
            Assert.NotNull(silas.CurrentEasel);
            Assert.Equal("Bridge", silas.Character.Location.First.Name);

            Press("<Keyboard>/v");
            run.RunFrames(2);
            VillagerPortrait portrait = game.TabbedMenu.Tabs[3].GetComponent<VillagersTab>().CharacterPrefabs[silas.Character].Item2;
            InputSystem.MovePointer(RectTransformUtility.WorldToScreenPoint(game.UICamera, portrait.transform.position));
            run.RunFrames(1);
            Assert.True(game.CharacterInfoHover.gameObject.activeSelf);
            Assert.Equal("Painting", game.CharacterInfoHover.Hobbies[0].text);
        });
    }

    // With the pad, the menu's villagers page (LB, then the right trigger past the quests) and a
    // move down from its tab select a portrait, which shows that villager's card.
    [Fact]
    public void APortraitSelectedByThePadShowsItsVillagersCard()
    {
        Play((run, game) =>
        {
            UsePad(run);
            Press("<Gamepad>/leftShoulder");
            run.RunFrames(1);
            InputSystem.PressControl("<Gamepad>/rightTrigger");
            run.RunFrames(1);
            InputSystem.PressControl("<Gamepad>/rightTrigger");
            run.RunFrames(1);
            Assert.Same(game.TabbedMenu.TabButtons[3].gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(Down);
            run.RunFrames(1);
            VillagerPortrait portrait = EventSystem.current.currentSelectedGameObject.GetComponent<VillagerPortrait>();
            Assert.True(game.CharacterInfoHover.gameObject.activeSelf);
            Assert.Same(portrait.Character, game.CharacterInfoHover.CurrentCharacter);
        });
    }

    // The boat's first day (day 33): its captain, named from the boat's lists, its worker and its
    // visitors come ashore at the berth. Early in the morning the captain stands there and his
    // Trade lists the ship's goods (pumpkins); through the day each visitor goes to the
    // Milliner once, where the player finds a tourist at the customer's place.
    [Fact]
    public void OnTheBoatsDayItsCrewAndTouristsComeTheCaptainTradesAndATouristVisitsTheMilliner()
    {
        Play((run, game) =>
        {
            FestivalJobsTests.NeedsOff(run);
            FestivalJobsTests.RunToDayOfYear(run, 33);
            List<Character> boat = game.CurrentSimulation.PirateBills.Where(c => game.Tags[c].Contains("East_west")).ToList();
            Character captain = Assert.Single(boat, c => game.Tags[c].Contains("Captain"));
            Assert.Equal("Gale", captain.DisplayLastName);
            Assert.Contains(captain.DisplayFirstName, new[] { "Jonah", "Maren" });
            Assert.Single(boat, c => game.Tags[c].Contains("BoatWorker"));
            List<Character> tourists = boat.Where(c => game.Tags[c].Contains("Tourist")).ToList();
            Assert.NotEmpty(tourists);
            Assert.All(boat, c => Assert.Equal("Boat_Bed", c.Location.First.Name));

            FestivalJobsTests.RunToTimeOfDay(run, 7 * 3600);
            Press(Choice(TalkTo(run, captain.FullName), "Dialog - Trade"));
            run.RunFrames(1);
            Shop shop = game.ShopOverlay;
            Assert.Contains(shop.BuyableItems.GetComponentsInChildren<TradeItemBox>(), box => box.StaticItem != null && box.StaticItem.BaseItem.Id == 16451);
            Assert.Equal(2, Count(captain.Inventory, BaseItem.AllItemsById[16451]));
            Press(shop.CancelButtons[0].GetComponent<Button>());
            CloseBubble(run);

            // The shop opens at nine, when the player goes in (clicking the door where no one
            // walking past is in the way) and waits for the tourist whose visit comes next.
            FestivalJobsTests.RunToTimeOfDay(run, 9 * 3600);
            ClickWhereItShows(run, WorldObject(206));
            run.RunUntil(() => game._atlas.CurrentScene == "Section_01_Milliner" && !game.UnloadingScene && !game.Fading || run.Thrown.Count > 0, 600);
            Assert.Equal("Section_01_Milliner", game._atlas.CurrentScene);
            long now = game.CurrentSimulation.CurrentTime.GetTimeOfDay();
            Tuple<long, long, ScheduleSlot> visit = tourists.SelectMany(c => game.Scheduler.Schedule[c]).Where(slot => slot.Item3.Type == ScheduleSlotType.VISIT_STORE && slot.Item2 > now).OrderBy(slot => slot.Item1).First();
            Character tourist = visit.Item3.Character;
            Assert.Equal("Section_01_Milliner", visit.Item3.Slot.Scene);
            run.RunUntil(() => tourist.Location.Scene == "Section_01_Milliner" && tourist.Location.First.Name == visit.Item3.Slot.Location && !tourist.Location.Traveling || run.Thrown.Count > 0, 3000);
            Assert.Equal("Customer_1", tourist.Location.First.Name);
            Assert.InRange(game.CurrentSimulation.CurrentTime.GetTimeOfDay(), visit.Item1 - 600, visit.Item2);
            Assert.NotNull(UnityEngine.Object.FindObjectsOfType<WalkingScript>().SingleOrDefault(walking => walking.Character == tourist));
        });
    }

    // With its chance of one on the boat's first day, each of the boat's two special tourists
    // comes ashore with their stock: the first's Trade lists her apples, and the player buys one;
    // the second has a request for the player about a child of the village, which he offers when
    // the player talks to him.
    [Fact]
    public void TheBoatsSpecialTouristsComeTheFirstSellsHerApplesAndTheSecondOffersHisQuest()
    {
        Play((run, game) =>
        {
            FestivalJobsTests.NeedsOff(run);
            FestivalJobsTests.RunToDayOfYear(run, 33);
            Character lemon = Assert.Single(game.CurrentSimulation.PirateBills, c => game.Tags[c].Contains("Lemon"));
            Character napoleon = Assert.Single(game.CurrentSimulation.PirateBills, c => game.Tags[c].Contains("Napoleon"));
            Assert.Contains("Tourist", game.Tags[lemon]);
            Assert.Equal(2, Count(lemon.Inventory, BaseItem.AllItemsById[Apple]));
            Assert.Equal(1, Count(napoleon.Inventory, BaseItem.AllItemsById[Toy]));

            FestivalJobsTests.RunToTimeOfDay(run, 7 * 3600);
            Give(run, GameData.Coin.BaseItem.Id, 20);
            Press(Choice(TalkTo(run, lemon.FullName), "Dialog - Trade"));
            run.RunFrames(1);
            Shop shop = game.ShopOverlay;
            TradeItemBox apples = shop.BuyableItems.GetComponentsInChildren<TradeItemBox>().Single(box => box.StaticItem != null && box.StaticItem.BaseItem.Id == Apple);
            Assert.Equal("2", apples.QuantityText.text);
            Assert.Equal(20, apples.CoinValue);
            apples.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            Press(shop.TradeButton.GetComponent<Button>());
            Assert.Equal(1, Count(game, Apple));
            Assert.Equal(1, Count(lemon.Inventory, BaseItem.AllItemsById[Apple]));
            Assert.Equal(0, Count(game, GameData.Coin.BaseItem.Id));
            Press(shop.CancelButtons[0].GetComponent<Button>());
            CloseBubble(run);

            Press(Choice(TalkTo(run, napoleon.FullName), "Dialog - View Quest"));
            run.RunFrames(1);
            Press(game.QuestDescriptionOverlay.AcceptButton);
            Quest quest = Assert.Single(game.Quests, q => q.QuestGiver == napoleon);
            Assert.Equal(23, quest.BaseId);
            Assert.Equal(QuestStatus.ACTIVE, quest.Status);
            Character child = Assert.Single(quest.Requirements[0].Characters);
            Assert.True(child.IsKid());
        });
    }

    // The village's wild animal, a deer, comes each day in the hours drawn for it: before them it
    // is nowhere, through them it stands at its place in the village, where the player sees it,
    // and after them it goes off to the forest field.
    [Fact]
    public void AWildAnimalVisitsTheVillageInItsHours()
    {
        Play((run, game) =>
        {
            RunToNextDay(run);
            Character deer = Assert.Single(game.WildAnimalController.Animals);
            Assert.Equal(AnimalType.DEER, deer.Type);
            Tuple<long, long> hours = Assert.Single(game.WildAnimalController.Schedule);
            Assert.InRange(hours.Item1, 8 * 3600, 18 * 3600);
            Assert.InRange(hours.Item2, hours.Item1 + 3600, 18 * 3600);
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= hours.Item1 - 300 || run.Thrown.Count > 0, 6000);
            Assert.Null(deer.Location);
            Assert.Null(UnityEngine.Object.FindObjectsOfType<WalkingScript>().SingleOrDefault(walking => walking.Character == deer));

            FestivalJobsTests.RunToTimeOfDay(run, hours.Item1 + 60);
            Assert.Equal("Section_00", deer.Location.Scene);
            Assert.Equal("Wild_Animal_Spot", deer.Location.First.Name);
            Assert.NotNull(UnityEngine.Object.FindObjectsOfType<WalkingScript>().SingleOrDefault(walking => walking.Character == deer));

            run.RunUntil(() => deer.Location.Scene == "Section_04_ForestField" || game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= hours.Item2 + 7200 || run.Thrown.Count > 0, 6000);
            Assert.Equal("Section_04_ForestField", deer.Location.Scene);
            Assert.Null(UnityEngine.Object.FindObjectsOfType<WalkingScript>().SingleOrDefault(walking => walking.Character == deer));
        });
    }

    // The family tab's map button on the adopted boy's row tracks him: the map then shows his head
    // beside the player's, who has just talked to him.
    [Fact]
    public void TheFamilyTabsMapButtonTracksTheAdoptedBoyOnTheMap()
    {
        Play((run, game) =>
        {
            Character pip = Adopt(run);
            FamilyTab tab = FamilyTabShowing(run, pip);
            Press(tab.Members[1].MapButton);
            Assert.Contains(pip, game.Tracking);
            Press(game.TabbedMenu.TabButtons[4]);
            run.RunFrames(2);
            Assert.True(game.Map.gameObject.activeInHierarchy);
            CharacterSpriteReferencesFlat[] heads = game.Map.HeadsParent.GetComponentsInChildren<CharacterSpriteReferencesFlat>();
            Transform head = heads.Single(h => h.Character == pip).transform;
            Transform own = heads.Single(h => h.Character == game.PlayerCharacter).transform;
            Assert.True(head.gameObject.activeSelf);
            Assert.True(Vector3.Distance(head.position, own.position) < 10f, "heads at " + head.position + " and " + own.position);
        });
    }
}
