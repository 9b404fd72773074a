/*
 * A hover card for one character shows the following details: name, age stage with a progress bar,
 * profession, gender symbol, traits, hobbies, family portraits, favorite items and home. For
 * characters outside the current simulation's Characters or inside its LimboBills, it also shows
 * life dates and cause of death. SetCharacter, Start and OnEnable all rebuild the card through
 * SetAttributes, which reads dictionaries on GameData.Instance keyed by the character and turns UI
 * slots on or off to match. Update runs every frame. It moves the card to the mouse unless a
 * gamepad is active and mirrors the layout when it would overrun the right screen edge. It also
 * reveals Child only after ItemInfoWaitTime seconds of unscaled time.
 */
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using SocialSimulator;
using System.Globalization;

public class CharacterInfoHover : MonoBehaviour
{
    public TextMeshProUGUI Name, Profession, AgeGroup;
    /// <summary>
    /// Its x scale is set to the fraction of the current age stage already lived, so 0 is an empty
    /// bar and 1 is a full one.
    /// </summary>
    public RectTransform AgeFill;
    public GameObject AgeBar;
    public Image Gender;
    /// <summary>
    /// This holds the visible content. It is hidden on every rebuild and shown by Update once
    /// WaitTime passes the configured delay.
    /// </summary>
    public GameObject Child;
    /// <summary>
    /// Seconds since the last rebuild, counted in unscaled time so the delay still runs out when
    /// Time.timeScale is 0.
    /// </summary>
    public float WaitTime;
    public TextMeshProUGUI[] Trait;
    /// <summary>
    /// Family, Relation and Portrait are parallel arrays that share one slot index. The family loop
    /// bounds the index only by Family.Length, so the other two need at least that many entries.
    /// </summary>
    public GameObject[] Family;
    public TextMeshProUGUI[] Relation;
    public VillagerPortrait[] Portrait;
    public TradeItemBox[] TradeItemBoxes;
    /// <summary>
    /// This is true while FlipFirst and FlipSecond are mirrored. Update negates their x scale only
    /// when the needed state differs from this, because negating twice restores the original.
    /// </summary>
    public bool Flip = false;
    public RectTransform FlipFirst, FlipSecond;
    public TextMeshProUGUI Home;
    public TextMeshProUGUI CauseOfDeath;
    public TextMeshProUGUI LifeDates;

    /// <summary>
    /// When this is null, a rebuild only resets the timer and hides Child, and the labels keep
    /// their previous text.
    /// </summary>
    public Character CurrentCharacter;

    public Sprite FemaleSymbol, MaleSymbol, NBSymbol;

    public TextMeshProUGUI[] Hobbies;

    void Start()
    {
        SetAttributes();
    }
    /// <summary>
    /// The card rebuilds on every re-enable, so reopening it starts the reveal delay again. Unity
    /// runs Start after the first OnEnable, so the first activation rebuilds twice.
    /// </summary>
    private void OnEnable()
    {
        SetAttributes();
    }
    void Update()
    {
        // With a gamepad active the card keeps its current position and only the flip check and
        // the reveal timer run.
        if (GameInputManager.GamepadActive)
        {
            // This is so that you can see the UI when it's on the right side of the screen as well.
            if (GameData.Instance != null)
            {
                bool flip = false;
                // This projects a point one FlipFirst width to the right of the card into screen
                // pixels. Abs keeps a mirrored scale from turning the width negative. For example,
                // a card at x 1800 with a 300-pixel panel reaches 2100, which is past a 1920-wide
                // screen, so it flips.
                if (GameData.Instance.UICamera.WorldToScreenPoint(transform.position + new Vector3(FlipFirst.rect.width * Mathf.Abs(FlipFirst.lossyScale.x), 0, 0)).x > Screen.width)
                {
                    flip = true;
                }
                if (flip != Flip)
                {
                    Flip = flip;
                    // Negating x mirrors the panel about its pivot so it opens toward the left,
                    // and y and z are forced back to 1.
                    FlipFirst.localScale = new Vector3(FlipFirst.localScale.x * -1, 1, 1);
                    FlipSecond.localScale = new Vector3(FlipSecond.localScale.x * -1, 1, 1);
                }
            }
            WaitTime += Time.unscaledDeltaTime;
            if (GameData.Instance != null && WaitTime > GameData.Instance.ItemInfoWaitTime)
            {
                Child.SetActive(true);
            }
        }
        // Calculate what's up to do position ourselves based on the mouse's current position.
        else
        {
            // In mouse mode the card follows the pointer each frame, and the flip is checked after
            // the move.
            var screenPos = Mouse.current.position.ReadValue();
            var pos3d = new Vector3(screenPos.x, screenPos.y, 0);
            if (GameData.Instance != null)
            {
                Vector3 worldPos;
                // This converts the screen point onto the UI canvas plane through the UI camera.
                // If no point is found, the card stays where it was the previous frame.
                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, pos3d, GameData.Instance.UICamera, out worldPos))
                {
                    transform.position = worldPos;
                }
                // This is so that you can see the UI when it's on the right side of the screen as well.
                bool flip = false;
                if (GameData.Instance.UICamera.WorldToScreenPoint(transform.position + new Vector3(FlipFirst.rect.width * Mathf.Abs(FlipFirst.lossyScale.x), 0, 0)).x > Screen.width)
                {
                    flip = true;
                }
                if (flip != Flip)
                {
                    Flip = flip;
                    FlipFirst.localScale = new Vector3(FlipFirst.localScale.x * -1, 1, 1);
                    FlipSecond.localScale = new Vector3(FlipSecond.localScale.x * -1, 1, 1);
                }
            }

