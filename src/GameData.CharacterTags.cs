/*
 * Builds the values that fill the tag slots of one dialog line spoken by character c, reading the
 * shared lookup tables (Tags, Favorites, Family, Professions, Traits) and the random source r. A
 * first pass over the requested tags decides which shared values must be resolved once: a favorite
 * item, a work material and a parent. A second pass fills one result slot per tag, in order,
 * reusing those values. Missing data is handled in one of two ways: some lookups throw, while
 * others log through Debug.Log and leave placeholder text in the slot. Some tags replace the local
 * target while the loop runs, so the order of tags changes later results.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SocialSimulator.Data;
using UnityEngine;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using System.Linq;
using Object = System.Object;
using Random = System.Random;
using static SocialParameters;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Returns an array the same length as tags, where slot i holds the replacement for tags[i].
    /// Most slots are strings, but FAVORITE and FAVORITE_FOOD hold the BaseItem itself, which is
    /// why the element type is object. The optional arguments are needed only by the tags that read
    /// them: target by TARGET_* tags, gift by GIFT tags, actions by ACTION and the times by
    /// TIME0/TIME1. Throws when a family or favorites lookup required by a tag finds nothing.
    /// </summary>
    private object[] GetTagsFromCharacter(Character c, DIALOG_TAGS[] tags, Character target = null, Character target2 = null, float time0 = 0, float time1 = 0, BaseItem gift = null, List<string> actions = null)
    {
        // A null or empty tag list yields an empty array. A string[] is returned through array
        // covariance, so writing a non-string into it would fail, but it has no slots to write.
        if (tags == null || tags.Length == 0) return new string[0];

        object[] result = new object[tags.Length];

        // Characters without an entry in Tags are treated as having no tags, so the profession
        // lookups below find nothing instead of throwing.
        var characterTags = Tags.ContainsKey(c) ? Tags[c] : new List<string>();

        // These values are resolved at most once per call and shared by every tag that needs them.
        // The flags record which resolutions the requested tags call for.
        BaseItem favorite = null;
        string material = null;
        bool fetchedFavorite = false;
        bool fetchedFavoriteMaterial = false;
        bool fetchedLove = false;
        bool fetchedParents = false;
        Character parent = null;
        
        // First pass: only marks what must be prefetched. No slot is filled here.
        for (int i = 0; i < result.Length; i++)
        {
            switch (tags[i])
            {
                // FAVORITE_FOOD takes precedence below. If both FAVORITE_FOOD and a
                // FAVORITE-family tag are present, the shared favorite is a food item for all of
                // them.
                case DIALOG_TAGS.FAVORITE_FOOD:
                    fetchedFavorite = true;
                    break;
                // FAVORITE_DEFINITE and FAVORITE_ADJETIVE also set this flag, yet their cases
                // below draw their own random favorite. Only FAVORITE and FAVORITE_INDEFINITE read
                // the shared one.
                case DIALOG_TAGS.FAVORITE:
                case DIALOG_TAGS.FAVORITE_DEFINITE:
                case DIALOG_TAGS.FAVORITE_ADJETIVE:
                case DIALOG_TAGS.FAVORITE_INDEFINITE:
                    fetchedLove = true;
                    break;
                case DIALOG_TAGS.MATERIAL:
                    fetchedFavoriteMaterial = true;
                    break;
                case DIALOG_TAGS.PARENT:
                case DIALOG_TAGS.PARENT_FORMAL:
                case DIALOG_TAGS.PARENT_INFORMAL:
                case DIALOG_TAGS.PARENT_POSSESIVE:
                    fetchedParents = true;
                    break;
            }
        }

        // Picks one favorite item of c tagged "Food", uniformly at random. For example, with
        // favorites [Apple(Food), Hat, Bread(Food)], the candidates are Apple and Bread, and
        // r.Next(2) chooses between them.
        if (fetchedFavorite)
        {
            var allFavorites = Favorites[c];
            List<BaseItem> favoritesList = new List<BaseItem>();

            for(int i = 0; i < allFavorites.Length; i++)
            {
                // An item qualifies when its Tags collection contains the exact string "Food".
                if (allFavorites[i].Tags.Contains("Food"))
                    favoritesList.Add(allFavorites[i]);
            }

            // Having favorites but none tagged as food throws, which aborts the whole call, not
            // just this slot.
            if (favoritesList.Count > 0)
                favorite = favoritesList[r.Next(favoritesList.Count)];
            else
                throw new Exception("Favorite food does not exist");
        }
        else if (fetchedLove)
        {
            // Any favorite qualifies here, food or not. An empty favorites array throws before
            // r.Next would be called with zero.
            var favorites = Favorites[c];
            if (favorites.Length == 0)
            {
                throw new Exception("Character has no favorites");
            }

            favorite = favorites[r.Next(favorites.Length)];
        }

        // The material comes from the needs list of c's profession. The profession is the first
        // tag of c that also appears in OccupationStrings.
        if (fetchedFavoriteMaterial)
        {
            // Intersect keeps the order of characterTags, so if c carries several occupation tags,
            // the earliest one in c's tag list wins.
            string currentProfession = characterTags.Intersect(
            OccupationStrings).FirstOrDefault();

            // No profession, or a profession with no needs entry, only logs. material stays null,
            // and a MATERIAL slot then receives null instead of the placeholder text.
            if (string.IsNullOrEmpty(currentProfession))
            {
                Debug.Log("Could not find profession for " + c.FullName);
            }
            else if (!OccupationNeeds.ContainsKey(currentProfession))
            {
                Debug.Log(currentProfession + " does not have needs");
            }
            else
            {
                // Picks one entry of the profession's needs array at random. An empty needs array
                // would make r.Next(0) return 0 and the index would then be out of range.
                material = OccupationNeeds[currentProfession][r.Next(OccupationNeeds[currentProfession].Length)];
            }
        }

        // Resolves one parent shared by all four PARENT tags, so the name and the gendered forms
        // in one line refer to the same person.
        if (fetchedParents)
        {
            // Holds the parent relationship whose character is the target, if any, so the caller
            // can pin which parent is meant.
            Tuple<Character,string> defaultParent = null;
            List <Tuple<Character,string>> parentRelationships = new List<Tuple<Character, string>>();
            if (Family.ContainsKey(c))
            {
                List<Tuple<Character, string>> relationships = Family[c];

                for (int i = 0; i < relationships.Count; i++)
                {
                    // Family entries pair a related character with a relationship label. Only
                    // entries labelled exactly "Parent" count here.
                    if (relationships[i].Item2 == "Parent")
                    {
                        parentRelationships.Add(relationships[i]);
                        // If target appears more than once as a parent, the last matching entry is
                        // kept.
                        if (relationships[i].Item1 == target)
                        {
                            defaultParent = relationships[i];
                        }
                    }
                }
            }

            // With no parent entries, the call throws, even though only a parent tag asked for
            // one.
            if (parentRelationships.Count > 0)
            {
                // The parent who is the target is used when found. Otherwise one parent is chosen
                // at random. For example, with parents A and B and target B, B is always used.
                parent = (defaultParent == null ? parentRelationships[r.Next(parentRelationships.Count)] : defaultParent).Item1;
            }
            else
            {
                throw new Exception("Could not find child for picked dialog");
            }
        }

        // Index into actions. It advances once per ACTION tag, so the n-th ACTION tag uses
        // actions[n-1].
        int actionCount = 0;
        for (int i = 0; i < result.Length; i++)
        {
            // Default for every slot. Cases that only log, and tags with no case, leave this text
            // in place.
            result[i] = "(Tag not implemented)";

            switch (tags[i])
            {
                // Requires target to have a Professions entry. No check is made first.
                case DIALOG_TAGS.TARGET_STORE:
                    result[i] = Professions[target].StoreName;
                    break;
                // Each CHILD tag draws its own random child, so two CHILD tags in one line can
                // name different children.
                case DIALOG_TAGS.CHILD:
                    List<Character> childRelationships = new List<Character>();
                    if (Family.ContainsKey(c))
                    {
                        List<Tuple<Character, string>> relationships = Family[c];

                        for (int j = 0; j < relationships.Count; j++)
                        {
                            if (relationships[j].Item2 == "Child")
                            {
                                childRelationships.Add(relationships[j].Item1);
                            }
                        }
                    }

                    if (childRelationships.Count > 0)
                    {
                        result[i] = childRelationships[r.Next(childRelationships.Count)].DisplayFirstName;
                    }
                    else
                    {
                        throw new Exception("Could not find child for picked dialog");
                    }
                    break;
                case DIALOG_TAGS.PARENT:
                case DIALOG_TAGS.PARENT_FORMAL:
                case DIALOG_TAGS.PARENT_INFORMAL:
                case DIALOG_TAGS.PARENT_POSSESIVE:
                    // A parent is always set at this point, because the prefetch above throws when
                    // none exists. The inner branches only pick which form of that parent to
                    // output.
                    if (parent != null)
                    {
                        if (tags[i] == DIALOG_TAGS.PARENT)
                        {
                            result[i] = parent.DisplayFirstName;
                        }
                        else if (tags[i] == DIALOG_TAGS.PARENT_FORMAL)
                        {
                            // The FORMAL, INFORMAL and POSSESIVE forms use the parent's gender to
                            // choose between the female, male and non-binary localized entries.
                            result[i] = GenderedStringLocalized(parent.Gender, "Female Parent", "Male Parent", "NB Parent");
                        }
                        else if (tags[i] == DIALOG_TAGS.PARENT_INFORMAL)
                        {
                            result[i] = GenderedStringLocalized(parent.Gender, "Female Parent Informal", "Male Parent Informal", "NB Parent Informal");
                        }
                        else if (tags[i] == DIALOG_TAGS.PARENT_POSSESIVE)
                        {
                            result[i] = GenderedStringLocalized(parent.Gender, "Female Possessed", "Male Possessed", "NB Possessed");
                        }
                        else
                        {
                            throw new Exception("Parent type tag hasn't been found");
                        }
                    }
                    else
                    {
                        throw new Exception("Could not find child for picked dialog");
                    } 
                    break;
                // Scans all of c's family entries. When several are labelled "Spouse", the last
                // one wins.
                case DIALOG_TAGS.PARTNER:
                    Character partner = null;
                    if (Family.ContainsKey(c))
                    {
                        List<Tuple<Character, string>> relationships = Family[c];

                        for (int j = 0; j < relationships.Count; j++)
                        {
                            if (relationships[j].Item2 == "Spouse")
                            {
                                partner = relationships[j].Item1;
                            }
                        }
                    }

                    if (partner != null)
                    {
                        result[i] = partner.DisplayFirstName;
                    }
                    else
                    {
                        throw new Exception("Could not find partner for picked dialog");
                    }
                    break;
                // Stores the BaseItem object, not its name. Turning it into text is left to the
                // caller.
                case DIALOG_TAGS.FAVORITE:
                    result[i] = favorite;
                    break;
                case DIALOG_TAGS.FAVORITE_FOOD:
                    result[i] = favorite;
                    break;
                // Uses target's food favorites. Unlike FAVORITE_FOOD, this stores the item's Name
                // and draws a new random item each time.
                case DIALOG_TAGS.TARGET_FAVORITE_FOOD:
                    var allTargetFavorites = Favorites[target];
                    List<BaseItem> targetFavoritesList = new List<BaseItem>();

                    for(int j = 0; j < allTargetFavorites.Length; j++)
                    {
                        if (allTargetFavorites[j].Tags.Contains("Food"))
                            targetFavoritesList.Add(allTargetFavorites[j]);
                    }

                    if (targetFavoritesList.Count > 0)
                        result[i] = targetFavoritesList[r.Next(targetFavoritesList.Count)].Name;
                    else
                        throw new Exception("Favorite food does not exist");
                    break;
                // The opposite filter: only target's favorites without the "Food" tag. If target
                // has only food favorites, the call throws.
                case DIALOG_TAGS.TARGET_FAVORITE:
                    var allTargetFavorites1 = Favorites[target];
                    List<BaseItem> targetFavoritesList1 = new List<BaseItem>();

                    for(int j = 0; j < allTargetFavorites1.Length; j++)
                    {
                        if (!allTargetFavorites1[j].Tags.Contains("Food"))
                            targetFavoritesList1.Add(allTargetFavorites1[j]);
                    }

                    if (targetFavoritesList1.Count > 0)
                        result[i] = targetFavoritesList1[r.Next(targetFavoritesList1.Count)].Name;
                    else
                        throw new Exception("Favorite food does not exist");
                    break;
                case DIALOG_TAGS.NAME:
                    result[i] = c.FullName;
                    break;
                // Requires actions to hold at least as many entries as there are ACTION tags. For
                // example, tags [ACTION, NAME, ACTION] read actions[0] and then actions[1].
                case DIALOG_TAGS.ACTION:
                    result[i] = GameInputManager.Instance.GetActionString(actions[actionCount]);
                    actionCount += 1;
                    break;
                case DIALOG_TAGS.TOWN:
                    result[i] = GetLocalizedCommonToken("Town");
                    break;
                case DIALOG_TAGS.ISLAND:
                    result[i] = GetLocalizedCommonToken("Island");
                    break;
                // time0 is measured in hours. It is scaled to ticks and truncated by the cast. For
                // example, 1.5 becomes the long part of 1.5 × TICKS_IN_HOUR.
                case DIALOG_TAGS.TIME0:
                    result[i] = TimeDisplay.Format((long) (time0 * FarmTime.TICKS_IN_HOUR), false);
                    break;
                case DIALOG_TAGS.TIME1:
                    result[i] = TimeDisplay.Format((long) (time1 * FarmTime.TICKS_IN_HOUR), false);
                    break;
                // A Professions entry takes priority. Only without one is the profession inferred
                // from c's tags.
                case DIALOG_TAGS.OCCUPATION:
                    if (Professions.ContainsKey(c))
                    {
                        // A blank profession name yields an empty string, not the placeholder.
                        // Otherwise the name is localized for c's gender.
                        result[i] = string.IsNullOrWhiteSpace(Instance.Professions[c].ProfessionName)
                            ? string.Empty
                            : GetLocalizedProfession(Instance.Professions[c].ProfessionName, c.Gender);
                    }
                    else
                    {
                        // Fallback: exactly one occupation tag is returned as the raw tag string,
                        // without localization. Zero or several matches only log, and the
                        // placeholder stays.
                        var professions = characterTags.Intersect(
                            OccupationStrings);
                        
                        // Count() re-runs the Intersect query on each call, and First() runs it
                        // again.
                        if (professions.Count() == 1)
                        {
                            result[i] = professions.First();
                        }
                        else if (professions.Count() > 1)
                        {
                            Debug.Log(c.FullName + " has too many professions");
                        }
                        else
                        {
                            Debug.Log("Could not find profession for " + c.FullName);
                        }
                    }
                    break;
                // Same rules as OCCUPATION, applied to target. A target without a Professions or
                // Tags entry falls through to the logging branches.
                case DIALOG_TAGS.TARGET_OCCUPATION:
                    if (Professions.ContainsKey(target))
                    {
                        result[i] = string.IsNullOrWhiteSpace(Instance.Professions[target].ProfessionName)
                            ? string.Empty
                            : GetLocalizedProfession(Instance.Professions[target].ProfessionName, target.Gender);
                    }
                    else
                    {
                        var targetTags = Tags.ContainsKey(target) ? Tags[target] : new List<string>();
                        
                        var professions = targetTags.Intersect(
                            OccupationStrings);
                        
                        if (professions.Count() == 1)
                        {
                            result[i] = professions.First();
                        }
                        else if (professions.Count() > 1)
                        {
                            Debug.Log(target.FullName + " has too many professions");
                        }
                        else
                        {
                            Debug.Log("Could not find profession for " + target.FullName);
                        }
                    }
                    break;
                case DIALOG_TAGS.PLAYER:
                    result[i] = PlayerCharacter.FullName;
                    break;
                // Encodes gender as a digit string: NB gives "0", MALE gives "1" and any other
                // value gives "2".
                case DIALOG_TAGS.SELF_GENDER:
                    result[i] = (c.Gender == Gender.NB ? 0 : (c.Gender == Gender.MALE ? 1 : 2)).ToString();
                    break;
                case DIALOG_TAGS.PLAYER_GENDER:
                    result[i] = (PlayerCharacter.Gender == Gender.NB ? 0 : (PlayerCharacter.Gender == Gender.MALE ? 1 : 2)).ToString();
                    break;
                case DIALOG_TAGS.TARGET_GENDER:
                    // Unlike SELF_GENDER and PLAYER_GENDER, a null target leaves the placeholder
                    // instead of throwing.
                    if (target != null) result[i] = (target.Gender == Gender.NB ? 0 : (target.Gender == Gender.MALE ? 1 : 2)).ToString();
                    else Debug.Log("no target exists");
                    break; 
                case DIALOG_TAGS.TARGET2_GENDER:
                    if (target2 != null) result[i] = (target2.Gender == Gender.NB ? 0 : (target2.Gender == Gender.MALE ? 1 : 2)).ToString();
                    else Debug.Log("no target exists");
                    break;


                case DIALOG_TAGS.TARGET_INDEFINITE:
                    if (target != null) result[i] = GenderedStringLocalized(target.Gender, "Female Indefinite", "Male Indefinite", "NB Indefinite");
                    else Debug.Log("no target exists");
                    break;
                case DIALOG_TAGS.TARGET_DEFINITE:
                    if (target != null) result[i] = GenderedStringLocalized(target.Gender, "Female Definite", "Male Definite", "NB Definite");
                    else Debug.Log("no target exists");
                    break;
                case DIALOG_TAGS.TARGET_POSSESIVE:
                    if (target != null) result[i] = GenderedStringLocalized(target.Gender, "Female Possessed", "Male Possessed", "NB Possessed");
                    else Debug.Log("no target exists");
                    break;
                case DIALOG_TAGS.TARGET_POSSESIVE_GENITIVE:
                    if (target != null) result[i] = GenderedStringLocalized(target.Gender, "Female Possessed Genitive", "Male Possessed Genitive", "NB Possessed Genitive");
                    else Debug.Log("no target exists");
                    break;
                case DIALOG_TAGS.TARGET_POSSESIVE_DATIVE:
                    if (target != null) result[i] = GenderedStringLocalized(target.Gender, "Female Possessed Dative", "Male Possessed Dative", "NB Possessed Dative");
                    else Debug.Log("no target exists");
                    break;
                case DIALOG_TAGS.TARGET_POSSESIVE_ACCUSATIVE:
                    if (target != null) result[i] = GenderedStringLocalized(target.Gender, "Female Possessed Accusative", "Male Possessed Accusative", "NB Possessed Accusative");
                    else Debug.Log("no target exists");
                    break;
                // Picks the possessive word that goes before target's given name.
                case DIALOG_TAGS.TARGET_NAME_POSSESIVE:
                    if (target != null)
                    {
                        // If the localized given name starts with a vowel sound, the "Male
                        // Possessed" form is used for every gender. Otherwise the form follows
                        // target's gender.
                        result[i] = FrenchVocabulary.StartsWithVowelSound(GetLocalizedCommonToken(target.GivenName)) ? GetLocalizedCommonToken("Male Possessed") : GenderedStringLocalized(target.Gender, "Female Possessed", "Male Possessed", "NB Possessed");
                    }
                    else Debug.Log("no target exists");
                    break;


                case DIALOG_TAGS.SELF_INDEFINITE:
                    result[i] = GenderedStringLocalized(c.Gender, "Female Indefinite", "Male Indefinite", "NB Indefinite");
                    break;
                case DIALOG_TAGS.SELF_DEFINITE:
                    result[i] = GenderedStringLocalized(c.Gender, "Female Definite", "Male Definite", "NB Definite");
                    break;

                // Requires a non-null gift. Items have only female and male forms, chosen from the
                // item's display gender.
                case DIALOG_TAGS.GIFT_INDEFINITE:
                    var giftGen = gift.GetDisplayGender();
                    result[i] = GenderedItemStringLocalized(giftGen, "Female Indefinite", "Male Indefinite");
                    break;
                case DIALOG_TAGS.GIFT_ADJECTIVE:
                    var giftGender = gift.GetDisplayGender();
                    // Item codes differ from the character gender codes above: FEMALE gives "0",
                    // MALE gives "1" and any other value gives "2".
                    var giftAdjetive = giftGender == ItemGender.MALE ? 1 : (giftGender == ItemGender.FEMALE ? 0 : 2);
                    result[i] = giftAdjetive.ToString();
                    break;
                // Draws a new random favorite of c, which is independent of the shared favorite. A
                // FAVORITE slot in the same line may therefore name a different item.
                case DIALOG_TAGS.FAVORITE_DEFINITE:
                    var favorites = Favorites[c];
                    if (favorites.Length == 0)
                    {
                        throw new Exception("Character has no favorites");
                    }

                    // The article follows the display gender of this freshly drawn item.
                    var favorite2 = favorites[r.Next(favorites.Length)];
                    result[i] = GenderedItemStringLocalized(favorite2.GetDisplayGender(), "Female Definite", "Male Definite");
                    break;
                // Also draws its own favorite, and uses the same item gender codes as
                // GIFT_ADJECTIVE.
                case DIALOG_TAGS.FAVORITE_ADJETIVE:
                    var favorites2 = Favorites[c];
                    if (favorites2.Length == 0)
                    {
                        throw new Exception("Character has no favorites");
                    }

                    var favorite3 = favorites2[r.Next(favorites2.Length)];
                    var favoriteGender = favorite3.GetDisplayGender();
                    var loveAdjetive = favoriteGender == ItemGender.MALE ? 1 : (favoriteGender == ItemGender.FEMALE ? 0 : 2);
                    result[i] = loveAdjetive.ToString();
                    break;
                // Unlike the two cases above, this uses the shared favorite resolved in the
                // prefetch, which is a food item when FAVORITE_FOOD is also present.
                case DIALOG_TAGS.FAVORITE_INDEFINITE:
                    var favorites3 = Favorites[c];
                    if (favorites3.Length == 0)
                    {
                        throw new Exception("Character has no favorites");
                    }
                    result[i] = GenderedItemStringLocalized(favorite.GetDisplayGender(), "Female Indefinite", "Male Indefinite");
                    break;
                case DIALOG_TAGS.PLAYER_GIVEN:
                    result[i] = PlayerCharacter.DisplayFirstName;
                    break;
                case DIALOG_TAGS.PLAYER_RESPECTFUL:
                    result[i] = GenderedStringLocalized(PlayerCharacter.Gender, "Female Respectful", "Male Respectful", "NB Respectful");
                    break;
                case DIALOG_TAGS.PLAYER_HONORIFIC:
                    result[i] = GenderedStringLocalized(PlayerCharacter.Gender, "Female Honorific", "Male Honorific", "NB Honorific");
                    break;
                case DIALOG_TAGS.PLAYER_CASUAL:
                    result[i] = GenderedStringLocalized(PlayerCharacter.Gender, "Female Casual", "Male Casual", "NB Casual");
                    break;

                case DIALOG_TAGS.PLAYER_NOUN:
                    result[i] = GenderedStringLocalized(PlayerCharacter.Gender, "Female Noun", "Male Noun", "NB Noun");
                    break;
                case DIALOG_TAGS.PLAYER_ARCHAIC:
                    result[i] = GenderedStringLocalized(PlayerCharacter.Gender, "Female Archaic", "Male Archaic", "NB Archaic");
                    break;
                // TARGET_ARCHAIC, TARGET_OLDER, TARGET_LAST_NAME and TARGET_CASUAL read target
                // without a null check, so they require a non-null target.
                case DIALOG_TAGS.TARGET_ARCHAIC:
                    result[i] = GenderedStringLocalized(target.Gender, "Female Archaic", "Male Archaic", "NB Archaic");
                    break;
                case DIALOG_TAGS.PLAYER_FROM_ELDERLY:
                    result[i] = GenderedStringLocalized(PlayerCharacter.Gender, "Female From Elderly", "Male From Elderly", "NB From Elderly");
                    break;
                case DIALOG_TAGS.PLAYER_OLDER:
                    result[i] = GenderedStringLocalized(PlayerCharacter.Gender, "Female Older", "Male Older", "NB Older");
                    break;
                // NOUN_PARENT and NOUN_PARENT_2 choose the form from the player's gender, not from
                // c's or target's.
                case DIALOG_TAGS.NOUN_PARENT:
                    result[i] = GenderedStringLocalized(PlayerCharacter.Gender, "Female Parent", "Male Parent", "NB Parent");
                    break;
                case DIALOG_TAGS.NOUN_PARENT_2:
                    result[i] = GenderedStringLocalized(PlayerCharacter.Gender, "Female Parent State", "Male Parent State", "NB Parent State");
                    break;
                // The spouse noun follows the player's gender. SPOUSE_NICKNAME below is a single
                // ungendered token.
                case DIALOG_TAGS.SPOUSE_NOUN:
                    result[i] = GenderedStringLocalized(PlayerCharacter.Gender, "Female Spouse", "Male Spouse", "NB Spouse");
                    break;
                case DIALOG_TAGS.SPOUSE_NICKNAME:
                    result[i] = GetLocalizedCommonToken("Spouse Nickname");
                    break;
                case DIALOG_TAGS.TARGET_OLDER:
                    result[i] = GenderedStringLocalized(target.Gender, "Female Older", "Male Older", "NB Older");
                    break;
                case DIALOG_TAGS.LAST_NAME:
                    result[i] = c.DisplayLastName;
                    break;
                case DIALOG_TAGS.PLAYER_LAST_NAME:
                    result[i] = PlayerCharacter.DisplayLastName;
                    break;
                case DIALOG_TAGS.TARGET_LAST_NAME:
                    result[i] = target.DisplayLastName;
                    break;
                case DIALOG_TAGS.TARGET_CASUAL:
                    result[i] = GenderedStringLocalized(target.Gender, "Female Casual", "Male Casual", "NB Casual");
                    break;
                // Requires a non-null gift. The display name comes from the item itself.
                case DIALOG_TAGS.GIFT:
                    result[i] = gift.GetDisplayName();
                    break;
                // Looks for a disease of the player character, not of c. If none is found, the
                // placeholder stays.
                case DIALOG_TAGS.DISEASE:
                    foreach (DiseaseState state in Instance.Diseases)
                    {
                        if (state.Character == Instance.PlayerCharacter)
                        {
                            result[i] = GetLocalizedMoodletString(state.Disease.DisplayName);
                            // This break leaves only the foreach, so the first matching disease
                            // state is used and the switch then ends at the outer break.
                            break;
                        }
                    }
                    break;
                // Describes how target relates to c, as seen from c's family entries. Family[c] is
                // indexed without a ContainsKey check, so c must have an entry.
                case DIALOG_TAGS.TARGET_RELATIONSHIP:
                    bool relFound = false;
                    for (int j = 0; j < Family[c].Count; j++)
                    {
                        if (Family[c][j].Item1 == target)
                        {
                            string relationship = Family[c][j].Item2;

                            foreach (RelationshipDisplayName relationshipDisplayName in (Instance.ConfigData.SocialParameters.RelationshipDisplayNames))
                            {
                                // A display name matches on both the relationship label and the
                                // related character's gender. The first match in config order is
                                // used. Without a match, the raw label is kept.
                                if (relationshipDisplayName.Type == Family[c][j].Item2 && relationshipDisplayName.Gender == Family[c][j].Item1.Gender)
                                {
                                    relationship = GetLocalizedCommonToken(relationshipDisplayName.DisplayText);
                                    break;
                                }
                            }

                            // The loop does not stop at a match. If target appears in several
                            // entries, the last one determines the slot.
                            result[i] = relationship;
                            relFound = true;
                        }
                    }
                    
                    if(!relFound) Debug.Log("No relationship found");
                    break;
                // Produces only the possessive word to place before the relationship, not the
                // relationship itself. When no display name matches, the raw label is stored
                // instead.
                case DIALOG_TAGS.TARGET_RELATIONSHIP_POSSESIVE:
                    bool relFoundPos = false;
                    for (int j = 0; j < Family[c].Count; j++)
                    {
                        if (Family[c][j].Item1 == target)
                        {
                            string relationship = Family[c][j].Item2;

                            foreach (RelationshipDisplayName relationshipDisplayName in (Instance.ConfigData.SocialParameters.RelationshipDisplayNames))
                            {
                                if (relationshipDisplayName.Type == Family[c][j].Item2 && relationshipDisplayName.Gender == Family[c][j].Item1.Gender)
                                {
                                    // Same vowel rule as TARGET_NAME_POSSESIVE, but tested on the
                                    // localized relationship text instead of a name.
                                    relationship = FrenchVocabulary.StartsWithVowelSound(GetLocalizedCommonToken(relationshipDisplayName.DisplayText)) ? GetLocalizedCommonToken("Male Possessed") : GenderedStringLocalized(target.Gender, "Female Possessed", "Male Possessed", "NB Possessed");
                                    break;
                                }
                            }

                            result[i] = relationship;
                            relFoundPos = true;

                        }
                    }

                    if(!relFoundPos) Debug.Log("No relationship found");
                    break;
                // Reads the relation from target's own family entries, pointing back at c.
                // Family[target] must exist. The label is lowercased with invariant culture, and
                // the last matching entry wins.
                case DIALOG_TAGS.TARGET_RELATIONSHIP_REVERSE:
                    bool revRelFound = false;
                    for (int j = 0; j < Family[target].Count; j++)
                    {
                        if (Family[target][j].Item1 == c)
                        {
                            result[i] = Family[target][j].Item2.ToLowerInvariant();
                            revRelFound = true;
                        }
                    }
                    
                    if(!revRelFound) Debug.Log("No relationship found");
                    break;
                // Null when the prefetch found no profession or no needs for it.
                case DIALOG_TAGS.MATERIAL:
                    result[i] = material;
                    break;
                // Picks a random qualifying character, puts that character in target for all later
                // tags of this call, and leaves the placeholder when no character qualifies.
                case DIALOG_TAGS.WEALTHY_FAMILY:
                    // Only human characters tagged "Wealthy" qualify. The result is the
                    // family's last name.
                    Character[] wealthyChildren = CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && Tags.ContainsKey(t) && Tags[t].Contains("Wealthy")).ToArray();

                    if (wealthyChildren.Length == 0)
                    {
                        Debug.Log("No wealthy family exists");
                    }
                    else
                    {
                        // Reassigning the target parameter affects only this call. Later tags,
                        // such as TARGET_GIVEN placed after WEALTHY_FAMILY, then describe the
                        // chosen character. Tags placed before this one still use the original
                        // target.
                        target = wealthyChildren[r.Next(wealthyChildren.Length)];
                        
                        result[i] = target.DisplayLastName;
                    }
                    break;
                // Same selection as WEALTHY_FAMILY, using the "Powerful" tag. The chosen character
                // also becomes the target for later tags.
                case DIALOG_TAGS.POWERFUL_FAMILY:
                    Character[] powerfulChildren = CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && Tags.ContainsKey(t) && Tags[t].Contains("Powerful")).ToArray();

                    if (powerfulChildren.Length == 0)
                    {
                        Debug.Log("No powerful family exists");
                    }
                    else
                    {
                        target = powerfulChildren[r.Next(powerfulChildren.Length)];
                        
                        result[i] = target.DisplayLastName;
                    }
                    break;
                // Without a target, a random human other than c who has at least one negative
                // trait is chosen and becomes the target. With a target, only that target's traits
                // are used.
                case DIALOG_TAGS.TARGET_NEGATIVE_TRAIT:
                    if (target == null)
                    {
                        // Traits[t] is intersected with NEGATIVE_TRAITS, and any non-empty overlap
                        // qualifies the character.
                        Character[] negativeTraitsChildren = CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && t != c && Traits.ContainsKey(t) && Traits[t].Intersect(NEGATIVE_TRAITS).Count() > 0).ToArray();
                        
                        if (negativeTraitsChildren.Length == 0)
                        {
                            Debug.Log("no characters have negative traits");
                        }
                        else
                        {
                            target = negativeTraitsChildren[r.Next(negativeTraitsChildren.Length)];

                            string[] traits = Traits[target].Intersect(NEGATIVE_TRAITS).ToArray();

                            // One matching trait is picked at random and lowercased with the
                            // current culture.
                            result[i] = traits[r.Next(traits.Length)].ToLower();
                        }
                    }
                    else if(Traits.ContainsKey(target) && Traits[target].Intersect(NEGATIVE_TRAITS).Count() > 0)
                    {
                        string[] traits = Traits[target].Intersect(NEGATIVE_TRAITS).ToArray();
                        result[i] = traits[r.Next(traits.Length)].ToLower();
                    }
                    else
                    {
                        Debug.Log(target + " does not have a negative trait");
                    }
                    break;
                // Mirrors TARGET_NEGATIVE_TRAIT, using POSITIVE_TRAITS. It also excludes c and
                // sets target when none was given.
                case DIALOG_TAGS.TARGET_POSITIVE_TRAIT:
                    if (target == null)
                    {
                        Character[] positiveTraitsChildren = CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && t != c && Traits.ContainsKey(t) && Traits[t].Intersect(POSITIVE_TRAITS).Count() > 0).ToArray();
                        
                        if (positiveTraitsChildren.Length == 0)
                        {
                            Debug.Log("no characters have positive traits");
                        }
                        else
                        {
                            target = positiveTraitsChildren[r.Next(positiveTraitsChildren.Length)];

                            string[] traits = Traits[target].Intersect(POSITIVE_TRAITS).ToArray();

                            result[i] = traits[r.Next(traits.Length)].ToLower();
                        }
                    }
                    else if(Traits.ContainsKey(target) && Traits[target].Intersect(POSITIVE_TRAITS).Count() > 0)
                    {
                        string[] traits = Traits[target].Intersect(POSITIVE_TRAITS).ToArray();
                        result[i] = traits[r.Next(traits.Length)].ToLower();
                    }
                    else
                    {
                        Debug.Log(target + " does not have a positive trait");
                    }
                    break;
                // Same selection as WEALTHY_FAMILY, using the "Poor" tag. The chosen character
                // also becomes the target for later tags.
                case DIALOG_TAGS.POOR_FAMILY:
                    Character[] poorChildren = CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && Tags.ContainsKey(t) && Tags[t].Contains("Poor")).ToArray();

                    if (poorChildren.Length == 0)
                    {
                        Debug.Log("No poor family exists");
                    }
                    else
                    {
                        target = poorChildren[r.Next(poorChildren.Length)];

                        result[i] = target.DisplayLastName;
                    }
                    break;
                // Returns a full name, not a trait. Unlike the trait cases above, the random pick
                // does not exclude c, so c itself can be chosen.
                case DIALOG_TAGS.TARGET_DRUNK_TRAIT:
                    if (target == null)
                    {
                        // A character qualifies only with the exact trait string "Drunkard".
                        Character[] drunkTraitsChildren = CurrentSimulation.Characters.Where(t => t.Type == AnimalType.HUMAN && Traits.ContainsKey(t) && Traits[t].Contains("Drunkard")).ToArray();

                        if (drunkTraitsChildren.Length == 0)
                        {
                            Debug.Log("no characters have the drunkard trait");
                        }
                        else
                        {
                            target = drunkTraitsChildren[r.Next(drunkTraitsChildren.Length)];
                            result[i] = target.FullName;
                        }
                    }
                    else if (Traits.ContainsKey(target) && Traits[target].Contains("Drunkard"))
                    {
                        result[i] = target.FullName;
                    }
                    else
                    {
                        Debug.Log(target + " does not have the drunkard trait");
                    }
                    break;
                
                // The three pronoun cases choose the female, male or non-binary localized entry
                // from target's gender. A null target leaves the placeholder.
                case DIALOG_TAGS.TARGET_PRONOUN_SUBJECT:
                    if (target != null)
                    {
                        result[i] = GenderedStringLocalized(target.Gender, "Female Pronoun Subject", "Male Pronoun Subject", "NB Pronoun Subject");
                    }
                    else
                    {
                        Debug.Log("target for pronoun subject does not exist");
                    }
                    
                    break;
                case DIALOG_TAGS.TARGET_PRONOUN_OBJECT:
                    if (target != null)
                    {
                        result[i] = GenderedStringLocalized(target.Gender, "Female Pronoun Object", "Male Pronoun Object", "NB Pronoun Object");
                    }
                    else
                    {
                        Debug.Log("target for pronoun object does not exist");
                    }
                    break;
                case DIALOG_TAGS.TARGET_PRONOUN_POSSESSIVE:
                    if (target != null)
                    {
                        result[i] = GenderedStringLocalized(target.Gender, "Female Pronoun Possessive", "Male Pronoun Possessive", "NB Pronoun Possessive");
                    }
                    else
                    {
                        Debug.Log("target for pronoun object does not exist");
                    }
                    break;
                
                case DIALOG_TAGS.TARGET:
                    if (target != null) result[i] = target.FullName;
                    else Debug.Log("no target exists");
                    break;
                case DIALOG_TAGS.TARGET2:
                    if (target2 != null) result[i] = target2.FullName;
                    else Debug.Log("no target exists");
                    break;
                // The time elapsed since FarmTime.InitialTime is divided by the constant with long
                // integer division, so any remainder is dropped and a partial unit counts as zero.
                case DIALOG_TAGS.PLAYTIME_YEARS:
                    result[i] = ((CurrentSimulation.CurrentTime.CurrentTime - FarmTime.InitialTime.CurrentTime) / 7257600L).ToString();
                    break;
                case DIALOG_TAGS.TARGET2_GIVEN:
                    if (target2 != null)
                    {
                        result[i] = target2.DisplayFirstName;
                    }
                    else
                    {
                        Debug.Log("no target exists");
                    }
                    break;
                case DIALOG_TAGS.TARGET_GIVEN:
                    if (target != null)
                    {
                        result[i] = target.DisplayFirstName;
                    }
                    else
                    {
                        Debug.Log("no target exists");
                    }
                    break;
                case DIALOG_TAGS.TARGET_NOUN:
                    if (target != null) result[i] = GenderedStringLocalized(target.Gender, "Female Noun", "Male Noun", "NB Noun");
                    else Debug.Log("no target exists");
                    break;
                case DIALOG_TAGS.TARGET_SPOUSE:
                    if (target != null) result[i] = GenderedStringLocalized(target.Gender, "Female Marriage", "Male Marriage", "NB Marriage");
                    else Debug.Log("no target exists");
                    break;
            }
        }

        // Slots whose tags were never handled, or that only logged, still hold "(Tag not
        // implemented)". The caller receives them unchanged.
        return result;
    }
}
