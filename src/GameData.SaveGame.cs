/*
 * Writes the running game to a save file by turning live objects into a serializable SaveData
 * snapshot. Before it builds the snapshot it finishes pending entity deletions and temporarily
 * removes a running total cutscene from the played list. Almost every reference to a character,
 * house, profession or quest is stored as its index in the matching list. Entities are stored by
 * UId and items through ItemSave or their Id. After the snapshot is built, reserved items are
 * folded into the player's saved inventory. The result is serialized with Newtonsoft.Json, either
 * as plain text or gzip-compressed depending on GameData.SAVE_COMPRESSION.
 */
using FMODUnity;
using Humanizer;
using Newtonsoft.Json;
using SocialSimulator.Data;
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
using ScriptableObjects;
using static SimpleSchedule;


public partial class GameData : MonoBehaviour
{
	/// <summary>
	/// Builds a SaveData from the current game state and writes it to the save path derived from
	/// file, overwriting any existing file.
	/// </summary>
	internal void SaveGame(string file)
	{
		// Counts the deletion passes so the loop below stops after at most 100 passes.
		int num = 0;
		// Runs UpdateEntities while any entity is still marked for deletion, so the saved
		// simulation reflects processed deletions. The 100-pass cap ends the loop even if the
		// marks never clear.
		while (this.CurrentSimulation.Entities.Any((Entity entity) => entity.MarkedForDelete) && num < 100)
		{
			this.UpdateEntities();
			num++;
		}
		// Creates the save directory and its subdirectory if needed; Directory.CreateDirectory
		// does nothing when they already exist.
		Directory.CreateDirectory(Path.Combine(FarmSceneManager.GetSavePath(), GameData.GetSaveSubdirectory()));
		// One serializer is shared by whichever output branch runs at the end.
		JsonSerializer serializer = new JsonSerializer();
		// Snapshot of the configured professions; each Profession below is saved as its position
		// in this list.
		List<Profession> professionsList = this.ConfigData.Professions.ToList<Profession>();
		// Stays empty unless a total cutscene is running, and is checked again after the snapshot
		// to decide whether to restore the played-cutscene entry.
		string empty = string.Empty;
		// While a total cutscene is running, its scene is taken out of PlayedCutscenes so the copy
		// taken further down lists it as not played.
		if (this.CutsceneMode == CutsceneMode.TOTAL)
		{
			empty = this._currentScene;
			this.PlayedCutscenes.Remove(this._currentScene);
		}
		// When a scene is unloading, the saved scene is the destination scene, but the position
		// still belongs to the old one, so LocationNotSet marks it. CurrentPlayer, PlayerHouse and
		// BoatHouse are indices into AllCharacters and Houses.
		SaveData saveData = new SaveData
		{
			PlayerLocation = new SceneAndPosition
			{
				Position = new SerializableVector3(UnityEngine.Object.FindObjectOfType<PlayerScript>().transform.position),
				Scene = (this.UnloadingScene ? this._newScene : this._currentScene),
				LocationNotSet = this.UnloadingScene
			},
			SimulationSave = this.CurrentSimulation.CreateSaveFileData(),
			CurrentPlayer = this.CurrentSimulation.AllCharacters.IndexOf(this.PlayerCharacter),
			PlayerHouse = this.Houses.IndexOf(this.PlayerHouse),
			BoatHouse = this.Houses.IndexOf(this.BoatHouse)
		};
		// Turns each inventory row of (item, count) pairs into a jagged array of (ItemSave,
		// count), keeping row and slot order.
		saveData.ItemSlots = (from items in this.InventorySlots
		select (from kvp in items
		select new Tuple<ItemSave, int>(ItemSave.Create(kvp.Item1), kvp.Item2)).ToArray<Tuple<ItemSave, int>>()).ToArray<Tuple<ItemSave, int>[]>();
		saveData.LockedInventoryRows = this.LockedInventoryRows;
		// Maps are re-keyed from Character to the character's index in AllCharacters. This one has
		// no Contains filter, so every key is converted whether or not it is still in the list.
		saveData.Traits = this.Traits.ToDictionary((KeyValuePair<Character, string[]> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, string[]> kvp) => kvp.Value);
		// The Contains filter drops entries for characters no longer in AllCharacters before
		// re-keying, so those entries are simply not saved.
		saveData.KnownTraits = (from kvp in this.KnownTraits
		where this.CurrentSimulation.AllCharacters.Contains(kvp.Key)
		select kvp).ToDictionary((KeyValuePair<Character, bool[]> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, bool[]> kvp) => kvp.Value);
		saveData.KnownHobbies = (from kvp in this.KnownHobbies
		where this.CurrentSimulation.AllCharacters.Contains(kvp.Key)
		select kvp).ToDictionary((KeyValuePair<Character, HashSet<string>> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, HashSet<string>> kvp) => kvp.Value);
		// Favorite items are reduced to their Id values, not full item saves.
		saveData.Favorites = this.Favorites.ToDictionary((KeyValuePair<Character, BaseItem[]> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, BaseItem[]> kvp) => (from item in kvp.Value
		select item.Id).ToArray<long>());
		// Both the character and each relative become AllCharacters indices; the relation string
		// is kept as is.
		saveData.Family = this.Family.ToDictionary((KeyValuePair<Character, List<Tuple<Character, string>>> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, List<Tuple<Character, string>>> kvp) => (from kvp2 in kvp.Value
		select new Tuple<int, string>(this.CurrentSimulation.AllCharacters.IndexOf(kvp2.Item1), kvp2.Item2)).ToList<Tuple<int, string>>());
		saveData.Tags = this.Tags.ToDictionary((KeyValuePair<Character, List<string>> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, List<string>> kvp) => kvp.Value);
		// QuestSave gets the character list so it can store its own character references as
		// indices. Quest order matters because other sections store quests by their index in
		// Quests.
		saveData.Quests = (from quest in this.Quests
		select new QuestSave(quest, this.CurrentSimulation.AllCharacters)).ToList<QuestSave>();
		saveData.BoardQuests = (from quest in this.BoardQuests
		select new BoardQuestSave(quest, this.CurrentSimulation.AllCharacters)).ToList<BoardQuestSave>();
		saveData.BoardNew = this.BoardNew;
		saveData.Mail = (from mail in this.Mail
		select new MailSave(mail, this.CurrentSimulation.AllCharacters)).ToList<MailSave>();
		// Tracked characters are saved as a list of indices.
		saveData.Tracking = (from c in this.Tracking
		select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToList<int>();
		saveData.Collected = this.Collected.ToList<long>();
		saveData.SkillPerks = this.SkillPerks.ToList<int>();
		saveData.RedeemedCodes = this.RedeemedCodes.ToList<string>();
		// Each matchmade pair becomes a pair of character indices.
		saveData.Matchmade = (from kvp in this.Matchmade
		select new Tuple<int, int>(this.CurrentSimulation.AllCharacters.IndexOf(kvp.Item1), this.CurrentSimulation.AllCharacters.IndexOf(kvp.Item2))).ToList<Tuple<int, int>>();
		saveData.PeopleQuests = (from quest in this.PeopleQuests
		select new BoardQuestSave(quest, this.CurrentSimulation.AllCharacters)).ToList<BoardQuestSave>();
		// The gift item becomes an ItemSave paired with its count, keyed by the receiving
		// character's index.
		saveData.Gifts = this.Gifts.ToDictionary((KeyValuePair<Character, Tuple<StaticItem, int>> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Tuple<StaticItem, int>> kvp) => new Tuple<ItemSave, int>(ItemSave.Create(kvp.Value.Item1), kvp.Value.Item2));
		// Reserved destinations are identified only by their scene and name strings.
		saveData.ReservedLocations = (from destination in this.ReservedLocations
		select new Tuple<string, string>(destination.Scene, destination.Name)).ToList<Tuple<string, string>>();
		saveData.CurrentSlot = this.CurrentSlot.ToDictionary((KeyValuePair<Character, Slot> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Slot> kvp) => kvp.Value);
		saveData.NextSlot = this.NextSlot.ToDictionary((KeyValuePair<Character, Slot> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Slot> kvp) => kvp.Value);
		// Flattens each pending move into (time, scene, name, int, float). A null destination is
		// written as empty scene and name strings. For example, (500, null, 2, 1.5f) is saved as
		// (500, "", "", 2, 1.5f).
		saveData.NextMove = (from kvp in this.NextMove
		where this.CurrentSimulation.AllCharacters.Contains(kvp.Key)
		select kvp).ToDictionary((KeyValuePair<Character, Tuple<long, UnityDestination, int, float>> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Tuple<long, UnityDestination, int, float>> kvp) => new Tuple<long, string, string, int, float>(kvp.Value.Item1, (kvp.Value.Item2 != null) ? kvp.Value.Item2.Scene : string.Empty, (kvp.Value.Item2 != null) ? kvp.Value.Item2.Name : string.Empty, kvp.Value.Item3, kvp.Value.Item4));
		saveData.RelationsScore = (from kvp in this.RelationsScore
		where this.CurrentSimulation.AllCharacters.Contains(kvp.Key)
		select kvp).ToDictionary((KeyValuePair<Character, int> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, int> kvp) => kvp.Value);
		// Filters both levels, so a relation score is only kept when the owner and the other
		// character are both still in AllCharacters.
		saveData.AllRelationsScore = (from kvp in this.AllRelationsScore
		where this.CurrentSimulation.AllCharacters.Contains(kvp.Key)
		select kvp).ToDictionary((KeyValuePair<Character, Dictionary<Character, int>> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Dictionary<Character, int>> kvp) => (from kvp2 in kvp.Value
		where this.CurrentSimulation.AllCharacters.Contains(kvp2.Key)
		select kvp2).ToDictionary((KeyValuePair<Character, int> kvp2) => this.CurrentSimulation.AllCharacters.IndexOf(kvp2.Key), (KeyValuePair<Character, int> kvp2) => kvp2.Value));
		saveData.Schedules = this.Schedules.ToDictionary((KeyValuePair<Character, SimpleSchedule> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, SimpleSchedule> kvp) => kvp.Value);
		// Current and next-day professions are stored as indices into professionsList.
		saveData.ProfessionsDictionary = this.Professions.ToDictionary((KeyValuePair<Character, Profession> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Profession> kvp) => professionsList.IndexOf(kvp.Value));
		saveData.NextDayProfessionsDictionary = this.NextDayProfessions.ToDictionary((KeyValuePair<Character, Profession> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Profession> kvp) => professionsList.IndexOf(kvp.Value));
		// Each candidate profession list becomes an int array of professionsList indices, in the
		// same order.
		saveData.NextDayProfessionChoicesDictionary = this.NextDayProfessionChoices.ToDictionary((KeyValuePair<Character, List<Profession>> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, List<Profession>> kvp) => (from value in kvp.Value
		select professionsList.IndexOf(value)).ToArray<int>());
		// Here the profession is the key, saved as its professionsList index; ProfessionDataSave
		// converts the characters inside to indices.
		saveData.ProfessionData = this.ProfessionData.ToDictionary((KeyValuePair<Profession, ProfessionData> kvp) => professionsList.ToList<Profession>().IndexOf(kvp.Key), (KeyValuePair<Profession, ProfessionData> kvp) => new ProfessionDataSave(kvp.Value, this.CurrentSimulation.AllCharacters));
		saveData.ExpeditionData = this.ExpeditionData.ToDictionary((KeyValuePair<Profession, Tuple<int, int>> kvp) => professionsList.ToList<Profession>().IndexOf(kvp.Key), (KeyValuePair<Profession, Tuple<int, int>> kvp) => kvp.Value);
		// Houses are saved in list order, because PlayerHouse, BoatHouse, HousesDictionary and
		// TempHousing all refer to houses by their position here.
		saveData.Houses = this.Houses.ToArray<House>();
		saveData.HousesDictionary = this.CharacterToHouses.ToDictionary((KeyValuePair<Character, House> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, House> kvp) => this.Houses.IndexOf(kvp.Value));
		// Each temporary housing entry becomes (house index, long value) under the character's
		// index.
		saveData.TempHousing = this.TempHousing.ToDictionary((KeyValuePair<Character, List<Tuple<House, long>>> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, List<Tuple<House, long>>> kvp) => (from kvp2 in kvp.Value
		select new Tuple<int, long>(this.Houses.IndexOf(kvp2.Item1), kvp2.Item2)).ToList<Tuple<int, long>>());
		// Stores the global entity id counter next to the UIds used as keys further down.
		saveData.NextId = Entity.NextId;
		saveData.FirstTalk = this.FirstTalk.ToDictionary((KeyValuePair<Character, bool> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, bool> kvp) => kvp.Value);
		saveData.Talked = this.Talked.ToDictionary((KeyValuePair<Character, int> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, int> kvp) => kvp.Value);
		saveData.Insulted = this.Insulted.ToDictionary((KeyValuePair<Character, int> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, int> kvp) => kvp.Value);
		saveData.LastGifted = this.LastGifted.ToDictionary((KeyValuePair<Character, long> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, long> kvp) => kvp.Value);
		saveData.GivenGoodGift = (from c in this.GivenGoodGift
		select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToList<int>();
		saveData.GivenBadGift = (from c in this.GivenBadGift
		select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToList<int>();
		saveData.Proposed = this.Proposed.ToDictionary((KeyValuePair<Character, int> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, int> kvp) => kvp.Value);
		saveData.AttemptedAdoption = this.AttemptedAdoption.ToDictionary((KeyValuePair<Character, int> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, int> kvp) => kvp.Value);
		// Funerals, dates and weddings are keyed by their long key, and only the characters in the
		// values become indices.
		saveData.Funerals = this.Funerals.ToDictionary((KeyValuePair<long, Character> kvp) => kvp.Key, (KeyValuePair<long, Character> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Value));
		saveData.Dates = this.Dates.ToDictionary((KeyValuePair<long, Tuple<Character, int>> kvp) => kvp.Key, (KeyValuePair<long, Tuple<Character, int>> kvp) => new Tuple<int, int>(this.CurrentSimulation.AllCharacters.IndexOf(kvp.Value.Item1), kvp.Value.Item2));
		saveData.Weddings = this.Weddings.ToDictionary((KeyValuePair<long, Tuple<Character, Character>> kvp) => kvp.Key, (KeyValuePair<long, Tuple<Character, Character>> kvp) => new Tuple<int, int>(this.CurrentSimulation.AllCharacters.IndexOf(kvp.Value.Item1), this.CurrentSimulation.AllCharacters.IndexOf(kvp.Value.Item2)));
		saveData.Leaving = this.Leaving.ToDictionary((KeyValuePair<Character, long> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, long> kvp) => kvp.Value);
		// Each disease state converts its own character references through the list it is given.
		saveData.Diseases = (from disease in this.Diseases
		select new DiseaseStateSave(disease, this.CurrentSimulation.AllCharacters)).ToList<DiseaseStateSave>();
		// Contact tracing is re-keyed at both levels with no Contains filter.
		saveData.ContactTracing = this.ContactTracing.ToDictionary((KeyValuePair<Character, Dictionary<Character, int>> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, Dictionary<Character, int>> kvp) => kvp.Value.ToDictionary((KeyValuePair<Character, int> kvp2) => this.CurrentSimulation.AllCharacters.IndexOf(kvp2.Key), (KeyValuePair<Character, int> kvp2) => kvp2.Value));
		// Copies PlayedCutscenes at this point, so the copy lacks a total cutscene removed above
		// even after the re-add below.
		saveData.PlayedCutscenes = this.PlayedCutscenes.ToList<string>();
		saveData.NeedNewSingles = this.NeedNewSingles;
		saveData.StumpHouseOpen = this.StumpHouseOpen;
		saveData.ScenesAlwaysAllowed = this.ScenesAlwaysAllowed.ToList<string>();
		saveData.ShownDialogs = this.ShownDialogs.ToList<bool>();
		// The scheduler builds its own save object and gets AllCharacters so it can index the
		// characters it refers to.
		saveData.SchedulerSave = this.Scheduler.CreateSave(this.CurrentSimulation.AllCharacters);
		// Saves tracked drops and scene drops together. Scene drops are first wrapped as
		// ItemDropInfo using their last position and the current scene name.
		saveData.ItemDrops = (from item in this._itemDrops
		select new ItemDropInfoSave(item)).Concat(from drop in this._sceneItemDrops
		select new ItemDropInfoSave(new ItemDropInfo
		{
			Items = drop.Items,
			DayCreated = drop.DayCreated,
			Location = drop.LastPosition,
			Scene = this._currentScene
		})).ToList<ItemDropInfoSave>();
		saveData.SnowAmount = this.SnowAmount;
		saveData.DialogsChosen = this.DialogsChosen;
		saveData.HalloweenData = this.HalloweenData;
		// FishingData is always saved. A null Director or TopScorer is written as -1 and null
		// Participants stays null, so each case can be told apart from index 0.
		saveData.FishingData = new FishingDataSave
		{
			Accepted = this.FishingData.Accepted,
			Credits = this.FishingData.Credits,
			Director = ((this.FishingData.Director == null) ? -1 : this.CurrentSimulation.AllCharacters.IndexOf(this.FishingData.Director)),
			HideSignup = this.FishingData.HideSignup,
			HideTokens = this.FishingData.HideTokens,
			Participants = ((this.FishingData.Participants == null) ? null : (from c in this.FishingData.Participants
			select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>()),
			Teleported = this.FishingData.Teleported,
			CutscenePlayed = this.FishingData.CutscenePlayed,
			TopScorer = ((this.FishingData.TopScorer == null) ? -1 : this.CurrentSimulation.AllCharacters.IndexOf(this.FishingData.TopScorer)),
			TopScore = this.FishingData.TopScore,
			SoundStart = this.FishingData.SoundStart,
			SoundTick = this.FishingData.SoundTick,
			SoundEnd = this.FishingData.SoundEnd
		};
		// Each festival block is saved as null when its live data is null. Quest is the index of
		// the festival quest within Quests, matching the order saved above.
		saveData.WinterGalaData = ((this.WinterGalaData == null) ? null : new WinterGalaDataSave
		{
			Accepted = this.WinterGalaData.Accepted,
			PastDue = this.WinterGalaData.PastDue,
			Quest = this.Quests.IndexOf(this.WinterGalaData.Quest),
			Total = this.WinterGalaData.Total
		});
		// Contestants and judges become index arrays. Items, categories and sound fields are
		// copied over unchanged.
		saveData.CraftingContestData = ((this.CraftingContestData == null) ? null : new CraftingContestDataSave
		{
			Contestants = (from c in this.CraftingContestData.Contestants
			select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			Host = this.CurrentSimulation.AllCharacters.IndexOf(this.CraftingContestData.Host),
			Judges = (from c in this.CraftingContestData.Judges
			select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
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
		// The lantern festival host and participants become character indices; the other fields
		// are copied.
		saveData.LanternFestivalData = ((this.LanternFestivalData == null) ? null : new LanternFestivalDataSave
		{
			Host = this.CurrentSimulation.AllCharacters.IndexOf(this.LanternFestivalData.Host),
			Participants = (from c in this.LanternFestivalData.Participants
			select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			ReleaseTime = this.LanternFestivalData.ReleaseTime,
			CutscenePlayed = this.LanternFestivalData.CutscenePlayed,
			Accepted = this.LanternFestivalData.Accepted,
			PlayerReleased = this.LanternFestivalData.PlayerReleased,
			ItemId = this.LanternFestivalData.ItemId
		});
		// Every grange, animal and worker role of the fall festival becomes a character index;
		// animals are stored the same way, as entries in AllCharacters.
		saveData.FallFestivalData = ((this.FallFestivalData == null) ? null : new FallFestivalDataSave
		{
			GrangeJudge = this.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.GrangeJudge),
			GrangeAccepted = this.FallFestivalData.GrangeAccepted,
			GrangeReward = this.FallFestivalData.GrangeReward,
			GrangeContestants = (from c in this.FallFestivalData.GrangeContestants
			select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			AnimalJudge = this.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.AnimalJudge),
			AnimalChosen = this.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.AnimalChosen),
			AnimalResults = this.FallFestivalData.AnimalResults,
			AnimalContestants = (from c in this.FallFestivalData.AnimalContestants
			select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			Animals = (from c in this.FallFestivalData.Animals
			select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			ShowAnimals = this.FallFestivalData.ShowAnimals,
			ReturnedAnimals = this.FallFestivalData.ReturnedAnimals,
			WitchWorker = this.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.WitchWorker),
			FoodWorker = this.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.FoodWorker),
			FarmWorker = this.CurrentSimulation.AllCharacters.IndexOf(this.FallFestivalData.FarmWorker)
		});
		// The bake-off's own inventory and drops are converted like the main ones. Each nested
		// collection that is null stays null instead of becoming empty.
		saveData.BakeOffData = ((this.BakeOffData == null) ? null : new BakeOffDataSave
		{
			Judges = (from c in this.BakeOffData.Judges
			select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			Contestants = (from c in this.BakeOffData.Contestants
			select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
			Viewers = (from c in this.BakeOffData.Viewers
			select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>(),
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
			select new ItemDropInfoSave(item)).ToList<ItemDropInfoSave>()),
			SoundStart = this.BakeOffData.SoundStart,
			SoundTick = this.BakeOffData.SoundTick,
			SoundEnd = this.BakeOffData.SoundEnd
		});
		// A null item under repair is saved as null; otherwise it goes through ItemSave.Create.
		saveData.Repairing = ((this.Repairing == null) ? null : ItemSave.Create(this.Repairing));
		// Each pillar keeps its requirement list in order so it matches pillar definitions by
		// position.
		saveData.PillarsData = new PillarsDataSave
		{
			All = (from data in this.PillarsData.All
			select new PillarDataSave
			{
				// Each pillar keeps its Finished flag and CutscenePlayed flag alongside its
				// converted requirements.
				Finished = data.Finished,
				Requirements = (from data2 in data.Requirements
				select new PillarRequirementSave
				{
					// A null entry in a requirement's character list becomes -1, and a null list
					// becomes an empty array, so the saved requirement always has an array.
					Amount = data2.Amount,
					Characters = ((data2.Characters != null) ? (from c in data2.Characters
					select (c == null) ? -1 : this.CurrentSimulation.AllCharacters.IndexOf(c)).ToArray<int>() : new int[0])
				}).ToArray<PillarRequirementSave>(),
				CutscenePlayed = data.CutscenePlayed
			}).ToArray<PillarDataSave>(),
			PlayedCutscene = this.PillarsData.PlayedCutscene
		};
		saveData.LemonData = this.LemonData;
		saveData.RickettsData = this.RickettsData;
		// A blessing with no character is saved with Character = -1.
		saveData.Blessings = (from blessing in this.Blessings
		select new BlessingDataSave
		{
			// Duration and Id are copied; only the character reference is converted.
			Duration = blessing.Duration,
			Id = blessing.Id,
			Character = ((blessing.Character == null) ? -1 : this.CurrentSimulation.AllCharacters.IndexOf(blessing.Character))
		}).ToArray<BlessingDataSave>();
		saveData.BloodMoonData = this.BloodMoonData;
		saveData.WitchCovenData = this.WitchCovenData;
		// The follow-ghost quest stores its ghost as a character index and its quest as an index
		// into Quests.
		saveData.FollowGhostQuest = new FollowGhostQuestSave
		{
			CutscenePlayed = this.FollowGhostQuest.CutscenePlayed,
			Ghost = this.CurrentSimulation.AllCharacters.IndexOf(this.FollowGhostQuest.Ghost),
			Quest = this.Quests.IndexOf(this.FollowGhostQuest.Quest),
			AlertShown = this.FollowGhostQuest.AlertShown
		};
		saveData.NeedScheduleCalculate = this.NeedScheduleCalculate;
		saveData.AdoptNextBoat = this.AdoptNextBoat;
		// The bird and wild animal schedules are copied, and the wild animals themselves are saved
		// as AllCharacters indices.
		saveData.BirdSchedule = this.BirdController.BirdSchedule;
		saveData.WildAnimalSchedule = this.WildAnimalController.Schedule;
		saveData.WildAnimals = (from animal in this.WildAnimalController.Animals
		select this.CurrentSimulation.AllCharacters.IndexOf(animal)).ToList<int>();
		saveData.BabyNameOpen = this._babyNameOpen;
		saveData.HouseScene = this.HouseScene;
		saveData.HouseValues = this.HouseValues;
		// Building info is keyed by the building entity's UId. Its animals become character
		// indices, and null Animals stays null.
		saveData.BuildingInfos = (from kvp in this.BuildingInfos
		select new Tuple<long, BuildingInfoSave>(kvp.Key.UId, new BuildingInfoSave
		{
			Name = kvp.Value.Name,
			IsStringId = kvp.Value.IsStringId,
			StringTable = kvp.Value.StringTable,
			Animals = ((kvp.Value.Animals == null) ? null : (from animal in kvp.Value.Animals
			select this.CurrentSimulation.AllCharacters.IndexOf(animal)).ToArray<int>())
		})).ToArray<Tuple<long, BuildingInfoSave>>();
		// Entity-keyed maps use the entity UId as key, and destinations are wrapped in
		// UnityDestinationSave.
		saveData.EntityDestinations = this.EntityDestinations.ToDictionary((KeyValuePair<Entity, List<UnityDestination>> kvp) => kvp.Key.UId, (KeyValuePair<Entity, List<UnityDestination>> kvp) => (from dest in kvp.Value
		select new UnityDestinationSave(dest)).ToList<UnityDestinationSave>());
		// The inner Entities map keeps its long keys and swaps each Entity value for its UId.
		saveData.EntityScenes = this.EntityScenes.ToDictionary((KeyValuePair<Entity, GameData.EntitySceneInfo> kvp) => kvp.Key.UId, (KeyValuePair<Entity, GameData.EntitySceneInfo> kvp) => new EntitySceneInfoSave
		{
			Destinations = (from dest in kvp.Value.Destinations
			select new UnityDestinationSave(dest)).ToList<UnityDestinationSave>(),
			Entities = kvp.Value.Entities.ToDictionary((KeyValuePair<long, Entity> kvp2) => kvp2.Key, (KeyValuePair<long, Entity> kvp2) => kvp2.Value.UId)
		});
		saveData.CattleState = this.CattleState.ToDictionary((KeyValuePair<Character, CattleState> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, CattleState> kvp) => kvp.Value);
		saveData.DeathCakeGifted = (from c in this.DeathCakeGifted
		select this.CurrentSimulation.AllCharacters.IndexOf(c)).ToList<int>();
		// Skips entries with a null item as well as missing characters, because kvp.Value.Id is
		// read for the value.
		saveData.ItemGifted = (from kvp in this.ItemGifted
		where this.CurrentSimulation.AllCharacters.Contains(kvp.Key) && kvp.Value != null
		select kvp).ToDictionary((KeyValuePair<Character, BaseItem> kvp) => this.CurrentSimulation.AllCharacters.IndexOf(kvp.Key), (KeyValuePair<Character, BaseItem> kvp) => kvp.Value.Id);
		saveData.PreviousLevels = this._previousLevels;
		saveData.LastMarriage = this.LastMarriage;
		saveData.FishingMode = this.FishingMode;
		saveData.DiseasesMode = this.DiseasesMode;
		saveData.AgingMode = this.AgingMode;
		saveData.TaxesOff = this.TaxesOff;
		saveData.PlayerAgingOff = this.PlayerAgingOff;
		saveData.HungerOff = this.HungerOff;
		saveData.EnergyOff = this.EnergyOff;
		saveData.ToolDurabilityOff = this.ToolDurabilityOff;
		saveData.ItemDecayOff = this.ItemDecayOff;
		saveData.VisiblePregnancy = this.VisiblePregnancy;
		saveData.BackerContent = this.BackerContent;
		saveData.PetMenu = this.PetMenu;
		saveData.SmallpoxVisible = this.SmallpoxVisible;
		saveData.BabyDialogOpen = this._babyDialogOpen;
		saveData.MoveInOpen = this._moveInOpen;
		saveData.DeathOpen = this._deathOpen;
		saveData.SkillUpOpen = this._skillUpOpen;
		saveData.AchievementData = this._achievementData;
		saveData.LastBaby = this._lastBaby;
		// A null infection source is written as -1L; otherwise its Id is stored.
		saveData.InfectSomeoneWith = ((this._infectSomeoneWith == null) ? -1L : this._infectSomeoneWith.Id);
		saveData.InfectName = this._infectName;
		// Tags the snapshot with save format version 10.
		saveData.Version = 10L;
		SaveData saveData2 = saveData;
		// The non-empty marker shows a total cutscene scene was removed above; it is added back so
		// the live list is the same as before saving.
		if (!string.IsNullOrEmpty(empty))
		{
			this.PlayedCutscenes.Add(this._currentScene);
		}
		// Items held in reserve are not in the saved player inventory yet, so they are merged into
		// the player's entry. This relies on SimulationSave.AllCharacters having the same order as
		// CurrentSimulation.AllCharacters, since CurrentPlayer is an index into the live list.
		if (this._reservedInventory.Count > 0)
		{
			List<KeyValuePair<ItemSave, int>> inventory = saveData2.SimulationSave.AllCharacters[saveData2.CurrentPlayer].Inventory;
			foreach (KeyValuePair<StaticItem, int> kvp3 in this._reservedInventory)
			{
				// Tracks whether the reserved item matched at least one saved inventory entry.
				bool flag = false;
				for (int i = 0; i < inventory.Count; i++)
				{
					// Compares by rebuilding a StaticItem from each saved entry and using
					// StaticItem equality against the reserved item.
					if (StaticItem.Create(inventory[i].Key).Equals(kvp3.Key))
					{
						flag = true;
						// Adds the reserved count to every matching entry and rewrites the key
						// from the reserved item. For example, a saved (item, 3) with 2 reserved
						// becomes (item, 5).
						inventory[i] = new KeyValuePair<ItemSave, int>(ItemSave.Create(kvp3.Key), inventory[i].Value + kvp3.Value);
					}
				}
				if (!flag)
				{
					// With no matching entry, the reserved item is appended as a new stack with
					// its reserved count.
					inventory.Add(new KeyValuePair<ItemSave, int>(ItemSave.Create(kvp3.Key), kvp3.Value));
				}
			}
		}
		// Without compression the JSON is written as plain text. FileMode.Create replaces any
		// existing file at the path.
		if (!GameData.SAVE_COMPRESSION)
		{
			using (FileStream stream = new FileStream(this.MakeSavePath(file), FileMode.Create))
			{
				using (StreamWriter textWriter = new StreamWriter(stream))
				{
					using (JsonTextWriter writer = new JsonTextWriter(textWriter))
					{
						serializer.Serialize(writer, saveData2);
						// Returning inside the usings still disposes the writers innermost first,
						// which flushes the JSON to the file before it closes.
						return;
					}
				}
			}
		}
		// With compression the JSON goes through GZip to the compressed save path. Disposing the
		// usings in reverse order flushes the text, ends the gzip stream and then closes the file.
		using (FileStream stream2 = new FileStream(this.MakeCompressedSavePath(file), FileMode.Create))
		{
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
