using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using TMPro;
using ScriptableObjects;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static JobSteps;
using static StartingQuests;

// Group F (quests and mail, skills and perks, town projects) and group G (festivals), each driven
// on a running game through the game's own entry points.
[Collection("Engine")]
public class ProgressAndFestivalJobsTests
{
    private const long Bread = 9204;
    private const long Nails = 9202;

    // Test-only world objects (ids 9800xx), removed again after each test.
    private readonly List<long> addedEntities = new List<long>();


    private static T Asset<T>(Action<T> setup) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        setup(asset);
        SceneObjects.FillDefaults(asset);
        return asset;
    }

    // A quest, as the designers write one, that is done on reaching the player's first section.
    private static QuestInfo ArrivalQuest(long id, params QuestRewardInfo[] rewards)
    {
        QuestInfo info = new QuestInfo
        {
            Id = id,
            Title = "Quest " + id,
            Character = Asset<StartingCharacter>(c => c.FirstName = "Ben"),
            AutoComplete = true,
            Requirements = new[] { new QuestRequirementInfo { Type = QuestRequirementType.PLACE, Scene = Scenes.FirstSection, Amount = 1 } },
            Rewards = rewards
        };
        SceneObjects.FillDefaults(info);
        return info;
    }

    // A world object of a kind the base data does not hold, a few steps from the player, that the
    // player's click treats as clickId (the altar, the bridge, the fishing board).
    private Interactable Place(GameRun run, long baseId, string name, long clickId)
    {
        BaseEntity baseEntity = JsonConvert.DeserializeObject<BaseEntity>("{\"Id\": " + baseId + ", \"Name\": \"" + name + "\", \"Tags\": [], \"DefaultTaskId\": [], \"DefaultStatus\": {}, \"StatusRange\": {}, \"Deltas\": {}, \"ConditionalChanges\": [], \"Values\": {}, \"ChildEntities\": []}");
        addedEntities.Add(baseId);
        Interactable interactable = JobSteps.Place(run, baseEntity, clickId, out _);
        run.RunFrames(1);
        return interactable;
    }

    private void RemoveTestData()
    {
        foreach (long id in addedEntities)
        {
            BaseEntity.BaseEntityById.Remove(id);
        }
    }

    [Fact]
    public void OfferingsAtTheAltarAndAFinishedQuestCompleteAPillarWhichPaysItsManaOnlyOnce()
    {
        try
        {
            using (GameRun run = GameRun.NewGame())
            {
                GameData game = run.Game;
                Interactable altar = Place(run, 980201, "Altar", 37);
                game.ConfigData.PillarInfos = Asset<PillarInfos>(pillars =>
                {
                    pillars.ManaReward = 5;
                    pillars.All = new[]
                    {
                        new PillarInfo
                        {
                            EntityId = altar.Data.Entity.UId,
                            Title = "Pillar of Plenty",
                            Requirements = new[]
                            {
                                new PillarRequirement { Type = PillarRequirementType.ITEM, IsId = true, Id = Bread, Total = 3, Description = "Bread {0}/{1}" },
                                new PillarRequirement { Type = PillarRequirementType.QUESTS, Total = 1, Description = "Quests {0}/{1}" }
                            }
                        }
                    };
                });
                // As the game's start does for a save made before the pillar was added.
                game.ValidatePillars();
                PillarScreen screen = game.PillarScreen;
                Fill(screen);
                screen.PillarPanel = Prefab<PillarPanel>().GetComponent<PillarPanel>();
                Fill(game.ItemChooser);
                Give(game, Bread, 5);

                Quest errand = Quest.AddQuest(ArrivalQuest(980005));
                run.RunUntil(() => errand.Status != QuestStatus.ACTIVE || run.Thrown.Count > 0, 200);
                Assert.Equal(1, game.PillarsData.All[0].Requirements[1].Amount);

                Click(run, altar, () => screen.gameObject.activeSelf);
                PillarPanel breadPanel = screen.PanelParent.GetChild(0).GetComponent<PillarPanel>();
                Assert.Equal("Bread 0/3", breadPanel.Text.text);
                breadPanel.Button.onClick.Invoke();
                Assert.True(game.ItemChooser.gameObject.activeSelf);
                game.ItemChooser.OnItemClicked(new StaticItem(BaseItem.AllItemsById[Bread]), null);

                Assert.Equal(2, Count(game, Bread));
                Assert.Equal(3, game.PillarsData.All[0].Requirements[0].Amount);
                Assert.True(game.PillarsData.All[0].Finished);
                Assert.Equal(5, Count(game, GameData.Mana.BaseItem.Id));
                Assert.False(breadPanel.Button.gameObject.activeSelf);

                // Closing and opening the altar again pays nothing more.
                screen.CloseButton.onClick.Invoke();
                run.RunFrames(1);
                Assert.False(screen.gameObject.activeSelf);
                Click(run, altar, () => screen.gameObject.activeSelf);
                Assert.Equal(5, Count(game, GameData.Mana.BaseItem.Id));
                Assert.Empty(run.Thrown);
            }
        }
        finally
        {
            RemoveTestData();
        }
    }

    [Fact]
    public void TheBrokenBridgeIsRepairedWithTheConfiguredMaterialsOnceThePlayerSaysYes()
    {
        try
        {
            using (GameRun run = GameRun.NewGame())
            {
                GameData game = run.Game;
                game.ConfigData.BridgeFix = Asset<StartingInventory>(fix => fix.Items = new[] { new StartingInventory.InventoryInfo { Item = Nails, Amount = 3 } });
                Fill(game.YesNoDialog);
                Give(game, Nails, 5);
                Interactable bridge = Place(run, 980202, "Broken Bridge", 8);

                Click(run, bridge, () => game.YesNoDialog.gameObject.activeSelf);
                Assert.Contains("Nails 5/3", game.YesNoDialog.DialogText.text);
                Assert.True(game.YesNoDialog.YesButton.interactable);
                game.YesNoDialog.YesButton.onClick.Invoke();
                run.RunUntil(() => !game.Sleeping || run.Thrown.Count > 0, 300);

                Assert.Empty(run.Thrown);
                Assert.False(game.YesNoDialog.gameObject.activeSelf);
                Assert.Equal(1, bridge.Data.Entity.EntityState.Status["Constructed"]);
                Assert.Equal(2, Count(game, Nails));
            }
        }
        finally
        {
            RemoveTestData();
        }
    }

    [Fact]
    public void AChosenBlessingAppliesItsMultiplierAndCountsDownItsTwentyOneDaysUntilItEnds()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            game.ConfigData.Blessings = Asset<Blessings>(blessings => blessings.Infos = new[]
            {
                new Blessing { Id = 1, Name = "Love", Multiplier = 2f },
                new Blessing { Id = 2, Name = "Harvest", Multiplier = 1.5f },
                new Blessing { Id = 3, Name = "Luck", Multiplier = 3f }
            });
            BlessingDialog dialog = game.BlessingDialog;
            Fill(dialog);
            dialog.Cards = Enumerable.Range(0, 3).Select(i => new BlessingCard
            {
                Button = Scenes.MakeButton("Card" + i, dialog.transform, () => { }),
                Text = SceneObjects.Make<TextMeshProUGUI>("Card" + i + "Text", dialog.transform),
                Image = SceneObjects.Make<Image>("Card" + i + "Image", dialog.transform),
                PortraitGO = new GameObject("Card" + i + "Portrait")
            }).ToArray();

            // The altar's offer of three blessings (its opener is not in the source).
            dialog.Initialize();
            run.RunFrames(1);
            dialog.Cards[1].Button.onClick.Invoke();

            Assert.Equal(2, dialog.Chosen);
            BlessingData harvest = game.GetBlessing(2);
            Assert.Equal(21, harvest.Duration);
            Assert.Null(harvest.Character);
            Assert.Equal(1.5f, game.GetBlessingMultiplier(2));
            Assert.Equal(1f, game.GetBlessingMultiplier(1));

            RunToNextDay(run);
            Assert.Empty(run.Thrown);
            Assert.Equal(20, harvest.Duration);
            Assert.True(game.HasBlessing(2));

            // On its last day it is gone the next morning.
            harvest.Duration = 1;
            RunToNextDay(run);
            Assert.False(game.HasBlessing(2));
            Assert.Empty(run.Thrown);
        }
    }

    private static Dictionary<FreeSoundEffect, FreeSoundEffectInfo> SoundTable()
    {
        return (Dictionary<FreeSoundEffect, FreeSoundEffectInfo>)typeof(SoundEffectManager).GetField("FreeSoundEffectsInfosBy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SoundEffectManager.Instance);
    }

    // A screen part's prefab with its references filled as a scene component's are (Fill), not
    // as JobSteps.Prefab fills a UI object's.
    private static GameObject Prefab<T>() where T : Component
    {
        GameObject gameObject = new GameObject(typeof(T).Name);
        gameObject.SetActive(false);
        gameObject.AddComponent<RectTransform>();
        Fill(SceneObjects.Add<T>(gameObject));
        EngineLoop.MakeAsset(gameObject);
        gameObject.SetActive(true);
        return gameObject;
    }
}
