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

// The family tab of the pause menu (group E5), opened through the game's own opener on a running
// game and driven by the screen's own buttons.
// The host builds the game's screens bare; the parts their prefabs hold (list rows, item slots,
// portraits) are placed here.
[Collection("Engine")]
public class BoardsAndFamilyTabJobsTests
{
    private const long Bread = 9204;
    private const long Nails = 9202;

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
}
