using System;
using System.Linq;
using ScriptableObjects;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static JobSteps;
using static StartingQuests;

// The quest board, the mailbox (group F1) and the family tab of the pause menu (group E5), each
// opened through the game's own opener on a running game and driven by the screen's own buttons.
// The host builds the game's screens bare; the parts their prefabs hold (list rows, item slots,
// portraits) are placed here.
[Collection("Engine")]
public class BoardsAndFamilyTabJobsTests
{
    private const long Bread = 9204;
    private const long Nails = 9202;

    // A villager's errand: two loaves of bread, paid with three nails.
    private static QuestInfo Errand(long id)
    {
        QuestInfo info = new QuestInfo
        {
            Id = id,
            Title = "Quest " + id,
            Description = "Two loaves, please.",
            Requirements = new[] { new QuestRequirementInfo { Type = QuestRequirementType.ITEM, ItemId = Bread, Amount = 2 } },
            Rewards = new[] { new QuestRewardInfo { Type = QuestRewardType.ITEM, ItemId = Nails, Amount = 3 } }
        };
        SceneObjects.FillDefaults(info);
        return info;
    }

    [Fact]
    public void ABoardQuestAcceptedWithTheBoardsAcceptButtonIsTurnedInToItsGiverForItsReward()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            QuestBoard board = PlaceQuestBoard(game);
            // As the night posts it on the board.
            Quest errand = Quest.AddBoardQuest(Errand(980301), Villager("Ben Marsh"));
            Give(game, Bread, 2);

            game.OpenQuestBoard();
            run.RunFrames(1);
            Assert.True(board.gameObject.activeSelf);
            Button row = board.QuestItems.GetChild(0).GetComponent<Button>();
            Assert.Equal("Quest 980301", row.GetComponent<QuestButton>().QuestTitle.text);
            row.onClick.Invoke();
            Assert.True(board.QuestDetails.activeSelf);
            Assert.Equal("Two loaves, please.", board.QuestDescription.text);
            Assert.Equal("2/2", board.Required[0].QuantityText.text);
            board.AcceptButton.onClick.Invoke();

            Assert.Empty(game.BoardQuests);
            Assert.Contains(errand, game.Quests);
            Assert.Equal(QuestStatus.ACTIVE, errand.Status);
            Assert.Empty(board.QuestItems.Cast<Transform>());
            board.CancelButtons[0].onClick.Invoke();
            Assert.False(board.gameObject.activeSelf);
            Assert.False(game.MenuOpen);

            // The player brings the bread to Ben.
            SpeechBubble2 bubble = TalkTo(run, "Ben Marsh");
            Press(Choice(bubble, "Dialog - Turn in Quest"));