            WaitTime += Time.unscaledDeltaTime;
            if (GameData.Instance != null && WaitTime > GameData.Instance.ItemInfoWaitTime)
            {
                Child.SetActive(true);
            }
        }
    }

    /// <summary>
    /// This replaces the shown character and rebuilds, which also restarts the reveal delay.
    /// </summary>
    public void SetCharacter(Character c)
    {
        CurrentCharacter = c;
        SetAttributes();
    }

    /// <summary>
    /// This resets the delay, positions the card, then fills each section in turn. When
    /// GameData.Instance is missing, only the name, age, profession and gender parts update.
    /// </summary>
    private void SetAttributes()
    {
        WaitTime = 0;
        Child.SetActive(false);
        // Update runs once here so position and flip are correct before the first frame draws. It
        // also adds one frame's delta to WaitTime, so a very small ItemInfoWaitTime can reveal
        // Child immediately.
        Update();
        // The real name shows only for characters already in MeetCharacters; with no GameData the
        // name always reads "???".
        bool meetAlready = null != GameData.Instance && GameData.Instance.CurrentSimulation.MeetCharacters.Contains(CurrentCharacter);
        if (CurrentCharacter != null)
        {
            Name.text = meetAlready ? CurrentCharacter.FullName : "???";

            string ageGroup = string.Empty;
            if (CurrentCharacter.IsBaby())
            {
                ageGroup = GameData.GetLocalizedUIString("Character - Age - Baby");
                // Baby progress is Age / KidAge. With KidAge 10 and Age 5, the bar is half full.
                float ageRat = CurrentCharacter.GetStat("Age", 0) / (float)Character.KidAge;

                AgeFill.localScale = new Vector3(ageRat, 1, 1);

                // The bar is hidden when aging is OFF or there is no GameData.
                AgeBar.SetActive(GameData.Instance != null && GameData.Instance.AgingMode != AgingMode.OFF);
            }
            else if (CurrentCharacter.IsKid())
            {
                ageGroup = GameData.GetLocalizedUIString("Character - Age - Child");
                // Child progress is measured from KidAge to AdultAge. With KidAge 10, AdultAge 20
                // and Age 15, the value is 5/10 = 0.5.
                float ageRat = (CurrentCharacter.GetStat("Age", 0) - Character.KidAge) / (float)(Character.AdultAge - Character.KidAge);

                AgeFill.localScale = new Vector3(ageRat, 1, 1);

                AgeBar.SetActive(GameData.Instance != null && GameData.Instance.AgingMode != AgingMode.OFF);
            }
            else if (CurrentCharacter.IsAdult())
            {
                ageGroup = GameData.GetLocalizedUIString("Character - Age - Adult");
                float ageRat = (CurrentCharacter.GetStat("Age", 0) - Character.AdultAge) / (float)(Character.OldAge - Character.AdultAge);

                AgeFill.localScale = new Vector3(ageRat, 1, 1);

                AgeBar.SetActive(GameData.Instance != null && GameData.Instance.AgingMode != AgingMode.OFF);
            }
            else if (CurrentCharacter.IsElder())
            {
                ageGroup = GameData.GetLocalizedUIString("Character - Age - Elder");
                // Elders have no later stage, so the bar is hidden and AgeFill keeps its old
                // scale.
                AgeBar.SetActive(false);
            }
            // If none of the four stage checks match, the label is left empty.
            AgeGroup.text = ageGroup;

            // The profession appears only when the character has one and it is not the Retired
            // profession. A blank ProfessionName falls back to the asset name, and otherwise the
            // name is localized for the character's gender.
            if (GameData.Instance != null && GameData.Instance.Professions.ContainsKey(CurrentCharacter) && GameData.Instance.Professions[CurrentCharacter] != GameData.Instance.Retired)
            {
                Profession.text = string.IsNullOrWhiteSpace(GameData.Instance.Professions[CurrentCharacter].ProfessionName) ? GameData.Instance.Professions[CurrentCharacter].name : GameData.GetLocalizedProfession(GameData.Instance.Professions[CurrentCharacter].ProfessionName, CurrentCharacter.Gender);
            }
            else
            {
                Profession.text = string.Empty;
            }

            // Any gender other than FEMALE or MALE gets the NB symbol.
            Gender.sprite = CurrentCharacter.Gender == SocialSimulator.Data.Gender.FEMALE ? FemaleSymbol : CurrentCharacter.Gender == SocialSimulator.Data.Gender.MALE ? MaleSymbol : NBSymbol;

            if (GameData.Instance != null)
            {
                if (GameData.Instance.Traits != null && GameData.Instance.Traits.ContainsKey(CurrentCharacter))
                {
                    var traits = GameData.Instance.Traits[CurrentCharacter];

                    // Slots fill up to the smaller of the trait count and the slot count.
                    // KnownTraits holds one flag per trait index, and a character missing from
                    // KnownTraits shows every trait as "???".
                    for (int i = 0; i < traits.Length && i < Trait.Length; i++)
                    {
                        Trait[i].gameObject.SetActive(true);
                        if (GameData.Instance.KnownTraits.ContainsKey(CurrentCharacter) && GameData.Instance.KnownTraits[CurrentCharacter][i])
                        {
                            Trait[i].text = GameData.GetLocalizedTrait(traits[i], CurrentCharacter.Gender);
                        }
                        else
                        {
                            Trait[i].text = "???";
                        }
                    }
                    // This starts at traits.Length, so it does nothing when there are at least as
                    // many traits as slots.
                    for (int i = traits.Length; i < Trait.Length; i++)
                    {
                        Trait[i].gameObject.SetActive(false);
                    }
                }
                else
                {
                    for (int i = 0; i < Trait.Length; i++)
                    {
                        Trait[i].gameObject.SetActive(false);
                    }
                }

                // This fills the hobby labels from the character's tags.
                if (GameData.Instance.Tags.ContainsKey(CurrentCharacter))
                {
                    // index counts filled slots separately from i because tags that match no
                    // HobbyInfo are skipped. For example, tags [A, X, B] where X is not a hobby
                    // fill slots 0 and 1.
                    var index = 0;
                    var tags = GameData.Instance.Tags[CurrentCharacter];
                    var allHobbyInfos = GameData.Instance.ConfigData.HobbyInfos.All;
                    // An empty set is used for a character with no entry, so all of that
                    // character's hobbies read "???".
                    var knownHobbies = GameData.Instance.KnownHobbies.ContainsKey(CurrentCharacter) ? GameData.Instance.KnownHobbies[CurrentCharacter] : new HashSet<string>();

                    for (int i = 0; i < tags.Count && index < Hobbies.Length; i++)
                    {
                        for (int j = 0; j < allHobbyInfos.Length; j++)
                        {
                            if (tags[i] == allHobbyInfos[j].Tag)
                            {
                                Hobbies[index].gameObject.SetActive(true);

                                if (knownHobbies.Contains(tags[i]))
                                {
                                    Hobbies[index].text = GameData.GetLocalizedHobbyString(allHobbyInfos[j].DisplayName);
                                }
                                else
                                {
                                    Hobbies[index].text = "???";
                                }

                                index++;

                                // This stops at the first matching hobby info, so one tag fills at
                                // most one slot.
                                break;
                            }
                        }
                    }
                    for (; index < Hobbies.Length; index++)
                    {
                        Hobbies[index].gameObject.SetActive(false);
                    }
                }
                else
                {
                    for (int i = 0; i < Hobbies.Length; i++)
                    {
                        Hobbies[i].gameObject.SetActive(false);
                    }
                }

                if (GameData.Instance.Family != null && GameData.Instance.Family.ContainsKey(CurrentCharacter))
                {
                    // Each outer pass scans the whole family list for one relation type, so slots
                    // fill in the order spouses, children, parents, siblings, and other types
                    // never appear. With two slots and the list [Sibling S, Parent P, Spouse W],
                    // the result is W then P, and S is dropped.
                    var preferenceOrder = new string[][] { new[] { "Spouse" }, new[] { "Child" }, new[] { "Parent" }, new[] { "Sibling" } };
                    var familyList = GameData.Instance.Family[CurrentCharacter];
                    var index = 0;

                    for (int preference = 0; preference < preferenceOrder.Length; preference++)
                    {
                        for (int i = 0; i < familyList.Count && index < Family.Length; i++)
                        {
                            var correctType = false;

                            foreach (var type in preferenceOrder[preference])
                            {
                                if (familyList[i].Item2 == type)
                                {
                                    correctType = true;
                                    break;
                                }
                            }

                            if (correctType)
                            {
                                // The default label is the raw relation type. It is replaced by
                                // the title-cased localized name from the first config entry that
                                // matches both the type and the relative's gender.
                                var relationDisplay = familyList[i].Item2;
                                foreach (var rel in GameData.Instance.ConfigData.SocialParameters.RelationshipDisplayNames)
                                {
                                    if(rel.Type == familyList[i].Item2 && rel.Gender == familyList[i].Item1.Gender)
                                    {
                                        relationDisplay = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(GameData.GetLocalizedCommonToken(rel.DisplayText));
                                        break;
                                    }
                                }

                                Relation[index].text = relationDisplay;

                                Portrait[index].Character = familyList[i].Item1;
                                Family[index].SetActive(true);
                                // The slot is activated first and Start is then called directly,
                                // because Unity calls Start only once. This makes the portrait set
                                // itself up again for the newly assigned character.
                                Portrait[index].Start();
                                Portrait[index].Sprite.WasDisabled = false;

                                index++;
                            }
                        }
                    }

                    for (; index < Family.Length; index++)
                    {
                        Family[index].SetActive(false);
                    }
                }
                else
                {
                    for (int i = 0; i < Family.Length; i++)
                    {
                        Family[i].SetActive(false);
                    }
                }

                if (GameData.Instance.Favorites != null && GameData.Instance.Favorites.ContainsKey(CurrentCharacter))
                {
                    var favorites = GameData.Instance.Favorites[CurrentCharacter];

                    for (int i = 0; i < TradeItemBoxes.Length && i < favorites.Length; i++)
                    {
                        // Each favorite gets a fresh StaticItem, and Start is called directly so a
                        // box that is already active shows the new item.
                        TradeItemBoxes[i].StaticItem = new StaticItem(favorites[i], null);
                        TradeItemBoxes[i].gameObject.SetActive(true);
                        TradeItemBoxes[i].Start();
                    }

                    // Extra boxes are hidden from favorites.Length onward; if there are more
                    // favorites than boxes, the loop does not run.
                    for (int i = favorites.Length; i < TradeItemBoxes.Length; i++)
                    {
                        TradeItemBoxes[i].gameObject.SetActive(false);
                    }
                }
                else
                {
                    for (int i = 0; i < TradeItemBoxes.Length; i++)
                    {
                        TradeItemBoxes[i].gameObject.SetActive(false);
                    }
                }

                if (GameData.Instance.CharacterToHouses != null && GameData.Instance.CharacterToHouses.ContainsKey(CurrentCharacter))
                {
                    var house = GameData.Instance.CharacterToHouses[CurrentCharacter];
                    // The localized display name is used when one is set, otherwise the raw
                    // HouseName. If both are blank, the home line is cleared instead of being
                    // formatted.
                    string homename = !string.IsNullOrWhiteSpace(house.HouseDisplayName) ? GameData.GetLocalizedMapString(house.HouseDisplayName) : house.HouseName;
                    Home.text = string.IsNullOrWhiteSpace(homename) ? string.Empty : string.Format(GameData.GetLocalizedUIString("Character Hover - Residence"), homename);
                }
                else
                {
                    Home.text = string.Empty;
                }

                // Life dates and cause of death appear only for characters missing from the
                // simulation's Characters or present in LimboBills. For everyone else, both lines
                // are hidden.
                if (!GameData.Instance.CurrentSimulation.Characters.Contains(CurrentCharacter) || GameData.Instance.CurrentSimulation.LimboBills.Contains(CurrentCharacter))
                {
                        string birthday = "???";
                        string deathday = "???";
                        // This two-argument format takes the birth date and the death date, and
                        // either date stays "???" when its stat is absent.
                        string lifeDatesFormat = GameData.GetLocalizedUIString("Holiday - Hours Between");
                        if (CurrentCharacter.HasStat("Born"))
                        {
                            var bornTime = new FarmTime(CurrentCharacter.GetStat("Born") - FarmTime.InitialTime.CurrentTime);
                            // Dates count from the initial farm time. The day value is GetDay()
                            // plus seven times GetWeek() and is shown as one-based, so week 2 and
                            // day 3 give 17 and display as 18.
                            int d = bornTime.GetDay() + bornTime.GetWeek() * 7;
                            int m = bornTime.GetMonth();
                            long y = bornTime.GetYear();

                            birthday = GameData.GetLocalizedUIString("Family Tree - Birthday");
                            birthday = string.Format(birthday, SeasonYearDisplay.Months[m], d + 1, y);
                        }
                        if (CurrentCharacter.HasStat("Died"))
                        {
                            var diedTime = new FarmTime(CurrentCharacter.GetStat("Died") - FarmTime.InitialTime.CurrentTime);
                            int d = diedTime.GetDay() + diedTime.GetWeek() * 7;
                            int m = diedTime.GetMonth();
                            long y = diedTime.GetYear();

                            // The death date uses the same localized date pattern as the birth
                            // date.
                            deathday = GameData.GetLocalizedUIString("Family Tree - Birthday");
                            deathday = string.Format(deathday, SeasonYearDisplay.Months[m], d + 1, y);
                        }

                        LifeDates.text = string.Format(lifeDatesFormat, birthday, deathday);
                        LifeDates.gameObject.SetActive(true);

                        // A cause line appears only with a DeathReason stat. A DeathDisease stat
                        // takes precedence over the reason code.
                        if (CurrentCharacter.HasStat("DeathReason"))
                        {
                            string deathReason = "???";
                            if (CurrentCharacter.HasStat("DeathDisease"))
                            {
                                var id = CurrentCharacter.GetStat("DeathDisease");

                                // The loop has no break, so the last disease with a matching Id
                                // wins. If none matches, the text stays "???".
                                foreach (var disease in GameData.Instance.ConfigData.DiseaseInfo.Diseases)
                                {
                                    if (disease.Id == id)
                                    {
                                        deathReason = GameData.GetLocalizedMoodletString(disease.DisplayName);
                                    }
                                }
                            }
                            else
                            {
                                // Reason codes outside the four cases leave "???".
                                switch ((DeathReason)(int)CurrentCharacter.GetStat("DeathReason"))
                                {
                                    case DeathReason.BAD_HEALTH:
                                        deathReason = GameData.GetLocalizedUIString("Death Reason - Bad Health");
                                        break;
                                    case DeathReason.HUNGER:
                                        deathReason = GameData.GetLocalizedUIString("Death Reason - Hunger");
                                        break;
                                    case DeathReason.OLD_AGE:
                                        deathReason = GameData.GetLocalizedUIString("Death Reason - Old Age");
                                        break;
                                    case DeathReason.POISON:
                                        deathReason = GameData.GetLocalizedUIString("Death Reason - Poison");
                                        break;
                                }
                            }

                            CauseOfDeath.text = string.Format(GameData.GetLocalizedUIString("Death Reason"), deathReason);
                            CauseOfDeath.gameObject.SetActive(true);
                        }
                        else
                        {
                            CauseOfDeath.gameObject.SetActive(false);
                        }
                }
                else
                {
                    LifeDates.gameObject.SetActive(false);
                    CauseOfDeath.gameObject.SetActive(false);
                }
            }
        }
    }
}
