using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ScriptableObjects;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static JobSteps;

// Family life and the village's services as the player reaches them in a new game: the player
// clicks a villager, walks up, and presses the speech bubble's choices (Date, Propose, Adopt,
// Apprentice, Collect, Diagnose, Innoculate, Repair); the screens these open (the date planner,
// the item chooser, the repair screen) finish the job, and the night that follows applies it;
// the nights also bring the game's own dialogs (the wedding day's move-in, a birth).
// The new game gives the player the Reed Farmhouse, Ben Marsh may be asked on a date, Cora Flint
// is the blacksmith, Hazel Moss the doctor and Pip Wren an orphan.
[Collection("Engine")]
public class FamilyJobsTests
{
    // Test-only items: a ring, a worn tool, and the two items the code names by id that the base
    // data leaves out (adoption papers 3378, the kid and baby looks 14001 and 14002).
    private static readonly BaseItem Ring = TestItem(980101, "Test Ring", 200, new List<string>());
    private static readonly BaseItem Hoe = TestItem(980102, "Test Hoe", 100, new List<string> { "Durable" });
    private static readonly BaseItem Papers = TestItem(3378, "Test Adoption Papers", 10, new List<string>());
    private static readonly BaseItem KidLook = TestItem(Character.KidItemId, "Test Kid Look", 0, new List<string>());
    private static readonly BaseItem BabyLook = TestItem(Character.BabyItemId, "Test Baby Look", 0, new List<string>());

    private static BaseItem TestItem(long id, string name, int price, List<string> tags)
    {
        BaseItem item = new BaseItem { Id = id, Name = name, Tags = tags, Values = new Dictionary<string, string> { ["Price"] = price.ToString() }, BaseStats = new Dictionary<string, long>() };
        if (tags.Contains("Durable"))
        {
            item.BaseStats["Durability"] = 50;
        }
        return item;
    }