            Assert.Empty(run.Thrown);
            Assert.Equal(QuestStatus.COMPLETED, errand.Status);
            Assert.Equal(0, Count(game, Bread));
            Assert.Equal(3, Count(game, Nails));
        }
    }

    [Fact]
    public void AQuestLetterReadAndAcceptedInTheMailboxJoinsThePlayersQuests()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            MailboxOverlay mailbox = PlaceMailbox(game);
            // As the night's post brings it.
            Quest errand = Quest.AddMailQuest(Errand(980302), Villager("Ben Marsh"));
            Mail letter = Assert.Single(game.Mail);

            game.OpenMail();
            run.RunFrames(1);
            Assert.True(mailbox.gameObject.activeSelf);
            Button row = mailbox.QuestItems.GetChild(0).GetComponent<Button>();
            Assert.Equal("Quest 980302", row.GetComponent<MailButton>().QuestTitle.text);
            row.onClick.Invoke();
            Assert.True(letter.Read);
            Assert.True(mailbox.QuestDetails.activeSelf);
            Assert.True(mailbox.AcceptButton.gameObject.activeSelf);
            mailbox.AcceptButton.onClick.Invoke();

            Assert.Empty(run.Thrown);
            Assert.Equal(MailQuestStatus.ACCEPTED, letter.QuestStatus);
            Assert.Contains(errand, game.Quests);
            Assert.Equal(QuestStatus.ACTIVE, errand.Status);
            Assert.False(mailbox.AcceptButton.gameObject.activeSelf);
            mailbox.CancelButton.onClick.Invoke();
            Assert.False(mailbox.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
        }
    }

    [Fact]
    public void AHousematesJobChosenInTheFamilyTabIsTheirJobTheNextDay()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            // Pip, the village's student, lives with the player. (An adult who quits a trade they
            // alone ply is made its head again that same night.)
            Character pip = Villager("Pip Wren");
            game.CharacterToHouses[pip] = game.PlayerHouse;
            FamilyTab tab = PlaceFamilyTab(game);
            Profession farmhand = game.ConfigData.SocialParameters.Farmhand;
            Assert.NotSame(farmhand, game.Professions[pip]);

            game.OpenTabbedMenu(1);
            run.RunFrames(1);
            Assert.True(tab.gameObject.activeInHierarchy);
            Assert.Equal(pip.FullName, tab.Members[1].Name.text);
            tab.Members[1].Button.onClick.Invoke();
            Assert.Same(pip, tab.DetailCharacter);
            Assert.True(tab.ProfessionPanel.activeSelf);
            int choice = tab.Dropdown.options.FindIndex(option => option.text == farmhand.ProfessionName);
            tab.Dropdown.value = choice;
            Assert.Same(farmhand, game.NextDayProfessions[pip]);
            tab.Parent.CloseButtons[0].onClick.Invoke();
            Assert.False(game.MenuOpen);

            RunToNextDay(run);

            Assert.Empty(run.Thrown);
            Assert.Same(farmhand, game.Professions[pip]);
            Assert.False(game.NextDayProfessions.ContainsKey(pip));
        }
    }

    // The board's list rows, its one requirement and one reward slot, the giver's portrait, and
    // the panel of the time-to-complete line (the screen hides the line's parent).
    private static QuestBoard PlaceQuestBoard(GameData game)
    {
        QuestBoard board = game.QuestBoard;
        // A UI object: its calendar hover reads its RectTransform every frame.
        board.gameObject.AddComponent<RectTransform>();
        Fill(board);
        board.QuestButtonPrefab = Row<QuestButton>((row, button) => row.Button = button);
        // The board lists its quests before it is shown, and the stand-in's GetComponentInChildren
        // finds nothing under an inactive object (not even on the object itself), so the list is
        // kept outside the hidden board.
        board.QuestItems = SceneObjects.Make<RectTransform>("QuestItems");
        board.CancelButtons = new[] { Scenes.MakeButton("Cancel", board.transform, () => { }) };
        board.Required = new[] { Slot(board.transform, "Required") };
        board.Reward = new[] { Slot(board.transform, "Reward") };
        board.CompleteTime.transform.SetParent(SceneObjects.Make<RectTransform>("CompleteTimePanel", board.transform));
        FillPortrait(board.Portrait);
        return board;
    }

    private static MailboxOverlay PlaceMailbox(GameData game)
    {
        MailboxOverlay mailbox = game.MailboxOverlay;
        Fill(mailbox);
        mailbox.QuestButtonPrefab = Row<MailButton>((row, button) => row.Button = button);
        mailbox.Required = new[] { Slot(mailbox.transform, "Required") };
        mailbox.Reward = new[] { Slot(mailbox.transform, "Reward") };
        mailbox.CompleteTime.transform.SetParent(SceneObjects.Make<RectTransform>("CompleteTimePanel", mailbox.transform));
        FillPortrait(mailbox.Portrait);
        return mailbox;
    }

    // The pause menu with the family page as its second tab: the tab buttons with their images,
    // two household member slots, the status bars, one belt icon and the full-size character.
    private static FamilyTab PlaceFamilyTab(GameData game)
    {
        TabbedMenu menu = game.TabbedMenu;
        menu.Menu = SceneObjects.Add<SelectableMenu>(menu.gameObject);
        Fill(menu);
        // The game's pause menu, not one nested in the main menu.
        menu.Parent = null;
        menu.TabButtons = Enumerable.Range(0, 2).Select(i => Scenes.MakeButton("Tab" + i, menu.transform, () => { })).ToArray();
        foreach (Button button in menu.TabButtons)
        {
            SceneObjects.Add<Image>(button.gameObject);
        }
        menu.ColorBlocks = new ColorBlock[2];
        menu.CloseButtons = new[] { Scenes.MakeButton("Close", menu.transform, () => { }) };
        GameObject page = new GameObject("FamilyPage");
        page.SetActive(false);
        page.transform.SetParent(menu.transform);
        FamilyTab tab = SceneObjects.Add<FamilyTab>(page);
        Fill(tab);
        tab.Parent = menu;
        menu.Tabs = new[] { new GameObject("PlayerPage"), page };
        tab.Members = Enumerable.Range(0, 2).Select(i => Member(tab.transform, i)).ToArray();
        tab.BeltIcons = new Selectable[] { Scenes.MakeButton("Belt", tab.transform, () => { }) };
        tab.BeltSubIcons = new Selectable[1];
        Fill(tab.FullSprite);
        foreach (FamilyTab.StatusBar bar in new[] { tab.HappinessBar, tab.HealthBar, tab.HungerBar, tab.SleepBar })
        {
            bar.Bar = new GameObject("Bar");
            bar.Fill = SceneObjects.Make<RectTransform>("Fill", bar.Bar.transform);
            bar.Icon = SceneObjects.Make<Image>("Icon", bar.Bar.transform);
        }
        return tab;
    }

    private static FamilyTab.VillagerUI Member(Transform parent, int i)
    {
        Transform outer = SceneObjects.Make<RectTransform>("Member" + i, parent);
        return new FamilyTab.VillagerUI
        {
            Outer = outer.gameObject,
            Portrait = SceneObjects.Make<VillagerPortrait>("Portrait", outer, FillPortrait),
            Name = SceneObjects.Make<TextMeshProUGUI>("Name", outer),
            Score = SceneObjects.Make<VillagerScore>("Score", outer, score =>
            {
                score.MaxScore = 100;
                score.Positive = new[] { SceneObjects.Make<RectTransform>("Positive", score.transform) };
                score.Negative = new[] { SceneObjects.Make<RectTransform>("Negative", score.transform) };
            }),
            Button = Scenes.MakeButton("Button", outer, () => { }),
            Fade = SceneObjects.Make<Image>("Fade", outer)
        };
    }

    // A list row prefab: a button that also holds the row's component.
    private static GameObject Row<T>(Action<T, Button> setButton) where T : MonoBehaviour
    {
        GameObject row = new GameObject(typeof(T).Name);
        row.SetActive(false);
        row.AddComponent<RectTransform>();
        Button button = SceneObjects.Add<Button>(row);
        T component = SceneObjects.Add<T>(row);
        Fill(component);
        setButton(component, button);
        EngineLoop.MakeAsset(row);
        row.SetActive(true);
        return row;
    }

    private static TradeItemBox Slot(Transform parent, string name)
    {
        GameObject slot = new GameObject(name);
        slot.SetActive(false);
        slot.AddComponent<RectTransform>();
        slot.transform.SetParent(parent);
        TradeItemBox box = SceneObjects.Add<TradeItemBox>(slot, Fill);
        slot.SetActive(true);
        return box;
    }
}
