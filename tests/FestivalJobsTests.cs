using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using Xunit;
using static JobSteps;

// Group G (festivals), each reached by letting the calendar run to its day in a new game, and
// played with clicks, keys and items from data/.
[Collection("Engine")]
public class FestivalJobsTests
{
    private const long Trout = 9203;
    private const long FishingRod = 9214;
    private const long WormLure = 9215;

    // The player turns hunger, sleep, ageing, taxes and illness off in the pause menu's gameplay
    // options, to live through the days up to a festival without eating, going to bed or paying the
    // mayor, while the village's child stays a child and no one the day needs is kept in bed.
    // The fishing choice 2 makes a bite answered in time a catch, with no reeling game.
    internal static void NeedsOff(GameRun run, int fishing = 0)
    {
        JobSteps.GameplayOptions(run, gameplay =>
        {
            gameplay.HungerDropdown.value = 1;
            gameplay.EnergyDropdown.value = 1;
            gameplay.AgingDropdown.value = 3;
            gameplay.TaxesDropdown.value = 1;
            gameplay.FishingDropdown.value = fishing;
            gameplay.DiseasesDropdown.value = 2;
        });
        Assert.True(run.Game.HungerOff);
        Assert.True(run.Game.EnergyOff);
        Assert.Equal(AgingMode.OFF, run.Game.AgingMode);
        Assert.True(run.Game.TaxesOff);
        Assert.Equal(DiseasesMode.OFF, run.Game.DiseasesMode);
        Assert.False(run.Game.MenuOpen);
    }

    // Lets the days pass until the day of the year, awake or with each night slept in the bed.
    internal static void RunToDayOfYear(GameRun run, long day, bool inBed = false)
    {
        while (run.Game.CurrentSimulation.CurrentTime.GetDayOfYear() < day && run.Thrown.Count == 0)
        {
            if (inBed)
                SleepTheNight(run);
            else
                RunToNextDay(run);
        }
        Assert.Empty(run.Thrown);
    }

    // The holiday's invitation comes in the mail the day before; the next day is the holiday.
    internal static void RunToHoliday(GameRun run, long day, MailType invitation, string holiday, bool inBed = false)
    {
        RunToDayOfYear(run, day - 1, inBed);
        Assert.Contains(run.Game.Mail, mail => mail.MailType == invitation);
        RunToDayOfYear(run, day, inBed);
        Assert.Equal(holiday, run.Game.IsHoliday());
    }

    internal static void RunToTimeOfDay(GameRun run, long timeOfDay)
    {
        run.RunUntil(() => run.Game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= timeOfDay || run.Thrown.Count > 0, 6000);
        Assert.Empty(run.Thrown);
    }

    // Holding the skip key ends the cutscene.
    internal static void SkipCutscene(GameRun run)
    {
        InputSystem.SetControl("<Gamepad>/buttonNorth", 1f);
        run.RunFrames(2);
        InputSystem.SetControl("<Gamepad>/buttonNorth", 0f);
        run.RunFrames(1);
        Assert.Empty(run.Thrown);
        Assert.Equal(CutsceneMode.NONE, run.Game.CutsceneMode);
    }

