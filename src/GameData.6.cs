using FMODUnity;
using Humanizer;
using Syrira.Utils;
using Newtonsoft.Json;
using NodeCanvas.Framework;
using Polyglot;
using Rewired;
using SickDev.ConsoleSystem;
using SickDev.DevTools;
using SimpleFileBrowser;
using SocialSimulator.Crafting;
using SocialSimulator.Data;
using SocialSimulator.Dialog;
using SocialSimulator.Farming;
using SocialSimulator.Resource;
using Steamworks;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public partial class GameData : MonoBehaviour
{
	/// <summary>
	/// Serializes the whole game state to a save file named by file. Object references (characters,
	/// houses, professions, quests) are written as their index in the current lists, so those lists
	/// must be in the same order when the save is loaded. IndexOf returns -1 for a reference that
	/// is not in its list, and most maps below write that -1 rather than skipping the entry.
	/// </summary>
	internal void SaveGame(string file)
	{
		int num = 0;
		// Entities marked for delete are flushed before anything is indexed, so they don't end up
		// in AllCharacters or in the simulation save. The loop stops after 100 passes even if some
		// entities stay marked, so a save can't hang on an entity that UpdateEntities never
		// removes.
		while (GameData.CurrentSimulation.Entities.Any((Entity entity) => entity.MarkedForDelete) && num < 100)
		{
			this.UpdateEntities();
			num++;
		}
		// CreateDirectory does nothing if the folder exists, so it is safe to call before every
		// save.
		Directory.CreateDirectory(Path.Combine(FarmSceneManager.GetSavePath(), this.GetSaveSubdirectory()));
		JsonSerializer serializer = new JsonSerializer();
		// Snapshot of the configured professions. Every profession is stored as its position in
		// this list, so a load must use a list in the same order.
		List<Profession> professionsList = this.ConfigData.Professions.ToList<Profession>();
		string empty = string.Empty;
		// During a full cutscene, the cutscene of the current scene is taken out of
		// PlayedCutscenes for the time the save object is built, so the save treats it as unplayed
		// and it can run again after loading. The scene name is kept in empty, and the entry is
		// added back after the save object exists.
		if (this.CutsceneMode == CutsceneMode.TOTAL)
		{
			empty = GameData._currentScene;
			GameData.PlayedCutscenes.Remove(GameData._currentScene);
		}
		// While a scene is unloading, the player's position still belongs to the old scene. The
		// target scene is saved instead, and LocationNotSet tells the loader to ignore the
		// position.
		SaveData saveData = new SaveData
		{
			PlayerLocation = new SceneAndPosition
			{
				Position = new SerializableVector3(UnityEngine.Object.FindObjectOfType<PlayerScript>().transform.position),
				Scene = (this.UnloadingScene ? GameData._newScene : GameData._currentScene),
				LocationNotSet = this.UnloadingScene
			},
			SimulationSave = GameData.CurrentSimulation.CreateSaveFileData(),
			CurrentPlayer = GameData.CurrentSimulation.AllCharacters.IndexOf(GameData.PlayerCharacter),
			PlayerHouse = GameData.Houses.IndexOf(GameData.PlayerHouse),
			BoatHouse = GameData.Houses.IndexOf(this.BoatHouse)
		};
		// Each inventory slot is a list of (item, count) pairs. Items are turned into ItemSave.
		// The counts are copied as they are.
		saveData.ItemSlots = (from items in GameData.InventorySlots
		select (from kvp in items
		select new Tuple<ItemSave, int>(ItemSave.Create(kvp.Item1), kvp.Item2)).ToArray<Tuple<ItemSave, int>>()).ToArray<Tuple<ItemSave, int>[]>();
		saveData.LockedInventoryRows = this.LockedInventoryRows;
		saveData.Traits = GameData.Traits.ToDictionary((KeyValuePair<Character, string[]> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, string[]> kvp) => kvp.Value);
		// Only KnownTraits, KnownHobbies, NextMove, RelationsScore, AllRelationsScore and
		// ItemGifted leave out characters that are no longer in AllCharacters. The other character
		// maps write -1 for such a key. If two such keys reach ToDictionary, it throws a
		// duplicate-key exception.
		saveData.KnownTraits = (from kvp in GameData.KnownTraits
		where GameData.CurrentSimulation.AllCharacters.Contains(kvp.Key)
		select kvp).ToDictionary((KeyValuePair<Character, bool[]> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, bool[]> kvp) => kvp.Value);
		saveData.KnownHobbies = (from kvp in GameData.KnownHobbies
		where GameData.CurrentSimulation.AllCharacters.Contains(kvp.Key)
		select kvp).ToDictionary((KeyValuePair<Character, HashSet<string>> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, HashSet<string>> kvp) => kvp.Value);
		saveData.Favorites = GameData.Favorites.ToDictionary((KeyValuePair<Character, BaseItem[]> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, BaseItem[]> kvp) => (from item in kvp.Value
		select item.Id).ToArray<long>());
		saveData.Family = GameData.Family.ToDictionary((KeyValuePair<Character, List<Tuple<Character, string>>> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, List<Tuple<Character, string>>> kvp) => (from kvp2 in kvp.Value
		select new Tuple<int, string>(GameData.CurrentSimulation.AllCharacters.IndexOf(kvp2.Item1), kvp2.Item2)).ToList<Tuple<int, string>>());
		saveData.Tags = GameData.Tags.ToDictionary((KeyValuePair<Character, List<string>> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, List<string>> kvp) => kvp.Value);
		saveData.Quests = (from quest in GameData.Quests
		select new QuestSave(quest, GameData.CurrentSimulation.AllCharacters)).ToList<QuestSave>();
		saveData.BoardQuests = (from quest in GameData.BoardQuests
		select new BoardQuestSave(quest, GameData.CurrentSimulation.AllCharacters)).ToList<BoardQuestSave>();
		saveData.BoardNew = GameData.BoardNew;
		saveData.Mail = (from mail in this.Mail
		select new MailSave(mail, GameData.CurrentSimulation.AllCharacters)).ToList<MailSave>();
		saveData.Tracking = (from c in GameData.Tracking
		select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToList<int>();
		saveData.Collected = GameData.Collected.ToList<long>();
		saveData.SkillPerks = GameData.SkillPerks.ToList<int>();
		saveData.RedeemedCodes = GameData.RedeemedCodes.ToList<string>();
		saveData.Matchmade = (from kvp in GameData.Matchmade
		select new Tuple<int, int>(GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Item1), GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Item2))).ToList<Tuple<int, int>>();
		saveData.PeopleQuests = (from quest in GameData.PeopleQuests
		select new BoardQuestSave(quest, GameData.CurrentSimulation.AllCharacters)).ToList<BoardQuestSave>();
		// Pending gifts are saved as (item, count), using ItemSave in place of the live
		// StaticItem.
		saveData.Gifts = GameData.Gifts.ToDictionary((KeyValuePair<Character, Tuple<StaticItem, int>> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Tuple<StaticItem, int>> kvp) => new Tuple<ItemSave, int>(ItemSave.Create(kvp.Value.Item1), kvp.Value.Item2));
		saveData.ReservedLocations = (from destination in GameData.ReservedLocations
		select new Tuple<string, string>(destination.Scene, destination.Name)).ToList<Tuple<string, string>>();
		saveData.CurrentSlot = GameData.CurrentSlot.ToDictionary((KeyValuePair<Character, Slot> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Slot> kvp) => kvp.Value);
		saveData.NextSlot = GameData.NextSlot.ToDictionary((KeyValuePair<Character, Slot> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Slot> kvp) => kvp.Value);
		// A null destination becomes two empty strings, scene and name, because the save keeps
		// only strings and not a destination reference.
		saveData.NextMove = (from kvp in GameData.NextMove
		where GameData.CurrentSimulation.AllCharacters.Contains(kvp.Key)
		select kvp).ToDictionary((KeyValuePair<Character, Tuple<long, UnityDestination, int, float>> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Tuple<long, UnityDestination, int, float>> kvp) => new Tuple<long, string, string, int, float>(kvp.Value.Item1, (kvp.Value.Item2 != null) ? kvp.Value.Item2.Scene : string.Empty, (kvp.Value.Item2 != null) ? kvp.Value.Item2.Name : string.Empty, kvp.Value.Item3, kvp.Value.Item4));
		saveData.RelationsScore = (from kvp in GameData.RelationsScore
		where GameData.CurrentSimulation.AllCharacters.Contains(kvp.Key)
		select kvp).ToDictionary((KeyValuePair<Character, int> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, int> kvp) => kvp.Value);
		// The filter is applied twice, to the outer character and to every inner character, so a
		// removed character is left out on both sides of a relation score.
		saveData.AllRelationsScore = (from kvp in GameData.AllRelationsScore
		where GameData.CurrentSimulation.AllCharacters.Contains(kvp.Key)
		select kvp).ToDictionary((KeyValuePair<Character, Dictionary<Character, int>> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Dictionary<Character, int>> kvp) => (from kvp2 in kvp.Value
		where GameData.CurrentSimulation.AllCharacters.Contains(kvp2.Key)
		select kvp2).ToDictionary((KeyValuePair<Character, int> kvp2) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp2.Key), (KeyValuePair<Character, int> kvp2) => kvp2.Value));
		saveData.Schedules = this.Schedules.ToDictionary((KeyValuePair<Character, SimpleSchedule> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, SimpleSchedule> kvp) => kvp.Value);
		saveData.ProfessionsDictionary = GameData.Professions.ToDictionary((KeyValuePair<Character, Profession> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Profession> kvp) => professionsList.IndexOf(kvp.Value));
		saveData.NextDayProfessionsDictionary = GameData.NextDayProfessions.ToDictionary((KeyValuePair<Character, Profession> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Profession> kvp) => professionsList.IndexOf(kvp.Value));
		saveData.NextDayProfessionChoicesDictionary = GameData.NextDayProfessionChoices.ToDictionary((KeyValuePair<Character, List<Profession>> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, List<Profession>> kvp) => (from value in kvp.Value
		select professionsList.IndexOf(value)).ToArray<int>());
		// ToList creates a new copy of professionsList each time an entry is converted. It returns
		// the same indices as professionsList.IndexOf.
		saveData.ProfessionData = this.ProfessionData.ToDictionary((KeyValuePair<Profession, ProfessionData> kvp) => professionsList.ToList<Profession>().IndexOf(kvp.Key), (KeyValuePair<Profession, ProfessionData> kvp) => new ProfessionDataSave(kvp.Value, GameData.CurrentSimulation.AllCharacters));
		saveData.ExpeditionData = GameData.ExpeditionData.ToDictionary((KeyValuePair<Profession, Tuple<int, int>> kvp) => professionsList.ToList<Profession>().IndexOf(kvp.Key), (KeyValuePair<Profession, Tuple<int, int>> kvp) => kvp.Value);
		saveData.Houses = GameData.Houses.ToArray<House>();
		saveData.HousesDictionary = GameData.CharacterToHouses.ToDictionary((KeyValuePair<Character, House> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, House> kvp) => GameData.Houses.IndexOf(kvp.Value));
		saveData.TempHousing = GameData.TempHousing.ToDictionary((KeyValuePair<Character, List<Tuple<House, long>>> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, List<Tuple<House, long>>> kvp) => (from kvp2 in kvp.Value
		select new Tuple<int, long>(GameData.Houses.IndexOf(kvp2.Item1), kvp2.Item2)).ToList<Tuple<int, long>>());
		// The entity id counter is saved so that entities created after a load don't reuse ids
		// that are already in the save.
		saveData.NextId = Entity.NextId;
		saveData.FirstTalk = GameData.FirstTalk.ToDictionary((KeyValuePair<Character, bool> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, bool> kvp) => kvp.Value);
		saveData.Talked = GameData.Talked.ToDictionary((KeyValuePair<Character, int> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, int> kvp) => kvp.Value);
		saveData.Insulted = GameData.Insulted.ToDictionary((KeyValuePair<Character, int> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, int> kvp) => kvp.Value);
		saveData.LastGifted = GameData.LastGifted.ToDictionary((KeyValuePair<Character, long> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, long> kvp) => kvp.Value);
		saveData.GivenGoodGift = (from c in GameData.GivenGoodGift
		select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToList<int>();
		saveData.GivenBadGift = (from c in GameData.GivenBadGift
		select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToList<int>();
		saveData.Proposed = GameData.Proposed.ToDictionary((KeyValuePair<Character, int> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, int> kvp) => kvp.Value);
		saveData.AttemptedAdoption = GameData.AttemptedAdoption.ToDictionary((KeyValuePair<Character, int> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, int> kvp) => kvp.Value);
		// The keys of funerals, dates and weddings are long values that are copied as they are.
		// Only the characters are turned into indices.
		saveData.Funerals = GameData.Funerals.ToDictionary((KeyValuePair<long, Character> kvp) => kvp.Key, (KeyValuePair<long, Character> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Value));
		saveData.Dates = GameData.Dates.ToDictionary((KeyValuePair<long, Tuple<Character, int>> kvp) => kvp.Key, (KeyValuePair<long, Tuple<Character, int>> kvp) => new Tuple<int, int>(GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Value.Item1), kvp.Value.Item2));
		saveData.Weddings = GameData.Weddings.ToDictionary((KeyValuePair<long, Tuple<Character, Character>> kvp) => kvp.Key, (KeyValuePair<long, Tuple<Character, Character>> kvp) => new Tuple<int, int>(GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Value.Item1), GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Value.Item2)));
		saveData.Leaving = GameData.Leaving.ToDictionary((KeyValuePair<Character, long> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, long> kvp) => kvp.Value);
		saveData.Diseases = (from disease in GameData.Diseases
		select new DiseaseStateSave(disease, GameData.CurrentSimulation.AllCharacters)).ToList<DiseaseStateSave>();
		// Contact tracing has no filter on either level. Removed characters come out as -1, and
		// two of them in one map cause a duplicate-key exception.
		saveData.ContactTracing = GameData.ContactTracing.ToDictionary((KeyValuePair<Character, Dictionary<Character, int>> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Dictionary<Character, int>> kvp) => kvp.Value.ToDictionary((KeyValuePair<Character, int> kvp2) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp2.Key), (KeyValuePair<Character, int> kvp2) => kvp2.Value));
		saveData.PlayedCutscenes = GameData.PlayedCutscenes.ToList<string>();
		saveData.NeedNewSingles = GameData.NeedNewSingles;
		saveData.StumpHouseOpen = GameData.StumpHouseOpen;
		saveData.ScenesAlwaysAllowed = this.ScenesAlwaysAllowed.ToList<string>();
		saveData.ShownDialogs = GameData.ShownDialogs.ToList<bool>();
		saveData.SchedulerSave = this.Scheduler.CreateSave(GameData.CurrentSimulation.AllCharacters);
		// Drops in the current scene exist as scene objects, so they are turned into ItemDropInfo
		// here with the current scene and their last position. Drops in other scenes are already
		// stored as info. Both kinds are saved in one list.
		saveData.ItemDrops = (from item in this._itemDrops
		select new ItemDropInfoSave(item)).Concat(from drop in this._sceneItemDrops
		select new ItemDropInfoSave(new ItemDropInfo
		{
			Items = drop.Items,
			DayCreated = drop.DayCreated,
			Location = drop.LastPosition,
			Scene = GameData._currentScene
		})).ToList<ItemDropInfoSave>();
		saveData.SnowAmount = GameData.SnowAmount;
		saveData.DialogsChosen = GameData.DialogsChosen;
		saveData.HalloweenData = this.HalloweenData;
		saveData.FishingData = new FishingDataSave
		{
			Accepted = this.FishingData.Accepted,
			Credits = this.FishingData.Credits,
			Director = ((this.FishingData.Director == null) ? -1 : GameData.CurrentSimulation.AllCharacters.IndexOf(this.FishingData.Director)),
			HideSignup = this.FishingData.HideSignup,
			HideTokens = this.FishingData.HideTokens,
			Participants = ((this.FishingData.Participants == null) ? null : (from c in this.FishingData.Participants
			select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>()),
			Teleported = this.FishingData.Teleported,
			CutscenePlayed = this.FishingData.CutscenePlayed,
			TopScorer = ((this.FishingData.TopScorer == null) ? -1 : GameData.CurrentSimulation.AllCharacters.IndexOf(this.FishingData.TopScorer)),
			TopScore = this.FishingData.TopScore,
			SoundStart = this.FishingData.SoundStart,
			SoundTick = this.FishingData.SoundTick,
			SoundEnd = this.FishingData.SoundEnd
		};
		saveData.WinterGalaData = ((this.WinterGalaData == null) ? null : new WinterGalaDataSave
		{
			Accepted = this.WinterGalaData.Accepted,
			PastDue = this.WinterGalaData.PastDue,
			Quest = GameData.Quests.IndexOf(this.WinterGalaData.Quest),
			Total = this.WinterGalaData.Total
		});
		saveData.CraftingContestData = ((this.CraftingContestData == null) ? null : new CraftingContestDataSave
		{
			Contestants = (from c in this.CraftingContestData.Contestants
			select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			Host = GameData.CurrentSimulation.AllCharacters.IndexOf(this.CraftingContestData.Host),
			Judges = (from c in this.CraftingContestData.Judges
			select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			JudgeDialogs = this.CraftingContestData.JudgeDialogs,
			Accepted = this.CraftingContestData.Accepted,
			Teleported = this.CraftingContestData.Teleported,
			Selected = this.CraftingContestData.Selected,
			CutscenePlayed = this.CraftingContestData.CutscenePlayed,
			Items = this.CraftingContestData.Items,
			Categories = this.CraftingContestData.Categories,
			Winner = this.CraftingContestData.Winner,
			SoundStart = this.CraftingContestData.SoundStart,
			SoundTick = this.CraftingContestData.SoundTick,
			SoundEnd = this.CraftingContestData.SoundEnd
		});
		saveData.LanternFestivalData = ((this.LanternFestivalData == null) ? null : new LanternFestivalDataSave
		{
			Host = GameData.CurrentSimulation.AllCharacters.IndexOf(this.LanternFestivalData.Host),
			Participants = (from c in this.LanternFestivalData.Participants
			select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			ReleaseTime = this.LanternFestivalData.ReleaseTime,
			CutscenePlayed = this.LanternFestivalData.CutscenePlayed,
			Accepted = this.LanternFestivalData.Accepted,
			PlayerReleased = this.LanternFestivalData.PlayerReleased,
			ItemId = this.LanternFestivalData.ItemId
		});
		saveData.FallFestivalData = ((this.FallFestivalData == null) ? null : new FallFestivalDataSave
		{
			GrangeJudge = GameData.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.GrangeJudge),
			GrangeAccepted = this.FallFestivalData.GrangeAccepted,
			GrangeReward = this.FallFestivalData.GrangeReward,
			GrangeContestants = (from c in this.FallFestivalData.GrangeContestants
			select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			AnimalJudge = GameData.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.AnimalJudge),
			AnimalChosen = GameData.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.AnimalChosen),
			AnimalResults = this.FallFestivalData.AnimalResults,
			AnimalContestants = (from c in this.FallFestivalData.AnimalContestants
			select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			Animals = (from c in this.FallFestivalData.Animals
			select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			ShowAnimals = this.FallFestivalData.ShowAnimals,
			ReturnedAnimals = this.FallFestivalData.ReturnedAnimals,
			WitchWorker = GameData.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.WitchWorker),
			FoodWorker = GameData.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.FoodWorker),
			FarmWorker = GameData.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.FarmWorker)
		});
		saveData.BakeOffData = ((this.BakeOffData == null) ? null : new BakeOffDataSave
		{
			Judges = (from c in this.BakeOffData.Judges
			select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			Contestants = (from c in this.BakeOffData.Contestants
			select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			Viewers = (from c in this.BakeOffData.Viewers
			select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			JudgeItems = this.BakeOffData.JudgeItems,
			TotalScore = this.BakeOffData.TotalScore,
			Accepted = this.BakeOffData.Accepted,
			Teleported = this.BakeOffData.Teleported,
			Running = this.BakeOffData.Running,
			Finished = this.BakeOffData.Finished,
			CutscenePlayed = this.BakeOffData.CutscenePlayed,
			ItemSlots = ((this.BakeOffData.ItemSlots == null) ? null : (from items in this.BakeOffData.ItemSlots
			select (from kvp in items
			select new Tuple<ItemSave, int>(ItemSave.Create(kvp.Item1), kvp.Item2)).ToArray<Tuple<ItemSave, int>>()).ToArray<Tuple<ItemSave, int>[]>()),
			Inventory = ((this.BakeOffData.Inventory == null) ? null : (from kvp in this.BakeOffData.Inventory
			select new KeyValuePair<ItemSave, int>(ItemSave.Create(kvp.Key), kvp.Value)).ToList<KeyValuePair<ItemSave, int>>()),
			ItemDrops = ((this.BakeOffData.ItemDrops == null) ? null : (from item in this.BakeOffData.ItemDrops
			select new ItemDropInfoSave(item)).Concat(from drop in this._sceneItemDrops
			select new ItemDropInfoSave(new ItemDropInfo
			{
				Items = drop.Items,
				DayCreated = drop.DayCreated,
				Location = drop.LastPosition,
				Scene = GameData._currentScene
			})).ToList<ItemDropInfoSave>()),
			SoundStart = this.BakeOffData.SoundStart,
			SoundTick = this.BakeOffData.SoundTick,
			SoundEnd = this.BakeOffData.SoundEnd
		});
		saveData.Repairing = ((this.Repairing == null) ? null : ItemSave.Create(this.Repairing));
		saveData.PillarsData = new PillarsDataSave
		{
			All = (from data in this.PillarsData.All
			select new PillarDataSave
			{
				Finished = data.Finished,
				Requirements = (from data2 in data.Requirements
				select new PillarRequirementSave
				{
					Amount = data2.Amount,
					Characters = ((data2.Characters != null) ? (from c in data2.Characters
					select (c == null) ? -1 : GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>() : new int[0])
				}).ToArray<PillarRequirementSave>(),
				CutscenePlayed = data.CutscenePlayed
			}).ToArray<PillarDataSave>(),
			PlayedCutscene = this.PillarsData.PlayedCutscene
		};
		saveData.LemonData = this.LemonData;
		saveData.RickettsData = this.RickettsData;
		saveData.Blessings = (from blessing in this.Blessings
		select new BlessingDataSave
		{
			Duration = blessing.Duration,
			Id = blessing.Id,
			Character = ((blessing.Character == null) ? -1 : GameData.CurrentSimulation.AllCharacters.IndexOf(blessing.Character))
		}).ToArray<BlessingDataSave>();
		saveData.BloodMoonData = this.BloodMoonData;
		saveData.WitchCovenData = this.WitchCovenData;
		saveData.FollowGhostQuest = new FollowGhostQuestSave
		{
			CutscenePlayed = this.FollowGhostQuest.CutscenePlayed,
			Ghost = GameData.CurrentSimulation.AllCharacters.IndexOf(this.FollowGhostQuest.Ghost),
			Quest = GameData.Quests.IndexOf(this.FollowGhostQuest.Quest),
			AlertShown = this.FollowGhostQuest.AlertShown
		};
		saveData.NeedScheduleCalculate = GameData.NeedScheduleCalculate;
		saveData.AdoptNextBoat = GameData.AdoptNextBoat;
		saveData.BirdSchedule = this.BirdController.BirdSchedule;
		saveData.WildAnimalSchedule = this.WildAnimalController.Schedule;
		saveData.WildAnimals = (from animal in this.WildAnimalController.Animals
		select GameData.CurrentSimulation.AllCharacters.IndexOf(animal)).ToList<int>();
		saveData.BabyNameOpen = GameData._babyNameOpen;
		saveData.HouseScene = GameData.HouseScene;
		saveData.HouseValues = GameData.HouseValues;
		// Building infos are stored as an array of (UId, info) pairs. Entity-keyed maps use the
		// entity UId, not the character index.
		saveData.BuildingInfos = (from kvp in GameData.BuildingInfos
		select new Tuple<long, BuildingInfoSave>(kvp.Key.UId, new BuildingInfoSave
		{
			Name = kvp.Value.Name,
			IsStringId = kvp.Value.IsStringId,
			StringTable = kvp.Value.StringTable,
			Animals = ((kvp.Value.Animals == null) ? null : (from animal in kvp.Value.Animals
			select GameData.CurrentSimulation.AllCharacters.IndexOf(animal)).ToArray<int>())
		})).ToArray<Tuple<long, BuildingInfoSave>>();
		saveData.EntityDestinations = GameData.EntityDestinations.ToDictionary((KeyValuePair<Entity, List<UnityDestination>> kvp) => kvp.Key.UId, (KeyValuePair<Entity, List<UnityDestination>> kvp) => (from dest in kvp.Value
		select new UnityDestinationSave(dest)).ToList<UnityDestinationSave>());
		saveData.EntityScenes = GameData.EntityScenes.ToDictionary((KeyValuePair<Entity, GameData.EntitySceneInfo> kvp) => kvp.Key.UId, (KeyValuePair<Entity, GameData.EntitySceneInfo> kvp) => new EntitySceneInfoSave
		{
			Destinations = (from dest in kvp.Value.Destinations
			select new UnityDestinationSave(dest)).ToList<UnityDestinationSave>(),
			Entities = kvp.Value.Entities.ToDictionary((KeyValuePair<long, Entity> kvp2) => kvp2.Key, (KeyValuePair<long, Entity> kvp2) => kvp2.Value.UId)
		});
		saveData.CattleState = this.CattleState.ToDictionary((KeyValuePair<Character, CattleState> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, CattleState> kvp) => kvp.Value);
		saveData.DeathCakeGifted = (from c in GameData.DeathCakeGifted
		select GameData.CurrentSimulation.AllCharacters.IndexOf(c)).ToList<int>();
		// Entries whose gifted item is null are left out, because the item Id cannot be read from
		// a null item.
		saveData.ItemGifted = (from kvp in GameData.ItemGifted
		where GameData.CurrentSimulation.AllCharacters.Contains(kvp.Key) && kvp.Value != null
		select kvp).ToDictionary((KeyValuePair<Character, BaseItem> kvp) => GameData.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, BaseItem> kvp) => kvp.Value.Id);
		saveData.PreviousLevels = GameData._previousLevels;
		saveData.LastMarriage = GameData.LastMarriage;
		saveData.FishingMode = GameData.FishingMode;
		saveData.DiseasesMode = this.DiseasesMode;
		saveData.AgingMode = this.AgingMode;
		saveData.TaxesOff = GameData.TaxesOff;
		saveData.PlayerAgingOff = GameData.PlayerAgingOff;
		saveData.HungerOff = GameData.HungerOff;
		saveData.EnergyOff = GameData.EnergyOff;
		saveData.ToolDurabilityOff = GameData.ToolDurabilityOff;
		saveData.ItemDecayOff = GameData.ItemDecayOff;
		saveData.VisiblePregnancy = this.VisiblePregnancy;
		saveData.BackerContent = GameData.BackerContent;
		saveData.PetMenu = GameData.PetMenu;
		saveData.SmallpoxVisible = GameData.SmallpoxVisible;
		saveData.BabyDialogOpen = GameData._babyDialogOpen;
		saveData.MoveInOpen = GameData._moveInOpen;
		saveData.DeathOpen = GameData._deathOpen;
		saveData.SkillUpOpen = GameData._skillUpOpen;
		saveData.AchievementData = GameData._achievementData;
		saveData.LastBaby = GameData._lastBaby;
		// -1 stands for no disease to infect with.
		saveData.InfectSomeoneWith = ((GameData._infectSomeoneWith == null) ? -1L : GameData._infectSomeoneWith.Id);
		saveData.InfectName = GameData._infectName;
		// Format version of the save. The loader can read it to tell save formats apart.
		saveData.Version = 10L;
		SaveData saveData2 = saveData;
		// Puts back the cutscene that was taken out above. This happens after the save object is
		// built, so the running game still counts the cutscene as played.
		if (!string.IsNullOrEmpty(empty))
		{
			GameData.PlayedCutscenes.Add(GameData._currentScene);
		}
		// Reserved items are added only to the saved copy of the player's inventory, at the
		// player's character index. The live reserved inventory is not changed. If the player
		// isn't in AllCharacters, CurrentPlayer is -1 and the indexer throws.
		if (this._reservedInventory.Count > 0)
		{
			List<KeyValuePair<ItemSave, int>> inventory = saveData2.SimulationSave.AllCharacters[saveData2.CurrentPlayer].Inventory;
			foreach (KeyValuePair<StaticItem, int> kvp3 in this._reservedInventory)
			{
				bool flag = false;
				// The loop does not stop at the first match. Every entry equal to the reserved
				// item gets the reserved count added, so if two entries match, the count is added
				// twice. If nothing matches, a new entry is added.
				for (int i = 0; i < inventory.Count; i++)
				{
					if (StaticItem.Create(inventory[i].Key).Equals(kvp3.Key))
					{
						flag = true;
						// The entry's key is replaced with an ItemSave made from the reserved
						// item. The existing count is kept and the reserved count is added to it.
						// Example: 3 saved and 2 reserved gives 5.
						inventory[i] = new KeyValuePair<ItemSave, int>(ItemSave.Create(kvp3.Key), inventory[i].Value + kvp3.Value);
					}
				}
				if (!flag)
				{
					inventory.Add(new KeyValuePair<ItemSave, int>(ItemSave.Create(kvp3.Key), kvp3.Value));
				}
			}
		}
		// An uncompressed save goes to MakeSavePath. A compressed save goes to
		// MakeCompressedSavePath. FileMode.Create overwrites an existing file.
		if (!GameData.SAVE_COMPRESSION)
		{
			using (FileStream stream = new FileStream(this.MakeSavePath(file), FileMode.Create))
			{
				using (StreamWriter textWriter = new StreamWriter(stream))
				{
					using (JsonTextWriter writer = new JsonTextWriter(textWriter))
					{
						serializer.Serialize(writer, saveData2);
						// The return is inside the using blocks, so the writers are flushed and
						// closed before the method returns and the compressed branch never runs.
						return;
					}
				}
			}
		}
		using (FileStream stream2 = new FileStream(this.MakeCompressedSavePath(file), FileMode.Create))
		{
			// The writers are closed from the inside out, so the JSON text is flushed into the
			// gzip stream and the gzip footer is written before the file is closed. If this order
			// changes, the archive comes out truncated.
			using (GZipStream compressionStream = new GZipStream(stream2, CompressionMode.Compress))
			{
				using (StreamWriter textWriter2 = new StreamWriter(compressionStream))
				{
					using (JsonTextWriter writer2 = new JsonTextWriter(textWriter2))
					{
						serializer.Serialize(writer2, saveData2);
					}
				}
			}
		}
	}
}
