/*
 * Builds simulation characters (boat captains and workers, a visiting witch, characters from
 * starting data, and the animals they own) and answers relationship and eligibility questions
 * about them. Creation registers each character in shared per-character dictionaries such as Tags,
 * Schedules, Professions and CharacterToHouses, and in the simulation's AllCharacters and
 * Characters lists. Boat crew creation always ends in SetBasicBoatInfo, which moves the character
 * to the boat house bed and marks them as living off. CreateFromStartingCharacter must fill tags,
 * profession and age before it rebuilds the personal stock, because the stock reset reads them.
 * The proposal, dating and adoption checks read Family, Weddings, Dates and RelationsScore, and
 * use a depth-limited kinship search.
 */
using Newtonsoft.Json;
using SocialSimulator;
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using static SocialSimulator.Data.Names;
using ScriptableObjects;


public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Resolves a (scene, location name) pair to a destination in the atlas. It returns the exact
    /// match when both keys exist. When the scene is known but the name is not, it returns the
    /// first destination in that scene flagged IsTransition, or null if there is none. A null pair
    /// or an unknown scene gives null. Example: ("SceneA", "Gone") returns SceneA's first
    /// transition destination.
    /// </summary>
    private UnityDestination GetBestLocation(Tuple<string, string> sceneAndLocationName)
    {
        if (sceneAndLocationName != null)
        {
            if (_atlas.DestinationsBySceneAndName.ContainsKey(sceneAndLocationName.Item1))
            {
                if (_atlas.DestinationsBySceneAndName[sceneAndLocationName.Item1].ContainsKey(sceneAndLocationName.Item2))
                {
                    return _atlas.DestinationsBySceneAndName[sceneAndLocationName.Item1][sceneAndLocationName.Item2];
                }
                else
                {
                    return _atlas.DestinationsBySceneAndName[sceneAndLocationName.Item1].Values.Where(l => l.IsTransition).FirstOrDefault();
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Only the first boat, and only when its CaptainCharacter asset is assigned, uses the
    /// hand-made starting character. Any other captain is a generated adult drawn from the captain
    /// inventory. Names come from the boat's name lists, and a null or empty list keeps the name
    /// CreateAdult gave. Any gender other than FEMALE draws from the male list.
    /// </summary>
    private SocialSimulator.Data.Character CreateCaptain(BoatInfo info, bool first)
    {
        SocialSimulator.Data.Character character;
        if (first && info.CaptainCharacter)
        {
            character = CreateFromStartingCharacter(info.CaptainCharacter);
            // CreateFromStartingCharacter adds every living character to SimpleScheduleBills, so
            // the captain is taken back out of it here.
            CurrentSimulation.SimpleScheduleBills.Remove(character);
        }
        else
        {
            character = CreateAdult(info.CaptainInventory, true);

            if (character.Gender == SocialSimulator.Data.Gender.FEMALE)
            {
                if (info.FirstNamesFemale != null && info.FirstNamesFemale.Length != 0)
                {
                    character.SetFirstName(info.FirstNamesFemale[r.Next(info.FirstNamesFemale.Length)]);
                }
            }
            else if (info.FirstNamesMale != null && info.FirstNamesMale.Length != 0)
            {
                character.SetFirstName(info.FirstNamesMale[r.Next(info.FirstNamesMale.Length)]);
            }

            if (info.LastNames != null && info.LastNames.Length != 0)
            {
                character.SetSurname(info.LastNames[r.Next(info.LastNames.Length)]);
            }
        }
        // Indexing Tags assumes the character already has a tag list; for the starting-character
        // branch, CreateFromStartingCharacter creates it.
        Tags[character].Add("Captain");
        SetBasicBoatInfo(character, info);
        return character;
    }

    /// <summary>
    /// Creates a crew member from the boat's worker inventory. A worker gets the same boat
    /// placement and bookkeeping as a captain, but no name from the boat's lists.
    /// </summary>
    private SocialSimulator.Data.Character CreateWorker(BoatInfo info)
    {

        var character = CreateAdult(info.ShipWorkerInventory, true);
        Tags[character].Add("BoatWorker");
        SetBasicBoatInfo(character, info);
        return character;
    }

    /// <summary>
    /// Builds the witch from her starting data, then removes her from SimpleScheduleBills and
    /// Characters, while leaving her in AllCharacters, and marks her LivesOff. Her first schedule
    /// slot must exist, and its scene and location must be keys in the atlas, or the lookup throws.
    /// </summary>
    private SocialSimulator.Data.Character CreateWitch(WitchInfo info)
    {
        var character = CreateFromStartingCharacter(info.Witch);
        CurrentSimulation.SimpleScheduleBills.Remove(character);
        CurrentSimulation.Characters.Remove(character);
        character.LivesOff = true;
        Tags[character].Add("OtherWitch");
        // ToArray gives Traits its own array, so later changes to it do not touch the asset's
        // trait collection.
        Traits[character] = info.Witch.Traits.ToArray();
        // She is placed where her schedule puts her, where she stands on the days she visits.
        var firstDest = _atlas.DestinationsBySceneAndName[info.Witch.Schedule.Slots[0].Scene][info.Witch.Schedule.Slots[0].Location];
        character.Location = new UnityLocation { Scene = firstDest.Scene, LastKnownLocation = new SerializableVector3(firstDest.Position), First = firstDest };
        return character;



    }

    /// <summary>
    /// Shared final step for boat crew. It places the character at the boat house bed destination
    /// and tags them with the formatted boat type. It adds them to AllCharacters and Characters
    /// only if they are missing, because a starting-character captain is already in both.
    /// PirateBills is added to without a check. The character is housed in BoatHouse and marked
    /// LivesOff.
    /// </summary>
    private void SetBasicBoatInfo(SocialSimulator.Data.Character c, BoatInfo info)
    {
        var firstDest = _atlas.DestinationsBySceneAndName[BoatHouse.BedScene][BoatHouse.BedLocation];
        Tags[c].Add(Names.FormatName(info.Type.ToString()));
        c.Location = new UnityLocation { Scene = firstDest.Scene, LastKnownLocation = new SerializableVector3(firstDest.Position), First = firstDest };
        if (!CurrentSimulation.AllCharacters.Contains(c))
        {
            CurrentSimulation.AllCharacters.Add(c);
        }
        if (!CurrentSimulation.Characters.Contains(c))
        {
            CurrentSimulation.Characters.Add(c);
        }
        CurrentSimulation.PirateBills.Add(c);
        CharacterToHouses[c] = BoatHouse;
        c.LivesOff = true;
    }

    /// <summary>
    /// Turns a starting-character asset into a live character. Every character is added to
    /// AllCharacters. Schedule, profession, house and the Characters and SimpleScheduleBills lists
    /// apply only when the asset is not Dead. Dead characters still get their age, stats, stock and
    /// animals. Order matters: profession and tags come first, then age, because skills are built
    /// from both, and the personal stock is built before any starting animals are added.
    /// </summary>
    private SocialSimulator.Data.Character CreateFromStartingCharacter(StartingCharacter startingCharacter)
    {
        var characterData = startingCharacter;

        SocialSimulator.Data.Character character = new SocialSimulator.Data.Character(
            characterData.FirstName,
            characterData.LastName,
            characterData.Gender,
            new BlankArtificialIntellegence())
        {
            FirstNameToken = characterData.FirstNameToken,
            LastNameToken = characterData.LastNameToken
        };
        character.UpdateFullName();

        CurrentSimulation.AllCharacters.Add(character);
        character.AddCondition(new CurrentCondition { BaseCondition = Condition.NoNeeds });
        // ToList makes a new list, so tags added to this character later do not change the asset's
        // tag collection.
        Tags[character] = characterData.Tags.ToList();


        long buildStatsFor;
        if (!characterData.Dead)
        {
            CurrentSimulation.Characters.Add(character);
            CurrentSimulation.SimpleScheduleBills.Add(character);

            Schedules[character] = characterData.Schedule;

            if (characterData.Profession != null)
            {
                Professions[character] = characterData.Profession;
                Tags[character].Add(characterData.Profession.name);

                // Each profession with an expedition gets one ExpeditionData entry, seeded with
                // (-1, -1) by the first character who holds it.
                if (characterData.Profession.HasExpedition && !ExpeditionData.ContainsKey(characterData.Profession))
                {
                    ExpeditionData[characterData.Profession] = new Tuple<int, int>(-1, -1);
                }

                // ProfessionData is per profession, not per character. Only the first character of
                // a profession creates the entry and its shared daily stock, and its item
                // dictionaries compare keys with ItemComparer.Singleton. Later holders only add
                // their own ranking record.
                if (!ProfessionData.ContainsKey(characterData.Profession))
                {
                    ProfessionData[characterData.Profession] = new ProfessionData
                    {
                        Inventory = new Dictionary<StaticItem, int>(ItemComparer.Singleton),
                        CharacterData = new Dictionary<SocialSimulator.Data.Character, ProfessionCharacterData>(),
                        SoldItems = new Dictionary<StaticItem, int>(ItemComparer.Singleton),
                    };

                    CreateDailyInventory(characterData.Profession);
                }
                ProfessionData[characterData.Profession].CharacterData[character] = new ProfessionCharacterData
                {
                    Ranking = characterData.ProfessionRanking
                };
            }

            if (characterData.House != null)
            {
                // Houses are matched by asset name. The first character that names a house creates
                // it, and later ones with the same house name share that House object.
                var house = Houses.FirstOrDefault(house => characterData.House.name == house.name);
                if (house == null)
                {
                    house = characterData.House.ToHouse();
                    Houses.Add(house);
                }
                CharacterToHouses[character] = house;
            }
        }

        DressUp(character, characterData);

        // Each age group interpolates from its own start age toward the next group's start by
        // AgeRatioToNext, and the cast truncates. Example: a CHILD with ratio 0.5 gets KidAge +
        // (AdultAge - KidAge) * 0.5, halfway between the two. ELDERLY and any unlisted value
        // interpolate toward DeathRangeMin.
        switch (characterData.AgeGroup)
        {
            case StartingCharacterAgeGroup.BABY:
                buildStatsFor = (long)(SocialSimulator.Data.Character.KidAge * characterData.AgeRatioToNext);
                character.SetStat("Age", buildStatsFor);
                Tags[character].Add("Baby");
                break;
            case StartingCharacterAgeGroup.CHILD:
                buildStatsFor = (long)(SocialSimulator.Data.Character.KidAge +
                    (SocialSimulator.Data.Character.AdultAge - SocialSimulator.Data.Character.KidAge) * characterData.AgeRatioToNext
                    );
                character.SetStat("Age",
                    buildStatsFor
                );
                Tags[character].Add("Child");
                break;
            case StartingCharacterAgeGroup.ADULT:
                buildStatsFor = (long)(SocialSimulator.Data.Character.AdultAge +
                    (SocialSimulator.Data.Character.OldAge - SocialSimulator.Data.Character.AdultAge) *
                    characterData.AgeRatioToNext
                    );
                character.SetStat("Age",
                    buildStatsFor
                );
                Tags[character].Add("Adult");
                break;

            case StartingCharacterAgeGroup.ELDERLY:
            default:
                buildStatsFor = (long)(SocialSimulator.Data.Character.OldAge +
                    (SocialSimulator.Data.Character.DeathRangeMin - SocialSimulator.Data.Character.OldAge) *
                    characterData.AgeRatioToNext
                    );
                character.SetStat("Age",
                    buildStatsFor
                );
                Tags[character].Add("Elderly");
                break;
        }

        // Runs once for each whole 86400 units of age, and integer division drops the remainder.
        // Example: an age of 864000 gives 10 passes, so each SkillGain adds 10 times its Exp. Only
        // characters given a profession above, which means living ones, gain skills.
        for (var ii = 0; ii < buildStatsFor / 86400L; ii++)
        {
            if (Professions.ContainsKey(character) && Professions[character].SkillGains != null)
            {
                foreach (var skillGain in (Professions[character].SkillGains))
                {
                    character.AddSkill(skillGain.Skill, skillGain.Exp);
                }
            }
        }

        // Birth time is worked back from the current time, so a larger Age gives an earlier Born
        // value.
        character.SetStat("Born", CurrentSimulation.CurrentTime.CurrentTime - character.GetStat("Age"));

        character.SetStat("IdleType", characterData.IdleType);
        character.SetStat("WalkType", characterData.WalkType);
        character.SetStat("TalkType", characterData.TalkType);

        // The walk override always starts at -1. A face-state override is stored only when the
        // asset's value is not -1, so characters without one have no OverrideFaceState stat.
        character.SetStat("WalkTypeOverride", -1);
        if (characterData.OverrideFaceState != -1)
        {
            character.SetStat("OverrideFaceState", characterData.OverrideFaceState);
        }

        // Personal stock is built after tags, profession and age are set, because it reads all of
        // them, and before the starting animals, as its reset takes the owner's animals out of
        // Characters.
        CreateDailyInventory(character);

        // Each starting animal becomes its own character, owned by this one, with the surname
        // "Bill". Its gender is male when r.Next(2) is 0 and female otherwise. These animals are
        // added after the stock reset above, which removes owned animals from Characters, so they
        // stay in the list.
        if (characterData.StartingAnimals != null && characterData.StartingAnimals.Length > 0)
        {
            for (var i = 0; i < characterData.StartingAnimals.Length; i++)
            {
                var animalPrefab = AnimalTypeToInfo[characterData.StartingAnimals[i].AnimalType];
                var animalCharacter = new SocialSimulator.Data.Character(
                    GetLocalizedAnimalString(animalPrefab.Name),
                    "Bill",
                    r.Next(2) == 0 ? SocialSimulator.Data.Gender.MALE : SocialSimulator.Data.Gender.FEMALE,
                    new BlankArtificialIntellegence()
                );
                animalCharacter.FirstNameToken = animalPrefab.Name;
                animalCharacter.FirstNameTable = StringTableId.ANIMAL_STRINGS;
                animalCharacter.Type = characterData.StartingAnimals[i].AnimalType;

                animalCharacter.AddCondition(new CurrentCondition { BaseCondition = Condition.NoNeeds });

                animalCharacter.Owner = character;

                // Stats from the asset go in first. Age is set afterwards and replaces any Age key
                // given here, while a Variation given here is kept.
                for (var j = 0; j < characterData.StartingAnimals[i].StartingStats.Length; j++)
                {
                    animalCharacter.SetStat(characterData.StartingAnimals[i].StartingStats[j].Key, characterData.StartingAnimals[i].StartingStats[j].Value);
                }

                animalCharacter.SetStat("Age", AnimalTypeToInfo[characterData.StartingAnimals[i].AnimalType].AdultAge * FarmTime.TICKS_IN_DAY);

                if (!animalCharacter.HasStat("Variation"))
                {
                    animalCharacter.SetStat("Variation", r.Next(animalPrefab.Variations.Length));
                }

                // DeathAge is OldAge plus an r.Next draw over the span from OldAge to OldestAge.
                animalCharacter.SetStat("DeathAge", animalPrefab.OldAge + r.Next(animalPrefab.OldestAge - animalPrefab.OldAge));
                
                CurrentSimulation.AllCharacters.Add(animalCharacter);
                CurrentSimulation.Characters.Add(animalCharacter);
            }
        }

        character.Allowances = characterData.Allowances;

        if (characterData.Pregnant)
        {
            // The Pregnant stat and the Pregnant condition are both set; the stat starts at 3.
            character.SetStat("Pregnant", 3);
            character.AddCondition(Condition.Pregnant);
        }
        return character;
    }



    /// <summary>
    /// Only a character with both a schedule and a profession can count. The method is true when
    /// the current or next slot is a FUNERAL slot. Because &amp;&amp; binds tighter than ||, the
    /// test reads as "current is a funeral, or next is a funeral". It is also true when a run of
    /// consecutive slots in the graveyard scene, walked forward or backward, reaches a funeral.
    /// </summary>
    internal bool IsFuneralAdjacent(SocialSimulator.Data.Character c)
    {
        if (Schedules.ContainsKey(c) && Professions.ContainsKey(c))
        {

            var schedule = Schedules[c];

            var curTime = CurrentSimulation.CurrentTime.CurrentTime;

            ScheduleSlot next = null;
            ScheduleSlot prev = GetCurrentSlot(c, curTime);
            var nextSlot = GetNextSlot(c, curTime);
            if (nextSlot != null && nextSlot.Item2 != null)
            {
                next = nextSlot.Item2;
            }

            if (prev != null && prev.Type == ScheduleSlotType.FUNERAL || next != null && next.Type == ScheduleSlotType.FUNERAL)
            {
                return true;
            }

            // Walks forward while the slot is in the graveyard, asking for the slot after each
            // Finish. Example: a graveyard slot ending at T, then a FUNERAL slot starting after T,
            // returns true. The walk stops when a slot lies outside the graveyard or none is
            // found.
            while (next != null && next.Slot != null && next.Slot.Scene == "Section_05_Graveyard")
            {
                nextSlot = GetNextSlot(c, next.Finish + 1);
                next = null;
                if (nextSlot != null && nextSlot.Item2 != null)
                {
                    if (nextSlot.Item2.Type == ScheduleSlotType.FUNERAL)
                    {
                        return true;
                    }
                    next = nextSlot.Item2;
                }
            }
            // Walks backward from the current slot while it is in the graveyard, each time asking
            // for the slot that covers one tick before its Start.
            while (prev != null && prev.Slot != null && prev.Slot.Scene == "Section_05_Graveyard")
            {
                prev = GetCurrentSlot(c, prev.Start - 1);
                if (prev != null && prev.Type == ScheduleSlotType.FUNERAL)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same as IsFuneralAdjacent, but for WEDDING slots, with the town hall scene as the run that
    /// may be crossed forward or backward.
    /// </summary>
    internal bool IsWeddingAdjacent(SocialSimulator.Data.Character c)
    {
        if (Schedules.ContainsKey(c) && Professions.ContainsKey(c))
        {

            var schedule = Schedules[c];

            var curTime = CurrentSimulation.CurrentTime.CurrentTime;

            ScheduleSlot next = null;
            ScheduleSlot prev = GetCurrentSlot(c, curTime);
            var nextSlot = GetNextSlot(c, curTime);
            if (nextSlot != null && nextSlot.Item2 != null)
            {
                next = nextSlot.Item2;
            }

            if (prev != null && prev.Type == ScheduleSlotType.WEDDING || next != null && next.Type == ScheduleSlotType.WEDDING)
            {
                return true;
            }

            while (next != null && next.Slot != null && next.Slot.Scene == "Section_01_TownHall")
            {
                nextSlot = GetNextSlot(c, next.Finish + 1);
                next = null;
                if (nextSlot != null && nextSlot.Item2 != null)
                {
                    if (nextSlot.Item2.Type == ScheduleSlotType.WEDDING)
                    {
                        return true;
                    }
                    next = nextSlot.Item2;
                }
            }
            while (prev != null && prev.Slot != null && prev.Slot.Scene == "Section_01_TownHall")
            {
                prev = GetCurrentSlot(c, prev.Start - 1);
                if (prev != null && prev.Type == ScheduleSlotType.WEDDING)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Needs all of the following: not in demo mode, the pair check against the player, room in the
    /// player's house, and a relation score strictly above MinProposal. A character with no
    /// RelationsScore entry can never date.
    /// </summary>
    internal bool CanDate(SocialSimulator.Data.Character character)
    {
        return !FarmSceneManager.Singleton.DemoMode && CanPropose(character, PlayerCharacter) &&
            CanAddToPlayerHouse() &&
            RelationsScore.ContainsKey(character) && RelationsScore[character] > ConfigData.SocialParameters.MinProposal;
    }
    /// <summary>
    /// Adds two conditions to CanDate. Today's Dates entry must name this character, and the time
    /// of day must fall inside that date's window, from its Time to Time + 3600 inclusive. Example:
    /// Time 64800 allows 64800 to 68400.
    /// </summary>
    internal bool CanPropose(SocialSimulator.Data.Character character)
    {
        return !FarmSceneManager.Singleton.DemoMode && CanPropose(character, PlayerCharacter) &&
            CanAddToPlayerHouse() &&
            RelationsScore.ContainsKey(character) && RelationsScore[character] > ConfigData.SocialParameters.MinProposal
            && Dates.ContainsKey(CurrentSimulation.CurrentTime.GetTotalDay()) && Dates[CurrentSimulation.CurrentTime.GetTotalDay()].Item1 == character
            && CurrentSimulation.CurrentTime.GetTimeOfDay() >= ConfigData.DatesInfo.All[Dates[CurrentSimulation.CurrentTime.GetTotalDay()].Item2].Time
            && CurrentSimulation.CurrentTime.GetTimeOfDay() <= ConfigData.DatesInfo.All[Dates[CurrentSimulation.CurrentTime.GetTotalDay()].Item2].Time + 3600L;
    }
    /// <summary>
    /// The child must be a kid, outside demo mode, and either fit in the player's house or already
    /// live there. A kid with no Family entry is never adoptable. Adoption is blocked by any Parent
    /// entry for someone who does not live off, has a Family entry, and is not the player's Spouse.
    /// A parent married to the player, living off, or without Family data does not block.
    /// </summary>
    internal bool CanAdopt(SocialSimulator.Data.Character character)
    {
        if (character.IsKid() && !FarmSceneManager.Singleton.DemoMode && (CanAddToPlayerHouse() || (CharacterToHouses.ContainsKey(character) && CharacterToHouses[character] == PlayerHouse)))
        {
            if (Family.ContainsKey(character))
            {
                return !Family[character].Any(kvp => kvp.Item2 == "Parent" && !kvp.Item1.LivesOff
                    && Family.ContainsKey(kvp.Item1) && !Family[kvp.Item1].Any(kvp2 => kvp2.Item1 == PlayerCharacter && kvp2.Item2 == "Spouse"));
            }
        }
        return false;
    }

    /// <summary>
    /// Skips the relation score and date-window checks that CanDate and CanPropose require.
    /// </summary>
    internal bool CanDebugPropose(SocialSimulator.Data.Character character)
    {
        return !FarmSceneManager.Singleton.DemoMode && CanPropose(character, PlayerCharacter) &&
            CanAddToPlayerHouse();
    }
    /// <summary>
    /// The general pairing rule. Both characters must have houses and the houses must differ. Only
    /// the first character must be HUMAN. Neither may hold the Witch profession or carry the
    /// "Rickett" tag. Both must be adult, not living off and not married, with no wedding today or
    /// later involving either. Neither may list the other in Family in either direction. Kinship
    /// via AreRelated also blocks, unless one of them is the player. The player bypass applies only
    /// to AreRelated, not to the direct Family check.
    /// </summary>
    internal bool CanPropose(SocialSimulator.Data.Character character, SocialSimulator.Data.Character character2)
    {
        if (CharacterToHouses.ContainsKey(character) && CharacterToHouses.ContainsKey(character2) &&
            CharacterToHouses[character] != CharacterToHouses[character2] && character.Type == SocialSimulator.Data.AnimalType.HUMAN)
        {
            if (!Professions.ContainsKey(character) || Professions[character].name != "Witch")
            {
                if (!Professions.ContainsKey(character2) || Professions[character2].name != "Witch")
                {
                    if (!Tags.ContainsKey(character) || !Tags[character].Contains("Rickett"))
                    {
                        if (!Tags.ContainsKey(character2) || !Tags[character2].Contains("Rickett"))
                        {
                            if (character.IsAdult() && character2.IsAdult() && !character.LivesOff && !character2.LivesOff && !Married(character) && !Married(character2)
                                && !Weddings.Any(kvp => kvp.Key >= CurrentSimulation.CurrentTime.GetTotalDay() && (kvp.Value.Item1 == character || kvp.Value.Item1 == character2 || kvp.Value.Item2 == character || kvp.Value.Item2 == character2)))
                            {
                                if (!Family.ContainsKey(character2) || !Family[character2].Any(kvp => kvp.Item1 == character))
                                {
                                    if (!Family.ContainsKey(character) || !Family[character].Any(kvp => kvp.Item1 == character2))
                                    {
                                        return !AreRelated(character, character2) || character == PlayerCharacter || character2 == PlayerCharacter;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Two breadth-first walks limited to GenerationsBack steps, each following only Family links
    /// labelled Parent or Sibling. The first walk, from c0, records in seen how many steps were
    /// left at each character. It returns early if it reaches c1. The second walk, from c1,
    /// succeeds on reaching c0 or anything the first walk saw. Example with GenerationsBack 2:
    /// cousins share grandparent G. The first walk reaches G through c0's parent, and the second
    /// walk reaches G through c1's parent, so the result is true.
    /// </summary>
    internal bool AreRelated(SocialSimulator.Data.Character c0, SocialSimulator.Data.Character c1)
    {
        Dictionary<SocialSimulator.Data.Character, int> seen = new Dictionary<SocialSimulator.Data.Character, int>();
        Dictionary<SocialSimulator.Data.Character, int> seen2 = new Dictionary<SocialSimulator.Data.Character, int>();

        List<Tuple<SocialSimulator.Data.Character, int>> toSeek = new List<Tuple<SocialSimulator.Data.Character, int>> { new Tuple<SocialSimulator.Data.Character, int>(c0, GenerationsBack) };

        while (toSeek.Count > 0)
        {
            var t = toSeek[0];
            toSeek.RemoveAt(0);

            seen[t.Item1] = t.Item2;
            // A character reached with no steps left is recorded but not expanded, which bounds
            // the walk to GenerationsBack links.
            if (t.Item2 == 0 || !Family.ContainsKey(t.Item1))
            {
                continue;
            }

            foreach (var kvp in Family[t.Item1])
            {
                if (kvp.Item2 == "Parent" || kvp.Item2 == "Sibling")
                {
                    // A character already seen is queued again only when reached with more steps
                    // left, so a shorter path can still explore further.
                    if (!seen.ContainsKey(kvp.Item1) || seen[kvp.Item1] < t.Item2 - 1)
                    {
                        if (kvp.Item1 == c1)
                        {
                            return true;
                        }
                        toSeek.Add(new Tuple<SocialSimulator.Data.Character, int>(kvp.Item1, t.Item2 - 1));
                    }
                }
            }
        }

        // The list is empty after the first loop, so it is reused as the queue for the walk from
        // c1.
        toSeek.Add(new Tuple<SocialSimulator.Data.Character, int>(c1, GenerationsBack));

        while (toSeek.Count > 0)
        {
            var t = toSeek[0];
            toSeek.RemoveAt(0);

            seen2[t.Item1] = t.Item2;
            if (t.Item2 == 0 || !Family.ContainsKey(t.Item1))
            {
                continue;
            }

            foreach (var kvp in Family[t.Item1])
            {
                if (kvp.Item2 == "Parent" || kvp.Item2 == "Sibling")
                {
                    if (!seen2.ContainsKey(kvp.Item1) || seen2[kvp.Item1] < t.Item2 - 1)
                    {
                        if (seen.ContainsKey(kvp.Item1))
                        {
                            return true;
                        }
                        if (kvp.Item1 == c0)
                        {
                            return true;
                        }
                        toSeek.Add(new Tuple<SocialSimulator.Data.Character, int>(kvp.Item1, t.Item2 - 1));
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only counts a spouse who is still in Characters, has a Tags entry, and is not tagged
    /// "Ghost". A spouse without a Tags entry leaves the character counted as unmarried.
    /// </summary>
    internal bool Married(SocialSimulator.Data.Character character)
    {
        return Family.ContainsKey(character) &&
            Family[character].FirstOrDefault(kvp => kvp.Item2 == "Spouse" && 
            CurrentSimulation.Characters.Contains(kvp.Item1) && Tags.ContainsKey(kvp.Item1) && !Tags[kvp.Item1].Contains("Ghost")) != null;
    }

    /// <summary>
    /// Only an APPRENTICE can take an apprentice. Current holders of the profession plus pending
    /// next-day choices for it must stay below MaxPeople. Example: MaxPeople 3 with 2 holders and 1
    /// pending gives 3, which is not below 3, so the result is false. The player's house must also
    /// have a kid who is a Student or Farmhand and has no pending choice.
    /// </summary>
    internal bool CanApprentice(SocialSimulator.Data.Character character)
    {
        if (Professions.ContainsKey(character))
        {
            if (ProfessionData[Professions[character]].CharacterData[character].Ranking == ProfessionRanking.APPRENTICE)
            {
                int count = ProfessionData[Professions[character]].CharacterData.Count;
                foreach(var profList in NextDayProfessionChoices)
                {
                    if (profList.Value.Contains(Professions[character]))
                    {
                        count++;
                    }
                }
                if (count < Professions[character].MaxPeople &&
                    CharacterToHouses.Any(kvp => kvp.Value == PlayerHouse && kvp.Key.IsKid() && (Professions[kvp.Key].name == "Student" || Professions[kvp.Key].name == "Farmhand")
                        && !NextDayProfessionChoices.ContainsKey(kvp.Key)))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Matches on given name only, among living-list characters tagged "Starting" and not tagged
    /// "Ghost". It returns the first hit, or null if none match.
    /// </summary>
    internal SocialSimulator.Data.Character FindCharacter(StartingCharacter character)
    {
        SocialSimulator.Data.Character newCharacter = null;
        for (var i = 0; i < CurrentSimulation.Characters.Count; i++)
        {
            if (CurrentSimulation.Characters[i].GivenName == character.FirstName && Tags.ContainsKey(CurrentSimulation.Characters[i])
                && Tags[CurrentSimulation.Characters[i]].Contains("Starting") && !Tags[CurrentSimulation.Characters[i]].Contains("Ghost"))
            {
                return CurrentSimulation.Characters[i];
            }
        }
        return newCharacter;
    }

    /// <summary>
    /// Rebuilds one character's personal stock. It clears the regular and reseller inventories and
    /// drops their owned animals from Characters, while AllCharacters keeps them. Mermaids get only
    /// the mermaid inventory, plus item 21092 when LemonData.SpokenDead is set, the name token is
    /// "Mermaid1" and that id is not in Collected. Farm Helpers keep an empty stock. Other
    /// characters who do not live off get the child or adult base stock. Every tag matching a
    /// hobby's Tag then adds that hobby's inventory, and this also applies to characters who live
    /// off.
    /// </summary>
    private void CreateDailyInventory(SocialSimulator.Data.Character character)
    {
        character.Inventory.Clear();
        character.ResellerInventory.Clear();

        var remove = new List<SocialSimulator.Data.Character>();

        // Owned animals are gathered first and removed afterwards, so Characters is not changed
        // while it is being enumerated.
        foreach (var child in CurrentSimulation.Characters)
        {
            if (child.Owner == character)
            {
                remove.Add(child);
            }
        }

        foreach (var child in remove)
        {
            CurrentSimulation.Characters.Remove(child);
        }

        if (character.Type == SocialSimulator.Data.AnimalType.MERMAID)
        {
            CreateDailyInventory(ConfigData.SocialParameters.MermaidInventory, character.Inventory, false, true);
            if (LemonData.SpokenDead && character.FirstNameToken == "Mermaid1" && !Collected.Contains(21092))
            {                
                character.Inventory[new StaticItem(BaseItem.AllItemsById[21092], null)] = 1;
            }
            return;
        }

        if (Professions.ContainsKey(character) && Professions[character].ProfessionName == "Farm Helper")
        {
            return;
        }

        if(!character.LivesOff)
        {
            if (character.IsKid())
            {
                CreateDailyInventory(ConfigData.SocialParameters.ChildInventory, character.Inventory);
            }
            else
            {
                CreateDailyInventory(ConfigData.SocialParameters.AdultInventory, character.Inventory);
            }
        }

        

        if (Tags.ContainsKey(character))
        {
            foreach (var tag in Instance.Tags[character])
            {
                foreach (var info in Instance.ConfigData.HobbyInfos.All)
                {
                    if (info.Tag == tag)
                    {
                        CreateDailyInventory(info.Inventory, character.Inventory, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills the stock from a profession inventory and turns animal items into animal characters
    /// owned by c. An item id found in a prefab's ItemIds creates an adult animal, and one found in
    /// ChildItemIds creates a newborn with Age 0. One animal is created per matching inventory
    /// entry, whatever that entry's count. The matched items are then removed from the stock.
    /// </summary>
    private void CreateDailyInventoryWithAnimals(ProfessionInventory professionInventoryData, SocialSimulator.Data.Character c, bool allowBlueprints = false)
    {
        CreateDailyInventory(professionInventoryData, c.Inventory, false, allowBlueprints);    
        c.ResellerInventory.Clear();

        var tradeIn = new List<StaticItem>();

        //process the inventory, removing animals and replacing with actual animals

        foreach (var kvp in c.Inventory)
        {
            foreach (var animalPrefab in ConfigData.AnimalPrefabs.Items)
            {
                foreach (var itemId in animalPrefab.ItemIds)
                {
                    if (itemId == kvp.Key.BaseItem.Id)
                    {
                        var animalCharacter = new SocialSimulator.Data.Character(
                            GetLocalizedAnimalString(animalPrefab.Name),
                            "Bill",
                            r.Next(2) == 0 ? SocialSimulator.Data.Gender.MALE : SocialSimulator.Data.Gender.FEMALE,
                            new BlankArtificialIntellegence()
                        );

                        animalCharacter.FirstNameToken = animalPrefab.Name;
                        animalCharacter.FirstNameTable = StringTableId.ANIMAL_STRINGS;
                        animalCharacter.Type = animalPrefab.Type;

                        animalCharacter.AddCondition(new CurrentCondition { BaseCondition = Condition.NoNeeds });

                        animalCharacter.Owner = c;

                        animalCharacter.SetStat("Age", animalPrefab.AdultAge * FarmTime.TICKS_IN_DAY);

                        // With SetVariant, the item's position in ItemIds picks the variation.
                        // Example: ItemIds [a, b, c] and item b give Variation 1.
                        var idIndex = animalPrefab.ItemIds.ToList().IndexOf(itemId);
                        if (animalPrefab.SetVariant && idIndex != -1)
                        {
                            animalCharacter.SetStat("Variation", idIndex);
                        }
                        else
                        {
                            if (!animalCharacter.HasStat("Variation"))
                            {
                                animalCharacter.SetStat("Variation", r.Next(animalPrefab.Variations.Length));
                            }
                        }


                        animalCharacter.SetStat("DeathAge", animalPrefab.OldAge + r.Next(animalPrefab.OldestAge - animalPrefab.OldAge));


                        CurrentSimulation.AllCharacters.Add(animalCharacter);
                        CurrentSimulation.Characters.Add(animalCharacter);

                        tradeIn.Add(kvp.Key);
                    }
                }
                foreach (var itemId in animalPrefab.ChildItemIds)
                {

                    if (itemId == kvp.Key.BaseItem.Id)
                    {
                        if (c != null)
                        {
                            var animalCharacter = new SocialSimulator.Data.Character(
                                GetLocalizedAnimalString(animalPrefab.Name),
                                "Bill",
                                r.Next(2) == 0 ? SocialSimulator.Data.Gender.MALE : SocialSimulator.Data.Gender.FEMALE,
                                new BlankArtificialIntellegence()
                            );

                            animalCharacter.FirstNameToken = animalPrefab.Name;
                            animalCharacter.FirstNameTable = StringTableId.ANIMAL_STRINGS;
                            animalCharacter.Type = animalPrefab.Type;

                            animalCharacter.AddCondition(new CurrentCondition { BaseCondition = Condition.NoNeeds });

                            animalCharacter.Owner = c;

                            animalCharacter.SetStat("Age", 0);
                            if (!animalCharacter.HasStat("Variation"))
                            {
                                animalCharacter.SetStat("Variation", r.Next(animalPrefab.Variations.Length));
                            }
                            animalCharacter.SetStat("DeathAge", animalPrefab.OldAge + r.Next(animalPrefab.OldestAge - animalPrefab.OldAge));


                            CurrentSimulation.AllCharacters.Add(animalCharacter);
                            CurrentSimulation.Characters.Add(animalCharacter);
                        }
                        tradeIn.Add(kvp.Key);
                    }
                }
            }
        }

        // Matched items are removed only after the loop, so the inventory is not changed while it
        // is being enumerated.
        foreach (var t in tradeIn)
        {
            c.Inventory.Remove(t);
        }

    }
}
