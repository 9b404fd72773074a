/*
 * Creates new characters for the running simulation and opens and closes the dialogs tied to
 * births, deaths, skill-ups and move-ins. One CreateAdult builds an adult from a BackerCharacter
 * record and can apply a dress-up character code. The other CreateAdult builds a fully random
 * adult. CreateBaby(parent, partner, adopted) makes a newborn and its Parent/Child links, and the
 * parameterless CreateBaby wraps it for the player's household by choosing a spouse, housing and
 * placing the baby, and adding it to the simulation lists. AgeToChild turns a baby into a schooled
 * child with clothes, tags, traits and a hobby, and all of these methods share the Family, Tags,
 * Traits and CharacterToHouses dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;
using SocialSimulator.Data;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using Steamworks;
using ScriptableObjects;
using static SimpleSchedule;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Builds an adult from a backer record: given names are set directly, and missing ones are
    /// filled from random name tokens. Skin, nose and hair ink are random unless the backer's
    /// character code overrides them.
    /// </summary>
    public Character CreateAdult(BackerCharacter backerCharacter, bool ignoreLastName = false)
    {
        // With no character code, the stored backup gender is used; with a code, FEMALE is only a
        // placeholder, because the code block below assigns the gender from code[2].
        Gender gender = string.IsNullOrEmpty(backerCharacter.CharacterCode) ?
            (Gender)backerCharacter.BackupGender :
            Gender.FEMALE;
        Character c = new Character(
            string.Empty,
            string.Empty,
            gender,
            new BlankArtificialIntellegence()
        );
        // Random names are stored as a token plus string table, so UpdateFullName can resolve
        // them, while backer names go in as literal text.
        if (string.IsNullOrEmpty(backerCharacter.FirstName)) {
            string firstName = gender == Gender.FEMALE ? Names.GetFemaleName(Instance.r) : Names.GetMaleName(Instance.r);
            StringTableId table = gender == Gender.FEMALE ? StringTableId.FEMALE_NAMES : StringTableId.MALE_NAMES;
            c.FirstNameToken = firstName;
            c.FirstNameTable = table;
        }
        else {
            c.SetFirstName(backerCharacter.FirstName);
        }
        if (string.IsNullOrEmpty(backerCharacter.LastName)) {
            // With ignoreLastName and no backer surname, the character is left without any
            // last-name token.
            if (!ignoreLastName) {
                string lastName = Names.GetLastName(r);
                c.LastNameToken = lastName;
                c.LastNameTable = StringTableId.LAST_NAMES;
            }
        }
        else {
            c.SetSurname(backerCharacter.LastName);
        }
        c.UpdateFullName();
        // The Family entry must exist before other code indexes Family[c]; OpenDeathDialog, for
        // one, reads it without checking.
        Family[c] = new List<Tuple<Character, string>>();
        CosmeticSlots[] toFill = new CosmeticSlots[]{ CosmeticSlots.SKIN, CosmeticSlots.NOSE };
        foreach (var slot in toFill) {
            List<BaseItem> items = new List<BaseItem>();
            foreach (BaseItem item in BaseItem.AllItemsById.Values) {
                // Candidates are every item tagged with the slot's cosmetic name, except items
                // tagged "Unique"; if none match, the slot is left unset.
                if (item.Tags.Contains(BaseItem.CosmeticNames[slot]) && !item.Tags.Contains("Unique")) {
                    items.Add(item);
                }
            }
            if (items.Count > 0) {
                c.Cosmetics[slot] = items[r.Next(items.Count)];
            }
        }
        c.CosmeticInks[CosmeticSlots.HAIR] = ConfigData.SocialParameters.HairColors[r.Next(ConfigData.SocialParameters.HairColors.Length)];

        // Tags and Traits start empty so AgeToAdult has entries to write into.
        Tags[c] = new List<string>();
        Traits[c] = new string[0];
        c.AddCondition(Condition.NoNeeds);
        AgeToAdult(c);
        c.SetStat("Age", Character.AdultAge);
        // All three MainPersonalityTrait tags are removed first, so exactly one is left after the
        // Demeanor check: "Charming" gives index 0, "Lazy" gives index 1, and any other value,
        // including null, gives index 2.
        Tags[c].Remove(MainPersonalityTrait[0]);
        Tags[c].Remove(MainPersonalityTrait[1]);
        Tags[c].Remove(MainPersonalityTrait[2]);
        if (backerCharacter.Demeanor == "Charming") {
            Tags[c].Add(MainPersonalityTrait[0]);
        }
        else if (backerCharacter.Demeanor == "Lazy") {
            Tags[c].Add(MainPersonalityTrait[1]);
        }
        else {
            Tags[c].Add(MainPersonalityTrait[2]);
        }

        // Any hobby tag already present is stripped, so the backer's single hobby is the only one
        // the character has.
        foreach (HobbyInfo hobby in ConfigData.HobbyInfos.All) {
            Tags[c].Remove(hobby.Tag);
        }
        Tags[c].Add(backerCharacter.Hobby);

        // The backer's trait list replaces whatever the earlier steps left in Traits.
        Traits[c] = backerCharacter.Traits.ToArray();

        // The code is read one character at a time through AlphaNumCodeToInt: [2] gender, [3] age,
        // [4] head, [5] nose, [6] skin, [7] hair colour, [8] clothes dye, and [9 + i] the item for
        // each DressUpScreen slot i. It must therefore be at least 9 + Slots.Length characters
        // long.
        if (!string.IsNullOrWhiteSpace(backerCharacter.CharacterCode)) {
            // Slot item ids are always looked up in the third entry of DressUpCodeVersions.
            DressUpCodeVersion version = ConfigData.DressUpCodeVersions[2];
            string code = backerCharacter.CharacterCode;
            bool isHoodie = false;
            // A value of 1 makes the character elderly, and the Age stat is then OldAge, which
            // feeds into the Born calculation below.
            if (DressUpScreen.AlphaNumCodeToInt(code[3]) == 1) {
                AgeToElderly(c);
                c.SetStat("Age", Character.OldAge);
            }
            // 0 maps to FEMALE, 1 to MALE, and any other value to NB.
            c.Gender = DressUpScreen.AlphaNumCodeToInt(code[2]) == 0 ? Gender.FEMALE : DressUpScreen.AlphaNumCodeToInt(code[2]) == 1 ? Gender.MALE : Gender.NB;
            // A code[4] value of 0 picks item 12001 and any other value picks 12002, because
            // isHoodie is false at this point.
            c.Cosmetics[CosmeticSlots.HEAD] = DressUpScreen.AlphaNumCodeToInt(code[4]) == 0 ?
                (isHoodie ? BaseItem.AllItemsById[12004] : BaseItem.AllItemsById[12001])
                : isHoodie ? BaseItem.AllItemsById[12003] : BaseItem.AllItemsById[12002];
            c.Cosmetics[CosmeticSlots.NOSE] = BaseItem.AllItemsById[DressUpScreen.NoseIds[DressUpScreen.AlphaNumCodeToInt(code[5])]];
            c.Cosmetics[CosmeticSlots.SKIN] = BaseItem.AllItemsById[DressUpScreen.SkinTones[DressUpScreen.AlphaNumCodeToInt(code[6])].Id];
            for (int i = 0; i < DressUpScreen.Slots.Length; i++) {
                DressUpScreen.SlotData data = DressUpScreen.Slots[i];
                // Each slot has its own option list in the version table; a value equal to
                // NoneItem clears the slot instead of assigning an item.
                long id = version.All[i].All[DressUpScreen.AlphaNumCodeToInt(code[9 + i])];
                if (id == DressUpScreen.NoneItem) {
                    c.Cosmetics.Remove(data.Slot);
                }
                else {
                    c.Cosmetics[data.Slot] = BaseItem.AllItemsById[id];
                }
            }
            // Hair and beard share the ink from code[7], so they always match.
            InkType ink = DressUpScreen.HairColors[DressUpScreen.AlphaNumCodeToInt(code[7])].Ink;
            c.CosmeticInks[CosmeticSlots.HAIR] = ink;
            c.CosmeticInks[CosmeticSlots.BEARD] = ink;
            c.CosmeticInks[CosmeticSlots.CLOTHES] = DressUpScreen.DyeColors[DressUpScreen.AlphaNumCodeToInt(code[8])].Dye;
        }
        // Born is counted back from the current time by the Age stat; for example, at time 5000
        // with Age 1800, Born is 3200.
        c.SetStat("Born", CurrentSimulation.CurrentTime.CurrentTime - c.GetStat("Age"));
        // Keeps the backer's row on the character so it can be traced back to this record.
        c.BackerCharacter = backerCharacter.Row;
        return c;
    }

    /// <summary>
    /// Makes a random adult: a 50/50 gender, a random first name and surname, and random skin, nose
    /// and hair ink. The inventory and alwaysHat arguments are passed on to AgeToAdult.
    /// </summary>
    public Character CreateAdult(StartingInventory inventory = null, bool alwaysHat = false)
    {
        Gender gender = r.Next(2) == 1 ? Gender.FEMALE : Gender.MALE;
        string firstName = gender == Gender.FEMALE ? Names.GetFemaleName(Instance.r) : Names.GetMaleName(Instance.r);
        StringTableId table = gender == Gender.FEMALE ? StringTableId.FEMALE_NAMES : StringTableId.MALE_NAMES;
        string lastName = Names.GetLastName(r);
        // Unlike the backer overload, the localized names are given to the constructor, and the
        // tokens are then stored so UpdateFullName can rebuild them.
        Character c = new Character(
            GetLocalizedString(firstName, table),
            GetLocalizedString(lastName, StringTableId.LAST_NAMES),
            gender,
            new BlankArtificialIntellegence()
        );
        c.FirstNameToken = firstName;
        c.FirstNameTable = table;
        c.LastNameToken = lastName;
        c.LastNameTable = StringTableId.LAST_NAMES;
        c.UpdateFullName();
        Family[c] = new List<Tuple<Character, string>>();
        CosmeticSlots[] toFill = new CosmeticSlots[]{ CosmeticSlots.SKIN, CosmeticSlots.NOSE };
        foreach (var slot in toFill) {
            List<BaseItem> items = new List<BaseItem>();
            foreach (BaseItem item in BaseItem.AllItemsById.Values) {
                if (item.Tags.Contains(BaseItem.CosmeticNames[slot]) && !item.Tags.Contains("Unique")) {
                    items.Add(item);
                }
            }
            if (items.Count > 0) {
                c.Cosmetics[slot] = items[r.Next(items.Count)];
            }
        }
        c.CosmeticInks[CosmeticSlots.HAIR] = ConfigData.SocialParameters.HairColors[r.Next(ConfigData.SocialParameters.HairColors.Length)];

        Tags[c] = new List<string>();
        Traits[c] = new string[0];
        c.AddCondition(Condition.NoNeeds);
        AgeToAdult(c, inventory, alwaysHat);
        c.SetStat("Age", Character.AdultAge);

        c.SetStat("Born", CurrentSimulation.CurrentTime.CurrentTime - c.GetStat("Age"));
        return c;
    }

    /// <summary>
    /// Creates the player's next child, gives it the player's house, places entity 27 in the
    /// bed-scene plot, puts the baby at the house's bed location and adds it to the simulation's
    /// character lists.
    /// </summary>
    public Character CreateBaby()
    {
        //find a spouse
        Character spouse = null;
        // The first choice is a spouse of the player who does not have LivesOff set.
        foreach (Character character in CurrentSimulation.Characters)
        {
            if (!character.LivesOff)
            {
                if (Family.ContainsKey(character) && Family[character].Any(relation => relation.Item1 == PlayerCharacter && relation.Item2 == "Spouse"))
                {
                    spouse = character;
                    break;
                }
            }
        }
        if (spouse == null)
        {
            List<Character> potentialSpouses = new List<Character>();
            foreach (Character character in CurrentSimulation.Characters)
            {
                // The fallback considers every spouse of the player, whether or not LivesOff is
                // set.
                if (Family.ContainsKey(character) && Family[character].Any(relation => relation.Item1 == PlayerCharacter && relation.Item2 == "Spouse"))
                {
                    potentialSpouses.Add(character);
                }
            }
            if (potentialSpouses.Count == 1)
            {
                spouse = potentialSpouses[0];
            }
            else if (potentialSpouses.Count > 1)
            {
                // Sorts by the "Died" stat in descending order, and anyone without that stat
                // counts as dying at the initial time. For example, spouses who died at 500 and
                // 300 are ordered 500 first, so the most recent is chosen.
                potentialSpouses.Sort((Character c0, Character c1) =>
                {
                    //We want to pick the spouse which has most recently died (or is alive and widowed)
                    return (int)(c1.GetStat("Died", FarmTime.InitialTime.CurrentTime) - c0.GetStat("Died", FarmTime.InitialTime.CurrentTime));
                });
                spouse = potentialSpouses[0];
            }
        }
        // The spouse may still be null here, and AdoptNextBoat decides whether the baby is
        // adopted.
        Character baby = CreateBaby(PlayerCharacter, spouse, Instance.AdoptNextBoat);
        // Must be set before the destination lookup further down, which reads
        // CharacterToHouses[baby].
        CharacterToHouses[baby] = PlayerHouse;
        //find a plot
        Plot relevantPlot = null;
        // Finds the plot whose base name matches the spawn info for the player house's bed scene;
        // the outer loop stops at the first match.
        for (int i = 0; i < SpawnIds.Infos.Length; i++)
        {
            if (SpawnIds.Infos[i].Scene == PlayerHouse.BedScene)
            {
                for (int j = 0; j < CurrentSimulation.Plots.Count; j++)
                {
                    if (CurrentSimulation.Plots[j].Base.Name == SpawnIds.Infos[i].Name)
                    {
                        relevantPlot = CurrentSimulation.Plots[j];
                        break;
                    }
                }
            }
            if (relevantPlot != null)
            {
                break;
            }
        }

        //if the plot is found, create a crib in it
        if (relevantPlot != null)
        {
            List<Entity> cribs = new List<Entity>();
            for (int x = 0; x < relevantPlot.Entities.Length; x++)
            {
                for (int z = 0; z < relevantPlot.Entities[x].Length; z++)
                {
                    // Collects every entity with base id 100 by scanning x then z, so the last one
                    // found has the highest x, and the highest z within that x.
                    if (relevantPlot.Entities[x][z] != null && relevantPlot.Entities[x][z].EntityState.Base.Id == 100)
                    {
                        cribs.Add(relevantPlot.Entities[x][z]);
                    }
                }
            }
            if (cribs.Count > 0)
            {
                Entity oldCrib = cribs[cribs.Count - 1];
                Dim2 dim2 = relevantPlot.GetDimensionFromId(oldCrib.UId);
                // Entity 27 is requested at that entity's grid position; if no entity with id 100
                // exists, nothing is placed.
                PlaceIfPlaceable(BaseEntity.BaseEntityById[27], relevantPlot, dim2.x, dim2.z, 0);
            }
        }
        //if the plot was not found, create a plot with a crib in it
        else
        {
            foreach (Plot plot in CurrentSimulation.Plots)
            {
                // Only the first plot whose base id equals the configured house-layout plot is
                // searched, because of the break below.
                if (plot.Base.Id == ConfigData.HouseLayout.Plot)
                {
                    List<Entity> cribs = new List<Entity>();
                    for (int x = 0; x < plot.Entities.Length; x++)
                    {
                        for (int z = 0; z < plot.Entities[x].Length; z++)
                        {
                            if (plot.Entities[x][z] != null && plot.Entities[x][z].EntityState.Base.Id == 100)
                            {
                                cribs.Add(plot.Entities[x][z]);
                            }
                        }
                    }
                    //put a crib down
                    if (cribs.Count > 0)
                    {
                        Entity oldCrib = cribs[cribs.Count - 1];
                        Dim2 dim2 = plot.GetDimensionFromId(oldCrib.UId);
                        PlaceIfPlaceable(BaseEntity.BaseEntityById[27], plot, dim2.x, dim2.z, 0);
                    }
                    break;
                }
            }
        }

        // Places the baby at the bed destination of its house, looked up by scene and then by
        // location name.
        UnityDestination destination = _atlas.DestinationsBySceneAndName[CharacterToHouses[baby].BedScene][CharacterToHouses[baby].BedLocation];
        baby.Location = new UnityLocation
        {
            Scene = destination.Scene,
            LastKnownLocation = new SerializableVector3(destination.Position),
            First = destination
        };

        // The baby joins all three lists, so it counts as present and met, and FirstTalk marks it
        // for a first conversation.
        CurrentSimulation.AllCharacters.Add(baby);
        CurrentSimulation.Characters.Add(baby);
        CurrentSimulation.MeetCharacters.Add(baby);
        FirstTalk[baby] = true;

        // Overwrites the Born value that CreateBaby(parent, …) already set, using the same current
        // time.
        baby.SetStat("Born", CurrentSimulation.CurrentTime.CurrentTime);
        return baby;
    }

    /// <summary>
    /// Makes a newborn of parent and partner, who may be null. Without a partner, a born baby's
    /// other parent is the one named by parent's "PregnantPartner" stat. The baby gets a random
    /// first name for its gender, parent's surname, the baby AGE cosmetic and Parent/Child links
    /// with both parents. A born baby takes its skin and nose from one of its parents; an adopted
    /// one gets random ones, as a new adult does. The caller gives it a house and adds it to the
    /// simulation's lists.
    /// </summary>
    public Character CreateBaby(Character parent, Character partner = null, bool adopted = false)
    {
        // The "PregnantPartner" stat is an index into AllCharacters. For example, a value of 4
        // with 10 characters names AllCharacters[4], while a negative or too-large value leaves
        // the baby with a single parent.
        if (partner == null && !adopted && parent.HasStat("PregnantPartner"))
        {
            int partnerIndex = (int)parent.GetStat("PregnantPartner");
            if (partnerIndex >= 0 && partnerIndex < CurrentSimulation.AllCharacters.Count)
            {
                partner = CurrentSimulation.AllCharacters[partnerIndex];
            }
        }
        Gender gender = r.Next(2) == 1 ? Gender.FEMALE : Gender.MALE;
        string firstName = gender == Gender.FEMALE ? Names.GetFemaleName(Instance.r) : Names.GetMaleName(Instance.r);
        StringTableId table = gender == Gender.FEMALE ? StringTableId.FEMALE_NAMES : StringTableId.MALE_NAMES;
        Character c = new Character(
            GetLocalizedString(firstName, table),
            parent.Surname,
            gender,
            new BlankArtificialIntellegence()
        );
        c.FirstNameToken = firstName;
        c.FirstNameTable = table;
        // The surname token and table are copied from parent, not partner, so the baby's full name
        // follows the first parent.
        c.LastNameToken = parent.LastNameToken;
        c.LastNameTable = parent.LastNameTable;
        c.UpdateFullName();

        List<Character> parents = new List<Character> { parent };
        if (partner != null)
        {
            parents.Add(partner);
        }
        Family[c] = new List<Tuple<Character, string>>();
        foreach (Character p in parents)
        {
            Family[c].Add(new Tuple<Character, string>(p, "Parent"));
            // Creates a Family entry for a parent that lacks one, so the Child link can always be
            // added.
            if (!Family.ContainsKey(p))
                Family[p] = new List<Tuple<Character, string>>();
            Family[p].Add(new Tuple<Character, string>(c, "Child"));
        }

        CosmeticSlots[] toFill = new CosmeticSlots[]{ CosmeticSlots.SKIN, CosmeticSlots.NOSE };
        foreach (var slot in toFill) {
            List<BaseItem> items = new List<BaseItem>();
            // A born baby picks at random from its parents' skin or nose items. If no parent has
            // one, or the baby is adopted, it falls back to the random non-"Unique" pool.
            if (!adopted) {
                foreach (Character p in parents) {
                    if (p.Cosmetics.ContainsKey(slot)) {
                        items.Add(p.Cosmetics[slot]);
                    }
                }
            }
            if (items.Count == 0) {
                foreach (BaseItem item in BaseItem.AllItemsById.Values) {
                    if (item.Tags.Contains(BaseItem.CosmeticNames[slot]) && !item.Tags.Contains("Unique")) {
                        items.Add(item);
                    }
                }
            }
            if (items.Count > 0) {
                c.Cosmetics[slot] = items[r.Next(items.Count)];
            }
        }
        c.CosmeticInks[CosmeticSlots.HAIR] = ConfigData.SocialParameters.HairColors[r.Next(ConfigData.SocialParameters.HairColors.Length)];
        // The AGE slot holds the baby item, which AgeToChild later replaces with the kid item.
        c.Cosmetics[CosmeticSlots.AGE] = BaseItem.AllItemsById[Character.BabyItemId];

        Tags[c] = new List<string> { "Baby" };
        Traits[c] = new string[0];
        c.AddCondition(Condition.NoNeeds);
        c.SetStat("Age", 0);
        c.SetStat("Born", CurrentSimulation.CurrentTime.CurrentTime);
        return c;
    }

    /// <summary>
    /// Shows the baby dialog for the player's first spouse who is not tagged "Ghost"; with no such
    /// spouse it only clears _babyDialogOpen.
    /// </summary>
    public void OpenBabyDialog()
    {
        // The open sound plays only when no menu is already open.
        if (!MenuOpen)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        }
        Character spouse = null;
        foreach (Character character in CurrentSimulation.Characters)
        {
            // The Tags.ContainsKey check guards the Tags[character] lookup for characters without
            // tag entries.
            if (Tags.ContainsKey(character) && !Tags[character].Contains("Ghost") && Family.ContainsKey(character) && Family[character].Any(relation => relation.Item1 == PlayerCharacter && relation.Item2 == "Spouse"))
            {
                spouse = character;
                break;
            }
        }
        if (spouse == null)
        {
            _babyDialogOpen = false;
            return;
        }
        BabyDialog.Initialize(spouse);
        BabyDialog.gameObject.SetActive(true);
    }

    public void CloseBabyDialog()
    {
        _babyDialogOpen = false;
        BabyDialog.gameObject.SetActive(false);
    }

    public void OpenBirthDialog()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.BABY_MENU);
        // Opening this dialog creates the baby at once and adds it to the simulation, before the
        // dialog is shown; the achievement is claimed on every call.
        Character baby = CreateBaby();
        BirthDialog.Initialize(baby);
        BirthDialog.gameObject.SetActive(true);
        ClaimAchievement(Achievement.ACH_HAVE_CHILD);
    }

    public void CloseBirthDialog()
    {
        _babyNameOpen = false;
        BirthDialog.gameObject.SetActive(false);
    }

    public void OpenSkillUpDialog(int skillIndex, int newLevel)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.LEVEL_UP);
        SkillUpDialog.Initialize(skillIndex, newLevel);
        SkillUpDialog.gameObject.SetActive(true);
    }

    public void CloseSkillUpDialog()
    {
        SkillUpDialog.gameObject.SetActive(false);
    }

    public void OpenMoveInDialog()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        MoveInDialog.Init();
        MoveInDialog.gameObject.SetActive(true);
    }

    public void CloseMoveInDialog()
    {
        _moveInOpen = false;
        MoveInDialog.gameObject.SetActive(false);
    }

    public void OpenDeathDialog()
    {
        if (!MenuOpen)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        }
        // Walks the Family tree breadth-first along "Child" links, starting from the player.
        // Children with LivesOff set are still walked, so their descendants can be listed, but
        // they are not listed themselves.
        List<Character> offspring = new List<Character>();
        List<Character> queue = new List<Character>()
        {
            PlayerCharacter
        };
        while (queue.Count > 0)
        {
            Character next = queue[0];
            if (next != PlayerCharacter && !next.LivesOff)
            {
                offspring.Add(next);
            }
            queue.RemoveAt(0);
            // Every descendant must have a Family entry, which CreateBaby always creates.
            foreach (Tuple<Character, string> relation in Family[next])
            {
                if (relation.Item2 == "Child")
                {
                    queue.Add(relation.Item1);
                }
            }
        }
        // Then adds anyone else living in the player house, skipping characters already listed.
        offspring.AddRange(CurrentSimulation.Characters.Where(c => CharacterToHouses.ContainsKey(c) && CharacterToHouses[c] == PlayerHouse && !offspring.Contains(c)));
        DeathDialog.Initialize(PlayerCharacter, offspring.ToArray());
        DeathDialog.gameObject.SetActive(true);
    }

    public void CloseDeathDialog()
    {
        _deathOpen = false;
        DeathDialog.gameObject.SetActive(false);
        // Restores the game speed from SpeedMultiplier when the dialog closes.
        UnityEngine.Time.timeScale = SpeedMultiplier;
    }

    bool CanAddToPlayerHouse()
    {
        // True while the player house holds fewer residents than MaxPeople; for example, 3
        // residents with MaxPeople 4 gives true.
        return CurrentSimulation.Characters.Where(c => CharacterToHouses.ContainsKey(c) && CharacterToHouses[c] == PlayerHouse).Count() < PlayerHouse.MaxPeople;
    }

    /// <summary>
    /// Turns a baby into a child. It swaps the age item, enrols the child as a Student with an
    /// empty schedule, handles the crib, and dresses the child. It also gives the "Child" tag, a
    /// child tag, traits up to two and a hobby.
    /// </summary>
    void AgeToChild(Character c)
    {
        c.Cosmetics[CosmeticSlots.AGE] = BaseItem.AllItemsById[Character.KidItemId];
        Professions[c] = Student;
        CurrentSimulation.SimpleScheduleBills.Add(c);
        
        
        // The player's own children are added to MeetCharacters once and FindCrib(true) is called.
        // Other children have the base-id-22 entity at their house's baby scene and location
        // marked for deletion, or a warning is logged if none is found.
        if (Family[c].Any(relation => relation.Item1 == PlayerCharacter && relation.Item2 == "Parent"))
        {
            if (!CurrentSimulation.MeetCharacters.Contains(c))
            {
                CurrentSimulation.MeetCharacters.Add(c);
            }
            FindCrib(true);
        }
        else
        {
            House house = CharacterToHouses[c];
            Entity oldCrib = CurrentSimulation.EntitiesByEntityState.Where(entity => entity.Key.Base.Id == 22).SelectMany(kvp => kvp.Value).FirstOrDefault(entity => entity.Destination.Scene == house.BabyScene && entity.Destination.Name == house.BabyLocation);
            if (oldCrib != null)
            {
                oldCrib.MarkedForDelete = true;
            }
            else
            {
                Debug.LogWarning("Could not find " + c.FullName + "'s crib");
            }
        }

        // Clears the tag and the CharacterData entry for whatever profession Professions[c] holds,
        // so the Student tag and data added below end up with one copy each.
        if (Professions.ContainsKey(c))
        {
            Profession oldProfession = Professions[c];
            Tags[c].Remove(oldProfession.name);
            if (ProfessionData.ContainsKey(oldProfession) && ProfessionData[oldProfession].CharacterData.ContainsKey(c))
            {
                ProfessionData[oldProfession].CharacterData.Remove(c);
            }
        }
        // The Student ProfessionData is created on first use, with item-keyed dictionaries that
        // use ItemComparer.
        if (!ProfessionData.ContainsKey(Student))
        {
            ProfessionData[Student] = new ProfessionData
            {
                CharacterData = new Dictionary<Character, ProfessionCharacterData>(),
                Inventory = new Dictionary<StaticItem, int>(ItemComparer.Singleton),
                SoldItems = new Dictionary<StaticItem, int>(ItemComparer.Singleton),
            };
        }
        Tags[c].Add(Student.name);
        ProfessionData[Student].CharacterData[c] = new ProfessionCharacterData
        {
            Ranking = ProfessionRanking.HEAD
        };
        Schedules[c] = new SimpleSchedule
        {
            Slots = new Slot[0]
        };
        
        //Give items from the list of valid child clothes
        List<CosmeticSlots> slots = new List<CosmeticSlots>()
        {
            CosmeticSlots.CLOTHES,
            CosmeticSlots.HAIR,
            CosmeticSlots.SHOES,
            CosmeticSlots.HEAD,
        };
        // Glasses and a hat are each added with their own configured chance, on top of the four
        // fixed slots.
        if (r.NextDouble() < ConfigData.SocialParameters.ChildGlassesChance)
        {
            slots.Add(CosmeticSlots.GLASSES);
        }
        if (r.NextDouble() < ConfigData.SocialParameters.ChildHatChance)
        {
            slots.Add(CosmeticSlots.HAT);
        }
        foreach (CosmeticSlots slot in slots)
        {
            List<BaseItem> items = new List<BaseItem>();
            foreach (BaseItem item in BaseItem.AllItemsById.Values)
            {
                if (item.Tags.Contains(BaseItem.CosmeticNames[slot]))
                {
                    //Glasses are both child and adult, so they don't need to have the child tag
                    if (slot == CosmeticSlots.GLASSES || item.Tags.Contains("Child"))
                    {
                        // Items must carry the character's gender tag, where any gender other than
                        // FEMALE uses "Male". Items tagged "Costume", "Funeral" or "Napoleon", and
                        // item 23007, are excluded. If no item matches, the slot keeps its
                        // previous item.
                        if (item.Tags.Contains(c.Gender == Gender.FEMALE ? "Female" : "Male") && !item.Tags.Contains("Costume") && !item.Tags.Contains("Funeral") && !item.Tags.Contains("Napoleon") && item.Id != 23007)
                        {
                            items.Add(item);
                        }
                    }
                }
            }
            if (items.Count > 0)
            {
                c.Cosmetics[slot] = items[r.Next(items.Count)];
            }
            if (slot == CosmeticSlots.CLOTHES)
            {
                // Only clothes get a random ink, chosen from the CosmeticInks array.
                c.CosmeticInks[slot] = CosmeticInks[r.Next(CosmeticInks.Length)];
            }
        }
        Tags[c].Remove("Baby");
        Tags[c].Add("Child");

        //give one child trait
        string[] childTraits = new string[]
        {
            "Friendly", "Polite",
        };
        // Adds one of the two child tags to Tags; this is separate from the Traits array handled
        // below.
        Tags[c].Add(childTraits[r.Next(childTraits.Length)]);

        if (!Traits.ContainsKey(c))
        {
            Traits[c] = new string[0];
        }

        int numAlreadyHas = 0;
        // The candidates are TRAITS minus NON_CHILD_TRAITS, the traits already held and those
        // traits' opposites. numAlreadyHas counts only held traits that appear in TRAITS.
        List<string> traits = new List<string>(TRAITS);

        foreach (string traitTag in TRAITS)
        {
            if (NON_CHILD_TRAITS.Contains(traitTag))
            {
                traits.Remove(traitTag);
            }
            else if (Traits[c].Contains(traitTag))
            {
                traits.Remove(traitTag);
                if (OPPOSITE_TRAITS.ContainsKey(traitTag))
                {
                    traits.Remove(OPPOSITE_TRAITS[traitTag]);
                }
                numAlreadyHas++;
            }
        }

        List<string> newTraits = new List<string>(Traits[c]);
        // Tops the child up to two traits and removes each pick and its opposite from the pool.
        // For example, one held trait adds one more, two or more add none, and an empty pool stops
        // the loop early.
        for (int i = numAlreadyHas; i < 2 && traits.Count > 0; i++)
        {
            string newTrait = traits[r.Next(traits.Count)];
            newTraits.Add(newTrait);

            traits.Remove(newTrait);
            if (OPPOSITE_TRAITS.ContainsKey(newTrait))
            {
                traits.Remove(OPPOSITE_TRAITS[newTrait]);
            }
        }
        Traits[c] = newTraits.ToArray();
        // Known-trait flags are padded with false so their array matches the new trait count; for
        // example, 1 flag and 2 traits adds one false.
        if (KnownTraits != null && KnownTraits.ContainsKey(c))
        {
            List<bool> knownTraits = KnownTraits[c].ToList();
            knownTraits.AddRange(new bool[newTraits.Count - knownTraits.Count]);
            KnownTraits[c] = knownTraits.ToArray();
        }
        

        //Give random hobby
        string hobbyTag = ConfigData.HobbyInfos.All[r.Next(ConfigData.HobbyInfos.All.Length)].Tag;
        Tags[c].Add(hobbyTag);

        // In developer mode, a mail from the child announces the change.
        if (DEVELOPER_MODE)
        {
            Mail.Add(new Mail
            {
                Title = "Debug: Baby -> Child",
                Message = c.FullName + " grew up!",
                Sender = c,
                Date = CurrentSimulation.CurrentTime.CurrentTime
            });
        }

        c.SetStat("IdleType", 2);
        c.SetStat("WalkType", 2);
        c.SetStat("TalkType", 2);
    }
}
