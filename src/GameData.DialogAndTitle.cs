/*
 * Builds one line of dialog for a character speaking to the player. It first gathers context tags
 * about the speaker, the player, the time, the place and the weather. It then keeps each entry of
 * the given localization StringTable whose TagsMetadata rules match those tags and whose
 * ValuesMetadata placeholders can be filled. One survivor is drawn at random, with weights that
 * favour entries chosen less often; the draw history lives in DialogsChosen, keyed by table name,
 * so repeated calls spread choices across a table. Choosing an entry also records in KnownHobbies
 * and KnownTraits the hobbies and traits its tags revealed, and a first talk sets FirstTalk and
 * some story flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using SocialSimulator.Data;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Metadata;
using UnityEngine.AddressableAssets;
using Newtonsoft.Json;
using System.Text;
using FMODUnity;
using Newtonsoft.Json.Linq;
using System.Globalization;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Returns a (title, text) pair for one entry of dialogs. The tags argument adds extra context
    /// tags and gift feeds the gift placeholders. Each tag in exclusive that is present in the
    /// context may only be used by entries that name it. keepStringIds returns the keys
    /// "{Key}_TITLE" and Key instead of localized strings. The result is two empty strings when no
    /// entry qualifies, and ("Error", message) when formatting throws FormatException.
    /// </summary>
    internal Tuple<string, string> GenerateDialogAndTitle(Character character, StringTable dialogs, List<string> tags = null, BaseItem gift = null, List<string> exclusive = null, bool keepStringIds = false)
    {
        // ToList makes a new list, so the context tags added below never change the speaker's
        // stored Tags entry.
        List<string> finalTags = Tags.ContainsKey(character) ? Tags[character].ToList() : new List<string>();
        if(tags != null)
        {
            finalTags.AddRange(tags);
        }
        // The holiday name itself becomes a tag, so an entry can name a holiday directly; a null
        // or empty result adds nothing.
        string holiday = IsHoliday();
        if(IsHolidayTrickOrTreat(character))
        {
            finalTags.Add("TrickOrTreat");
        }
        if (!string.IsNullOrEmpty(holiday))
        {
            finalTags.Add(holiday);
        }
        // FirstTalk is set before any entry is filtered, so "First" appears only on the first call
        // for this character, even if no entry then qualifies.
        if (!FirstTalk.ContainsKey(character) || !FirstTalk[character])
        {
            FirstTalk[character] = true;
            finalTags.Add("First");
            // Story hook for speakers tagged Lemon. The first such first talk sets SpokenAlive. A
            // later one, with SpokenAlive already set, sets SpokenDead and spawns an entity at the
            // Section_01 "HelmetSpawn" destination whose state holds a CollectItem value and the
            // player.
            if (Tags.ContainsKey(character) && Tags[character].Contains("Lemon"))
            {
                if (!LemonData.SpokenAlive)
                {
                    LemonData.SpokenAlive = true;
                }
                else if (LemonData.SpokenAlive)
                {
                    LemonData.SpokenDead = true;
                    CurrentSimulation.AddEntity(new Entity(BaseEntity.BaseEntityById[8010], 0, null)
                    {
                        Destination = _atlas.DestinationsBySceneAndName["Section_01"]["HelmetSpawn"],
                        EntityState = new EntityState(
                            BaseEntity.BaseEntityById[8010],
                            new Dictionary<string, long> { { "CollectItem", 20048 } },
                            null,
                            Instance.PlayerCharacter),
                        NeedsLocation = true
                    });
                }
            }
            if (Tags.ContainsKey(character) && Tags[character].Contains("Napoleon"))
            {
                NapoleonData.MeetOnce = true;
            }
            if (Tags.ContainsKey(character) && Tags[character].Contains("Rickett"))
            {
                // Stores the absolute simulation tick of this first talk, not a time of day.
                RickettsData.TimeSpoken = CurrentSimulation.CurrentTime.CurrentTime;
            }
        }
        // Tags is indexed directly here, so it must hold an entry for PlayerCharacter; a missing
        // key throws KeyNotFoundException. The later Immigrant check relies on the same.
        if(Tags[PlayerCharacter].Contains("AttendedWitchCoven"))
        {
            finalTags.Add("AttendedWitchCoven");
        }
        // "Wedding" needs three things: the current scene is the town hall, the time of day is in
        // the half-open range from WeddingStartTime up to WeddingEndTime, and Weddings holds
        // today's day index (absolute ticks divided by ticks per day).
        if(_atlas.CurrentScene == "Section_01_TownHall" && ConfigData.SocialParameters.WeddingStartTime <= CurrentSimulation.CurrentTime.GetTimeOfDay() && 
            CurrentSimulation.CurrentTime.GetTimeOfDay() < ConfigData.SocialParameters.WeddingEndTime &&
            Weddings.ContainsKey(CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY))
        {
            finalTags.Add("Wedding");
        }
        if(Family.ContainsKey(character))
        {
            // Only links whose first item is the player count. The first matching link ends the
            // loop, so at most one of "Partner" or "Kid" is added, and a link of kind "Parent" to
            // the player yields "Kid".
            foreach(var spouseRelationship in Family[character])
            {
                if(spouseRelationship.Item1 == PlayerCharacter)
                {
                    if(spouseRelationship.Item2 == "Spouse")
                    {
                        finalTags.Add("Partner");
                        break;
                    } 
                    else if(spouseRelationship.Item2 == "Parent")
                    {
                        finalTags.Add("Kid");
                        break;
                    }
                }
            }
        }
        if (RelationsScore.ContainsKey(character))
        {
            int score = RelationsScore[character];
            // The thresholds are tested from lowest to highest, so they must be configured in
            // ascending order. For example, with ScoreRival -50, ScoreDislike -10 and ScoreFriend
            // 30, a score of 0 fails the first two tests and yields "Neutral".
            if (score <= ConfigData.SocialParameters.ScoreRival)
            {
                finalTags.Add("Enemy");
            }
            else if (score <= ConfigData.SocialParameters.ScoreDislike)
            {
                finalTags.Add("Dislike");
            }
            else if (score <= ConfigData.SocialParameters.ScoreFriend)
            {
                finalTags.Add("Neutral");
            }
            else if (score <= ConfigData.SocialParameters.ScoreAlly)
            {
                finalTags.Add("Like");
            }
            else
            {
                finalTags.Add("Friend");
            }
        }
        else
        {
            // A character with no stored score is treated as neutral.
            finalTags.Add("Neutral");
        }
        // Exactly one gender tag is added, picked by GenderedString from the speaker's gender.
        finalTags.Add(GenderedString(character.Gender, "Female", "Male", "NB"));

        // Only a positive Insulted count adds the tag; zero or a missing key adds nothing.
        if(Insulted.ContainsKey(character) && Insulted[character] > 0)
        {
            finalTags.Add("Insulted");
        }
        // occupations is a deferred LINQ query. Each Count() or First() re-runs the intersection
        // against finalTags as it stands at that moment, so the later OCCUPATION check also sees
        // tags added after this point.
        var occupations = finalTags.Intersect(OccupationStrings);
        // "Occupation" needs exactly one occupation among the tags gathered so far; two or more,
        // or none, add neither it nor "Material".
        if (occupations.Count() == 1)
        {
            finalTags.Add("Occupation");
            var occupation = occupations.First();
            if (OccupationNeeds.ContainsKey(occupation))
            {
                finalTags.Add("Material");
            }
        }
        // "Quest" means the speaker has given a quest that is still ACTIVE.
        if(Quests.FirstOrDefault(q => q.QuestGiver == character && q.Status == QuestStatus.ACTIVE) is Quest inProgressQuest && inProgressQuest != null)
        {
            finalTags.Add("Quest");
        }
        FarmTime time = CurrentSimulation.CurrentTime;
        // Hour within the current day: ticks since midnight divided by ticks per hour.
        var dayTime = time.CurrentTime % FarmTime.TICKS_IN_DAY / FarmTime.TICKS_IN_HOUR;
        // Hours 5 to 11 are morning, 12 to 15 afternoon and 16 to 19 evening. Anything else,
        // including 20 to 4, falls through to night.
        if (dayTime >= 5 && dayTime <= 11)
        {
            finalTags.Add("Morning");
        }
        else if(dayTime >= 12 && dayTime < 16)
        {
            finalTags.Add("Afternoon");
        }
        else if (dayTime >= 16 && dayTime < 20)
        {
            finalTags.Add("Evening");
        }
        else
        {
            finalTags.Add("Night");
        }

        // Scene-level tags configured in SceneInfos are added only when the current scene has an
        // entry.
        if(SceneInfos.ContainsKey(_currentScene))
        {
            finalTags.AddRange(SceneInfos[_currentScene].Tags);
        }
        
        // Weather, month name and weekday name become tags. The month index is the tick position
        // within the year divided by ticks per month.
        finalTags.Add(Weather.WeatherNames[CurrentSimulation.Weather]);
        finalTags.Add(SeasonYearDisplay.Months[time.CurrentTime % FarmTime.TICKS_IN_YEAR / FarmTime.TICKS_IN_MONTH]);
        finalTags.Add(FarmTime._dayOfWeek[time.GetDay()]);
        // A hat only counts when the HAT slot holds a non-null item.
        if(PlayerCharacter.Cosmetics.TryGetValue(CosmeticSlots.HAT, out BaseItem cosmetic) && cosmetic != null)
        {
            finalTags.Add("Player Wearing Hat");
        }

        if (Traits.ContainsKey(character))
        {
            // The speaker's traits become plain tags, so entry rules can test them by name.
            finalTags.AddRange(Traits[character]);
        }
        // "Pregnant" describes the speaker and "Expecting" describes the player.
        if (character.HasStat("Pregnant"))
        {
            finalTags.Add("Pregnant");
        }
        if(PlayerCharacter.HasStat("Pregnant"))
        {
            finalTags.Add("Expecting");
        }
        if (!Tags[PlayerCharacter].Contains("Immigrant"))
        {
            finalTags.Add("PlayerImmigrant");
        }
        // Only the speaker's first disease record is used. It adds "Sick" and the disease's name.
        foreach (var state in Diseases)
        {
            if (state.Character == character)
            {
                finalTags.Add("Sick");
                finalTags.Add(state.Disease.Name);
                break;
            }
        }
        if(_currentScene == "Section_04_WitchCoven")
        {
            finalTags.Add("DuringCoven");
        }
        // "NapoleonPresent" is added when any character in the simulation carries the tag, the
        // speaker included.
        foreach(var other in CurrentSimulation.Characters)
        {
            if(Tags.ContainsKey(other) && Tags[other].Contains("Napoleon"))
            {
                finalTags.Add("NapoleonPresent");
                break;
            }
        }

        // These five lists run in parallel: index i in each belongs to the same accepted entry.
        List<SharedTableData.SharedTableEntry> entries = new();
        List<Character> targets = new();
        List<Character> targets2 = new();
        List<float> timeStart = new();
        List<float> timeEnd = new();
        // Witches may also target characters that live elsewhere when those characters are tagged
        // OtherWitch.
        bool isWitch = Tags.ContainsKey(character) && (Tags[character].Contains("OtherWitch") || Tags[character].Contains("Witch"));
        bool isRickett = Tags.ContainsKey(character) && Tags[character].Contains("Rickett");
        // Candidate targets are humans other than the player. When the speaker is tagged Rickett
        // this list is empty, so only the player can be a target, and only when an entry asks for
        // it. The speaker stays in the list but is later excluded unless a rule asks for Self.
        List<Character> validList = CurrentSimulation.Characters.Where(c => c.Type == AnimalType.HUMAN && c != PlayerCharacter && !isRickett && (!c.LivesOff || isWitch && Tags.ContainsKey(c) && Tags[c].Contains("OtherWitch"))).ToList();

        // Each table entry is checked on its own; target, target2 and the Time values are reset
        // for every entry.
        for (var i = 0; i < dialogs.SharedData.Entries.Count; ++i)
        {
            Character target = null;
            Character target2 = null;
            float timeZeroHour = 0;
            float timeOneHour = 0;
            var entry = dialogs.SharedData.Entries[i];
            var varTags = entry.Metadata.GetMetadata<TagsMetadata>();
            bool isValid = true;
            
            // One flag per exclusive tag. A flag is set when the tag is absent from the context or
            // when this entry names it.
            bool[] exclusiveInList = new bool[exclusive == null ? 0 : exclusive.Count];
            // A fresh copy per entry, so adding the player for one entry does not leak into the
            // next.
            List<Character> finalValidList = validList.ToList();
            bool requiresPlayer = false;
            //If they are target 1 or 2, they should be in the final valid list, so that they can be set as target. 
            for (var p = 0; p < varTags.Tags.Length; p++)
            {
                // This first pass only looks for a "Player" part in any Target or Target2 rule.
                // Negation marks are stripped, so even a negated Player part adds the player as a
                // candidate.
                var tagsList = varTags.Tags[p].Split('|', StringSplitOptions.None);
                foreach (var tags2 in tagsList)
                {
                    var str = tags2.Trim();
                    str = str.StartsWith("!") ? str.Substring(1) : str;
                    if (str.StartsWith("Target:") || str.StartsWith("Target2:"))
                    {
                        string targetTag = str.StartsWith("Target2:") ? "Target2:" : "Target:";
                        var tagSplit = str.Substring(targetTag.Length).Split("&", StringSplitOptions.None);
                        foreach (var split in tagSplit)
                        {
                            var trimmed = split.Trim();
                            // Each '&' part must be non-empty after trimming, since its first
                            // character is read.
                            var substr = trimmed[0] == '!' ? trimmed.Substring(1) : trimmed.Substring(0);
                            if (substr == "Player")
                            {
                                requiresPlayer = true;
                            }
                        }
                    }
                }
            }
            if(requiresPlayer)
            {
                finalValidList.Add(PlayerCharacter);
            }
            // Every tag string of the entry must be met (AND). Within one string, the
            // '|'-separated alternatives need only one to hold (OR). A "!" alternative holds when
            // its condition is false.
            for (var p = 0; p < varTags.Tags.Length; p++)
            {
                //Search for variation with all tags in list
                bool actualDialog = false;
                var tagsList = varTags.Tags[p].Split('|', StringSplitOptions.None);
                foreach (var tags2 in tagsList)
                {
                    var str = tags2.Trim();
                    //If the string starts with '!' then the string should not be present
                    var any = str.StartsWith("!");
                    str = any ? str.Substring(1) : str;
                    // Marks each exclusive tag as handled when it is absent from the context or
                    // when this alternative names it; a negated alternative counts as naming it
                    // too.
                    for (var j = 0; j < exclusiveInList.Length; ++j)
                    {
                        if (!finalTags.Contains(exclusive[j]) || str == exclusive[j])
                        {
                            exclusiveInList[j] = true;
                        }
                    }

                    bool condition = false;
                    if (str.StartsWith("Target:") || str.StartsWith("Target2:"))
                    {
                        bool isTarget2 = str.StartsWith("Target2:");
                        string targetTag = isTarget2 ? "Target2:" : "Target:";

                        var tagSplit = str.Substring(targetTag.Length).Split("&", StringSplitOptions.None);
                        List<Character> targetMatch = new();
                        // Once an earlier rule has picked target or target2, later rules for the
                        // same slot only re-check that one character instead of the whole
                        // candidate list.
                        var targetBasis = isTarget2 ? target2 : target;
                        List<Character> checkList = targetBasis == null ? finalValidList : new List<Character> { targetBasis };
                        // Cleared only when a Self part matches, which lets the speaker count as
                        // its own target.
                        bool targetIsCharacter = true;
                        for (var c = 0; c < checkList.Count; ++c)
                        {
                            var c2 = checkList[c];
                            bool isTarget = true;
                            // Every '&' part must hold for the candidate. A "!" part must not
                            // hold, and the first failing part rejects the candidate.
                            for (var t = 0; t < tagSplit.Length; ++t)
                            {
                                var trimmed = tagSplit[t].Trim();
                                var substr = trimmed[0] == '!' ? trimmed.Substring(1) : trimmed.Substring(0);
                                bool notBut = trimmed[0] == '!';
                                bool hasTag = false;
                                // Parent, Partner and Child are read from the speaker's Family
                                // list: the candidate must appear there with the matching link
                                // kind.
                                if (substr == "Parent")
                                {
                                    if (Family.ContainsKey(character))
                                    {
                                        var family = Family[character];
                                        for (int f = 0; f < family.Count; ++f)
                                        {
                                            if (family[f].Item1 == c2 && family[f].Item2 == "Parent")
                                            {
                                                hasTag = true;
                                            }
                                        }
                                    }
                                }
                                else if (substr == "Partner")
                                {
                                    if (Family.ContainsKey(character))
                                    {
                                        var family = Family[character];
                                        for (int f = 0; f < family.Count; ++f)
                                        {
                                            if (family[f].Item1 == c2 && family[f].Item2 == "Spouse")
                                            {
                                                hasTag = true;
                                            }
                                        }
                                    }
                                }
                                else if (substr == "Child")
                                {
                                    if (Family.ContainsKey(character))
                                    {
                                        var family = Family[character];
                                        for (int f = 0; f < family.Count; ++f)
                                        {
                                            if (family[f].Item1 == c2 && family[f].Item2 == "Child")
                                            {
                                                hasTag = true;
                                            }
                                        }
                                    }
                                }
                                else if (substr == "Self")
                                {
                                    // Self matches only the speaker.
                                    if (c2 == character)
                                    {
                                        hasTag = true;
                                        targetIsCharacter = false;
                                    }
                                }
                                else if (substr == "Player")
                                {
                                    if(c2 == PlayerCharacter)
                                    {
                                        hasTag = true;
                                    }
                                }
                                else if (substr == "Diagnosed")
                                {
                                    // Diagnosed needs a disease record for the candidate whose
                                    // Known flag is set; Sick accepts any record.
                                    foreach (var state in Diseases)
                                    {
                                        if (state.Character == c2 && state.Known)
                                        {
                                            hasTag = true;
                                            break;
                                        }
                                    }
                                }
                                else if (Tags.ContainsKey(c2) && Tags[c2].Contains(substr))
                                {
                                    hasTag = true;
                                }
                                else if (substr == "Sick")
                                {
                                    foreach (var state in Diseases)
                                    {
                                        if (state.Character == c2)
                                        {
                                            hasTag = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Fallback for any other word: the candidate's Tags or Traits
                                    // must contain it.
                                    hasTag = (Tags.ContainsKey(c2) && Tags[c2].Contains(substr)) || (Traits.ContainsKey(c2) && Traits[c2].Contains(substr));
                                }
                                if (notBut)
                                {
                                    if (hasTag)
                                    {
                                        isTarget = false;
                                        break;
                                    }
                                }
                                else if (!hasTag)
                                {
                                    isTarget = false;
                                    break;
                                }
                            }
                            if (isTarget)
                            {
                                // The speaker is never added as a target unless a Self part
                                // matched.
                                if (!targetIsCharacter || c2 != character)
                                {
                                    targetMatch.Add(c2);
                                }
                            }
                        }
                        // When several candidates match, one is picked uniformly with r and
                        // becomes the target for the rest of this entry's rules and its
                        // placeholders.
                        if (targetMatch.Count > 0)
                        {
                            condition = true;
                            if (isTarget2)
                            {
                                target2 = targetMatch[r.Next(targetMatch.Count)];
                            }
                            else
                            {
                                target = targetMatch[r.Next(targetMatch.Count)];
                            }
                        }
                    }
                    else if (str.StartsWith("Time0:"))
                    {
                        // Time0 and Time1 hold when their number parses with invariant culture,
                        // for example "Time0:7.5". The parsed hours are passed on to the text
                        // formatting.
                        condition = float.TryParse(str.Substring("Time0:".Length), NumberStyles.Float, CultureInfo.InvariantCulture, out timeZeroHour);
                    }
                    else if (str.StartsWith("Time1:"))
                    {
                        condition = float.TryParse(str.Substring("Time1:".Length), NumberStyles.Float, CultureInfo.InvariantCulture, out timeOneHour);
                    }
                    else
                    {
                        // Any other word must be one of the context tags gathered above.
                        condition = finalTags.Contains(str);
                    }
                    if (any)
                    {
                        if (!condition)
                        {
                            actualDialog = true;
                        }
                    }
                    else if (condition)
                    {
                        actualDialog = true;
                    }
                }
                // If no alternative of this string held, the entry is rejected and its remaining
                // strings are skipped.
                if (!actualDialog)
                {
                    isValid = false;
                    break;
                }
            }

            if (isValid)
            {
                // Rejects an entry that ignores an active exclusive tag. For example, with
                // exclusive ["Wedding"] during a wedding, an entry whose rules never name
                // "Wedding" keeps its flag false and is dropped, while one naming "Wedding" or
                // "!Wedding" stays.
                for (var j = 0; j < exclusiveInList.Length; ++j)
                {
                    if (!exclusiveInList[j] && finalTags.Contains(exclusive[j]))
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            if (isValid)
            {
                // The speaker's stored Tags, not finalTags, are used by the MATERIAL check.
                var characterTags = Tags.ContainsKey(character) ? Tags[character] : new List<string>(); 
                bool valid = true;
                var valMetadata = entry.Metadata.GetMetadata<ValuesMetadata>();
                // Each placeholder listed in ValuesMetadata must be fillable with the current
                // speaker, targets and gift. The first one that cannot be filled stops this loop.
                for (var j = 0; j < valMetadata.Values.Length; ++j)
                {
                    DIALOG_TAGS tagEnum = valMetadata.Values[j];
                    switch (tagEnum)
                    {
                        case DIALOG_TAGS.DISEASE:
                            // DISEASE looks at the player's disease records, not the speaker's.
                            valid = false;
                            foreach (var state in Instance.Diseases)
                            {
                                if(state.Character == Instance.PlayerCharacter)
                                {
                                    valid = true;
                                    break;
                                }
                            }
                            break;
                        case DIALOG_TAGS.GIFT:
                        case DIALOG_TAGS.GIFT_INDEFINITE:
                        case DIALOG_TAGS.GIFT_ADJECTIVE:
                            // Gift placeholders need a gift that is not tagged Cosmetic.
                            valid = gift != null && !gift.Tags.Contains("Cosmetic");
                            break;
                        case DIALOG_TAGS.TARGET_FAVORITE_FOOD:
                            // Needs a target with at least one favorite tagged Food; the search
                            // stops at the first one found.
                            if(target != null && Favorites.ContainsKey(target))
                            {
                                var favorites = Favorites[target];
                                List<BaseItem> availableFoods = new();
                                for(var f = 0; f < favorites.Length; ++f)
                                {
                                    if(favorites[f].Tags.Contains("Food"))
                                    {
                                        availableFoods.Add(favorites[f]);
                                        break;
                                    }
                                }
                                if(availableFoods.Count == 0)
                                {
                                    valid = false;
                                }
                            }
                            else
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.TARGET_FAVORITE:
                            // Needs a target with at least one favorite not tagged Food.
                            if (target != null && Favorites.ContainsKey(target))
                            {
                                var favorites = Favorites[target];
                                List<BaseItem> availableFoods = new();
                                for (var f = 0; f < favorites.Length; ++f)
                                {
                                    if (!favorites[f].Tags.Contains("Food"))
                                    {
                                        availableFoods.Add(favorites[f]);
                                        break;
                                    }
                                }
                                if (availableFoods.Count == 0)
                                {
                                    valid = false;
                                }
                            }
                            else
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.TARGET_STORE:
                            // Needs a target whose profession has a non-empty store name.
                            if (target == null || !Professions.ContainsKey(target) || string.IsNullOrEmpty(Professions[target].StoreName))
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.CHILD:
                            {
                                // CHILD, PARENT and PARTNER need the speaker's Family list to hold
                                // at least one link of that kind.
                                var kids = new List<Character>();
                                if (Family.ContainsKey(character))
                                {
                                    var family = Family[character];
                                    for (var f = 0; f < family.Count; ++f)
                                    {
                                        if (family[f].Item2 == "Child")
                                        {
                                            kids.Add(family[f].Item1);
                                        }
                                    }
                                }
                                if (kids.Count == 0)
                                {
                                    valid = false;
                                }
                            }
                            break;
                        case DIALOG_TAGS.PARENT:
                        case DIALOG_TAGS.PARENT_FORMAL:
                        case DIALOG_TAGS.PARENT_INFORMAL:
                        case DIALOG_TAGS.PARENT_POSSESIVE:
                            {
                                var parents = new List<Character>();
                                if (Family.ContainsKey(character))
                                {
                                    var family = Family[character];
                                    for (var f = 0; f < family.Count; ++f)
                                    {
                                        if (family[f].Item2 == "Parent")
                                        {
                                            parents.Add(family[f].Item1);
                                        }
                                    }
                                }
                                if (parents.Count == 0)
                                {
                                    valid = false;
                                }
                            }
                            break;
                        case DIALOG_TAGS.PARTNER:
                            {
                                Character partner = null;
                                if (Family.ContainsKey(character))
                                {
                                    var family = Family[character];
                                    for (var f = 0; f < family.Count; ++f)
                                    {
                                        if (family[f].Item2 == "Spouse")
                                        {
                                            partner = family[f].Item1;
                                        }
                                    }
                                }
                                if (partner == null)
                                {
                                    valid = false;
                                }
                            }
                            break;
                        case DIALOG_TAGS.TARGET_RELATIONSHIP:
                        case DIALOG_TAGS.TARGET_RELATIONSHIP_POSSESIVE:
                            {
                                bool match = false;
                                // Needs the chosen target to appear in the speaker's Family list
                                // with any link kind.
                                if(Family.ContainsKey(character))
                                {
                                    for(int i2 = 0; i2 < Family[character].Count; ++i2)
                                    {
                                        if(Family[character][i2].Item1 == target)
                                        {
                                            match = true;
                                            break;
                                        }
                                    }
                                }
                                if(!match)
                                {
                                    valid = false;
                                }
                            }
                            break;
                        case DIALOG_TAGS.TARGET_RELATIONSHIP_REVERSE:
                            {
                                bool match = false;
                                // The reverse check: the speaker must appear in the target's
                                // Family list.
                                if (target != null && Family.ContainsKey(target))
                                {
                                    for (int i2 = 0; i2 < Family[target].Count; ++i2)
                                    {
                                        if (Family[target][i2].Item1 == character)
                                        {
                                            match = true;
                                            break;
                                        }
                                    }
                                }
                                if (!match)
                                {
                                    valid = false;
                                }
                            }
                            break;
                        case DIALOG_TAGS.FAVORITE:
                        case DIALOG_TAGS.FAVORITE_DEFINITE:
                        case DIALOG_TAGS.FAVORITE_ADJETIVE:
                        case DIALOG_TAGS.FAVORITE_INDEFINITE:
                            // Needs the speaker to have at least one favorite item.
                            if (Favorites.ContainsKey(character))
                            {
                                if (Favorites[character].Length == 0)
                                {
                                    valid = false;
                                }
                            }
                            else
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.FAVORITE_FOOD:
                            // Needs the speaker to have at least one favorite tagged Food.
                            if (Favorites.ContainsKey(character))
                            {
                                var favorites = Favorites[character];
                                List<BaseItem> availableFoods = new();
                                for (var f = 0; f < favorites.Length; ++f)
                                {
                                    if (favorites[f].Tags.Contains("Food"))
                                    {
                                        availableFoods.Add(favorites[f]);
                                    }
                                }
                                if (availableFoods.Count == 0)
                                {
                                    valid = false;
                                }
                            }
                            else
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.OCCUPATION:
                            // The deferred occupations query is evaluated again here, against
                            // finalTags including every tag added after it was defined.
                            if(occupations.Count() != 1)
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.TARGET_OCCUPATION:
                            // A null target or one without Tags gives an empty list, which fails
                            // the exactly-one test.
                            var targetTags = target != null && Tags.ContainsKey(target) ? Tags[target] : new List<string>();
                            var targetOccupations = targetTags.Intersect(OccupationStrings);
                            if (targetOccupations.Count() != 1)
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.MATERIAL:
                            // Uses the first occupation in the speaker's own Tags, which must have
                            // an entry in OccupationNeeds.
                            var occupationToTest = characterTags.Intersect(OccupationStrings).FirstOrDefault();
                            if(string.IsNullOrEmpty(occupationToTest))
                            {
                                valid = false;
                            } 
                            else if(!OccupationNeeds.ContainsKey(occupationToTest))
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.WEALTHY_FAMILY:
                            // Passes when any human in the simulation is tagged Wealthy; the same
                            // pattern applies to Powerful and Poor below.
                            if(CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && Tags.ContainsKey(t) && Tags[t].Contains("Wealthy")).ToArray() is var wealthyPeople && wealthyPeople.Length == 0)
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.POWERFUL_FAMILY:
                            if(CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && Tags.ContainsKey(t) && Tags[t].Contains("Powerful")).ToArray() is var powerfulPeople && powerfulPeople.Length == 0)
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.TARGET_NEGATIVE_TRAIT:
                            // With no target picked, any human other than the speaker who has a
                            // negative trait is enough. With a target, that target must have one.
                            if(target == null)
                            {
                                if(CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && t != character && Traits.ContainsKey(t) && Traits[t].Intersect(NEGATIVE_TRAITS).Count() > 0).ToArray() is var negativeTraits && negativeTraits.Length == 0)
                                {
                                    valid = false;
                                }
                            } 
                            else if (!Traits.ContainsKey(target) || Traits[target].Intersect(NEGATIVE_TRAITS).Count() == 0)
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.TARGET_POSITIVE_TRAIT:
                            if (target == null)
                            {
                                if (CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && t != character && Traits.ContainsKey(t) && Traits[t].Intersect(POSITIVE_TRAITS).Count() > 0).ToArray() is var positiveTraits && positiveTraits.Length == 0)
                                {
                                    valid = false;
                                }
                            }
                            else if (!Traits.ContainsKey(target) || Traits[target].Intersect(POSITIVE_TRAITS).Count() == 0)
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.POOR_FAMILY:
                            if (CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && Tags.ContainsKey(t) && Tags[t].Contains("Poor")).ToArray() is var poorPeople && poorPeople.Length == 0)
                            {
                                valid = false;
                            }
                            break;
                        case DIALOG_TAGS.TARGET_DRUNK_TRAIT:
                            if (target == null)
                            {
                                // With no target, any human with the Drunkard trait passes; this
                                // search does not exclude the speaker.
                                if (CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && Traits.ContainsKey(t) && Traits[t].Contains("Drunkard")).ToArray() is var drunks && drunks.Length == 0)
                                {
                                    valid = false;
                                }
                            }
                            else if (!Traits.ContainsKey(target) || !Traits[target].Contains("Drunkard"))
                            {
                                valid = false;
                            }
                            break;
                        // These placeholders need no precondition here and are filled during
                        // formatting.
                        case DIALOG_TAGS.NAME:
                        case DIALOG_TAGS.TOWN:
                        case DIALOG_TAGS.PLAYER:
                        case DIALOG_TAGS.PLAYER_RESPECTFUL:
                        case DIALOG_TAGS.TARGET_PRONOUN_SUBJECT:
                        case DIALOG_TAGS.TARGET_PRONOUN_OBJECT:
                        case DIALOG_TAGS.TARGET:
                        case DIALOG_TAGS.PLAYER_GIVEN:
                        case DIALOG_TAGS.PLAYER_CASUAL:
                        case DIALOG_TAGS.TARGET_PRONOUN_POSSESSIVE:
                        case DIALOG_TAGS.PLAYER_NOUN:
                        case DIALOG_TAGS.PLAYER_ARCHAIC:
                        case DIALOG_TAGS.LAST_NAME:
                        case DIALOG_TAGS.TARGET2:
                        case DIALOG_TAGS.TARGET_GIVEN:
                        case DIALOG_TAGS.TARGET_NOUN:
                        case DIALOG_TAGS.PLAYER_HONORIFIC:
                        case DIALOG_TAGS.PLAYER_FROM_ELDERLY:
                        case DIALOG_TAGS.TARGET_ARCHAIC:
                        case DIALOG_TAGS.PLAYER_LAST_NAME:
                        case DIALOG_TAGS.TARGET_LAST_NAME:
                        case DIALOG_TAGS.TARGET_CASUAL:
                        case DIALOG_TAGS.PLAYER_OLDER:
                        case DIALOG_TAGS.TARGET_OLDER:
                        case DIALOG_TAGS.NOUN_PARENT:
                        case DIALOG_TAGS.NOUN_PARENT_2:
                        case DIALOG_TAGS.SPOUSE_NICKNAME:
                        case DIALOG_TAGS.SPOUSE_NOUN:
                        case DIALOG_TAGS.ISLAND:
                        case DIALOG_TAGS.TARGET2_GIVEN:
                        case DIALOG_TAGS.PLAYTIME_YEARS:
                        case DIALOG_TAGS.TARGET_SPOUSE:
                        case DIALOG_TAGS.TIME0:
                        case DIALOG_TAGS.TIME1:
                        case DIALOG_TAGS.ACTION:
                        case DIALOG_TAGS.SELF_GENDER:
                        case DIALOG_TAGS.PLAYER_GENDER:
                        case DIALOG_TAGS.TARGET_GENDER:
                        case DIALOG_TAGS.TARGET2_GENDER:
                        case DIALOG_TAGS.TARGET_INDEFINITE:
                        case DIALOG_TAGS.TARGET_DEFINITE:
                        case DIALOG_TAGS.TARGET_POSSESIVE:
                        case DIALOG_TAGS.TARGET_POSSESIVE_GENITIVE:
                        case DIALOG_TAGS.TARGET_POSSESIVE_DATIVE:
                        case DIALOG_TAGS.TARGET_POSSESIVE_ACCUSATIVE:
                        case DIALOG_TAGS.SELF_INDEFINITE:
                        case DIALOG_TAGS.SELF_DEFINITE:
                        case DIALOG_TAGS.TARGET_NAME_POSSESIVE:
                            break;
                        default:
                            // Any placeholder not listed above throws and aborts the whole call,
                            // not just this entry.
                            throw new Exception($"Dialog tag {tagEnum} not implemented");
                    }
                    if (!valid)
                    {
                        break;
                    }
                }
                if (valid)
                {
                    // All five lists are appended together, which keeps each index aligned across
                    // them.
                    entries.Add(entry);
                    targets.Add(target);
                    targets2.Add(target2);
                    timeStart.Add(timeZeroHour);
                    timeEnd.Add(timeOneHour);
                }
            }
        }
        // Developer mode writes the context tags and every accepted entry's formatted text into
        // _allDialogs.
        if (DEVELOPER_MODE)
        {
            StringBuilder sb = new();
            sb.AppendLine(string.Join(", ", finalTags));
            for(int i = 0; i < entries.Count; ++i)
            {
                var targetYeah = targets[i];
                var target2Yeah = targets2[i];
                var entryYeah = entries[i];
                var entryString = StringTables.GetLocalizedString(dialogs, entryYeah.Key);
                object[] tagsTry = new object[0];
                try
                {
                    // The arguments are computed separately here only so a later formatting
                    // failure can print them. A FormatException in this step is logged and leaves
                    // the argument list empty.
                    tagsTry = GetTagsFromCharacter(character, entryYeah.Metadata.GetMetadata<ValuesMetadata>()?.Values, targetYeah, target2Yeah, timeStart[i], timeEnd[i], gift);
                }
                catch(FormatException e)
                {
                    UnityEngine.Debug.LogError(e);
                    UnityEngine.Debug.Log($"Error: {entryYeah.Key} cannot be formatted: {entryString} with {entryYeah.Metadata.GetMetadata<ValuesMetadata>()?.Values} and targets {targetYeah}, {target2Yeah}");
                }
                try
                {
                    // Each line shows the entry's index in the table followed by its formatted
                    // text; the arguments are computed again for the formatting.
                    sb.AppendLine($"{dialogs.SharedData.Entries.IndexOf(entryYeah)} - {string.Format(new DialogFormat(), entryString, GetTagsFromCharacter(character, entryYeah.Metadata.GetMetadata<ValuesMetadata>()?.Values, targetYeah, target2Yeah, timeStart[i], timeEnd[i], gift))}");
                }
                catch (FormatException)
                {
                    sb.AppendLine($"Error: {entryYeah.Key} cannot be formatted: {entryString} with {string.Join(", ", tagsTry)}");
                    UnityEngine.Debug.Log($"Error: {entryYeah.Key} cannot be formatted: {entryString} with {string.Join(", ", tagsTry)}");
                }
            }
            _allDialogs = $"{sb}";
        }
        //Grab a dialog from the valid list.
        if (entries.Count > 0)
        {
            // DialogsChosen holds one list per string table name. Each list is indexed by entry
            // position and holds (times chosen, times accepted, slot).
            List<Tuple<int, int, int>> dialogsChosenByStringtable = null;
            for(int i = 0; i < DialogsChosen.Count; ++i)
            {
                if(DialogsChosen[i].Item1 == dialogs.name)
                {
                    dialogsChosenByStringtable = DialogsChosen[i].Item2;
                    break;
                }
            }
            if(dialogsChosenByStringtable == null)
            {
                dialogsChosenByStringtable = new List<Tuple<int, int, int>>();
                DialogsChosen.Add(new Tuple<string, List<Tuple<int, int, int>>>(dialogs.name, dialogsChosenByStringtable));
            }
            // The highest slot stored for this table so far.
            var atLeastOneChoiceSlot = 0;
            for(int i = 0; i < dialogsChosenByStringtable.Count; ++i)
            {
                if(dialogsChosenByStringtable[i].Item3 > atLeastOneChoiceSlot)
                {
                    atLeastOneChoiceSlot = dialogsChosenByStringtable[i].Item3;
                }
            }
            double[] weights = new double[entries.Count];
            double totalSum = 0;
            var hasMaxChoice = 0;
            for (int i = 0; i < entries.Count; ++i)
            {
                var entryIndex = dialogs.SharedData.Entries.IndexOf(entries[i]);
                // Pads the history with zero records so the entry's position is a valid index; an
                // entry at position 5 in a 3-long history adds three records.
                if (dialogsChosenByStringtable.Count < entryIndex + 1)
                {
                    var count = entryIndex + 1 - dialogsChosenByStringtable.Count;
                    for (int j = 0; j < count; ++j)
                    {
                        dialogsChosenByStringtable.Add(new Tuple<int, int, int>(0, 0, 0));
                    }
                }
                // Item2 counts how many times the entry has passed the filter.
                dialogsChosenByStringtable[entryIndex] = new Tuple<int, int, int>(dialogsChosenByStringtable[entryIndex].Item1, dialogsChosenByStringtable[entryIndex].Item2 + 1, dialogsChosenByStringtable[entryIndex].Item3);
                if(dialogsChosenByStringtable[entryIndex].Item3 > atLeastOneChoiceSlot)
                {
                    hasMaxChoice = dialogsChosenByStringtable[entryIndex].Item3;
                }
            }
            for (int i = 0; i < entries.Count; ++i)
            {
                var entryIndex = dialogs.SharedData.Entries.IndexOf(entries[i]);
                // Weight is ProbabilityMultiplier raised to (hasMaxChoice minus the entry's slot),
                // so a larger slot gives a smaller weight when the multiplier is above 1. With a
                // multiplier of 2 and slots 0, 1 and 0, the weights are 1, 0.5 and 1.
                weights[i] = Math.Pow(ProbabilityMultiplier, hasMaxChoice - dialogsChosenByStringtable[entryIndex].Item3);
                totalSum += weights[i];
            }
            // Roulette draw. rand lies in [0, totalSum) and the weights are subtracted in order
            // until rand fits. For weights 1, 0.5 and 1 (total 2.5), a rand of 1.2 drops to 0.2
            // after the first weight and then fits the second, picking index 1.
            var rand = r.NextDouble() * totalSum;

            int choice = 0;

            while (choice < entries.Count && rand > weights[choice])
            {
                rand -= weights[choice];
                choice++;
            }
            var theChosenOne = (entries.Count > 0) ? entries[choice] : dialogs.SharedData.Entries.FirstOrDefault();
            // The targets and times saved for the chosen entry are reused so the text names the
            // same characters that satisfied its rules.
            int chosenIdx = entries.IndexOf(theChosenOne);
            var newTarget = chosenIdx == -1 ? null : targets[chosenIdx];
            var newTarget2 = chosenIdx == -1 ? null : targets2[chosenIdx];
            float newTimeZeroHour = chosenIdx == -1 ? 0 : timeStart[chosenIdx];
            float newTimeOneHour = chosenIdx == -1 ? 0 : timeEnd[chosenIdx];


            var dialogIdx = dialogs.SharedData.Entries.IndexOf(theChosenOne);
            // Increments the times-chosen count and raises the slot to the table maximum or to
            // that count, whichever is larger. For example, from slots 0,0,0, choosing entry 1
            // gives slot 1. On the next call the maximum is 1, entry 1 weighs M^-1 and the others
            // M^0.
            dialogsChosenByStringtable[dialogIdx] = new Tuple<int, int, int>(dialogsChosenByStringtable[dialogIdx].Item1 + 1, dialogsChosenByStringtable[dialogIdx].Item2, Math.Max(atLeastOneChoiceSlot, dialogsChosenByStringtable[dialogIdx].Item1 + 1));

            // A second pass over the chosen entry's rules finds which hobbies and traits the
            // dialog revealed, collected per character before they are applied.
            var varTagsMetadata = theChosenOne.Metadata.GetMetadata<TagsMetadata>();
            Dictionary<Character, HashSet<string>> hobbiesToUpdate = new();
            Dictionary<Character, HashSet<string>> traitsToUpdate = new();
            for (var i = 0; i < varTagsMetadata.Tags.Length; ++i)
            {
                var tagsList = varTagsMetadata.Tags[i].Split('|', StringSplitOptions.None);
                foreach (var tags2 in tagsList)
                {
                    var str2 = tags2.Trim();
                    var any = str2.StartsWith("!");
                    str2 = any ? str2.Substring(1) : str2;

                    // Negated alternatives reveal nothing and are skipped.
                    if (!any)
                    {
                        if (str2.StartsWith("Target:") || str2.StartsWith("Target2:"))
                        {
                            bool target2 = str2.StartsWith("Target2:");
                            string targetTag = target2 ? "Target2:" : "Target:";
                            var tagSplit = str2.Substring(targetTag.Length).Split("&", StringSplitOptions.None);
                            var selectedTarget = target2 ? newTarget2 : newTarget;
                            for (var t = 0; t < tagSplit.Length; ++t)
                            {
                                var trimmed2 = tagSplit[t].Trim();
                                var substr = trimmed2[0] == '!' ? trimmed2.Substring(1) : trimmed2.Substring(0);
                                bool notBut = trimmed2[0] == '!';
                                if (!notBut)
                                {
                                    // Relation and state words reveal nothing. Only a plain word
                                    // found in the selected target's Tags is treated as a possible
                                    // hobby or trait.
                                    if (substr == "Parent")
                                    {
                                    }
                                    else if (substr == "Partner")
                                    {
                                    }
                                    else if (substr == "Child")
                                    {
                                    }
                                    else if (substr == "Self")
                                    {
                                    }
                                    else if (substr == "Player")
                                    {
                                    }
                                    else if (substr == "Diagnosed")
                                    {
                                    }
                                    else if (substr == "Sick")
                                    {
                                    }
                                    else if (selectedTarget != null && Tags.ContainsKey(selectedTarget) && Tags[selectedTarget].Contains(substr))
                                    {
                                        // A word is recorded as a hobby only when some configured
                                        // hobby has that tag.
                                        foreach (var bi in ConfigData.HobbyInfos.All)
                                        {
                                            if (bi.Tag == substr)
                                            {
                                                if (!hobbiesToUpdate.ContainsKey(selectedTarget))
                                                {
                                                    hobbiesToUpdate[selectedTarget] = new HashSet<string>();
                                                }
                                                hobbiesToUpdate[selectedTarget].Add(substr);
                                                break;
                                            }
                                        }
                                        // A trait is only recorded here when the target's Tags
                                        // also contain it, since this whole branch requires that.
                                        if (Traits.ContainsKey(selectedTarget))
                                        {
                                            foreach (var ti in Traits[selectedTarget])
                                            {
                                                if (ti == substr)
                                                {
                                                    if (!traitsToUpdate.ContainsKey(selectedTarget))
                                                    {
                                                        traitsToUpdate[selectedTarget] = new HashSet<string>();
                                                    }
                                                    traitsToUpdate[selectedTarget].Add(ti);
                                                    // Grows an existing KnownTraits array with false
                                                    // slots until it is at least as long as the count of
                                                    // traits queued for this character. For example, 1
                                                    // slot and 2 queued traits add one slot.
                                                    if(KnownTraits.ContainsKey(selectedTarget))
                                                    {
                                                        var traitList = KnownTraits[selectedTarget].ToList();
                                                        if (traitsToUpdate[selectedTarget].Count > traitList.Count)
                                                        {
                                                            traitList.AddRange(new bool[traitsToUpdate[selectedTarget].Count - traitList.Count]);
                                                        }
                                                        KnownTraits[selectedTarget] = traitList.ToArray();
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For plain tags, only a tag actually present in the context counts,
                            // and it is attributed to the speaker.
                            if (finalTags.Contains(str2))
                            {
                                foreach (var bi in ConfigData.HobbyInfos.All)
                                {
                                    if (bi.Tag == str2)
                                    {
                                        if (!hobbiesToUpdate.ContainsKey(character))
                                        {
                                            hobbiesToUpdate[character] = new HashSet<string>();
                                        }
                                        hobbiesToUpdate[character].Add(str2);
                                        break;
                                    }
                                }
                                if (Traits.ContainsKey(character))
                                {
                                    foreach (var ti in Traits[character])
                                    {
                                        if (ti == str2)
                                        {
                                            if (!traitsToUpdate.ContainsKey(character))
                                            {
                                                traitsToUpdate[character] = new HashSet<string>();
                                            }
                                            traitsToUpdate[character].Add(ti);
                                            if (KnownTraits.ContainsKey(character))
                                            {
                                                var traitList = KnownTraits[character].ToList();
                                                if (traitsToUpdate[character].Count > traitList.Count)
                                                {
                                                    traitList.AddRange(new bool[traitsToUpdate[character].Count - traitList.Count]);
                                                }
                                                KnownTraits[character] = traitList.ToArray();
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            foreach(var hobbyPair in hobbiesToUpdate)
            {
                // Characters that live elsewhere never gain known hobbies or traits from dialog.
                if(!hobbyPair.Key.LivesOff)
                {
                    if (!KnownHobbies.ContainsKey(hobbyPair.Key))
                    {
                        KnownHobbies[hobbyPair.Key] = new HashSet<string>();
                    }
                    foreach (var hobby in hobbyPair.Value)
                    {
                        KnownHobbies[hobbyPair.Key].Add(hobby);
                    }
                }
            }
            foreach (var traitPair in traitsToUpdate)
            {

                if(!traitPair.Key.LivesOff)
                {
                    if (Traits.ContainsKey(traitPair.Key))
                    {
                        // A new KnownTraits array matches the length of the character's Traits
                        // array, so flag i stands for trait i.
                        if (!KnownTraits.ContainsKey(traitPair.Key))
                        {
                            KnownTraits[traitPair.Key] = new bool[Traits[traitPair.Key].Length];
                        }
                        foreach (var hobby in traitPair.Value)
                        {
                            for (var i = 0; i < Traits[traitPair.Key].Length; ++i)
                            {
                                // Every position holding the revealed trait is flagged, so a trait
                                // listed twice is marked in both places.
                                if (Traits[traitPair.Key][i] == hobby)
                                {
                                    KnownTraits[traitPair.Key][i] = true;
                                }
                            }
                        }
                    }
                }

            }

            var localizedString = StringTables.GetLocalizedString(dialogs, theChosenOne.Key);
            try
            {
                // The chosen-count history and revealed hobbies and traits are already updated
                // when string ids are returned.
                if(keepStringIds)
                {
                    return new Tuple<string, string>($"{theChosenOne.Key}_TITLE", theChosenOne.Key);
                }
                // The title is looked up as its own table entry under "{Key}_TITLE". The text is
                // formatted with DialogFormat using placeholder values from GetTagsFromCharacter
                // and the saved targets, times and gift.
                return new Tuple<string, string>(StringTables.GetLocalizedString(dialogs, $"{theChosenOne.Key}_TITLE"), string.Format(new DialogFormat(), localizedString, GetTagsFromCharacter(character, theChosenOne.Metadata.GetMetadata<ValuesMetadata>()?.Values, newTarget, newTarget2, newTimeZeroHour, newTimeOneHour, gift)));
            }
            catch (FormatException e)
            {
                // A formatting failure is logged and returned as an error title and message
                // instead of propagating.
                UnityEngine.Debug.LogError(e);
                return new Tuple<string, string>("Error", $"Error: {theChosenOne.Key} cannot be formatted: {localizedString}");
            }
        }
        else
        {
            // No entry qualified; both strings are empty and no history is recorded.
            return new Tuple<string, string>(string.Empty, string.Empty);
        }
    }
}
