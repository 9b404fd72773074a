/*
 * Ages characters and hands the game over to a successor when the player dies. AgeToAdult replaces
 * a child's look with randomly drawn adult cosmetics and re-rolls personality, hobby and traits.
 * AgeToElderly greys the hair and swaps the head sprite. DeathChoose schedules the dead player's
 * funeral and turns them into a ghost. It then moves relations, owned entities, inventory and
 * control to the chosen character, and may run AgeToAdult on that character and re-house its
 * family. The methods share GameData's dictionaries (Tags, Traits, RelationsScore,
 * CharacterToHouses) and its random source r.
 */
using System.Collections.Generic;
using UnityEngine;
using SocialSimulator.Data;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ScriptableObjects;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Builds an adult look from the inventory's items, defaulting to
    /// ConfigData.PlayerAdultClothing, then re-rolls personality, hobby and traits and swaps the
    /// age tags. The alwaysHat flag forces a hat slot instead of rolling for one.
    /// </summary>
    private void AgeToAdult(Character character, StartingInventory inventory = null, bool alwaysHat = false)
    {
        if (inventory == null)
        {
            inventory = ConfigData.PlayerAdultClothing;
        }

        // Collects the items that map to an ink in ItemToInk; they supply the ink colours for any
        // slot whose tuple has ink set.
        List<BaseItem> playerInkHoldingItems = new List<BaseItem>();

        foreach (var item in this.ConfigData.PlayerAdultClothing.Items)
        {
            BaseItem playerStartingItem = BaseItem.AllItemsById[item.Item];

            if (ItemToInk.ContainsKey(playerStartingItem))
            {
                playerInkHoldingItems.Add(playerStartingItem);
            }
        }

        // First pass: hair and head are always drawn from PlayerAdultClothing, whatever inventory
        // is passed. Both tuples have ink false, so this pass never assigns an ink.
        var types = new[] { (slot: CosmeticSlots.HAIR, ink: false), (slot: CosmeticSlots.HEAD, ink: false) };

        foreach (var t in types)
        {
            var options = new List<BaseItem>();

            foreach (var item in this.ConfigData.PlayerAdultClothing.Items)
            {
                BaseItem playerStartingItem = BaseItem.AllItemsById[item.Item];

                // An item qualifies only if it carries the slot's cosmetic tag and the gender tag;
                // NB characters are matched against "Male" here because only FEMALE picks
                // "Female".
                if (playerStartingItem.Tags.Contains(BaseItem.CosmeticNames[t.slot]))
                {
                    if (playerStartingItem.Tags.Contains((character.Gender == Gender.FEMALE) ? "Female" : "Male"))
                    {
                        options.Add(playerStartingItem);
                    }
                }
            }

            // With no matching item, the slot keeps whatever cosmetic it already had.
            if (options.Count > 0)
            {
                BaseItem cosmeticItem = options[r.Next(options.Count)];
                character.Cosmetics[t.slot] = cosmeticItem;

                if (t.ink)
                {
                    character.CosmeticInks.Remove(t.slot);

                    List<BaseItem> inkPossibilities = new List<BaseItem>();
                    foreach (var playerInkHoldingItem in playerInkHoldingItems)
                    {
                        // An ink item with Ink value X counts once for every key of the cosmetic
                        // that starts with "InkX", so an item matching several keys is more likely
                        // to be picked.
                        string inkColorPlayerInkHolding = playerInkHoldingItem.Values["Ink"];

                        foreach (var value in cosmeticItem.Values.Keys)
                        {
                            if (value.StartsWith("Ink" + inkColorPlayerInkHolding))
                            {
                                inkPossibilities.Add(playerInkHoldingItem);
                            }
                        }
                    }

                    if (inkPossibilities.Count > 0)
                    {
                        character.CosmeticInks[t.slot] = ItemToInk[inkPossibilities[r.Next(inkPossibilities.Count)]];
                    }
                }
            }
        }

        // Second pass: clothes (the only inked slot) and shoes, plus optional slots appended
        // below, all drawn from the inventory argument.
        types = new[] { (slot: CosmeticSlots.CLOTHES, ink: true), (slot: CosmeticSlots.SHOES, ink: false) };

        if (alwaysHat)
        {
            types = types.Append((slot: CosmeticSlots.HAT, ink: false)).ToArray();
        }
        else
        {
            // Without alwaysHat any existing hat is removed first, so the character keeps a hat
            // only if the AdultHatChance roll succeeds and a hat item is found.
            character.Cosmetics.Remove(CosmeticSlots.HAT);

            if (r.NextDouble() < this.ConfigData.SocialParameters.AdultHatChance)
            {
                types = types.Append((slot: CosmeticSlots.HAT, ink: false)).ToArray();
            }
        }

        // Glasses are only rolled for characters that have none, so existing glasses survive
        // ageing.
        if (!character.Cosmetics.ContainsKey(CosmeticSlots.GLASSES) && r.NextDouble() < this.ConfigData.SocialParameters.AdultGlassesChance)
        {
            types = types.Append((slot: CosmeticSlots.GLASSES, ink: false)).ToArray();
        }

        if (character.Gender == Gender.MALE && r.NextDouble() < this.ConfigData.SocialParameters.BeardChance)
        {
            types = types.Append((slot: CosmeticSlots.BEARD, ink: false)).ToArray();

            // The beard copies the hair ink chosen earlier; BEARD's tuple has ink false, so the
            // second pass won't overwrite it.
            if (character.CosmeticInks.ContainsKey(CosmeticSlots.HAIR))
            {
                character.CosmeticInks[CosmeticSlots.BEARD] = character.CosmeticInks[CosmeticSlots.HAIR];
            }
        }

        // Drops the AGE cosmetic before the new slots are filled.
        character.Cosmetics.Remove(CosmeticSlots.AGE);

        foreach (var t in types)
        {
            var options = new List<BaseItem>();

            foreach (var item in inventory.Items)
            {
                BaseItem cosmeticItem = BaseItem.AllItemsById[item.Item];

                if (cosmeticItem.Tags.Contains(BaseItem.CosmeticNames[t.slot]))
                {
                    if (cosmeticItem.Tags.Contains((character.Gender == Gender.FEMALE) ? "Female" : "Male"))
                    {
                        options.Add(cosmeticItem);
                    }
                }
            }

            if (options.Count > 0)
            {
                BaseItem cosmeticItem = options[r.Next(options.Count)];
                character.Cosmetics[t.slot] = cosmeticItem;

                if (t.ink)
                {
                    character.CosmeticInks.Remove(t.slot);

                    List<BaseItem> inkPossibilities = new List<BaseItem>();
                    foreach (var playerInkHoldingItem in playerInkHoldingItems)
                    {
                        string inkColorPlayerInkHolding = playerInkHoldingItem.Values["Ink"];

                        foreach (var value in cosmeticItem.Values.Keys)
                        {
                            if (value.StartsWith("Ink" + inkColorPlayerInkHolding))
                            {
                                inkPossibilities.Add(playerInkHoldingItem);
                            }
                        }
                    }

                    if (inkPossibilities.Count > 0)
                    {
                        character.CosmeticInks[t.slot] = ItemToInk[inkPossibilities[r.Next(inkPossibilities.Count)]];
                    }
                }
            }
        }

        // probMaybe holds three weights, one per MainPersonalityTrait entry. Characters with no
        // RelationsScore entry use the neutral weights.
        var probMaybe = ConfigData.SocialParameters.ChanceAdultPersonalityNeutral;

        if (RelationsScore.ContainsKey(character))
        {
            var score = RelationsScore[character];
            // Score bands: up to ScoreRival is rival, up to ScoreDislike is dislike, below
            // ScoreFriend is neutral, below ScoreAlly is friend, and anything higher is ally. The
            // first two bounds are inclusive and the last two exclusive.
            if (score <= ConfigData.SocialParameters.ScoreRival)
            {
                probMaybe = ConfigData.SocialParameters.ChanceAdultPersonalityRival;
            }
            else if (score <= ConfigData.SocialParameters.ScoreDislike)
            {
                probMaybe = ConfigData.SocialParameters.ChanceAdultPersonalityDislike;
            }
            else if (score < ConfigData.SocialParameters.ScoreFriend)
            {
                probMaybe = ConfigData.SocialParameters.ChanceAdultPersonalityNeutral;
            }
            else if (score < ConfigData.SocialParameters.ScoreAlly)
            {
                probMaybe = ConfigData.SocialParameters.ChanceAdultPersonalityFriend;
            }
            else
            {
                probMaybe = ConfigData.SocialParameters.ChanceAdultPersonalityAlly;
            }
        }

        if (Tags[character].Contains("Friendly"))
        {
            // Copies the array before scaling, so the multipliers don't change the shared weights
            // in ConfigData.
            probMaybe = probMaybe.ToArray();
            probMaybe[0] *= ConfigData.SocialParameters.FriendlyToFriendlyMultiplier;
            probMaybe[1] *= ConfigData.SocialParameters.FriendlyToPoliteMultiplier;
            probMaybe[2] *= ConfigData.SocialParameters.FriendlyToFrustratedMultiplier;
        }

        // Weighted pick. For weights 1, 2, 1 the total is 4; a roll of 0.6 gives 2.4, which is not
        // below 1 but is below 3, so trait 1 is chosen.
        var probTotal = (probMaybe[0] + probMaybe[1] + probMaybe[2]) * r.NextDouble();

        if (probTotal < probMaybe[0])
        {
            // All three main traits are removed before one is added, so the character ends up with
            // exactly one of them.
            Tags[character].Remove(MainPersonalityTrait[0]);
            Tags[character].Remove(MainPersonalityTrait[1]);
            Tags[character].Remove(MainPersonalityTrait[2]);
            Tags[character].Add(MainPersonalityTrait[0]);
        }
        else if (probTotal < probMaybe[0] + probMaybe[1])
        {
            Tags[character].Remove(MainPersonalityTrait[0]);
            Tags[character].Remove(MainPersonalityTrait[1]);
            Tags[character].Remove(MainPersonalityTrait[2]);
            Tags[character].Add(MainPersonalityTrait[1]);
        }
        else
        {
            Tags[character].Remove(MainPersonalityTrait[0]);
            Tags[character].Remove(MainPersonalityTrait[1]);
            Tags[character].Remove(MainPersonalityTrait[2]);
            Tags[character].Add(MainPersonalityTrait[2]);
        }

        // A hobby is only added when the character has none of the configured hobby tags, so
        // existing hobbies are kept.
        var noHobby = true;
        foreach (var hobby in this.ConfigData.HobbyInfos.All)
        {
            if (Tags[character].Contains(hobby.Tag))
            {
                noHobby = false;
                break;
            }
        }
        if (noHobby)
        {
            string tag = this.ConfigData.HobbyInfos.All[r.Next(this.ConfigData.HobbyInfos.All.Length)].Tag;
            Tags[character].Add(tag);
        }

        // Counts the traits the character already holds, and removes each held trait and its
        // opposite from the pool so they can't be drawn.
        int traitStartCount = 0;

        List<String> trait_options = TRAITS.ToList();
        foreach (var trait in TRAITS)
        {
            if (Traits.ContainsKey(character) && Traits[character].Contains(trait))
            {
                trait_options.Remove(trait);
                if (OPPOSITE_TRAITS.ContainsKey(trait))
                {
                    trait_options.Remove(OPPOSITE_TRAITS[trait]);
                }

                traitStartCount++;
            }
        }

        var new_traits = Traits.ContainsKey(character) ? Traits[character].ToList() : new List<string>();

        // Draws until the character holds three traits or the pool runs out. Each draw also
        // removes its opposite. For example, one existing trait leaves two draws.
        for (int i = traitStartCount; i < 3 && trait_options.Count > 0; i++)
        {
            var trait = trait_options[r.Next(trait_options.Count)];
            new_traits.Add(trait);
            trait_options.Remove(trait);

            if (OPPOSITE_TRAITS.ContainsKey(trait))
            {
                trait_options.Remove(OPPOSITE_TRAITS[trait]);
            }
        }

        Traits[character] = new_traits.ToArray();
        if (KnownTraits != null && KnownTraits.ContainsKey(character))
        {
            var new_known_traits = KnownTraits[character].ToList();
            // Pads the known-trait flags with false for each trait just added, so the new traits
            // start unknown and the two arrays stay the same length.
            new_known_traits.AddRange(new bool[new_traits.Count - new_known_traits.Count]);
            KnownTraits[character] = new_known_traits.ToArray();
        }

        Tags[character].Remove("Baby");
        Tags[character].Remove("Child");
        Tags[character].Add("Adult");
        // Stats of -1 for idle, walk and talk types replace the child values.
        character.SetStat("IdleType", -1);
        character.SetStat("WalkType", -1);
        character.SetStat("TalkType", -1);

        // The NB roll comes after the cosmetic and tag picks, so those were chosen using the
        // previous gender.
        if (r.NextDouble() < ConfigData.SocialParameters.NBChance)
        {
            character.Gender = Gender.NB;
        }
    }

    /// <summary>
    /// Turns an adult elderly: hair and beard inks become grey, the AGE cosmetic is dropped, the
    /// head item is swapped and the Elderly tag and animation stats are set. The Adult tag is left
    /// in place.
    /// </summary>
    private void AgeToElderly(Character character)
    {
        List<BaseItem> playerInkHoldingItems = new List<BaseItem>();

        foreach (var item in this.ConfigData.PlayerElderClothing.Items)
        {
            BaseItem playerStartingItem = BaseItem.AllItemsById[item.Item];

            if (ItemToInk.ContainsKey(playerStartingItem))
            {
                playerInkHoldingItems.Add(playerStartingItem);
            }
        }

        character.CosmeticInks[CosmeticSlots.HAIR] = InkType.GREY;
        character.CosmeticInks[CosmeticSlots.BEARD] = InkType.GREY;

        character.Cosmetics.Remove(CosmeticSlots.AGE);

        // Requires a HEAD cosmetic. Head item 12001 becomes 12004 and any other head becomes
        // 12003.
        character.Cosmetics[CosmeticSlots.HEAD] = (character.Cosmetics[CosmeticSlots.HEAD].Id == 12001) ? BaseItem.AllItemsById[12004] : BaseItem.AllItemsById[12003];

        Tags[character].Add("Elderly");

        character.SetStat("IdleType", 4);
        character.SetStat("WalkType", 4);
        character.SetStat("TalkType", 4);
    }

    /// <summary>
    /// Makes character the new player after the current player dies. The old player gets a funeral
    /// and ghost state, and relations, owned characters and entities, inventory and control pass to
    /// the successor. A coroutine then sleeps to the next morning and loads the farmhouse.
    /// </summary>
    internal void DeathChoose(Character character)
    {
        this.FishingData = new FishingData();
        CloseDeathDialog();

        if (!CurrentSimulation.MeetCharacters.Contains(PlayerCharacter))
        {
            CurrentSimulation.MeetCharacters.Add(PlayerCharacter);
        }
        // Whole days from the current time plus one, so the funeral search starts the next day. It
        // then skips days that already have a funeral or wedding, or where IsHoliday returns text
        // for time % 84.
        long time = (CurrentSimulation.CurrentTime.CurrentTime / (24 * 60 * 60)) + 1;
        while (Funerals.ContainsKey(time) || Weddings.ContainsKey(time) || !string.IsNullOrEmpty(IsHoliday(time % 84)))
        {
            time++;
        }
        Funerals[time] = PlayerCharacter;
        this.Mail.Add(new Mail() { MailType = MailType.FUNERAL, Title = "LETTERS_FUNERAL_TITLE", Sender = PlayerCharacter, Date = CurrentSimulation.CurrentTime.CurrentTime });

        // Game Over things
        PlayerCharacter.SetStat("Player", 1);
        // Records the time of death and moves the dead player out of their house and into the
        // simulated characters, where the ghost and limbo tags mark them.
        PlayerCharacter.SetStat("Died", CurrentSimulation.CurrentTime.CurrentTime);
        CharacterToHouses.Remove(PlayerCharacter);
        CurrentSimulation.Characters.Add(PlayerCharacter);

        CurrentSimulation.LimboBills.Add(PlayerCharacter);
        PlayerCharacter.LivesOff = true;
        Tags[PlayerCharacter].Add("Ghost");
        Tags[PlayerCharacter].Add("Limbo");
        Tags[PlayerCharacter].Add("GhostVillager");
        if (_previousLevels != null)
        {
            _previousLevels.Clear();
        }

        // Saves the dead player's view of every relation into AllRelationsScore. It also mirrors
        // each score back, but only for characters that already have an AllRelationsScore entry.
        AllRelationsScore[PlayerCharacter] = new Dictionary<Character, int>();
        foreach (var kvp in RelationsScore)
        {
            AllRelationsScore[PlayerCharacter][kvp.Key] = kvp.Value;

            if (AllRelationsScore.ContainsKey(kvp.Key))
            {
                AllRelationsScore[kvp.Key][PlayerCharacter] = kvp.Value;
            }
        }

        // Iterates a copy of the keys so the values can be reset to zero while looping.
        foreach (var key in RelationsScore.Keys.ToList())
        {
            RelationsScore[key] = 0;
        }

        // Rebuilds the player's relations from everyone's stored score toward the successor; those
        // characters are also marked as met.
        foreach (var kvp in AllRelationsScore)
        {
            if (kvp.Value.ContainsKey(character))
            {
                RelationsScore[kvp.Key] = kvp.Value[character];

                if (!CurrentSimulation.MeetCharacters.Contains(kvp.Key))
                {
                    CurrentSimulation.MeetCharacters.Add(kvp.Key);
                }
            }
        }

        var toRemove = new List<Character>();

        // Characters owned by the successor are removed and those owned by the old player pass to
        // the successor. Every character loses its CanDate stat.
        foreach (var ch in CurrentSimulation.Characters)
        {
            if (ch.Owner == character)
            {
                toRemove.Add(ch);
            }

            if (ch.Owner == PlayerCharacter)
            {
                ch.Owner = character;
            }
            ch.RemoveStat("CanDate");
        }

        foreach (var toRemoveCharacter in toRemove)
        {
            CurrentSimulation.Characters.Remove(toRemoveCharacter);
        }

        // Cancels active quests that end the game on failure, and any quest whose giver is the
        // successor, whatever its status.
        foreach (var q in Quests)
        {
            if (q.Status == QuestStatus.ACTIVE && q.GameOverOnFailure)
            {
                q.Status = QuestStatus.CANCELLED;
            }
            else if (q.QuestGiver == character)
            {
                q.Status = QuestStatus.CANCELLED;
            }
        }

        // FindCrib runs before AgeToAdult, while the successor still counts as a baby.
        if (character.IsBaby())
        {
            FindCrib(true);
        }

        if (character.IsBaby() || character.IsKid())
        {
            AgeToAdult(character);
            character.SetStat("Age", Character.AdultAge);
        }

        CurrentSimulation.UpdateEntities(r, 0, true);

        var entityState = new Dictionary<EntityState, EntityState>();

        // Only the first entity of each state is checked. If the old player owns it, SetOwner
        // moves it to the successor, and the resulting state is recorded and shared with the rest
        // of the list.
        foreach (var ess in CurrentSimulation.EntitiesByEntityState)
        {
            var ent = ess.Value[0];
            if (ent != null && ent.EntityState.Owner == PlayerCharacter)
            {
                ent.SetOwner(character);
                entityState[ess.Key] = ent.EntityState;

                for (int i = 1; i < CurrentSimulation.EntitiesByEntityState[ess.Key].Count; i++)
                {
                    CurrentSimulation.EntitiesByEntityState[ess.Key][i].EntityState = ent.EntityState;
                }
            }
        }

        // Re-keys EntitiesByEntityState by the new states. If a re-keyed list lands on a key
        // already present, the lists are concatenated; for example, state A remapped to B merges
        // A's entities into B's list.
        if (entityState.Count > 0)
        {
            var newEntityStates = new Dictionary<EntityState, List<Entity>>();
            foreach (KeyValuePair<EntityState, List<Entity>> entry in CurrentSimulation.EntitiesByEntityState)
            {
                if (entityState.ContainsKey(entry.Key))
                {
                    if (newEntityStates.ContainsKey(entityState[entry.Key]))
                    {
                        newEntityStates[entityState[entry.Key]] = newEntityStates[entityState[entry.Key]].Concat(entry.Value).ToList();
                    }
                    else
                    {
                        newEntityStates[entityState[entry.Key]] = entry.Value;
                    }
                }
                else if (newEntityStates.ContainsKey(entry.Key))
                {
                    newEntityStates[entry.Key] = newEntityStates[entry.Key].Concat(entry.Value).ToList();
                }
                else
                {
                    newEntityStates[entry.Key] = entry.Value;
                }
            }
            CurrentSimulation.EntitiesByEntityState = newEntityStates;
        }

        // Move inventory to new
        character.Inventory.Clear();

        EquipLure(null);

        foreach (var item in PlayerCharacter.Inventory)
        {
            character.Inventory[item.Key] = item.Value;
        }
        character.WorkedInventory.Clear();
        foreach (var item in PlayerCharacter.WorkedInventory)
        {
            character.WorkedInventory.Add(item);
        }

        UpdateDiseaseMode(DiseasesMode);

        GetPlayerWalkingScript().Character = character;
        GetPlayerWalkingScript().SpriteReferences.Character = character;
        // From here on PlayerCharacter refers to the successor, which the rest of the method
        // relies on.
        PlayerCharacter = character;

        // The successor leaves its profession and loses its entry in ProfessionData.
        if (Professions.ContainsKey(character))
        {
            Profession pro = Professions[character];
            this.ProfessionData[pro].CharacterData.Remove(character);
            Professions.Remove(character);
        }

        // Loops because List.Remove only removes the first occurrence.
        while (CurrentSimulation.SimpleScheduleBills.Contains(character))
        {
            CurrentSimulation.SimpleScheduleBills.Remove(character);
        }
        character.Mind = new BlankArtificialIntellegence();

        // Time elapsed since the day's 6*60*60 mark, kept non-negative by the added day. At
        // 10*60*60 it is 4*60*60; at 2*60*60 it is (2-6+24)*60*60 = 20*60*60. The result is
        // subtracted from FarmTime.TICKS_IN_DAY.
        var timeTillSleep = FarmTime.TICKS_IN_DAY - ((Instance.CurrentSimulation.CurrentTime.CurrentTime - (6 * 60 * 60) + 24 * 60 * 60) % (24 * 60 * 60));

        StartCoroutine(Sleep(timeTillSleep, 0, () =>
        {
            LoadScene("Section_02_Interior_Farmhouse", null, null, null, "");
            if (PlayerCharacter.HasCondition(Condition.NoNeeds))
            {
                PlayerCharacter.RemoveCondition(Condition.NoNeeds, false);
            }
            PlayerCharacter.CancelTask();
        }));

        // Skill perks start empty for the new player.
        SkillPerks = new List<int>();

        // Only runs when the successor lived outside PlayerHouse; it then moves the successor's
        // family in and re-houses the current residents.
        if (CharacterToHouses[PlayerCharacter] != PlayerHouse)
        {
            Dictionary<House, List<Character>> otherHouseHolds = new Dictionary<House, List<Character>>();

            foreach (var kvp in CharacterToHouses)
            {
                // Only living-on human adults can be grouped; witches and characters tagged
                // Rickett are skipped and keep their houses.
                if(kvp.Key.LivesOff || kvp.Key.Type != AnimalType.HUMAN || !kvp.Key.IsAdult())
                {
                    continue;
                }

                if(Professions.ContainsKey(kvp.Key) && Professions[kvp.Key].name == "Witch")
                {
                    continue;
                }
                if (Tags.ContainsKey(kvp.Key) && Tags[kvp.Key].Contains("Rickett"))
                {
                    continue;
                }

                if (!otherHouseHolds.ContainsKey(kvp.Value))
                {
                    otherHouseHolds[kvp.Value] = new List<Character>();
                }

                otherHouseHolds[kvp.Value].Add(kvp.Key);
            }

            List<Character> characterHole = null;

            {
                // Requires the successor's house to contain at least one eligible adult in
                // otherHouseHolds.
                var kvp = new KeyValuePair<House, List<Character>>(CharacterToHouses[PlayerCharacter], otherHouseHolds[CharacterToHouses[PlayerCharacter]]);

                var otherHousHolds2 = new List<List<Character>>();
                {
                    var charactersLeft = kvp.Value.ToList();

                    // Splits the residents into families by following Family links from a seed,
                    // with the family list growing as it is walked. A spouse always joins; a
                    // "Child" relative joins only if it is a kid or baby; a "Parent" relative
                    // joins only if the current member is a kid or baby.
                    while (charactersLeft.Count > 0)
                    {
                        var family = new List<Character> { charactersLeft[0] };
                        charactersLeft.RemoveAt(0);

                        for (int familyIndex = 0; familyIndex < family.Count; familyIndex++)
                        {

                            if (Family.ContainsKey(family[familyIndex]))
                            {
                                var fam = Family[family[familyIndex]];

                                for (int iitem = 0; iitem < charactersLeft.Count; iitem++)
                                {
                                    for (int jitem = 0; jitem < fam.Count; jitem++)
                                    {
                                        if (fam[jitem].Item1 == charactersLeft[iitem])
                                        {
                                            if (fam[jitem].Item2 == "Spouse")
                                            {
                                                family.Add(charactersLeft[iitem]);
                                                charactersLeft.RemoveAt(iitem);
                                                // Steps back after RemoveAt so the next candidate
                                                // isn't skipped; the break moves on to that
                                                // candidate.
                                                iitem--;
                                                break;
                                            }
                                            else if (fam[jitem].Item2 == "Child")
                                            {
                                                if (!fam[jitem].Item1.IsKid() && !fam[jitem].Item1.IsBaby())
                                                {
                                                    continue;
                                                }

                                                family.Add(charactersLeft[iitem]);
                                                charactersLeft.RemoveAt(iitem);
                                                iitem--;
                                                break;
                                            }
                                            else if (fam[jitem].Item2 == "Parent")
                                            {
                                                if (!family[familyIndex].IsKid() && !family[familyIndex].IsBaby())
                                                {
                                                    continue;
                                                }

                                                family.Add(charactersLeft[iitem]);
                                                charactersLeft.RemoveAt(iitem);
                                                iitem--;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The family holding the successor is the group that moves with them.
                        if (family.Contains(PlayerCharacter))
                        {
                            characterHole = family;
                        }

                        otherHousHolds2.Add(family);
                    }
                }

                var otherHousHolds4 = new List<List<Character>>();
                {

                    // Splits PlayerHouse's current residents into families by the same rules.
                    var charactersLeft = (otherHouseHolds.ContainsKey(PlayerHouse) ? otherHouseHolds[PlayerHouse] : new List<Character>()).ToList();

                    while (charactersLeft.Count > 0)
                    {
                        var family = new List<Character> { charactersLeft[0] };
                        charactersLeft.RemoveAt(0);

                        for (int familyIndex = 0; familyIndex < family.Count; familyIndex++)
                        {

                            if (Family.ContainsKey(family[familyIndex]))
                            {
                                var fam = Family[family[familyIndex]];

                                for (int iitem = 0; iitem < charactersLeft.Count; iitem++)
                                {
                                    for (int jitem = 0; jitem < fam.Count; jitem++)
                                    {
                                        if (fam[jitem].Item1 == charactersLeft[iitem])
                                        {
                                            if (fam[jitem].Item2 == "Spouse")
                                            {
                                                family.Add(charactersLeft[iitem]);
                                                charactersLeft.RemoveAt(iitem);
                                                iitem--;
                                                break;
                                            }
                                            else if (fam[jitem].Item2 == "Child")
                                            {
                                                if (!fam[jitem].Item1.IsKid() && !fam[jitem].Item1.IsBaby())
                                                {
                                                    continue;
                                                }

                                                family.Add(charactersLeft[iitem]);
                                                charactersLeft.RemoveAt(iitem);
                                                iitem--;
                                                break;
                                            }
                                            else if (fam[jitem].Item2 == "Parent")
                                            {
                                                if (!family[familyIndex].IsKid() && !family[familyIndex].IsBaby())
                                                {
                                                    continue;
                                                }

                                                family.Add(charactersLeft[iitem]);
                                                charactersLeft.RemoveAt(iitem);
                                                iitem--;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        otherHousHolds4.Add(family);
                    }
                }


                // counted tracks how many people are in PlayerHouse, starting with the successor's
                // family, or the successor alone.
                var counted = 0;
                if(characterHole != null)
                {
                    foreach (var character1 in characterHole)
                    {
                        CharacterToHouses[character1] = PlayerHouse;
                        counted++;
                    }
                }
                else
                {
                    CharacterToHouses[PlayerCharacter] = PlayerHouse;
                    counted++;
                }

                foreach (var hh in otherHousHolds4)
                {
                    // Keeps PlayerHouse at four people at most. With the successor and a spouse
                    // (2) and resident families of 2 then 1: 2+2=4 stays, making 4; 1+4=5 goes to
                    // a new house built from a random tavern room.
                    if (hh.Count + counted > 4)
                    {
                        var house = ConfigData.TavernRooms[r.Next(ConfigData.TavernRooms.Length)].ToHouse();
                        Houses.Add(house);

                        foreach (var ch in hh)
                        {
                            CharacterToHouses[ch] = house;
                        }
                    }
                    else
                    {
                        foreach (var ch in hh)
                        {
                            CharacterToHouses[ch] = PlayerHouse;
                            counted++;
                        }
                    }
                }
            }
        }
    }
}
