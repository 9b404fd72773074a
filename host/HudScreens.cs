// The HUD over play (GameData.Overlay) as the Game scene holds it: the clock, the day's bar, the
// date, the season and year, the weather; the coins, the mana, the energy, health and hunger bars;
// the player's conditions; the contests' countdowns; the menu button and the quest log's button
// with its badge; and the hotbar. Each widget shows and hides what it holds by its own code; the
// parts are the list (GameData.HUD) that cutscenes hide, and a screen opened lies over them all.
using System.Linq;
using ScriptableObjects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static void BuildHud(GameData data)
    {
        Transform hud = data.Overlay.transform;
        View<TimeDisplay>("TimeDisplay", hud);
        View<TimeBar>("TimeBar", hud);
        View<DateDisplay>("DateDisplay", hud);
        View<SeasonYearDisplay>("SeasonYearDisplay", hud);
        View<WeatherIcon>("WeatherIcon", hud);
        SceneObjects.Add<CoinAmount>(View<TextMeshProUGUI>("CoinAmount", hud).gameObject);
        PlumAmount plum = View<PlumAmount>("PlumAmount", hud);
        plum.Text.transform.SetParent(plum.Child.transform);
        SceneObjects.Add<EnergyBar>(View<BarFill>("EnergyBar", hud).gameObject);
        SceneObjects.Add<HealthBar>(View<BarFill>("HealthBar", hud).gameObject);
        SceneObjects.Add<HungerBar>(View<BarFill>("HungerBar", hud).gameObject);
        // The contests' countdowns: the timer lies in the panel that each shows while its contest runs.
        BakeOffUI bakeOff = View<BakeOffUI>("BakeOffUI", hud);
        bakeOff.TimerText.transform.SetParent(bakeOff.ToActivate.transform);
        CraftingContestUI contest = View<CraftingContestUI>("CraftingContestUI", hud);
        contest.TimerText.transform.SetParent(contest.ToActivate.transform);
        // The menu button opens the bag; the quest log's button bears the badge that counts the
        // quests with rewards waiting or not yet read.
        Button menu = View<Button>("MenuButton", hud);
        SceneObjects.Add<MenuButton>(menu.gameObject, button => button.BackgroundImage = menu.image);
        Button quests = View<Button>("QuestButton", hud);
        quests.onClick.AddPersistentListener(data, typeof(GameData).GetMethod(nameof(GameData.OpenQuestScreen)));
        ScalePulse badge = View<ScalePulse>("QuestBadge", quests.transform);
        badge.Text.transform.SetParent(badge.Child.transform);
        data.MoodletContainer.transform.SetParent(hud);
        data.MoodletContainer.gameObject.SetActive(true);
        data.Hotbar.transform.SetParent(hud);
        data.HUD = hud.Cast<Transform>().Select(part => part.gameObject).ToArray();
        // The widgets lie in a row along the screen's top edge (the hotbar along its bottom), clear
        // of the player and the world around them.
        foreach (Transform part in hud.Cast<Transform>().Where(part => part != data.Hotbar.transform).ToArray())
        {
            part.localPosition = new Vector3(60f - Screen.width * 0.5f + 120f * part.GetSiblingIndex(), Screen.height * 0.5f - 60f, 0f);
        }
        // The HUD, then the speech bubbles, lie beneath the screens that open over play.
        hud.SetSiblingIndex(0);
        data.SpeechBubbles.SetSiblingIndex(1);
    }

    // The conditions' icons: one for each condition and disease that the data names
    // (data/Assets/Config/Moodlets.json), made from the icon prefab.
    private static void BuildMoodletContainer(MoodletContainer container)
    {
        container.Moodlets = SceneObjects.Asset<Moodlets>("Assets/Config/Moodlets.json");
        container.MoodletIconPrefab = PrefabView<MoodletIcon>("MoodletIcon").gameObject;
    }
}