    // Starts a new game with the test items that the base data lacks, runs the test, and takes
    // them away again; the social parameters asset is shared by every game, so what a test sets
    // there is put back.
    private static void Play(Action<GameRun, GameData> test)
    {
        List<BaseItem> items = new List<BaseItem>();
        using (GameRun run = GameRun.NewGame())
        {
            SocialParameters social = run.Game.ConfigData.SocialParameters;
            FieldInfo[] fields = typeof(SocialParameters).GetFields();
            object[] values = fields.Select(field => field.GetValue(social)).ToArray();
            try
            {
                foreach (BaseItem item in new[] { Ring, Hoe, Papers, KidLook, BabyLook })
                {
                    if (!BaseItem.AllItemsById.ContainsKey(item.Id))
                    {
                        BaseItem.AllItemsById[item.Id] = item;
                        items.Add(item);
                    }
                }
                PlaceDialogueObjects(run.Game);
                test(run, run.Game);
                Assert.Empty(run.Thrown);
            }
            finally
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i].SetValue(social, values[i]);
                }
                foreach (BaseItem item in items)
                {
                    BaseItem.AllItemsById.Remove(item.Id);
                }
            }
        }
    }

    // The parts of the screens that the dialogue opens (the item chooser, the date planner, the
    // repair screen) as their prefabs hold them; the host builds the screens bare.
    private static void PlaceDialogueObjects(GameData game)
    {
        Fill(game.ItemChooser);
        Fill(game.DateOverlay);
        Fill(game.RepairMenu);
        Fill(game.RepairMenu.ItemBox);
    }

    // The shown choice whose label starts with this text, or null: a test asks it that a choice
    // is gone from the bubble.
    private static Button FindChoice(SpeechBubble2 bubble, string label)
    {
        foreach (Transform child in bubble.ButtonList)
        {
            if (child.gameObject.activeSelf && child.GetComponentInChildren<TextMeshProUGUI>().text.StartsWith(label))
            {
                return child.GetComponent<Button>();
            }
        }
        return null;
    }

    private static void Close(GameRun run, SpeechBubble2 bubble)
    {
        Press(bubble.CloseButton);
        Press(bubble.DialogContinueButton);
        run.RunFrames(1);
    }

    private static int Coins(GameData game)
    {
        return game.PlayerCharacter.Inventory.TryGetValue(GameData.Coin, out int coins) ? coins : 0;
    }

    [Fact]
    public void AskingAVillagerOutBooksTheDateOnTheChosenDayAndPlace()
    {
        Play((run, game) =>
        {
            Character ben = Villager("Ben Marsh");
            game.RelationsScore[ben] = 30;
            SpeechBubble2 bubble = TalkTo(run, "Ben Marsh");

            Press(Choice(bubble, "Dialog - Date"));
            run.RunFrames(1);
            DateOverlay overlay = game.DateOverlay;
            Assert.True(overlay.gameObject.activeSelf);
            Press(overlay.DatePlus);
            Press(overlay.LocationPlus);
            Assert.False(overlay.LocationPlus.interactable);
            Press(overlay.AcceptButton);
            run.RunFrames(1);

            long day = game.CurrentSimulation.CurrentTime.GetTotalDay() + 2;
            Assert.Equal(new Tuple<Character, int>(ben, 1), game.Dates[day]);
            Assert.False(overlay.gameObject.activeSelf);
            Assert.False(ben.HasStat("CanDate"));
            Assert.Null(FindChoice(bubble, "Dialog - Date"));
        });
    }

    [Fact]
    public void ProposingWithARingOnTheDateBooksTheWeddingAndTakesTheRing()
    {
        Play((run, game) =>
        {
            Character ben = Villager("Ben Marsh");
            SocialParameters social = game.ConfigData.SocialParameters;
            social.ProposalRings = ScriptableObject.CreateInstance<StartingInventory>();
            social.ProposalRings.Items = new[] { new StartingInventory.InventoryInfo { Item = Ring.Id, Weight = 100 } };
            social.MinProposalChance = 1f;
            social.MaxProposalChance = 1f;
            game.RelationsScore[ben] = 60;
            game.AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(Ring), 1));
            long today = game.CurrentSimulation.CurrentTime.GetTotalDay();
            game.Dates[today] = new Tuple<Character, int>(ben, 0);
            long dateTime = game.ConfigData.DatesInfo.All[0].Time;
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= dateTime || run.Thrown.Count > 0, 3000);

            SpeechBubble2 bubble = TalkTo(run, "Ben Marsh");
            Press(Choice(bubble, "Dialog - Propose"));
            run.RunFrames(1);
            game.ItemChooser.OnItemClicked(game.PlayerCharacter.Inventory.Keys.First(item => item.BaseItem == Ring), null);
            run.RunFrames(1);

            Assert.Equal(new Tuple<Character, Character>(game.PlayerCharacter, ben), game.Weddings.Single().Value);
            Assert.True(game.Weddings.Single().Key > today);
            Assert.Equal(0, Count(game.PlayerCharacter.Inventory, Ring));
            Assert.Equal(1, game.Proposed[ben]);
            Assert.Null(FindChoice(bubble, "Dialog - Propose"));
        });
    }

    // The wedding day opens the move-in dialog: the spouse moves into the player's house, and
    // Confirm closes it.
    [Fact]
    public void OnTheWeddingDayTheSpouseMovesIntoThePlayersHouse()
    {
        Play((run, game) =>
        {
            Character ben = Villager("Ben Marsh");
            House marshHouse = game.CharacterToHouses[ben];
            PlaceMoveInDialog(game.MoveInDialog);
            long weddingDay = game.CurrentSimulation.CurrentTime.GetTotalDay() + 1;
            game.Weddings[weddingDay] = new Tuple<Character, Character>(game.PlayerCharacter, ben);
            RunToNextDay(run);
            run.RunUntil(() => game.MoveInDialog.gameObject.activeSelf || run.Thrown.Count > 0, 100);
            run.RunFrames(1);

            MoveInOverlay dialog = game.MoveInDialog;
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Same(game.PlayerHouse, game.CharacterToHouses[ben]);
            Assert.Contains(new Tuple<Character, string>(ben, "Spouse"), game.Family[game.PlayerCharacter]);
            Assert.Contains(new Tuple<Character, string>(game.PlayerCharacter, "Spouse"), game.Family[ben]);
            Assert.Equal(new[] { game.PlayerCharacter, ben }, dialog.LeftSide.OrderBy(c => c == ben));
            Assert.Contains(new Tuple<House, long>(marshHouse, weddingDay - 1), game.TempHousing[ben]);
            Press(dialog.ConfirmButton);
            run.RunFrames(1);

            Assert.False(dialog.gameObject.activeSelf);
        });
    }

    // The move-in dialog's portraits, six for the player's house and four for the spouse's.
    private static void PlaceMoveInDialog(MoveInOverlay dialog)
    {
        Fill(dialog);
        dialog.LeftPortraits = Enumerable.Range(0, 6).Select(i => MoveInPortrait(dialog.transform, "Left" + i)).ToArray();
        dialog.LeftBlankPortraits = Enumerable.Range(0, 6).Select(i => SceneObjects.Make<RectTransform>("Blank" + i, dialog.transform).gameObject).ToArray();
        dialog.RightPortraits = Enumerable.Range(0, 4).Select(i => MoveInPortrait(dialog.transform, "Right" + i)).ToArray();
    }

    private static MoveInPortrait MoveInPortrait(Transform parent, string name)
    {
        Transform slot = SceneObjects.Make<RectTransform>(name, parent);
        Button button = Scenes.MakeButton("Button", slot, () => { });
        return new MoveInPortrait
        {
            Portrait = SceneObjects.Make<VillagerPortrait>("Portrait", slot, FillPortrait),
            Icon = SceneObjects.Make<Image>("Icon", SceneObjects.Make<RectTransform>("IconFrame", slot)),
            Button = button,
            Selectable = button
        };
    }

    [Fact]
    public void AdoptionPapersBringAnOrphanIntoThePlayersHouse()
    {
        Play((run, game) =>
        {
            Character pip = Villager("Pip Wren");
            pip.Cosmetics[CosmeticSlots.AGE] = KidLook;
            game.RelationsScore[pip] = game.ConfigData.SocialParameters.ScoreAlly + 10;
            game.AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(Papers), 1));

            SpeechBubble2 bubble = TalkTo(run, "Pip Wren");
            Press(Choice(bubble, "Dialog - Adopt"));
            run.RunFrames(1);

            Assert.Same(game.PlayerHouse, game.CharacterToHouses[pip]);
            Assert.Contains(new Tuple<Character, string>(game.PlayerCharacter, "Parent"), game.Family[pip]);
            Assert.Contains(new Tuple<Character, string>(pip, "Child"), game.Family[game.PlayerCharacter]);
            Assert.Equal(0, Count(game.PlayerCharacter.Inventory, Papers));
            Assert.Equal(1, game.AttemptedAdoption[pip]);
        });
    }

    // The night a pregnancy ends, the birth dialog opens on the new baby, who lives in the
    // player's house as the child of the player and the spouse; the player names the baby.
    [Fact]
    public void ABirthBringsABabyHomeThatThePlayerNames()
    {
        Play((run, game) =>
        {
            Character player = game.PlayerCharacter;
            Character ben = Villager("Ben Marsh");
            game.Family[player].Add(new Tuple<Character, string>(ben, "Spouse"));
            game.Family[ben].Add(new Tuple<Character, string>(player, "Spouse"));
            game.CharacterToHouses[ben] = game.PlayerHouse;
            // The data holds no name tables or hair colours yet (each game loads the tables
            // again, so the names given here last for this game only).
            Names.FemaleNames = new List<string> { "Test Girl" };
            Names.MaleNames = new List<string> { "Test Boy" };
            game.ConfigData.SocialParameters.HairColors = new[] { InkType.NONE };
            Fill(game.BirthDialog);
            player.SetStat("Pregnant", 1);
            RunToNextDay(run);
            run.RunUntil(() => game.BirthDialog.gameObject.activeSelf || run.Thrown.Count > 0, 3000);
            run.RunFrames(1);

            BirthDialog dialog = game.BirthDialog;
            Assert.True(dialog.gameObject.activeSelf);
            Character baby = dialog._c;
            Assert.True(baby.IsBaby());
            Assert.Contains(baby, game.CurrentSimulation.Characters);
            Assert.Same(game.PlayerHouse, game.CharacterToHouses[baby]);
            Assert.Equal(new[] { new Tuple<Character, string>(player, "Parent"), new Tuple<Character, string>(ben, "Parent") }, game.Family[baby]);
            Assert.Contains(new Tuple<Character, string>(baby, "Child"), game.Family[ben]);
            Assert.False(player.HasStat("Pregnant"));

            dialog.FirstName.text = "Wren";
            Press(dialog.YesButton);
            run.RunFrames(1);
            Assert.Equal("Wren", baby.GivenName);
            Assert.False(dialog.gameObject.activeSelf);
        });
    }

    [Fact]
    public void AnApprenticeshipGivesTheHouseholdKidTheMentorsTradeTheNextDay()
    {
        Play((run, game) =>
        {
            Character cora = Villager("Cora Flint");
            Character pip = Villager("Pip Wren");
            pip.Cosmetics[CosmeticSlots.AGE] = KidLook;
            game.CharacterToHouses[pip] = game.PlayerHouse;
            // CanApprentice takes apprentices only from a mentor of apprentice rank.
            Profession blacksmith = game.Professions[cora];
            game.ProfessionData[blacksmith].CharacterData[cora].Ranking = ProfessionRanking.APPRENTICE;

            SpeechBubble2 bubble = TalkTo(run, "Cora Flint");
            Press(Choice(bubble, "Dialog - Apprentice"));
            run.RunFrames(1);
            Assert.Same(blacksmith, game.NextDayProfessions[pip]);
            Assert.Null(FindChoice(bubble, "Dialog - Apprentice"));
            Close(run, bubble);
            RunToNextDay(run);

            Assert.Same(blacksmith, game.Professions[pip]);
            Assert.Equal(ProfessionRanking.APPRENTICE, game.ProfessionData[blacksmith].CharacterData[pip].Ranking);
            Assert.Contains("Blacksmith", game.Tags[pip]);
            Assert.DoesNotContain("Student", game.Tags[pip]);
        });
    }

    [Fact]
    public void AWorkingHousemateEarnsASalaryOvernightThatThePlayerCollects()
    {
        Play((run, game) =>
        {
            Character hazel = Villager("Hazel Moss");
            game.CharacterToHouses[hazel] = game.PlayerHouse;
            SocialParameters social = game.ConfigData.SocialParameters;
            social.WorkerGold = 20;
            social.SalaryMultiplierMayor = 1.5f;
            social.SalaryMultiplierHigh = 1.5f;
            social.SalaryMultiplierMiddle = 1.5f;
            social.SalaryMultiplierLow = 1.5f;
            RunToNextDay(run);
            Assert.Equal(30, hazel.GetStat("Salary"));

            SpeechBubble2 bubble = TalkTo(run, "Hazel Moss");
            Press(Choice(bubble, "Dialog - Collect"));
            run.RunFrames(1);

            Assert.Equal(30, Coins(game));
            Assert.False(hazel.HasStat("Salary"));
            Assert.Null(FindChoice(bubble, "Dialog - Collect"));
        });
    }

    [Fact]
    public void TheDoctorDiagnosesThePlayersIllnessForHerFee()
    {
        Play((run, game) =>
        {
            DiseaseInfoFragment cold = game.ConfigData.DiseaseInfo.Diseases[0];
            DiseaseState state = new DiseaseState { Character = game.PlayerCharacter, Disease = cold };
            game.Diseases.Add(state);
            game.AddToPlayerInventory(new Tuple<StaticItem, int>(GameData.Coin, 50));

            SpeechBubble2 bubble = TalkTo(run, "Hazel Moss");
            Press(Choice(bubble, "Dialog - Diagnose"));
            run.RunFrames(1);

            Assert.Equal(50 - game.ConfigData.DiseaseInfo.DiagnoseCost, Coins(game));
            Assert.True(state.Known);
            Assert.Null(FindChoice(bubble, "Dialog - Diagnose"));
        });
    }

    [Fact]
    public void InoculationChargesTheFeeAndMakesThePlayerImmune()
    {
        Play((run, game) =>
        {
            DiseaseInfo diseases = game.ConfigData.DiseaseInfo;
            game.AddToPlayerInventory(new Tuple<StaticItem, int>(GameData.Coin, 50));

            SpeechBubble2 bubble = TalkTo(run, "Hazel Moss");
            Assert.Null(FindChoice(bubble, "Dialog - Diagnose"));
            Press(Choice(bubble, "Dialog - Innoculate"));
            run.RunFrames(1);

            Assert.Equal(50 - diseases.InnoculateCost, Coins(game));
            Assert.Equal(1, game.PlayerCharacter.GetStat("Immune" + diseases.InnoculateId));
            Assert.Null(FindChoice(bubble, "Dialog - Innoculate"));
        });
    }
}