    // The cutscene's lines as they show, one at a time: each over its speaker, held until the
    // player clicks it away; after the last the cutscene is over.
    internal static void Hear(GameRun run, params (Character Speaker, string Line)[] lines)
    {
        foreach ((Character speaker, string line) in lines)
        {
            run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() != null || run.Thrown.Count > 0, 100);
            SpeechBubble2 said = UnityEngine.Object.FindObjectOfType<SpeechBubble2>();
            Assert.True(said != null, "No bubble for: " + line);
            Assert.Same(speaker, said.Character);
            Assert.Equal(line, said.DialogText.text);
            CutsceneJobsTests.CloseTheLine(run, said);
        }
        Assert.Empty(run.Thrown);
        Assert.Equal(CutsceneMode.NONE, run.Game.CutsceneMode);
    }

    // The player watches the cutscene: each line shows in its speaker's bubble and is closed
    // once shown. Returns the speakers of the lines shown, once the game runs on.
    internal static List<Character> WatchCutscene(GameRun run)
    {
        List<Character> speakers = new List<Character>();
        while (run.Game.CutsceneMode == CutsceneMode.TOTAL && run.Thrown.Count == 0 && speakers.Count < 10)
        {
            run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() != null || run.Game.CutsceneMode != CutsceneMode.TOTAL || run.Thrown.Count > 0, 300);
            SpeechBubble2 bubble = UnityEngine.Object.FindObjectOfType<SpeechBubble2>();
            if (bubble == null)
            {
                break;
            }
            speakers.Add(bubble.Character);
            CutsceneJobsTests.CloseTheLine(run, bubble);
        }
        Assert.Empty(run.Thrown);
        Assert.Equal(CutsceneMode.NONE, run.Game.CutsceneMode);
        return speakers;
    }

    // The player walks to this spot of the section.
    private static void WalkTo(GameRun run, Vector3 spot, System.Func<bool> arrived)
    {
        ClickGround(spot);
        run.RunUntil(() => arrived() || run.Thrown.Count > 0, 600);
        Assert.Empty(run.Thrown);
        Assert.True(arrived());
    }

    [Fact]
    public void FishingDayIsAnnouncedByMailAndThePlayerWhoSignsUpAtTheBoardFromEightFishesForCreditsIsTakenToThePartyAtFourAndBuysARewardWithThem()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, FishingRod, 1);
            NeedsOff(run, 2);
            RunToHoliday(run, 12, MailType.FISHING, "FishingDay", true);
            // The mayor leads the day.
            Assert.Equal("Walter", game.FishingData.Director.GivenName);

            // Before eight the board only says that sign-up has not opened.
            Interactable board = WorldObject(31);
            Click(run, board, () => game.AlertDialog.gameObject.activeSelf);
            Press(game.AlertDialog.YesButton);
            Assert.False(game.AlertDialog.gameObject.activeSelf);
            Assert.False(game.FishingData.Accepted);

            RunToTimeOfDay(run, 8 * 3600);
            Click(run, board, () => game.YesNoDialog.gameObject.activeSelf);
            Press(game.YesNoDialog.YesButton);
            Assert.True(game.FishingData.Accepted);
            Assert.Equal(0L, game.FishingData.Credits);
            Assert.False(game.MenuOpen);

            // A trout caught at the pond earns its price in credits.
            Interactable pond = UnityEngine.Object.FindObjectsOfType<Interactable>().Single(i => i.Data != null && i.Data.BaseId == 9006 && i.Data.Entity.EntityState.Owner == null);
            Vector3 bank = pond.transform.position + new Vector3(0f, 0f, 3f);
            ClickGround(bank);
            run.RunUntil(() => game.PlayerWaterSpot != null || run.Thrown.Count > 0, 300);
            Press("<Keyboard>/1");
            run.RunFrames(1);
            Click(run, pond, () => game.PlayerCharacter.CurrentTask != null);
            run.RunUntil(() => game.IsFishingSuprised() || run.Thrown.Count > 0, 200);
            Assert.True(game.IsFishingSuprised());
            Press("<Gamepad>/buttonWest");
            run.RunUntil(() => Count(game, Trout) > 0 || run.Thrown.Count > 0, 300);
            Assert.Equal(1, Count(game, Trout));
            Assert.Equal(30L, game.FishingData.Credits);

            // At four the fishing ends and the player is taken to the party.
            RunToTimeOfDay(run, 16 * 3600);
            run.RunUntil(() => (game.FishingData.Teleported && !game.UnloadingScene && !game.Fading) || run.Thrown.Count > 0, 300);
            Assert.Empty(run.Thrown);
            Assert.True(game.FishingData.Teleported);
            Assert.True(Vector3.Distance(Player().transform.position, new Vector3(-16, 0, -36)) < 2f, "The player is at " + Player().transform.position);
            // The party gathers its director and the day's participants at its place.
            Assert.NotEmpty(game.FishingData.Participants);
            Assert.All(game.FishingData.Participants.Prepend(game.FishingData.Director), c =>
            {
                Assert.Equal("Fishing_Party", game.CurrentSlot[c].Location);
                Assert.True(Vector3.Distance(GameObject.Find(c.FullName).transform.position, new Vector3(-16, 0, -36)) < 2f, c.FullName + " is at " + GameObject.Find(c.FullName).transform.position);
            });
            // Its visitors come after work, those whose work ends at four among them.
            Assert.Contains(game.Scheduler.Schedule.Values, day => day.Any(slot => slot.Item3.Type == ScheduleSlotType.PROFESSION && slot.Item2 == 16 * 3600) && day.Any(slot => slot.Item3.Type == ScheduleSlotType.SOCIAL));

            // There the director closes the day, and the day's winner speaks: a villager who
            // caught more than the player.
            Assert.Equal(CutsceneMode.TOTAL, game.CutsceneMode);
            Assert.Equal("FishingDayEnd", game.CurrentCutscene.DialogCutscene.name);
            Assert.True(game.FishingData.TopScore > game.FishingData.Credits);
            Assert.Equal(new[] { game.FishingData.Director, game.FishingData.TopScorer }, WatchCutscene(run));
            Assert.True(game.FishingData.CutscenePlayed);

            // The board's rewards are bought with the credits: thirty buy the rod, and then
            // nothing is left for the lure.
            board = WorldObject(31);
            Click(run, board, () => game.FishingBoard.gameObject.activeSelf);
            Assert.Equal(new[] { WormLure, FishingRod }, game.FishingBoard.Items.Select(item => item.Data.Item));
            Assert.Equal("30", game.FishingBoard.TokenText.text);
            Press(game.FishingBoard.Items[1].ItemBox.ThisButton);
            Assert.Equal(0L, game.FishingData.Credits);
            Assert.Equal(2, Count(game, FishingRod));
            Assert.False(game.FishingBoard.Items[0].ItemBox.ThisButton.interactable);
            Assert.Equal(0, Count(game, WormLure));
            Press(game.FishingBoard.CloseButton);
            run.RunFrames(1);
            Assert.False(game.FishingBoard.gameObject.activeSelf);

            // Everyone booked for the party, the visitors whose work ends at four among them, is
            // there through its hours (a villagers' meeting is a social slot too, elsewhere).
            Character[] booked = game.Scheduler.Schedule.Where(day => day.Value.Any(slot => slot.Item3.Type == ScheduleSlotType.SOCIAL && slot.Item3.Slot.Location == "Fishing_Party")).Select(day => day.Key).ToArray();
            foreach (long timeOfDay in new[] { 16 * 3600 + 15 * 60, 17 * 3600 + 55 * 60 })
            {
                RunToTimeOfDay(run, timeOfDay);
                Assert.All(booked, c =>
                {
                    Assert.Equal("Fishing_Party", c.Location.First.Name);
                    Assert.False(c.Location.Traveling);
                });
            }
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void OnHalloweenTheChildTakesATreatAndTheirFavouriteScoresMoreThanItsListedWorthAndTheVillagePaysCoinsForItNextMorning()
    {
        const long CandyApple = 9801;
        const long Toffee = 9802;
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, CandyApple, 1);
            Give(run, Toffee, 1);
            NeedsOff(run);
            RunToHoliday(run, 54, MailType.HALLOWEEN, "Halloween");

            // Pip, tagged a child, goes trick-or-treating from eight.
            RunToTimeOfDay(run, 10 * 3600);
            Character pip = Villager("Pip Wren");
            int before = game.RelationsScore.TryGetValue(pip, out int score) ? score : 0;
            SpeechBubble2 bubble = TalkTo(run, "Pip Wren");
            Press(Choice(bubble, "Dialog - Halloween - Give Treat"));
            run.RunFrames(1);
            Assert.True(game.ItemChooser.gameObject.activeSelf);
            // The chooser holds the treats the player carries; Pip's favourite is the toffee.
            ItemChooserBox toffee = game.ItemChooser.Boxes.Single(box => box.StaticItem != null && box.StaticItem.BaseItem.Id == Toffee);
            Assert.Contains(game.ItemChooser.Boxes, box => box.StaticItem != null && box.StaticItem.BaseItem.Id == CandyApple);
            toffee.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            run.RunFrames(1);
            Assert.Empty(run.Thrown);
            Assert.Equal(0, Count(game, Toffee));
            Assert.Equal(1, Count(game, CandyApple));
            // A favourite is worth 20, more than the 5 that the treat list gives it.
            Assert.Equal(20, game.HalloweenData.TotalRelationship);
            Assert.Equal(before + 20, game.RelationsScore[pip]);
            Assert.False(Choice(bubble, "Dialog - Halloween - Give Treat").interactable);
            Press(bubble.CloseButton);
            Press(bubble.DialogContinueButton);
            run.RunFrames(1);

            // The next morning's letter pays five coins for each point.
            RunToNextDay(run);
            Mail thanks = Assert.Single(game.Mail, mail => mail.Title == "LETTERS_HALLOWEEN_SUCCESS_TITLE");
            Assert.Equal(100, thanks.Items.Single().Item2);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void AtTheLanternFestivalThePlayerJoinsTheHostOnlyWithALanternAndReleasesItAtNine()
    {
        const long PaperLantern = 9805;
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            NeedsOff(run);
            RunToHoliday(run, 83, MailType.LANTERN_FESTIVAL, "LanternFestival");

            // From eight in the evening the host takes the players; without a lantern the choice
            // is greyed out.
            RunToTimeOfDay(run, 20 * 3600);
            string host = game.LanternFestivalData.Host.FullName;
            SpeechBubble2 bubble = TalkTo(run, host);
            Assert.False(Choice(bubble, "Dialog - Join Lantern Festival").interactable);
            Press(bubble.CloseButton);
            Press(bubble.DialogContinueButton);
            run.RunFrames(1);

            Give(run, PaperLantern, 1);
            bubble = TalkTo(run, host);
            Press(Choice(bubble, "Dialog - Join Lantern Festival"));

            // The lantern goes with the player, who waits until nine at the release spot.
            run.RunUntil(() => game.CutsceneMode == CutsceneMode.TOTAL || run.Thrown.Count > 0, 900);
            Assert.Empty(run.Thrown);
            Assert.Equal("Section_01", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(21, game.CurrentSimulation.CurrentTime.GetHour());
            Assert.Equal("LanternFestival", game.CurrentCutscene.DialogCutscene.name);
            Assert.True(game.LanternFestivalData.Accepted);
            Assert.Equal(PaperLantern, game.LanternFestivalData.ItemId);
            Assert.Equal(0, Count(game, PaperLantern));
            // After the player's first line the participants at the release spot (booked there
            // for the festival's hours) let their lanterns go, and then the player takes the pose
            // and lets theirs go.
            LanternFestivalData festival = game.LanternFestivalData;
            List<int> here = Enumerable.Range(0, festival.Participants.Length).Where(i => festival.Participants[i].Location?.First?.Name == "Release_Spot_01" && !festival.Participants[i].Location.Traveling).ToList();
            Assert.NotEmpty(here);
            run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() != null || run.Thrown.Count > 0, 100);
            SpeechBubble2 said = UnityEngine.Object.FindObjectOfType<SpeechBubble2>();
            Assert.Equal("The lanterns rise over the water, one after another.", said.DialogText.text);
            CutsceneJobsTests.CloseTheLine(run, said);
            run.RunUntil(() => festival.PlayerReleased || run.Thrown.Count > 0, 300);
            Assert.True(festival.PlayerReleased);
            Assert.All(here, i => Assert.Equal(0, festival.ReleaseTime[i]));
            Hear(run, (game.PlayerCharacter, "Mine goes up with the rest, carrying the year away."));
            LanternController lanterns = UnityEngine.Object.FindObjectOfType<LanternController>();
            Assert.True(lanterns.Lanterns.Count >= 1 + here.Count);
            Assert.True(festival.CutscenePlayed);
            // The lanterns let go rise, frame after frame.
            float height = lanterns.Lanterns[0].transform.position.y;
            run.RunFrames(3);
            Assert.True(lanterns.Lanterns[0].transform.position.y > height);
            // The participants stay at the spot through their hours, until ten.
            RunToTimeOfDay(run, 21 * 3600 + 1800);
            Assert.All(here, i => Assert.True(festival.Participants[i].Location.First.Name == "Release_Spot_01" && !festival.Participants[i].Location.Traveling, festival.Participants[i].FullName));
        }
    }

    // A player who walks into the town at eight to watch, without joining, finds at half past
    // nine each participant at the release spot (booked there until ten), its lantern let go at
    // its time (between nine and a quarter past) and held by the lanterns' controller.
    [Fact]
    public void AtTheLanternFestivalAPlayerWhoWatchesFromTheTownSeesEachParticipantAtTheSpotLetItsLanternGo()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            NeedsOff(run);
            RunToHoliday(run, 83, MailType.LANTERN_FESTIVAL, "LanternFestival");
            RunToTimeOfDay(run, 20 * 3600);
            WalkThrough(run, new Vector3(0f, 0f, -60f), "Section_01");
            RunToTimeOfDay(run, 21 * 3600 + 1800);

            LanternFestivalData festival = game.LanternFestivalData;
            Assert.All(festival.Participants, p => Assert.True(p.Location?.First?.Name == "Release_Spot_01" && !p.Location.Traveling, p.FullName + " at " + p.Location?.First?.Name));
            Assert.All(festival.ReleaseTime, time => Assert.Equal(0, time));
            Assert.Equal(festival.Participants.Length, UnityEngine.Object.FindObjectOfType<LanternController>().Lanterns.Count);
        }
    }

    [Fact]
    public void TheWinterGalaInvitationAcceptedAtTheMailboxGivesTheGalaQuestAndTheLowestTiersCoinsComeAfterTheGalaAsNothingScoresIt()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            NeedsOff(run);
            RunToDayOfYear(run, 73);
            Assert.Contains(game.Mail, mail => mail.MailType == MailType.WINTER_GALA);

            // The player reads the invitation at the mailbox and accepts it.
            MailboxOverlay mailbox = game.MailboxOverlay;
            Click(run, WorldObject(10308), () => mailbox.gameObject.activeSelf);
            Press(mailbox.QuestItems.Cast<Transform>().Select(row => row.GetComponent<Button>()).Single(row => row.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(text => text.text == "Invitation to the Winter Gala")));
            Assert.True(mailbox.WinterGalaInvite.gameObject.activeSelf);
            Press(mailbox.WinterGalaAcceptButton);
            Assert.True(game.WinterGalaData.Accepted);
            Assert.False(mailbox.WinterGalaAcceptButton.interactable);
            Press(mailbox.CancelButton);
            Assert.False(game.MenuOpen);
            Quest gala = Assert.Single(game.Quests, quest => quest.BaseId == 9806);
            Assert.Same(gala, game.WinterGalaData.Quest);
            Assert.Equal(QuestStatus.ACTIVE, gala.Status);

            // The morning after the gala the lowest tier's letter brings its coins: nothing in the
            // game's code writes the gala's total, so no higher tier is reached.
            RunToNextDay(run);
            Assert.Equal("Winter1", game.IsHoliday());
            RunToNextDay(run);
            Mail thanks = Assert.Single(game.Mail, mail => mail.Title == "LETTERS_WINTER_GALA_LOW_TITLE");
            Assert.Equal(50, thanks.Items.Single().Item2);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void AtTheBakeOffThePlayerWhoSignsUpWithTheFirstJudgeCooksFromThePantryGivesTheDishAndGetsTheirOwnItemsBackWhenTheWinnerIsNamed()
    {
        const long Wheat = 9201;
        const long Oven = 34;
        const long Pantry = 35;
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            BakeOffData bakeOff = SignUpForTheBakeOff(run, Wheat);
            Character judge = bakeOff.Judges[0];
            Assert.Empty(run.Thrown);
            Assert.True(bakeOff.Accepted);
            Assert.Equal(11, game.CurrentSimulation.CurrentTime.GetHour());
            Assert.Equal(0, Count(game, Wheat));

            // The first judge's dish is cooked from what the pantry holds.
            Recipe dish = Recipe.All.Single(recipe => recipe.ProductId == bakeOff.JudgeItems[0]);
            Click(run, WorldObject(Pantry), () => game.ChestScreen.gameObject.activeSelf);
            foreach (long ingredient in dish.IngredientIds)
            {
                game.ChestScreen.BuyableItems.GetComponentsInChildren<ItemBox>().First(box => box.GetBaseItem() != null && box.GetBaseItem().Id == ingredient).OnPointerClick(false);
            }
            Press(game.ChestScreen.CancelButtons[0].GetComponent<Button>());
            Assert.All(dish.IngredientIds, ingredient => Assert.Equal(1, Count(game, ingredient)));

            Interactable oven = WorldObject(Oven);
            CookingScreen2 screen = game.CookingScreen;
            Click(run, oven, () => screen.gameObject.activeSelf);
            screen.FirstColumn.GetComponentsInChildren<RecipeListItem>().Concat(screen.SecondColumn.GetComponentsInChildren<RecipeListItem>()).Single(item => item.ThisRecipe == dish).OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            Press(screen.CookButton);
            Press(screen.CloseButton);
            run.RunUntil(() => oven.Data.Entity.EntityState.Inventory.ContainsKey(0) || run.Thrown.Count > 0, 1000);
            Click(run, oven, () => screen.gameObject.activeSelf);
            screen.ResultBox.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            Press(screen.CloseButton);
            Assert.Equal(1, Count(game, dish.ProductId));

            // The judge takes the dish for its points and asks for another.
            SpeechBubble2 bubble = TalkTo(run, bakeOff.Judges[0].FullName);
            Press(Choice(bubble, "Give " + BaseItem.AllItemsById[dish.ProductId].GetDisplayName()));
            Assert.Equal(0, Count(game, dish.ProductId));
            Assert.Equal(10, bakeOff.TotalScore);
            Assert.NotEqual(dish.ProductId, bakeOff.JudgeItems[0]);
            Press(bubble.CloseButton);
            Press(bubble.DialogContinueButton);
            run.RunFrames(1);

            // At three the dishes are judged: one dish is short of the twenty points that win, so
            // a contestant wins and the first judge names them at the counter; the player's items
            // are back.
            RunToTimeOfDay(run, 15 * 3600);
            run.RunUntil(() => (game.CutsceneMode == CutsceneMode.TOTAL && !game.Fading) || run.Thrown.Count > 0, 300);
            Assert.Empty(run.Thrown);
            Assert.True(bakeOff.Finished);
            Assert.Contains(bakeOff.Winner, bakeOff.Contestants);
            Assert.Equal("BakeOff", game.CurrentCutscene.DialogCutscene.name);
            Assert.Equal(bakeOff.Winner.FullName, game.CurrentCutscene.ReplaceStrings["{BakeOffWinner}"]);
            Assert.Equal(3, Count(game, Wheat));
            Assert.Equal(new[] { judge, judge }, WatchCutscene(run));
            Assert.True(bakeOff.CutscenePlayed);
            // Judged, the judges leave their seats and go on with their day.
            run.RunFrames(2);
            Assert.All(bakeOff.Judges, j => Assert.True(j.Location.Traveling && j.CurrentTask.BaseTask.Id != 16341));
        }
    }

    // The player brings three wheat to the Bake-Off. From eight the judges wait at the forest
    // field, where the path from the village leads; the first judge takes the sign-up. At eleven
    // the contest starts at the counter, with the player's own items put away.
    static BakeOffData SignUpForTheBakeOff(GameRun run, long wheat)
    {
        GameData game = run.Game;
        Give(run, wheat, 3);
        NeedsOff(run);
        RunToHoliday(run, 33, MailType.BAKE_OFF, "BakeOff");
        RunToTimeOfDay(run, 9 * 3600);
        WalkTo(run, new Vector3(45f, 0f, 0f), () => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Section_04_ForestField" && !game.UnloadingScene && !game.Fading);
        BakeOffData bakeOff = game.BakeOffData;
        // A judge who had far to come may still be on the way: the player waits for the first.
        run.RunUntil(() => GameObject.Find(bakeOff.Judges[0].FullName) != null || run.Thrown.Count > 0, 3000);
        Press(Choice(TalkTo(run, bakeOff.Judges[0].FullName), "Dialog - Bake Off"));
        run.RunUntil(() => (bakeOff.Running && !game.UnloadingScene && !game.Fading) || run.Thrown.Count > 0, 900);
        return bakeOff;
    }

    [Fact]
    public void AtTheBakeOffThePlayerWhoWalksOutOfTheVenueMidContestIsAskedAndLeavesForTheVillageWithTheirOwnItems()
    {
        const long Wheat = 9201;
        const long Pantry = 35;
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            BakeOffData bakeOff = SignUpForTheBakeOff(run, Wheat);
            Assert.Equal(0, Count(game, Wheat));

            // The contest's bag opens with the Inventory key, and shuts with it.
            Press("<Keyboard>/i");
            run.RunFrames(2);
            Assert.True(game.TabbedMenu.gameObject.activeSelf);
            Press("<Keyboard>/i");
            run.RunFrames(1);
            Assert.False(game.TabbedMenu.gameObject.activeSelf);
            Assert.Empty(run.Thrown);

            // The way back to the village asks first. No keeps the player in the contest: back
            // at the contestant counter, asked nothing more, with the clock running.
            WalkTo(run, new Vector3(0f, 0f, -20f), () => game.YesNoDialog.gameObject.activeSelf);
            run.RunFrames(1);
            Assert.Equal("Leave the Bake-Off?", game.YesNoDialog.DialogText.text);
            Press(game.YesNoDialog.NoButton);
            run.RunUntil(() => (!game.UnloadingScene && !game.Fading) || run.Thrown.Count > 0, 300);
            long time = game.CurrentSimulation.CurrentTime.GetTimeOfDay();
            run.RunFrames(30);
            Assert.Empty(run.Thrown);
            Assert.False(game.YesNoDialog.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            Assert.True(bakeOff.Running);
            Vector3 counter = game._atlas.DestinationsBySceneAndName["Section_04_ForestField"]["02_Contestant_Counter_01"].Position;
            Vector3 at = Player().transform.position;
            Assert.True(new Vector2(at.x - counter.x, at.z - counter.z).magnitude < 1f);
            Assert.True(game.CurrentSimulation.CurrentTime.GetTimeOfDay() > time);

            // An ingredient taken from the pantry and dropped lies on the contest's ground: saved
            // and loaded, it is there, and not among the items the contest put away.
            Click(run, WorldObject(Pantry), () => game.ChestScreen.gameObject.activeSelf);
            ItemBox pantryBox = game.ChestScreen.BuyableItems.GetComponentsInChildren<ItemBox>().First(box => box.GetBaseItem() != null);
            long ingredient = pantryBox.GetBaseItem().Id;
            pantryBox.OnPointerClick(false);
            Press(game.ChestScreen.CancelButtons[0].GetComponent<Button>());
            Press("<Keyboard>/i");
            run.RunFrames(2);
            game.TabbedMenu.Tabs[0].GetComponentsInChildren<ItemBox>().First(box => box.GetBaseItem() != null && box.GetBaseItem().Id == ingredient).OnPointerClick(false);
            game.TabbedMenu.GetComponentInChildren<TossButton>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Press("<Keyboard>/i");
            run.RunFrames(1);
            SaveAndLoad(run, "Section_04_ForestField");
            game = run.Game;
            bakeOff = game.BakeOffData;
            Assert.True(bakeOff.Running);
            Assert.Equal(ingredient, UnityEngine.Object.FindObjectsOfType<ItemDrop>().Single().Items.Single().Item1.BaseItem.Id);
            Assert.Empty(bakeOff.ItemDrops);

            // Leaving ends the contest and gives the player's items back.
            WalkTo(run, new Vector3(0f, 0f, -20f), () => game.YesNoDialog.gameObject.activeSelf);
            run.RunFrames(1);
            Press(game.YesNoDialog.YesButton);
            run.RunUntil(() => (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Scenes.FirstSection && !game.UnloadingScene && !game.Fading) || run.Thrown.Count > 0, 300);
            Assert.Equal(Scenes.FirstSection, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.True(bakeOff.Finished);
            Assert.False(bakeOff.Running);
            Assert.Equal(3, Count(game, Wheat));
            Press("<Keyboard>/i");
            run.RunFrames(2);
            Assert.Contains(game.TabbedMenu.Tabs[0].GetComponentsInChildren<ItemBox>(), box => box.GetBaseItem() != null && box.GetBaseItem().Id == Wheat);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void AtTheCraftingContestThePlayerWhoJoinsWithTheHostEntersTheCraftThatMatchesTheJudgesAtThreeAndWinsItsPrize()
    {
        long[] entries = { 16360, 16361, 16362, 16363, 16364, 16365 };
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            foreach (long entry in entries)
            {
                Give(run, entry, 1);
            }
            NeedsOff(run);
            RunToHoliday(run, 68, MailType.CRAFTING_CONTEST, "CraftingContest");

            // From nine the host takes the entries.
            RunToTimeOfDay(run, 9 * 3600);
            CraftingContestData contest = game.CraftingContestData;
            SpeechBubble2 bubble = TalkTo(run, contest.Host.FullName);
            Press(Choice(bubble, "Dialog - Join Crafting Contest"));
            Assert.True(contest.Accepted);
            Press(bubble.CloseButton);
            Press(bubble.DialogContinueButton);
            run.RunFrames(1);

            // At three the player is taken to the tent, where the entry is chosen from the crafts
            // the player carries: the judges asked for its price, kind and size.
            run.RunUntil(() => game.ItemChooser.gameObject.activeSelf || run.Thrown.Count > 0, 6000);
            Assert.Empty(run.Thrown);
            Assert.Equal("Section_03_TentInterior", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            int coins = Count(game, 1);
            ItemChooserBox match = game.ItemChooser.Boxes.First(box => box.StaticItem != null && game.GetCraftingContestCategories(box.StaticItem.BaseItem).SequenceEqual(contest.Categories));
            match.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            run.RunFrames(1);
            Assert.True(contest.Selected);
            Assert.Equal(match.StaticItem.BaseItem.Id, contest.Items[3]);
            Assert.Equal(3, contest.Winner);
            Assert.Equal(coins + 200, Count(game, 1));
            // The host, brought to the tent with the contestants, opens; the player has won.
            Assert.Equal("Section_03_TentInterior", Villager(contest.Host.FullName).Location.Scene);
            Hear(run, (contest.Host, "Welcome to the crafting contest! The judges have looked at every entry."), (game.PlayerCharacter, "And the best craft of the year is mine!"));
            Assert.True(contest.CutscenePlayed);
        }
    }
}
