/*
 * Runs one character's speech bubble. It reveals dialog text one character at a time and builds a
 * list of action buttons from the current game state, such as talk, gift, insult, trade, festival
 * entries and quest turn-ins. Each button handler changes shared GameData state, shows the
 * character's reaction through SetTextWithName, and usually calls UpdateButtons so the list
 * reflects the new state. Closing has two stages: the first Close shows a farewell and removes the
 * buttons, and the second Close removes the bubble. Update watches for input and times the
 * automatic close. Gamepad focus moves between the dialog text and the first usable button through
 * SetDialogSelectable and a refocus timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SocialSimulator.Data;
using TMPro;
using UnityEngine.EventSystems;
using ScriptableObjects;
using static StartingInventory;
using static StartingQuests;

public class SpeechBubble2 : MonoBehaviour
{
    /// <summary>
    /// The character that this bubble speaks for. Every action targets it, and it is the key into
    /// the per-character GameData tables this class reads and writes, such as Talked, Insulted,
    /// LastGifted, Proposed and Professions.
    /// </summary>
    public Character Character;

    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DialogText;
    public Button CloseButton;
    public Button DialogContinueButton;
    /// <summary>
    /// Prefabs that UpdateButtons instantiates under ButtonList. DialogButton is used for everyday
    /// actions and EventButton for relationship, festival and quest-event actions. TreatButton is
    /// used only for the trick-or-treat action.
    /// </summary>
    public GameObject DialogButton;
    public GameObject EventButton;
    public GameObject TreatButton;
    public Transform ButtonList;
    public GameObject ButtonBackplate;

    /// <summary>
    /// Stays false until the first Close call. Close uses it to choose between showing the farewell
    /// line and removing the bubble. Two Close calls in a row therefore skip the wait for the
    /// farewell.
    /// </summary>
    public bool FirstFarewell = false;

    /// <summary>
    /// Only SpeechBubbleType.Dialog builds buttons and waits for the player. Any other type hides
    /// the backplate and close button. Once its text is fully shown, Update treats it like a
    /// closing bubble: it shows the continue indicator and closes it automatically after a timer.
    /// </summary>
    public SpeechBubbleType Type;

    public bool Talking;
    /// <summary>
    /// Seconds of unscaled time that Update waits, after a closing or non-dialog bubble has shown
    /// all its text, before calling Close. The wait is counted only while CutsceneMode is NONE.
    /// </summary>
    public float TimeToCloseOnClose = 3f;
    /// <summary>
    /// Seconds per revealed character. At 0.04 the text appears at 25 characters per second. Update
    /// may reveal several characters in one frame to keep up.
    /// </summary>
    public float TimeBetweenCharacter = 0.04f;
    public RectTransform Triangle;
    public RectTransform Backplate;
    /// <summary>
    /// Local-space box that PointArrowAt keeps the pointer triangle inside, using the squashing
    /// function Curve.
    /// </summary>
    public Bounds TriangleBounds;
    public AnimationCurve BallBounce;
    /// <summary>
    /// Dots of the continue indicator. Each is placed vertically by BallBounce, sampled at the
    /// shared _ballTime plus its index times BallOffset, so the dots bounce out of step with each
    /// other.
    /// </summary>
    public RectTransform[] Balls;
    public RectTransform ButtonListTransform;
    public VerticalLayoutGroup VerticalLayoutGroup;
    public VerticalLayoutGroup VerticalLayoutGroup2;

    /// <summary>
    /// Animation settings for Balls. BallRate scales how fast _ballTime advances. BallOffset is the
    /// phase step between neighbouring dots. BallMin and BallMax map curve values 0 and 1 to local
    /// y positions.
    /// </summary>
    public float BallRate;
    public float BallOffset;
    public float BallMin;
    public float BallMax;

    /// <summary>
    /// Gamepad navigation group that holds the interactable buttons plus DialogSelectable.
    /// UpdateButtons rebuilds it, and the refocus logic calls FocusFirst on it.
    /// </summary>
    public SelectableMenu Menu;
    public Selectable DialogSelectable;

    /// <summary>
    /// Typewriter state. FullDialog is the whole current line. CurrentCharacter is how many
    /// characters are visible, clamped to FullDialog.Length. TimeSinceLastCharacter carries
    /// leftover time between frames. SetTextWithName resets all three.
    /// </summary>
    private float TimeSinceLastCharacter;
    private int CurrentCharacter = 0;
    private float _ballTime = 0;
    private string FullDialog = string.Empty;
    /// <summary>
    /// Reaction tags passed to GenerateGiftReaction. Gift and GiveTreat pick index 0, 1 or 2 from
    /// the relationship change, using different thresholds.
    /// </summary>
    private string[] GiftReactions = new string[] { "Like", "Meh", "Dislike" };

    public const int GIFT_LIMIT = 3;
    /// <summary>
    /// Talks allowed per character before UpdateButtons disables the Talk button. The Talked count
    /// is compared with less-than, so with 2 the button is disabled after the second talk.
    /// </summary>
    public static int TALK_LIMIT = 2;
    /// <summary>
    /// Base number of insults allowed per character. UpdateButtons adds GameData.GetAdditive(304)
    /// to it before comparing with the Insulted count.
    /// </summary>
    public static int INSULT_LIMIT = 1;
    /// <summary>
    /// Set by Close. While it is true, Update handles a finished Dialog bubble like a non-dialog
    /// one: it shows the continue indicator, closes on click and runs the auto-close timer.
    /// </summary>
    public bool _closing = false;
    /// <summary>
    /// Seconds the gamepad focus may stay on DialogSelectable after the text finishes before Update
    /// moves it to the first button.
    /// </summary>
    public float TimeUntilRefocus;
    private float _timeSinceClose = 0;
    private AudioSource _talkingSoundEffect;

    /// <summary>
    /// Written with Time.unscaledTime on every Update of every bubble, so it holds the time of the
    /// latest frame in which any bubble updated.
    /// </summary>
    public static float LastUpdate;

    private void Start()
    {
        // A single Close from the close button, so on first use the character still says the
        // farewell line before the bubble goes away.
        CloseButton.onClick.AddListener(() =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            Close();
        });

        // Two Close calls: the first shows the farewell if none has been shown yet, and the second
        // reaches RemoveSpeechBubble. The continue button therefore ends the bubble at once.
        DialogContinueButton.onClick.AddListener(() =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            Close();
            Close();
        });

        // Buttons are built before the menu is registered, so Menu already holds them when
        // MenuManager gets it.
        UpdateButtons();
        // The bubble's choices are a menu like the screens': a screen opened over it and closed
        // gives the pad's focus back to them.
        MenuManager.RegisterMenu(Menu);
    }

    /// <summary>
    /// Refocus timer. SetDialogSelectable arms it once the text is done. Update then counts
    /// unscaled time and, after TimeUntilRefocus, moves gamepad focus from the dialog text to the
    /// first button. Update clears it when it fires.
    /// </summary>
    private bool _refocus = false;
    private float _currentTime = 0;

    private void Update()
    {
        SpeechBubble2.LastUpdate = Time.unscaledTime;
        // The refocus fires only if the gamepad is active and focus is still on DialogSelectable.
        // If the player has already moved focus, the timer keeps running but has no effect until a
        // later frame finds focus back on the text.
        if (_refocus)
        {
            _currentTime += Time.unscaledDeltaTime;
            if(GameInputManager.GamepadActive && EventSystem.current.currentSelectedGameObject == DialogSelectable.gameObject && _currentTime >= TimeUntilRefocus)
            {
                _refocus = false;
                this.Menu.FocusFirst();
            }
        }

        // While any menu is open the typewriter, the continue indicator and the auto-close timer
        // are all paused. Only the refocus timer above keeps running.
        if (!GameData.Instance.MenuOpen)
        {
            // Typewriter phase: text is still being revealed.
            if (this.CurrentCharacter < this.FullDialog.Length)
            {
                Talking = true;
                // The continue indicator stays hidden while text is appearing. The finished-text
                // branch shows it again and restarts its animation.
                this.DialogContinueButton.gameObject.SetActive(false);
                // A click or interact press skips to the full text. On gamepad, focus jumps to the
                // first button straight away instead of waiting for the refocus timer.
                if (GameInputManager.MouseClick || GameInputManager.InteractPressed)
                {
                    this.CurrentCharacter = this.FullDialog.Length;
                    if (GameInputManager.GamepadActive && EventSystem.current.currentSelectedGameObject == DialogSelectable.gameObject)
                    {
                        _refocus = false;
                        this.Menu.FocusFirst();
                    }
                }
                else
                {
                    // Frame-rate independent reveal. With TimeBetweenCharacter 0.04 and 0.1
                    // seconds accumulated, extraCharacters is 2 and 0.02 seconds carry over to the
                    // next frame. A long frame reveals several characters at once.
                    TimeSinceLastCharacter += Time.unscaledDeltaTime;
                    if (TimeSinceLastCharacter > TimeBetweenCharacter)
                    {
                        int extraCharacters = (int)(TimeSinceLastCharacter / TimeBetweenCharacter);
                        TimeSinceLastCharacter %= TimeBetweenCharacter;
                        CurrentCharacter += extraCharacters;
                    }
                }
                // Keeps the count from running past the text when a long frame adds more
                // characters than remain.
                if (CurrentCharacter > FullDialog.Length)
                {
                    CurrentCharacter = FullDialog.Length;
                }

                // The full string was set once in SetTextWithName. Only TextMeshPro's
                // visible-character limit changes, so the layout of the line does not shift while
                // it is revealed.
                this.DialogText.maxVisibleCharacters = this.CurrentCharacter;
            }
            else if (this.Type != SpeechBubbleType.Dialog || _closing)
            {
                // Two Close calls, as with the continue button: any click at this point ends the
                // bubble, skipping the farewell wait if the farewell has not yet been shown.
                if (GameInputManager.MouseClick || GameInputManager.InteractPressed)
                {
                    Close();
                    Close();
                }
                else if (!this.DialogContinueButton.gameObject.activeInHierarchy)
                {
                    this.DialogContinueButton.gameObject.SetActive(true);
                    _ballTime = 0f;
                }
                else
                {
                    // _ballTime grows by Time.fixedDeltaTime times BallRate on each Update call.
                    _ballTime += Time.fixedDeltaTime * BallRate;

                    for (int i = 0; i < Balls.Length; i++)
                    {
                        // Example: with BallMin 0 and BallMax 10, a curve value of 0.5 puts the
                        // dot at y 5. The next dot samples the curve BallOffset further along, so
                        // it is at a different height.
                        Balls[i].localPosition = new Vector3(Balls[i].localPosition.x, this.BallBounce.Evaluate((this._ballTime + i * this.BallOffset))
                            * (this.BallMax - this.BallMin) + this.BallMin, Balls[i].localPosition.z);
                    }
                }

                // Arms the refocus timer now that the text is complete. Without it, gamepad focus
                // would stay on the text.
                SetDialogSelectable();
                Talking = false;

                // The bubble closes on its own only outside cutscenes; during a cutscene it waits
                // for input. For a non-dialog bubble that has not said its farewell, the first
                // timeout shows the farewell and resets _timeSinceClose to 0. The farewell is then
                // typed out, and after another TimeToCloseOnClose seconds the second Close removes
                // the bubble.
                if (GameData.Instance.CutsceneMode == CutsceneMode.NONE)
                {
                    _timeSinceClose += Time.unscaledDeltaTime;
                    if (_timeSinceClose > TimeToCloseOnClose)
                    {
                        Close();
                        // Stops here because Close has either replaced the text or removed the
                        // bubble, so the rest of this frame's work no longer applies.
                        return;
                    }
                }
            }
            else
            {
                SetDialogSelectable();
                Talking = false;
            }
        }
        else
        {
            SetDialogSelectable();
            Talking = false;
        }
    }

    /// <summary>
    /// Opens the item picker with the first item of each non-empty inventory slot. For a kid
    /// recipient, items tagged Alcohol are left out. The chosen item, or null, comes back through
    /// the Gift(StaticItem) overload.
    /// </summary>
    private void Gift()
    {
        bool isKid = Character.IsKid();
        GameData.Instance.OpenWithItemsAndStopTime(GameData.Instance.InventorySlots.Where((List<Tuple<StaticItem, int>> kvp) => kvp != null && kvp.Count > 0 && (!isKid || !kvp[0].Item1.BaseItem.Tags.Contains("Alcohol"))).Select(kvp => kvp[0].Item1).ToList(), Gift, null);
    }

    private void Coven()
    {
        GameData.Instance.ClaimAchievement(Achievement.ACH_JOIN_COVEN);
        GameData.Instance.GoToCovenScene(Character);
    }

    /// <summary>
    /// Charges 25 coins. A missing coin entry counts as 0, and the entry is written even if it was
    /// absent. UpdateButtons enables this button only when at least 25 coins are held.
    /// </summary>
    private void SpinWheel()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        int CoinAmount = (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0);
        GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] = CoinAmount - 25;
        GameData.Instance.SpinWheel();
    }

    /// <summary>
    /// Same picker as Gift, limited to items whose id is listed in the HalloweenTreats config. The
    /// choice returns through the GiveTreat(StaticItem) overload.
    /// </summary>
    private void GiveTreat()
    {
        GameData.Instance.OpenWithItemsAndStopTime(GameData.Instance.InventorySlots.Where((List<Tuple<StaticItem, int>> kvp) => kvp != null && kvp.Count > 0 && GameData.Instance.ConfigData.HalloweenTreats.Items.Any((InventoryInfo itemInfo) => itemInfo.Item == kvp[0].Item1.BaseItem.Id)).Select(kvp => kvp[0].Item1).ToList(), GiveTreat, null);
    }

    /// <summary>
    /// Common path for showing a reaction. It sets the name and the full text, then restarts the
    /// typewriter from zero visible characters, so Update reveals the new line. On gamepad it puts
    /// focus on the dialog text, and SetDialogSelectable later moves focus back to the buttons.
    /// </summary>
    public void SetTextWithName(string text)
    {
        GameInputManager.Instance.ClearInteract();
        this.NameText.text = Character.FullName;
        this.FullDialog = text;
        this.DialogText.text = text;
        this.TimeSinceLastCharacter = 0f;
        this.CurrentCharacter = 0;
        this.DialogText.maxVisibleCharacters = 0;
        this.Talking = true;
        if(GameInputManager.GamepadActive)
        {
            EventSystem.current.SetSelectedGameObject(DialogSelectable.gameObject);
        }
    }

    /// <summary>
    /// Arms the refocus timer only when gamepad focus is on the dialog text. The !_refocus guard
    /// stops Update, which calls this every frame after the text finishes, from resetting the timer
    /// before it can fire.
    /// </summary>
    public void SetDialogSelectable()
    {
        if (GameInputManager.GamepadActive && EventSystem.current.currentSelectedGameObject == DialogSelectable.gameObject && !_refocus)
        {
            _currentTime = 0;
            _refocus = true;
        }
    }

    /// <summary>
    /// Handles the picker result. Null means the picker was cancelled, so only the input is
    /// cleared. Otherwise the matching inventory entry is found, and one of two paths scores the
    /// gift: the item with id 2715 outside demo mode has fixed reactions, and any other held item
    /// is scored by favourite status or price. Both paths consume one item, stamp LastGifted, grant
    /// Social experience and rebuild the buttons. Gifts scored at 10 or more also advance gift
    /// quests.
    /// </summary>
    private void Gift(StaticItem item)
    {
        GameInputManager.Instance.ClearInteract();
        if (item != null)
        {
            KeyValuePair<StaticItem, int> kvp = GameData.Instance.PlayerCharacter.Inventory.FirstOrDefault((KeyValuePair<StaticItem, int> kvp) => kvp.Key.Equals(item));

            bool isMatched = false;
            // This path gives a fixed reaction instead of the price scoring below. The positive
            // reaction, a 15-point gain and a new unique quest need a relationship above 75 and
            // CanDebugPropose to pass. Otherwise the reaction is the other fixed string with no
            // relationship change.
            if (!FarmSceneManager.Singleton.DemoMode && kvp.Key.BaseItem.Id == 2715)
            {
                int relationship = 0;
                if (GameData.Instance.RelationsScore.ContainsKey(this.Character))
                {
                    relationship = GameData.Instance.RelationsScore[this.Character];
                }
                string giftReaction;
                int relationshipChange;
                if (relationship <= 75 || !GameData.Instance.CanDebugPropose(this.Character))
                {
                    giftReaction = GameData.GetLocalizedGiftReaction("GIFTREACTIONS_154");
                    relationshipChange = 0;
                }
                else
                {
                    giftReaction = GameData.GetLocalizedGiftReaction("GIFTREACTIONS_155");
                    relationshipChange = 15;

                    QuestInfo chatPetRats = null;
                    StartingQuests startQuests = GameData.Instance.ConfigData.UniqueQuests;
                    // Scans every unique quest and keeps the last one whose Id is 18. When one is
                    // found, it is posted to PeopleQuests with QuestGiver set to this character
                    // and 2 days left. UpdateButtons then shows a View Quest button for it on this
                    // character.
                    for (int i = 0; i < startQuests.Quests.Length; i++)
                    {
                        if (startQuests.Quests[i].Id == 18)
                        {
                            chatPetRats = startQuests.Quests[i];
                        }
                    }
                    if (chatPetRats != null)
                    {
                        BoardQuest boardQuest = new BoardQuest()
                        {
                            QuestLength = chatPetRats.TimeUntilExpires,
                            DaysLeft = 2,
                            Type = ProceduralQuestType.UNIQUE,
                            Quest = Quest.CreateQuest(chatPetRats, this.Character),
                        };
                        GameData.Instance.PeopleQuests.Add(boardQuest);
                    }
                }
                this.SetTextWithName(giftReaction);
                // Consumes one item. The entry is removed when it reaches zero, so the inventory
                // never keeps zero counts. Other code, such as the Bake Off item check, tests for
                // the key alone.
                GameData.Instance.PlayerCharacter.Inventory[kvp.Key]--;
                if (GameData.Instance.PlayerCharacter.Inventory[kvp.Key] == 0)
                {
                    GameData.Instance.PlayerCharacter.Inventory.Remove(kvp.Key);
                }
                GameData.Instance.ChangeRelationship(this.Character, relationshipChange);
                // Stamps the gift time as CurrentTime / 86400L using integer division.
                // UpdateButtons disables Gift until that same value has grown by at least 3.
                GameData.Instance.LastGifted[this.Character] = GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / 86400L;

                // Experience tiers by relationship change. Here the change is only ever 15 or 0,
                // so only the great tier (which also marks a good gift and advances quests) or the
                // meh tier can apply.
                long exp = 0;
                if (relationshipChange >= 15)
                {
                    GameData.Instance.GivenGoodGift.Add(this.Character);
                    isMatched = true;
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialGreatGiftExp;
                }
                else if (relationshipChange >= 10)
                {
                    GameData.Instance.GivenGoodGift.Add(this.Character);
                    isMatched = true;
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialGoodGiftExp;
                }
                else if (relationshipChange >= 0)
                {
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialMehGiftExp;
                }
                else
                {
                    GameData.Instance.GivenBadGift.Add(this.Character);
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialBadGiftExp;
                }

                GameData.Instance.PlayerCharacter.AddSkill("Social", exp);
                this.UpdateButtons();
            }
            else if (kvp.Key != null && kvp.Value > 0)
            {
                // Item 4413 only records the recipient in DeathCakeGifted. Item 4717 opens the
                // NewYou screen, but only for a recipient that has a profession and is not a
                // Witch.
                if (kvp.Key.BaseItem.Id == 4413)
                {
                    GameData.Instance.DeathCakeGifted.Add(this.Character);
                }
                else if (kvp.Key.BaseItem.Id == 4717 && GameData.Instance.Professions.ContainsKey(this.Character) && GameData.Instance.Professions[this.Character].name != "Witch")
                {
                    GameData.Instance.OpenNewYouScreen(this.Character);
                }
                else if (kvp.Key.BaseItem.Id == 4718)
                {
                    // Item 4718: collects matchmaking candidates. A candidate must be an adult
                    // human other than the player, with LivesOff false, not married, not leaving,
                    // and with a profession that is not Witch. It must also lack the "Rickett" tag
                    // and pass CanPropose with the recipient. The recipient is removed from the
                    // list afterwards. With no candidates no chooser opens. A cancelled chooser
                    // returns null, and then nothing is recorded in Matchmade.
                    List<Character> possibleMatches = new List<Character>();
                    foreach (Character c in GameData.Instance.CurrentSimulation.Characters)
                    {
                        if (!c.IsBaby() && !c.IsKid() && c != GameData.Instance.PlayerCharacter && c.Type == AnimalType.HUMAN && !c.LivesOff &&
                            !GameData.Instance.Married(c) && !GameData.Instance.Leaving.ContainsKey(c) && GameData.Instance.Professions.ContainsKey(c) && GameData.Instance.Professions[c].name != "Witch")
                        {
                            if (!GameData.Instance.Tags.ContainsKey(c) || !GameData.Instance.Tags[c].Contains("Rickett"))
                            {
                                if (c.IsAdult() && GameData.Instance.CanPropose(this.Character, c))
                                {
                                    possibleMatches.Add(c);
                                }
                            }
                        }
                    }
                    possibleMatches.Remove(this.Character);
                    if (possibleMatches.Count >= 1)
                    {
                        GameData.Instance.OpenCharacterChooser(possibleMatches, (Character c) =>
                        {
                            if (c != null)
                            {
                                GameData.Instance.Matchmade.Add(new Tuple<Character, Character>(this.Character, c));
                            }
                        });
                    }
                }

                GameData.Instance.ItemGifted[this.Character] = kvp.Key.BaseItem;
                int giftRelationship = 0;
                // A favourite item always scores 20, whatever its price. That puts it in the Like
                // reaction and the great-gift experience tier.
                if (GameData.Instance.Favorites.ContainsKey(this.Character) && GameData.Instance.Favorites[this.Character].Contains(kvp.Key.BaseItem))
                {
                    giftRelationship = 20;
                }
                else
                {
                    // Non-favourites are scored by shop buy price, scaled by the first matching
                    // entry in ChildGifts or AdultGifts depending on whether the recipient is a
                    // kid. Example: price 12 with an adult multiplier of 3 gives 36, which scores
                    // +10. An entry whose Amount is 0 makes the cost 0, which scores -10.
                    int itemCost = Shop.BuyPrice(new ItemOrAnimal(kvp.Key));
                    if (this.Character.IsKid())
                    {
                        foreach (InventoryInfo item3 in GameData.Instance.ConfigData.SocialParameters.ChildGifts.Items)
                        {
                            if (item3.Item == kvp.Key.BaseItem.Id)
                            {
                                if (item3.Amount >= 0)
                                {
                                    itemCost *= item3.Amount;
                                }
                                else
                                {
                                    itemCost /= item3.Amount;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (InventoryInfo item2 in GameData.Instance.ConfigData.SocialParameters.AdultGifts.Items)
                        {
                            if (item2.Item == kvp.Key.BaseItem.Id)
                            {
                                if (item2.Amount >= 0)
                                {
                                    itemCost *= item2.Amount;
                                }
                                else
                                {
                                    itemCost /= item2.Amount;
                                }
                                break;
                            }
                        }
                    }
                    // Price bands: up to 10 gives -10, 11 to 30 gives 0, 31 to 100 gives +10, and
                    // above 100 gives +15.
                    if (itemCost <= 10) {
                        giftRelationship = -10;
                    }
                    else if (itemCost <= 30)
                    {
                        giftRelationship = 0;
                    }
                    else if (itemCost <= 100)
                    {
                        giftRelationship = 10;
                    }
                    else
                    {
                        giftRelationship = 15;
                    }
                }

                // A Variable item with Quality 2 may also advance the GIFT_FAVORITE pillar. The
                // search keeps the last requirement of that type across all pillars. The item's
                // tags must match that requirement's tags through CollectionOverlay.MatchesTags.
                if(kvp.Key.BaseItem.Tags.Contains("Variable") && kvp.Key.Status.ContainsKey("Quality") && kvp.Key.Status["Quality"] == 2)
                {
                    PillarRequirement requirement = null;
                    PillarInfos pillar = GameData.Instance.ConfigData.PillarInfos;
                    for (int i = 0; i < pillar.All.Length; i++)
                    {
                        for (int j = 0; j < pillar.All[i].Requirements.Length; j++)
                        {
                            if(pillar.All[i].Requirements[j].Type == PillarRequirementType.GIFT_FAVORITE)
                            {
                                requirement = pillar.All[i].Requirements[j];
                            }
                        }
                    }
                    if(requirement != null && CollectionOverlay.MatchesTags(kvp.Key.BaseItem, requirement.Tags))
                    {
                        GameData.Instance.IncrementPillar(PillarRequirementType.GIFT_FAVORITE, this.Character);
                    }
                }

                GameData.Instance.PlayerCharacter.Inventory[kvp.Key]--;
                if (GameData.Instance.PlayerCharacter.Inventory[kvp.Key] == 0)
                {
                    GameData.Instance.PlayerCharacter.Inventory.Remove(kvp.Key);
                }
                // Reaction choice: 10 or more picks Like, 0 to 9 picks Meh, and a negative score
                // picks Dislike. So a favourite (20) gives Like, a price score of 0 gives Meh and
                // -10 gives Dislike.
                int giftReactionIndex = giftRelationship >= 10 ? 0 : (giftRelationship >= 0 ? 1 : 2);

                this.SetTextWithName(GameData.Instance.GenerateGiftReaction(this.Character, new List<string> { this.GiftReactions[giftReactionIndex] }, item.BaseItem));

                GameData.Instance.ChangeRelationship(this.Character, giftRelationship);
                GameData.Instance.LastGifted[this.Character] = GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / 86400L;

                // Experience tiers match the reaction bands, with 15 and above as great. Only
                // scores of 10 or more count as a good gift and set isMatched for quest progress;
                // negative scores are recorded in GivenBadGift.
                long exp = 0;
                if (giftRelationship >= 15)
                {
                    GameData.Instance.GivenGoodGift.Add(this.Character);
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialGreatGiftExp;
                    isMatched = true;
                }
                else if (giftRelationship >= 10)
                {
                    GameData.Instance.GivenGoodGift.Add(this.Character);
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialGoodGiftExp;
                    isMatched = true;
                }
                else if (giftRelationship >= 0)
                {
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialMehGiftExp;
                }
                else
                {
                    GameData.Instance.GivenBadGift.Add(this.Character);
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialBadGiftExp;
                }

                GameData.Instance.PlayerCharacter.AddSkill("Social", exp);
                this.UpdateButtons();
            }

            // Advances GIFT requirements of active quests whose giver is not this character. A
            // requirement that names this character always counts; otherwise the character must
            // fit an unclaimed slot and pass the tag filter.
            if (isMatched)
            {
                foreach (Quest q in GameData.Instance.Quests)
                {
                    if (q.Status == QuestStatus.ACTIVE)
                    {
                        foreach (QuestRequirement requirement in q.Requirements)
                        {
                            if (requirement.Type == QuestRequirementType.GIFT && q.QuestGiver != this.Character)
                            {
                                if (requirement.Characters.Contains(this.Character))
                                {
                                    requirement.CurrentAmount += 1;
                                }
                                else if (requirement.TalkedTo != null && requirement.Amount - requirement.CurrentAmount - requirement.Characters.Count + requirement.Characters.Intersect(requirement.TalkedTo).Count() > 0)
                                {
                                    bool passes = true;
                                    foreach (string tag in requirement.Tags)
                                    {
                                        // A leading "!" inverts a tag. When the character has a
                                        // tag entry, the check fails if a plain tag is missing or
                                        // an inverted tag is present. One failing tag rejects the
                                        // character.
                                        bool invert = tag.StartsWith("!");
                                        string realTag = invert ? tag.Substring(1) : tag;
                                        if (GameData.Instance.Tags.ContainsKey(this.Character) ? GameData.Instance.Tags[this.Character].Contains(realTag) ^ !invert : invert)
                                        {
                                            passes = false;
                                            break;
                                        }
                                    }

                                    if (passes)
                                    {
                                        requirement.CurrentAmount += 1;
                                        requirement.TalkedTo.Add(this.Character);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Trick-or-treat gift. The input is cleared, and a null item from a cancelled picker does
    /// nothing more. Unlike Gift, the result does not touch LastGifted, GivenGoodGift, GivenBadGift
    /// or quest progress. It is recorded in HalloweenData instead.
    /// </summary>
    private void GiveTreat(StaticItem item)
    {
        GameInputManager.Instance.ClearInteract();
        if (item != null)
        {
            KeyValuePair<StaticItem, int> kvp = GameData.Instance.PlayerCharacter.Inventory.FirstOrDefault((KeyValuePair<StaticItem, int> kvp) => kvp.Key.Equals(item));
            if (kvp.Key != null && kvp.Value > 0)
            {
                int treatValue = 0;
                // A favourite scores 20, raised 10% per Quality level and floored. Quality 2 gives
                // FloorToInt(20 * 1.2) = 24.
                if (GameData.Instance.Favorites.ContainsKey(this.Character) && GameData.Instance.Favorites[this.Character].Contains(kvp.Key.BaseItem))
                {
                    treatValue = 20;
                    if(item.Status.ContainsKey("Quality"))
                    {
                        treatValue = Mathf.FloorToInt(treatValue * (1 + 0.1f * item.Status["Quality"]));
                    }
                }
                else
                {
                    // A non-favourite takes its Amount from the HalloweenTreats entry, raised 20%
                    // per Quality level. Amount 5 at Quality 3 gives FloorToInt(5 * 1.6) = 8. An
                    // item missing from that config throws before any inventory or relationship
                    // change.
                    bool found = false;
                    InventoryInfo[] treats = GameData.Instance.ConfigData.HalloweenTreats.Items;
                    for (int i = 0; i < treats.Length; i++)
                    {
                        if (treats[i].Item == kvp.Key.BaseItem.Id)
                        {
                            treatValue = treats[i].Amount;
                            if (item.Status.ContainsKey("Quality"))
                            {
                                treatValue = Mathf.FloorToInt(treatValue * (1 + 0.2f * item.Status["Quality"]));
                            }
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        throw new Exception("Could not find " + kvp.Key.BaseItem.Name + " in treat data");
                    }
                }

                GameData.Instance.PlayerCharacter.Inventory[kvp.Key]--;
                if (GameData.Instance.PlayerCharacter.Inventory[kvp.Key] == 0)
                {
                    GameData.Instance.PlayerCharacter.Inventory.Remove(kvp.Key);
                }
                // Treat reactions use a lower Like threshold than gifts: 5 or more is Like, 0 to 4
                // is Meh and negative is Dislike. The extra "TrickOrTreatGift" tag is passed to
                // GenerateGiftReaction with it.
                int reactionState = treatValue >= 5 ? 0 : (treatValue >= 0 ? 1 : 2);

                this.SetTextWithName(GameData.Instance.GenerateGiftReaction(this.Character, new List<string> { this.GiftReactions[reactionState], "TrickOrTreatGift" }, item.BaseItem));

                GameData.Instance.ChangeRelationship(this.Character, treatValue);
                // Records the character's index in the simulation's Characters list. UpdateButtons
                // looks that index up to disable the treat button after one treat. The
                // relationship gain is also added to a running total.
                GameData.Instance.HalloweenData.Given.Add(GameData.Instance.CurrentSimulation.Characters.IndexOf(Character));
                GameData.Instance.HalloweenData.TotalRelationship += treatValue;

                long exp = 0;
                if (treatValue >= 15)
                {
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialGreatGiftExp;
                }
                else if (treatValue >= 10)
                {
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialGoodGiftExp;
                }
                else if (treatValue >= 0)
                {
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialMehGiftExp;
                }
                else
                {
                    exp = GameData.Instance.ConfigData.SkillLevels.SocialBadGiftExp;
                }

                GameData.Instance.PlayerCharacter.AddSkill("Social", exp);
                this.UpdateButtons();
            }
        }
    }

    /// <summary>
    /// Counts this talk toward active TALK requirements. A character already in a requirement's
    /// TalkedTo is skipped, so each character counts at most once per requirement. Unlike gifts and
    /// insults, a quest's own giver is not excluded. Unnamed characters use the same free-slot
    /// formula and tag filter as Gift.
    /// </summary>
    private void Talk()
    {
        GameInputManager.Instance.ClearInteract();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        string customReaction = string.Empty;
        foreach(Quest q in GameData.Instance.Quests)
        {
            if(q.Status == QuestStatus.ACTIVE)
            {
                foreach(QuestRequirement requirement in q.Requirements)
                {
                    if(requirement.Type == QuestRequirementType.TALK && !requirement.TalkedTo.Contains(Character))
                    {
                        if(requirement.Characters.Contains(Character))
                        {
                            requirement.CurrentAmount += 1;
                            requirement.TalkedTo.Add(Character);
                        }
                        else if (requirement.Amount - requirement.CurrentAmount - requirement.Characters.Count + requirement.Characters.Intersect(requirement.TalkedTo).Count() > 0)
                        {
                            bool passes = true;
                            foreach (string tag in requirement.Tags)
                            {
                                bool invert = tag.StartsWith("!");
                                string realTag = invert ? tag.Substring(1) : tag;
                                if (GameData.Instance.Tags.ContainsKey(this.Character) ? GameData.Instance.Tags[this.Character].Contains(realTag) ^ !invert : invert)
                                {
                                    passes = false;
                                    break;
                                }
                            }

                            if (passes)
                            {
                                requirement.CurrentAmount += 1;
                                requirement.TalkedTo.Add(Character);
                            }
                        }
                    }
                }
            }
        }

        if (string.IsNullOrEmpty(customReaction))
        {
            this.SetTextWithName(GameData.Instance.GenerateTalkReaction(this.Character));
        }
        else
        {
            this.SetTextWithName(customReaction);
        }
        // Talked counts talks per character. UpdateButtons compares it with TALK_LIMIT, so the
        // rebuild at the end may disable Talk.
        GameData.Instance.EvaluateSocialInteraction(this.Character, PlayerSocialInteractionType.TALK);
        if (GameData.Instance.Talked.ContainsKey(this.Character))
        {
            GameData.Instance.Talked[this.Character]++;
        }
        else
        {
            GameData.Instance.Talked[this.Character] = 1;
        }

        GameData.Instance.PlayerCharacter.AddSkill("Social", GameData.Instance.ConfigData.SkillLevels.SocialTalkExp);
        this.UpdateButtons();
    }

    /// <summary>
    /// Candidates are kids in the player's house whose profession is Student or Farmhand and who
    /// have no pending next-day profession choice. Two or more open a chooser, which does nothing
    /// if cancelled. Exactly one is apprenticed directly. None does nothing.
    /// </summary>
    private void Apprentice()
    {
        var possibleApprentices = GameData.Instance.CharacterToHouses.Where(kvp => kvp.Value == GameData.Instance.PlayerHouse && kvp.Key.IsKid() && (GameData.Instance.Professions[kvp.Key].name == "Student" || GameData.Instance.Professions[kvp.Key].name == "Farmhand") && !GameData.Instance.NextDayProfessionChoices.ContainsKey(kvp.Key)).Select(kvp => kvp.Key).ToList();
        if (possibleApprentices.Count() > 1)
        {
            GameData.Instance.OpenCharacterChooser(possibleApprentices, delegate (Character c)
            {
                GameInputManager.Instance.ClearInteract();
                if (c == null)
                    return;
                this.SetTextWithName(GameData.GetLocalizedUIStringWithTags("Dialogue - Apprenticeship Accepted", this.Character));
                GameData.Instance.Apprentice(this.Character, c);
                this.UpdateButtons();
            });
        }
        else if (possibleApprentices.Count() > 0)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            GameInputManager.Instance.ClearInteract();
            this.SetTextWithName(GameData.GetLocalizedUIStringWithTags("Dialogue - Apprenticeship Accepted", this.Character));
            GameData.Instance.Apprentice(this.Character, possibleApprentices[0]);
            this.UpdateButtons();
        }
    }

    /// <summary>
    /// Opens the item picker limited to items listed in ProposalRings. The chosen ring goes to
    /// Propose(StaticItem), and a cancelled picker only clears the input there.
    /// </summary>
    private void Propose()
    {
        GameInputManager.Instance.ClearInteract();
        GameData.Instance.OpenWithItemsAndStopTime(GameData.Instance.InventorySlots.Where((List<Tuple<StaticItem, int>> kvp) => kvp != null && kvp.Count > 0 && GameData.Instance.ConfigData.SocialParameters.ProposalRings.Items.Any((InventoryInfo itemInfo) => itemInfo.Item == kvp[0].Item1.BaseItem.Id)).Select(kvp => kvp[0].Item1).ToList(), Propose, null);
    }

    /// <summary>
    /// Uses the first inventory entry with item id 3378 and a positive count. This is the same
    /// condition that makes UpdateButtons enable the Adopt button, so without it nothing happens.
    /// </summary>
    private void Adopt()
    {
        KeyValuePair<StaticItem, int> kvp = GameData.Instance.PlayerCharacter.Inventory.FirstOrDefault((KeyValuePair<StaticItem, int> kvp) => kvp.Key.BaseItem.Id == 3378 && kvp.Value > 0);
        if (kvp.Key != null)
        {
            GameInputManager.Instance.ClearInteract();
            this.SetTextWithName(GameData.Instance.GenerateAdoptionReaction(this.Character, kvp.Key, false));
            this.UpdateButtons();
        }
    }

    /// <summary>
    /// Developer path: asks for the adoption reaction with no item and the debug flag set, skipping
    /// the papers requirement.
    /// </summary>
    private void DebugAdopt()
    {
        GameInputManager.Instance.ClearInteract();
        this.SetTextWithName(GameData.Instance.GenerateAdoptionReaction(this.Character, null, true));
        this.UpdateButtons();
    }

    private void Date()
    {
        GameInputManager.Instance.ClearInteract();
        GameData.Instance.OpenDateOverlay(this.Character);
    }

    private void DebugPropose()
    {
        GameInputManager.Instance.ClearInteract();
        this.SetTextWithName(GameData.Instance.GenerateProposeReaction(this.Character, null, true));
        this.UpdateButtons();
    }

    /// <summary>
    /// Opens tab 1 of the tabbed menu and then finds a FamilyTab in the scene to load this
    /// character. The tab must exist by the time OpenTabbedMenu returns.
    /// </summary>
    private void DebugEdit()
    {
        GameData.Instance.OpenTabbedMenu(1);
        GameObject.FindObjectOfType<FamilyTab>().Initialize(Character);
    }

    private void Propose(StaticItem item)
    {
        GameInputManager.Instance.ClearInteract();
        if (item != null)
        {
            this.SetTextWithName(GameData.Instance.GenerateProposeReaction(this.Character, item));
            this.UpdateButtons();
        }
    }

    /// <summary>
    /// Pays out the character's Salary stat as coins, cast to int, and shows it in the item-drop
    /// overlay. Removing the stat stops the Collect button from being built again, since it needs
    /// Salary above 0.
    /// </summary>
    private void Collect()
    {
        GameInputManager.Instance.ClearInteract();
        this.SetTextWithName(GameData.GetLocalizedUIStringWithTags("Dialogue - Family Job Money", this.Character));
        int num = (int)this.Character.GetStat("Salary", 0L);
        GameData.Instance.AddToPlayerInventory(new Tuple<StaticItem, int>(GameData.Coin, num));
        GameData.Instance.ItemDropOverlay.AddItem(GameData.Coin, num);
        this.Character.RemoveStat("Salary");
        this.UpdateButtons();
    }

    /// <summary>
    /// Counts this insult toward active INSULT requirements, with the same giver exclusion,
    /// free-slot formula and tag filter as Gift.
    /// </summary>
    private void Insult()
    {
        GameInputManager.Instance.ClearInteract();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        string customReaction = string.Empty;
        foreach (Quest q in GameData.Instance.Quests)
        {
            if (q.Status == QuestStatus.ACTIVE)
            {
                foreach (QuestRequirement requirement in q.Requirements)
                {
                    if (requirement.Type == QuestRequirementType.INSULT && q.QuestGiver != this.Character)
                    {
                        if (requirement.Characters.Contains(this.Character))
                        {
                            requirement.CurrentAmount += 1;
                        }
                        else if (requirement.TalkedTo != null && requirement.Amount - requirement.CurrentAmount - requirement.Characters.Count + requirement.Characters.Intersect(requirement.TalkedTo).Count() > 0)
                        {
                            bool passes = true;
                            foreach (string tag in requirement.Tags)
                            {
                                bool invert = tag.StartsWith("!");
                                string realTag = invert ? tag.Substring(1) : tag;
                                if (GameData.Instance.Tags.ContainsKey(this.Character) ? GameData.Instance.Tags[this.Character].Contains(realTag) ^ !invert : invert)
                                {
                                    passes = false;
                                    break;
                                }
                            }
                            
                            if (passes)
                            {
                                requirement.CurrentAmount += 1;
                                requirement.TalkedTo.Add(Character);
                            }
                        }
                    }
                }
            }
        }

        if(string.IsNullOrEmpty(customReaction))
        {
            this.SetTextWithName(GameData.Instance.GenerateInsultReaction(this.Character));
        }
        else
        {
            this.SetTextWithName(customReaction);
        }
        // Any insult count above zero disables Talk, Gift, Date, Propose, Adopt, Apprentice and
        // the treat button on this character. Insult itself stays enabled until the count reaches
        // INSULT_LIMIT plus the additive.
        GameData.Instance.EvaluateSocialInteraction(this.Character, PlayerSocialInteractionType.INSULT);
        if (GameData.Instance.Insulted.ContainsKey(this.Character))
        {
            GameData.Instance.Insulted[this.Character]++;
        }
        else
        {
            GameData.Instance.Insulted[this.Character] = 1;
        }

        GameData.Instance.PlayerCharacter.AddSkill("Social", GameData.Instance.ConfigData.SkillLevels.SocialInsultExp);
        this.UpdateButtons();
    }

    /// <summary>
    /// First call: all children of ButtonList are destroyed, the backplate and close button are
    /// hidden, and the farewell starts typing with _timeSinceClose at 0. Update then closes again
    /// after the timer or on a click. Any later call asks GameData to remove this bubble. _closing
    /// is set on every call.
    /// </summary>
    internal void Close()
    {
        GameInputManager.Instance.ClearInteract();
        _closing = true;
        if (!FirstFarewell)
        {
            FirstFarewell = true;
            foreach (Transform child in ButtonList.transform)
            {
                Destroy(child.gameObject);
            }

            ButtonBackplate.SetActive(false);
            CloseButton.gameObject.SetActive(false);
            this.SetTextWithName(GameData.Instance.GenerateFarewell(this.Character));
            _timeSinceClose = 0;
        }
        else
        {
            GameData.Instance.RemoveSpeechBubble(this.Character);
        }
    }

    /// <summary>
    /// Removes the bubble at once with no farewell, bypassing FirstFarewell.
    /// </summary>
    internal void ImmediateClose()
    {
        GameData.Instance.RemoveSpeechBubble(this.Character);
    }

    private void Trade()
    {
        GameInputManager.Instance.ClearInteract();

        GameData.Instance.OpenShop(Character);
    }

    /// <summary>
    /// Charges DiagnoseCost, then reveals the player's first DiseaseState and marks it Known. The
    /// Diagnose button is built only while the player has an unknown disease, so the rebuild here
    /// drops it once that was the last one.
    /// </summary>
    private void Diagnose()
    {
        GameInputManager.Instance.ClearInteract();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        int CoinAmount = (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0);
        GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] = CoinAmount - GameData.Instance.ConfigData.DiseaseInfo.DiagnoseCost;
        foreach(DiseaseState state in GameData.Instance.Diseases)
        {
            if(state.Character == GameData.Instance.PlayerCharacter)
            {
                this.SetTextWithName(GameData.GetLocalizedMoodletString(state.Disease.Diagnosis));
                state.Known = true;
                break;
            }
        }
        this.UpdateButtons();
    }

    /// <summary>
    /// Candidates are household members without the Immune stat for InnoculateId. If there are
    /// several, or the only one is not the player, a chooser opens and the cost is charged only
    /// after a non-null choice. If the player is the sole candidate, the cost is charged and the
    /// player is immunised directly. The player gets the inoculation moodlet text and anyone else
    /// gets the generic follow-up line.
    /// </summary>
    private void Innoculate()
    {
        List<Character> possibleChars = new List<Character>();
        foreach (KeyValuePair<Character, House> house in GameData.Instance.CharacterToHouses)
        {
            if (house.Value == GameData.Instance.PlayerHouse && house.Key.GetStat($"Immune{GameData.Instance.ConfigData.DiseaseInfo.InnoculateId}", 0) == 0)
            {
                possibleChars.Add(house.Key);
            }
        }
        
        if(possibleChars.Count > 1 || possibleChars[0] != GameData.Instance.PlayerCharacter)
        {
            GameData.Instance.OpenCharacterChooser(possibleChars, (c) => 
            {
                if (c == null)
                    return;

                GameInputManager.Instance.ClearInteract();
                int CoinAmount = (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0);
                GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] = CoinAmount - GameData.Instance.ConfigData.DiseaseInfo.InnoculateCost;
                if(c == GameData.Instance.PlayerCharacter)
                {
                    this.SetTextWithName(GameData.GetLocalizedMoodletString(GameData.Instance.ConfigData.DiseaseInfo.InnoculateString));
                }
                else
                {
                    this.SetTextWithName(GameData.GetLocalizedUIString("Dialogue - Anything Else"));
                }
                c.SetStat($"Immune{GameData.Instance.ConfigData.DiseaseInfo.InnoculateId}", 1);
                this.UpdateButtons();
            });
        }
        else
        {
            GameInputManager.Instance.ClearInteract();
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            int CoinAmount = (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0);
            GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] = CoinAmount - GameData.Instance.ConfigData.DiseaseInfo.InnoculateCost;
            this.SetTextWithName(GameData.GetLocalizedMoodletString(GameData.Instance.ConfigData.DiseaseInfo.InnoculateString));
            GameData.Instance.PlayerCharacter.SetStat($"Immune{GameData.Instance.ConfigData.DiseaseInfo.InnoculateId}", 1);
            this.UpdateButtons();
        }
    }

    private void Build()
    {
        GameInputManager.Instance.ClearInteract();
        GameData.Instance.OpenBuildingMenu(BuildingCategory.HOME);
    }

    private void Butcher()
    {
        GameInputManager.Instance.ClearInteract();
        GameData.Instance.OpenButcherMenu();
    }

    private void Repair()
    {
        GameInputManager.Instance.ClearInteract();
        GameData.Instance.OpenRepairMenu();
    }

    private void Tailor()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        GameInputManager.Instance.ClearInteract();
        GameData.Instance.OpenTailorScreen();
    }

    /// <summary>
    /// Opens the animal chooser. A chosen animal is stored as the contest entry, its task is
    /// cancelled and its FallFestival stat is set to 1. That stat also keeps it out of the butcher
    /// check in UpdateButtons. It is then placed at the named pen destination in Section_01. A null
    /// choice shows the not-selected line with the sign-up end time instead.
    /// </summary>
    private void SubmitAnimal()
    {
        GameInputManager.Instance.ClearInteract();
        GameData.Instance.OpenAnimalChooser((Character Animal) =>
        {
            if (Animal != null)
            {
                GameData.Instance.FallFestivalData.AnimalChosen = Animal;
                this.SetTextWithName(string.Format(new GameData.DialogFormat(), GameData.GetLocalizedUIString("Dialogue - Animal Chosen for Contest"), TimeDisplay.Format(GameData.Instance.ConfigData.FallFestivalInfo.AnimalJudgeEnd, false), GameData.GenderString[Character.Gender]));
                Animal.CancelTask();
                Animal.SetStat("FallFestival", 1);
                UnityDestination pen = GameData.Instance._atlas.DestinationsBySceneAndName["Section_01"]["F_AnimalSpot_02"];
                Animal.Location = new UnityLocation()
                {
                    Scene = pen.Scene,
                    LastKnownLocation = new SerializableVector3(pen.Position),
                    First = pen,
                };
            }
            else
            {
                this.SetTextWithName(string.Format(new GameData.DialogFormat(), GameData.GetLocalizedUIString("Dialogue - Animal Not Selected for Contest"), TimeDisplay.Format(GameData.Instance.ConfigData.FallFestivalInfo.AnimalSignupTimeEnd, false), GameData.GenderString[Character.Gender]));
            }
        }, null);
            
    }

    /// <summary>
    /// Setting GrangeAccepted hides the Grange Contest button on the rebuild that follows.
    /// </summary>
    private void EnterGrangeContest()
    {
        GameData.Instance.FallFestivalData.GrangeAccepted = true;
        this.SetTextWithName(string.Format(new GameData.DialogFormat(), GameData.GetLocalizedUIString("Dialogue - Grange Contest"), TimeDisplay.Format(GameData.Instance.ConfigData.FallFestivalInfo.GrangeSetupTimeEnd, false), TimeDisplay.Format(GameData.Instance.ConfigData.FallFestivalInfo.GrangeJudgeEnd, false), GameData.GenderString[Character.Gender]));
        this.UpdateButtons();
    }

    private void EnterBakeOff()
    {
        GameData.Instance.EnterBakeOff();
    }

    /// <summary>
    /// The item text is read from JudgeItems after BakeOffGive runs, so it names whatever item that
    /// call left for this judge. If the character is not among the judges, the buttons are rebuilt
    /// but no text is shown.
    /// </summary>
    private void BakeOffGive()
    {
        GameData.Instance.BakeOffGive(Character);
        this.UpdateButtons();
        int index = -1;
        for (int i = 0; i < GameData.Instance.BakeOffData.Judges.Length; i++)
        {
            if (GameData.Instance.BakeOffData.Judges[i] == Character)
            {
                index = i;
                break;
            }
        }
        if (index != -1)
        {
            this.SetTextWithName(string.Format(GameData.GetLocalizedUIString("Dialogue - Bake Off Submitted"), SocialSimulator.Data.BaseItem.AllItemsById[GameData.Instance.BakeOffData.JudgeItems[index]].GetDisplayName(), GameData.GenderString[Character.Gender]));
        }
    }

    /// <summary>
    /// Same flow as BakeOffGive, but after a penalty-and-rotate call, so the text names this
    /// judge's newly assigned dish.
    /// </summary>
    private void BakeOffRotate()
    {
        GameData.Instance.BakeOffPenaltyThenRotate(Character);
        this.UpdateButtons();
        int index = -1;
        for (int i = 0; i < GameData.Instance.BakeOffData.Judges.Length; i++)
        {
            if (GameData.Instance.BakeOffData.Judges[i] == Character)
            {
                index = i;
                break;
            }
        }
        if (index != -1)
        {
            this.SetTextWithName(string.Format(GameData.GetLocalizedUIString("Dialogue - Bake Off Rotated"), SocialSimulator.Data.BaseItem.AllItemsById[GameData.Instance.BakeOffData.JudgeItems[index]].GetDisplayName(), GameData.GenderString[Character.Gender]));
        }
    }

    private void JoinCraftingContest()
    {
        GameInputManager.Instance.ClearInteract();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        GameData.Instance.CraftingContestData.Accepted = true;
        // If Players accidentally talk to Gertrudy and accept things that normally can't be accepted, we inject the winner.
        if (GameData.Instance.CraftingContestData.Winner == 3)
        {
            // Random.Next(3) yields 0, 1 or 2. The chained assignment stores it in Winner and in
            // index, and the item in slot 3 is copied into that slot.
            int index = GameData.Instance.CraftingContestData.Winner = GameData.Instance.r.Next(3);
            GameData.Instance.CraftingContestData.Items[index] = GameData.Instance.CraftingContestData.Items[3];
        }
        SetTextWithName(string.Format(GameData.GetLocalizedUIString("Dialogue - Crafting Contest Enterred"), TimeDisplay.Format(54000L, false)));
        UpdateButtons();
    }

    /// <summary>
    /// Two Close calls remove the bubble before the player is moved to the lantern spot, skipping
    /// the farewell.
    /// </summary>
    private void JoinLanternFestival()
    {
        GameInputManager.Instance.ClearInteract();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Close();
        Close();
        GameData.Instance.GoToLanternSpot();
    }

    /// <summary>
    /// requirements 0 means the quest's main requirements, and n above 0 means
    /// AlternateRequirements[n - 1] with its own turn-in dialog. Completion is checked again here,
    /// so a button that no longer matches the quest's state does nothing. A blank localized turn-in
    /// line falls back to a generated reaction.
    /// </summary>
    private void TurnInQuest(Quest q, int requirements = 0)
    {
        GameInputManager.Instance.ClearInteract();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        if (q.CheckQuestComplete(requirements))
        {
            string text = q.TurnInDialog;
            if(requirements > 0)
            {
                text = q.AlternateRequirements[requirements - 1].TurnInDialog;
            }
            text = GameData.GetLocalizedTurnInQuestString(text, this.Character);
            if (string.IsNullOrWhiteSpace(text))
            {
                this.SetTextWithName(GameData.Instance.GenerateQuestReaction(this.Character));
            }
            else
            {
                this.SetTextWithName(text);
            }

            q.TurnInQuest(false, requirements);
            UpdateButtons();
        }
    }

    /// <summary>
    /// Squashes any rate into the open range 0 to 1 using an arctangent. Rate 0 gives atan(-1) / π
    /// + 0.5 = 0.25, rate 0.5 gives 0.5 and rate 1 gives 0.75. Positions far outside the bounds
    /// still map to points inside them.
    /// </summary>
    private float Curve(float rate)
    {
        return Mathf.Atan(rate * 2 - 1) / Mathf.PI + 0.5f;
    }

    /// <summary>
    /// The triangle first moves onto the target in world space. Its local position is then turned
    /// into rates over TriangleBounds, passed through Curve and mapped back, which keeps it inside
    /// the bounds. Example for y: with a bounds height of 100 and local y 25, yRate is 0.5, Curve
    /// gives 0.5, and y becomes min.y + 50.
    /// </summary>
    public void PointArrowAt(Vector3 position, Camera uICamera)
    {
        Triangle.position = new Vector3(position.x, position.y, Triangle.position.z);
        float xRate = (Triangle.localPosition.x - TriangleBounds.min.x) / (TriangleBounds.max.x - TriangleBounds.min.x);
        float yRate = (Triangle.localPosition.y / (TriangleBounds.max.y - TriangleBounds.min.y)) * 2;
        Triangle.localPosition = new Vector3(Curve(xRate) * (TriangleBounds.max.x - TriangleBounds.min.x) + TriangleBounds.min.x,
                                                Curve(yRate) * (TriangleBounds.max.y - TriangleBounds.min.y) + TriangleBounds.min.y,
                                                Triangle.localPosition.z);

        // Rotation points the triangle from its clamped position toward the target. The extra 90
        // degrees about z is applied on top of the angle from Atan2.
        Vector3 direction = position - Triangle.position;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        Triangle.rotation = Quaternion.AngleAxis(angle, Vector3.forward) * Quaternion.Euler(0, 0, 90);

        Vector3[] triangleCorners = new Vector3[4];
        this.Triangle.GetWorldCorners(triangleCorners);
        Vector3[] backplateCorners = new Vector3[4];
        Backplate.GetWorldCorners(backplateCorners);
        float maxBackplateY = float.MaxValue;
        foreach (Vector3 corner in backplateCorners)
        {
            maxBackplateY = Mathf.Min(corner.y);
        }
        float triangleBottomLimit = Mathf.Min(triangleCorners[1].y, triangleCorners[2].y);
        if(triangleBottomLimit < maxBackplateY)
        {
            Triangle.position = new Vector3(Triangle.position.x, Triangle.position.y - (triangleBottomLimit - maxBackplateY), Triangle.position.z);
        }
    }

    /// <summary>
    /// Rebuilds the whole button list from current state. Every action handler calls it after
    /// changing state. The old children are destroyed except CloseButton. Unity's Destroy takes
    /// effect at the end of the frame, so looping over the transform while destroying is fine, and
    /// the new buttons can be added in the same frame. Buttons are added in the order of the blocks
    /// below, and that order is also the gamepad order.
    /// </summary>
    public void UpdateButtons()
    {
        foreach (Transform child in ButtonList.transform)
        {
            if (child != CloseButton.transform)
            {
                Destroy(child.gameObject);
            }
        }
        if (this.Type == SpeechBubbleType.Dialog)
        {
            List<Button> buttons = new List<Button>();
            this.ButtonBackplate.SetActive(true);

            // The treat button is disabled once this character's index is in HalloweenData.Given,
            // or after any insult.
            if (GameData.Instance.IsHolidayTrickOrTreat(Character))
            {
                bool canTrickOrTreat = !GameData.Instance.HalloweenData.Given.Contains(GameData.Instance.CurrentSimulation.Characters.IndexOf(Character));
                bool insulted = (GameData.Instance.Insulted.ContainsKey(this.Character) && GameData.Instance.Insulted[this.Character] > 0);
                GameObject btnObj = Instantiate(TreatButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Halloween - Give Treat"); 
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(GiveTreat);
                btn.interactable = canTrickOrTreat && !insulted;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Date needs CanDate and the character's CanDate stat equal to 1. It is disabled after
            // any proposal, meaning a non-zero Proposed count, or after any insult.
            if (GameData.Instance.CanDate(this.Character) && Character.GetStat("CanDate", 0L) == 1L)
            {
                bool canDate = GameData.Instance.Proposed.ContainsKey(this.Character) ? GameData.Instance.Proposed[this.Character] == 0 : true;
                bool insulted = (GameData.Instance.Insulted.ContainsKey(this.Character) && GameData.Instance.Insulted[this.Character] > 0);
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Date");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Date);
                btn.interactable = canDate && !insulted;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            if (GameData.Instance.CanPropose(this.Character))
            {
                bool canPropose = GameData.Instance.Proposed.ContainsKey(this.Character)? GameData.Instance.Proposed[this.Character] == 0 : true;
                bool insulted = (GameData.Instance.Insulted.ContainsKey(this.Character) && GameData.Instance.Insulted[this.Character] > 0);
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Propose");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Propose);
                btn.interactable = canPropose && !insulted;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Adopt is disabled without the papers item (id 3378), after a previous attempt, or
            // after any insult.
            if (GameData.Instance.CanAdopt(this.Character))
            {
                bool canAdopt = GameData.Instance.AttemptedAdoption.ContainsKey(this.Character)? GameData.Instance.AttemptedAdoption[this.Character] == 0 : true;
                bool insulted = (GameData.Instance.Insulted.ContainsKey(this.Character) && GameData.Instance.Insulted[this.Character] > 0);
                bool hasPapers = GameData.Instance.PlayerCharacter.Inventory.Any((kvp) => kvp.Key.BaseItem.Id == 3378 && kvp.Value > 0);
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Adopt");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Adopt);
                btn.interactable = canAdopt && !insulted && hasPapers;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Developer-mode shortcuts call the debug reactions with no item. Debug Adopt stays
            // enabled whatever the adoption history.
            if (GameData.DEVELOPER_MODE && GameData.Instance.CanDebugPropose(this.Character))
            {
                bool canPropose = GameData.Instance.Proposed.ContainsKey(this.Character) ? GameData.Instance.Proposed[this.Character] == 0 : true;
                bool insulted = (GameData.Instance.Insulted.ContainsKey(this.Character) && GameData.Instance.Insulted[this.Character] > 0);
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = "Debug: Propose";
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(DebugPropose);
                btn.interactable = canPropose && !insulted;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            if (GameData.DEVELOPER_MODE && GameData.Instance.CanAdopt(this.Character))
            {
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = "Debug: Adopt";
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(DebugAdopt);
                btn.interactable = true;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Talk is always built. Example with TALK_LIMIT 2: counts 0 and 1 leave it enabled,
            // and 2 disables it. Any insult disables it too.
            bool canTalk = GameData.Instance.Talked.ContainsKey(Character)? GameData.Instance.Talked[Character] < TALK_LIMIT : true;
            bool checkTalkInsulted = (GameData.Instance.Insulted.ContainsKey(this.Character) && GameData.Instance.Insulted[this.Character] > 0);
            {
                GameObject btnObj = Instantiate(DialogButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Talk");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Talk);
                btn.interactable = canTalk && !checkTalkInsulted;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Gift is offered only outside a running Bake Off, and only to humans whose LivesOff
            // is false. Example: gifted when CurrentTime / 86400L was 10, enabled again once it
            // reaches 13. Any insult disables it.
            if (GameData.Instance.BakeOffData == null || !GameData.Instance.BakeOffData.Running)
            {
                if (!Character.LivesOff && Character.Type == AnimalType.HUMAN)
                {
                    bool canGift = GameData.Instance.LastGifted.ContainsKey(this.Character) ? (GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / 86400L - GameData.Instance.LastGifted[this.Character] >= 3) : true;
                    bool insulted = (GameData.Instance.Insulted.ContainsKey(this.Character) && GameData.Instance.Insulted[this.Character] > 0);
                    GameObject btnObj = Instantiate(DialogButton, ButtonList);
                    btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Gift");
                    Button btn = btnObj.GetComponent<Button>();
                    btn.onClick.AddListener(Gift);
                    btn.interactable = canGift && !insulted;
                    btn.enabled = false;
                    btn.enabled = true;
                    buttons.Add(btn);
                }
            }

            // Example: with INSULT_LIMIT 1 and an additive of 1 from GetAdditive(304), two insults
            // are allowed before the button is disabled.
            int insultLimit = INSULT_LIMIT + GameData.Instance.GetAdditive(304);
            bool canInsult = GameData.Instance.Insulted.ContainsKey(Character)? GameData.Instance.Insulted[Character] < insultLimit : true;
            {
                GameObject btnObj = Instantiate(DialogButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Insult");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Insult);
                btn.interactable = canInsult;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            if (GameData.Instance.CanApprentice(this.Character))
            {
                bool insulted = (GameData.Instance.Insulted.ContainsKey(this.Character) && GameData.Instance.Insulted[this.Character] > 0);
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Apprentice");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Apprentice);
                btn.interactable = !insulted;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Collect is built only for members of the player's household whose Salary stat is
            // above 0. Its interactable state is left as the prefab sets it.
            if (GameData.Instance.CharacterToHouses.ContainsKey(this.Character) && GameData.Instance.CharacterToHouses[this.Character] == GameData.Instance.PlayerHouse && this.Character.GetStat("Salary", 0L) > 0L)
            {
                GameObject btnObj = Instantiate(DialogButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Collect");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Collect);
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Join Coven appears only on a coven day, during hour 23, for a character whose
            // profession is Witch.
            if (GameData.Instance.WitchCovenData.Today && GameData.Instance.CurrentSimulation.CurrentTime.GetHour() == 23 && GameData.Instance.Professions.ContainsKey(this.Character) && GameData.Instance.Professions[this.Character].ProfessionName == "Witch")
            {
                GameObject btnObj = Instantiate(DialogButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Join Coven");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Coven);
                btn.interactable = true;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // The spin offer appears on the FallFestival holiday from hour 9 to hour 16 inclusive,
            // for a Witch. It needs at least 25 coins, the same amount SpinWheel deducts.
            if (GameData.Instance.IsHoliday() == "FallFestival" && 9 <= GameData.Instance.CurrentSimulation.CurrentTime.GetHour() && GameData.Instance.CurrentSimulation.CurrentTime.GetHour() <= 16 && GameData.Instance.Professions.ContainsKey(this.Character) && GameData.Instance.Professions[this.Character].ProfessionName == "Witch")
            {
                GameObject btnObj = Instantiate(DialogButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = string.Format(GameData.GetLocalizedUIString("Dialog - Spin"), 25, GameData.GetLocalizedItemString("ITEM_1_NAME"));
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(SpinWheel);
                if ((GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0) >= 25)
                {
                    btn.interactable = true;
                }
                else
                {
                    btn.interactable = false;
                }
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Services from a doctor at WORKER rank. Diagnose is built only while the player has
            // an unknown disease. Inoculate is built while any household member lacks immunity.
            // Each is disabled when coins are below its cost.
            if (GameData.Instance.Professions.ContainsKey(Character) && GameData.Instance.Professions[Character].ProfessionName == "Doctor" && GameData.Instance.ProfessionData[GameData.Instance.Professions[Character]].CharacterData[Character].Ranking == ProfessionRanking.WORKER)
            {
                bool playerDiseased = false;
                foreach (DiseaseState state in GameData.Instance.Diseases)
                {
                    if (state.Character == GameData.Instance.PlayerCharacter && !state.Known)
                    {
                        playerDiseased = true;
                        break;
                    }
                }
                if (playerDiseased)
                {
                    GameObject btnObj = Instantiate(DialogButton, ButtonList);
                    TextMeshProUGUI text = btnObj.GetComponentInChildren<TextMeshProUGUI>();
                    int amount = GameData.Instance.ConfigData.DiseaseInfo.DiagnoseCost;
                    text.text = string.Format(GameData.GetLocalizedUIString("Dialog - Diagnose"), amount, GameData.Coin.BaseItem.GetDisplayName());
                    Button btn = btnObj.GetComponent<Button>();
                    btn.onClick.AddListener(Diagnose);
                    if ((GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0) >= amount)
                    {
                        btn.interactable = true;
                    }
                    else
                    {
                        btn.interactable = false;
                    }
                    btn.enabled = false;
                    btn.enabled = true;
                    buttons.Add(btn);
                }

                List<Character> possibleChars = new List<Character>();
                foreach (KeyValuePair<Character, House> house in GameData.Instance.CharacterToHouses)
                {
                    if (house.Value == GameData.Instance.PlayerHouse && house.Key.GetStat($"Immune{GameData.Instance.ConfigData.DiseaseInfo.InnoculateId}", 0) == 0)
                    {
                        possibleChars.Add(house.Key);
                    }
                }
                if (possibleChars.Count > 0)
                {
                    GameObject btnObj = Instantiate(DialogButton, ButtonList);
                    TextMeshProUGUI text = btnObj.GetComponentInChildren<TextMeshProUGUI>();
                    int amount = GameData.Instance.ConfigData.DiseaseInfo.InnoculateCost;
                    text.text = string.Format(GameData.GetLocalizedUIString("Dialog - Innoculate"), amount, GameData.Coin.BaseItem.GetDisplayName());
                    Button btn = btnObj.GetComponent<Button>();
                    btn.onClick.AddListener(Innoculate);
                    if ((GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0) >= amount)
                    {
                        btn.interactable = true;
                    }
                    else
                    {
                        btn.interactable = false;
                    }
                    btn.enabled = false;
                    btn.enabled = true;
                    buttons.Add(btn);
                }
            }

            if (GameData.Instance.BakeOffData == null || !GameData.Instance.BakeOffData.Running)
            {
                // Trade is offered to anyone with LivesOff false, or to a LivesOff character
                // holding one of the listed tags. The && groups before the ||. The whole block is
                // skipped during a running Bake Off.
                if (!Character.LivesOff || GameData.Instance.Tags.ContainsKey(Character) && (GameData.Instance.Tags[Character].Contains("Captain") || GameData.Instance.Tags[Character].Contains("Tourist") || GameData.Instance.Tags[Character].Contains("PumpkinMerchant") || GameData.Instance.Tags[Character].Contains("OtherWitch")))
                {
                    GameObject btnObj = Instantiate(DialogButton, ButtonList);
                    btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Trade");
                    Button btn = btnObj.GetComponent<Button>();
                    btn.onClick.AddListener(Trade);
                    buttons.Add(btn);
                }
            }
            
            // Build is offered by a Sawmill worker only while no entity in the simulation carries
            // the Construction tag.
            if (GameData.Instance.Professions.ContainsKey(this.Character) && GameData.Instance.Professions[this.Character].name == "Sawmill" && !GameData.Instance.CurrentSimulation.EntitiesByEntityState.Any(kvp => kvp.Key.Base.Tags.Contains("Construction")))
            {
                GameObject btnObj = Instantiate(DialogButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Build");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Build);
                buttons.Add(btn);
            }

            if (GameData.Instance.BakeOffData == null || !GameData.Instance.BakeOffData.Running)
            {
                // The Butcher button is always shown for a butcher outside a running Bake Off. It
                // is enabled only if the player owns an animal not entered in the Fall Festival,
                // whose type allows butchering, and which is adult. Adult means AdultAge is 0 or
                // less, or Age is at least AdultAge * TICKS_IN_DAY. For example, with AdultAge 3
                // it needs three days of ticks.
                if (GameData.Instance.Professions.ContainsKey(this.Character) && GameData.Instance.Professions[this.Character].name == "Butcher")
                {
                    bool butcherable = false;
                    for (int animal = 0; animal < GameData.Instance.CurrentSimulation.Characters.Count; animal++)
                    {
                        if (GameData.Instance.CurrentSimulation.Characters[animal].Owner == GameData.Instance.PlayerCharacter && GameData.Instance.CurrentSimulation.Characters[animal].GetStat("FallFestival", 0L) == 0) 
                        {
                            Character C = GameData.Instance.CurrentSimulation.Characters[animal];
                            AnimalPrefab animalPrefab = GameData.Instance.AnimalTypeToInfo[C.Type];
                            if (!animalPrefab.NoButcher)
                            {
                                if ( animalPrefab.AdultAge <= 0 || C.GetStat($"Age") >= animalPrefab.AdultAge * FarmTime.TICKS_IN_DAY)
                                {
                                    butcherable = true;
                                    break;
                                }
                            }
                        }
                    }

                    GameObject btnObj = Instantiate(DialogButton, ButtonList);
                    btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Butcher");
                    Button btn = btnObj.GetComponent<Button>();
                    btn.onClick.AddListener(Butcher);
                    btn.interactable = butcherable;
                    btn.enabled = false;
                    btn.enabled = true;
                    buttons.Add(btn);
                }
            }

            // Repair is disabled while GameData.Repairing holds an item.
            if (GameData.Instance.Professions.ContainsKey(this.Character) && GameData.Instance.Professions[this.Character].name == "Blacksmith")
            {
                GameObject btnObj = Instantiate(DialogButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Repair");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Repair);
                btn.interactable = GameData.Instance.Repairing == null;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Tailor is offered only when the current scene is the milliner's.
            if (GameData.Instance.Professions.ContainsKey(this.Character) && GameData.Instance.Professions[this.Character].name == "Tailor" && GameData.Instance._atlas.CurrentScene == "Section_01_Milliner")
            {
                GameObject btnObj = Instantiate(DialogButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Tailor");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(Tailor);
                btn.interactable = true;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            string holiday = GameData.Instance.IsHoliday();
            // Submit Animal is shown to the animal judge while no animal has been chosen and the
            // time of day is inside the sign-up window on FallFestival. It is enabled if the
            // player owns any character at all.
            if(GameData.Instance.FallFestivalData != null && GameData.Instance.FallFestivalData.AnimalJudge == this.Character 
                && GameData.Instance.FallFestivalData.AnimalChosen == null && GameData.Instance.ConfigData.FallFestivalInfo.AnimalSignupTimeStart <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
                && GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() <= GameData.Instance.ConfigData.FallFestivalInfo.AnimalSignupTimeEnd && holiday == "FallFestival")
            {
                bool ownsAnimal = false;
                for (int animal = 0; animal < GameData.Instance.CurrentSimulation.Characters.Count; animal++)
                {
                    if (GameData.Instance.CurrentSimulation.Characters[animal].Owner == GameData.Instance.PlayerCharacter)
                    {
                        ownsAnimal = true;
                        break;
                    }
                }

                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Submit Animal");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(SubmitAnimal);
                btn.interactable = ownsAnimal;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Grange Contest is shown to the grange judge until it is accepted, only inside the
            // sign-up window on FallFestival.
            if (GameData.Instance.FallFestivalData != null && GameData.Instance.FallFestivalData.GrangeJudge == this.Character
               && !GameData.Instance.FallFestivalData.GrangeAccepted && GameData.Instance.ConfigData.FallFestivalInfo.GrangeSignupTimeStart <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
               && GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() <= GameData.Instance.ConfigData.FallFestivalInfo.GrangeSignupTimeEnd && holiday == "FallFestival")
            {
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Grange Contest");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(EnterGrangeContest);
                btn.interactable = true;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Bake Off sign-up is shown only by the first judge, between SignUpStart and StartTime
            // on the BakeOff holiday, until it is accepted.
            if (GameData.Instance.BakeOffData != null && GameData.Instance.BakeOffData.Judges[0] == Character
                && !GameData.Instance.BakeOffData.Accepted && GameData.Instance.ConfigData.BakeOffInfo.SignUpStart <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
                && GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() <= GameData.Instance.ConfigData.BakeOffInfo.StartTime && holiday == "BakeOff")
            {
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Bake Off");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(EnterBakeOff);
                btn.interactable = true;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // While the Bake Off runs, each judge offers to take the item in JudgeItems at its own
            // index. The button is enabled when any inventory entry holds that base item.
            if (GameData.Instance.BakeOffData != null && GameData.Instance.BakeOffData.Running && GameData.Instance.BakeOffData.Judges.Contains(Character))
            {
                int index = -1;
                for (int i = 0; i < GameData.Instance.BakeOffData.Judges.Length; i++)
                {
                    if (GameData.Instance.BakeOffData.Judges[i] == Character)
                    {
                        index = i;
                        break;
                    }
                }
                SocialSimulator.Data.BaseItem item = SocialSimulator.Data.BaseItem.AllItemsById[GameData.Instance.BakeOffData.JudgeItems[index]];

                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = string.Format(GameData.GetLocalizedUIString("Dialog - Bake Off - Give Item"), item.GetDisplayName());
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(BakeOffGive);
                bool validItem = false;
                foreach(KeyValuePair<StaticItem, int> kvp in GameData.Instance.PlayerCharacter.Inventory)
                {
                    if(kvp.Key.BaseItem == item)
                    {
                        validItem = true;
                    }
                }
                btn.interactable = validItem;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            if (GameData.Instance.BakeOffData != null && GameData.Instance.BakeOffData.Running && GameData.Instance.BakeOffData.Judges.Contains(Character))
            {
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Bake Off - Rotate Dish");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(BakeOffRotate);
                btn.interactable = true;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // One View Quest button per board quest given by this character. The lambda captures
            // the foreach variable, which C# creates anew for each iteration, so each button opens
            // its own quest.
            foreach (BoardQuest q in GameData.Instance.PeopleQuests)
            {
                if (q.Quest.QuestGiver == this.Character)
                {
                    GameObject btnObj = Instantiate(DialogButton, ButtonList);
                    btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - View Quest");
                    Button btn = btnObj.GetComponent<Button>();
                    btn.onClick.AddListener(() =>
                    {
                        GameData.Instance.OpenQuestDescriptionOverlay(q);
                    });
                    btn.enabled = false;
                    btn.enabled = true;
                    buttons.Add(btn);
                }
            }
            
            if (GameData.Instance.BakeOffData == null || !GameData.Instance.BakeOffData.Running)
            {
                // Turn-in buttons are skipped during a running Bake Off. A quest is turned in to
                // its giver unless a TURN_IN requirement names someone else. If several do, the
                // last one's first character wins.
                foreach (Quest q in GameData.Instance.Quests)
                {
                    bool showAlternatives = true;
                    Button btn;
                    Character talkTo = q.QuestGiver;
                    foreach (QuestRequirement r in q.Requirements)
                    {
                        if (r.Type == QuestRequirementType.TURN_IN)
                        {
                            talkTo = r.Characters[0];
                        }
                    }
                    if (q.Status == QuestStatus.ACTIVE && talkTo == this.Character)
                    {
                        // showAlternatives stays true only when every alternate's localized
                        // turn-in label equals the main label, with blanks falling back to the
                        // generic label. In that case one shared button serves all of them. Any
                        // differing label gives each alternate its own button instead.
                        if (q.AlternateRequirements != null)
                        {
                            string normalText = GameData.GetLocalizedQuestString(q.TurnInText);
                            if (string.IsNullOrWhiteSpace(normalText))
                            {
                                normalText = GameData.GetLocalizedUIString("Dialog - Turn in Quest");
                            }
                            if (q.AlternateRequirements != null)
                            {
                                foreach (QuestRequirements alternateRequirement in q.AlternateRequirements)
                                {
                                    string alternateText = GameData.GetLocalizedQuestString(alternateRequirement.TurnInText);
                                    if (string.IsNullOrWhiteSpace(alternateText))
                                    {
                                        alternateText = GameData.GetLocalizedUIString("Dialog - Turn in Quest");
                                    }
                                    if (alternateText != normalText)
                                    {
                                        showAlternatives = false;
                                        break;
                                    }
                                }
                            }
                        }
                        bool showedInitialText = false;
                        {
                            {
                                // The main button is always built. It gets a listener and is
                                // enabled only when the main requirements are complete.
                                bool interactable = q.CheckQuestComplete(0);
                                GameObject btnObj = Instantiate(DialogButton, ButtonList);
                                TextMeshProUGUI text = btnObj.GetComponentInChildren<TextMeshProUGUI>();
                                if (!string.IsNullOrWhiteSpace(q.TurnInText))
                                {
                                    string turnInText = GameData.GetLocalizedQuestString(q.TurnInText);
                                    if(string.IsNullOrWhiteSpace(turnInText))
                                    {
                                        text.text = GameData.GetLocalizedUIString("Dialog - Turn in Quest");
                                    }
                                    else
                                    {
                                        text.text = turnInText;
                                    }
                                }
                                else
                                {
                                    text.text = GameData.GetLocalizedUIString("Dialog - Turn in Quest");
                                }
                                btn = btnObj.GetComponent<Button>();
                                btn.interactable = interactable;
                                if (interactable)
                                {
                                    btn.onClick.AddListener(() =>
                                    {
                                        this.TurnInQuest(q);
                                    });
                                    showedInitialText = true;
                                }
                                btn.enabled = false;
                                btn.enabled = true;
                                buttons.Add(btn);
                            }
                        }
                        // With a shared button and incomplete main requirements, the first
                        // complete alternate is attached to that same button, which is then
                        // enabled. Example: main incomplete and alternate index 1 complete means
                        // the button calls TurnInQuest(q, 2). If none is complete, the button
                        // stays disabled and has no listener.
                        if (q.AlternateRequirements != null)
                        {
                            for(int i = 0; i < q.AlternateRequirements.Count; i++)
                            {
                                if(showAlternatives)
                                {
                                    if(!showedInitialText && q.CheckQuestComplete(i + 1))
                                    {
                                        // The loop variable is copied because a for loop uses a
                                        // single variable for all iterations. Without the copy,
                                        // every lambda would see its final value.
                                        int index = i;
                                        btn.onClick.AddListener(() =>
                                        {
                                            this.TurnInQuest(q, index + 1);
                                        });
                                        btn.interactable = true;
                                        btn.enabled = false;
                                        btn.enabled = true;
                                        showedInitialText = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    bool interactable = q.CheckQuestComplete(i + 1);
                                    GameObject btnObj = Instantiate(DialogButton, ButtonList);
                                    TextMeshProUGUI text = btnObj.GetComponentInChildren<TextMeshProUGUI>();
                                    string alternateTurnInText = GameData.GetLocalizedQuestString(q.AlternateRequirements[i].TurnInText);
                                    if (string.IsNullOrWhiteSpace(alternateTurnInText))
                                    {
                                        text.text = GameData.GetLocalizedUIString("Dialog - Turn in Quest");
                                    }
                                    else
                                    {
                                        text.text = alternateTurnInText;
                                    }
                                    
                                    btn = btnObj.GetComponent<Button>();
                                    int index = i;
                                    btn.onClick.AddListener(() =>
                                    {
                                        this.TurnInQuest(q, index + 1);
                                    });
                                    btn.interactable = interactable;
                                    btn.enabled = false;
                                    btn.enabled = true;
                                    buttons.Add(btn);
                                }
                            }
                        }
                    }
                }
            }

            // Join Crafting Contest is shown by the host from hour 9 up to, but not including,
            // hour 15 on the CraftingContest holiday, until it is accepted.
            if (GameData.Instance.CraftingContestData != null && GameData.Instance.CraftingContestData.Host == this.Character
                && !GameData.Instance.CraftingContestData.Accepted && GameData.Instance.CurrentSimulation.CurrentTime.GetHour() >= 9
                && GameData.Instance.CurrentSimulation.CurrentTime.GetHour() < 15 && holiday == "CraftingContest")
            {
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Join Crafting Contest");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(JoinCraftingContest);
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Join Lantern Festival is shown by the host once the time of day is at least 72000,
            // until its cutscene has played. It is enabled only when the player holds an item
            // tagged Lantern.
            if (GameData.Instance.LanternFestivalData != null && GameData.Instance.LanternFestivalData.Host == this.Character
                && !GameData.Instance.LanternFestivalData.CutscenePlayed && GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() >= 72000
                && holiday == "LanternFestival")
            {
                GameObject btnObj = Instantiate(EventButton, ButtonList);
                btnObj.GetComponentInChildren<TextMeshProUGUI>().text = GameData.GetLocalizedUIString("Dialog - Join Lantern Festival");
                Button btn = btnObj.GetComponent<Button>();
                btn.onClick.AddListener(JoinLanternFestival);
                bool hasLantern = GameData.Instance.PlayerCharacter.Inventory.Any(kvp => kvp.Key.BaseItem.Tags.Contains("Lantern") && kvp.Value > 0);
                btn.interactable = hasLantern;
                btn.enabled = false;
                btn.enabled = true;
                buttons.Add(btn);
            }

            // Links only interactable buttons into a vertical chain, so disabled ones are skipped.
            // Example: A enabled, B disabled and C enabled gives A down to C and C up to A. The
            // ends do not wrap. Menu gets only these buttons plus DialogSelectable.
            Selectable prev = null;
            Menu.Clear();
            Selectable first = null;
            for(int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].interactable)
                {
                    Selectable next = null;
                    for (int ii = i + 1; ii < buttons.Count; ii++)
                    {
                        if (buttons[ii].interactable)
                        {
                            next = buttons[ii];
                            break;
                        }
                    }
                    if(first == null)
                    {
                        first = buttons[i];
                    }
                    buttons[i].navigation = new Navigation
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnUp = prev,
                        selectOnDown = next,
                    };
                    prev = buttons[i];
                    Menu.Add(buttons[i]);
                }
            }

            Menu.Add(DialogSelectable);
            // From the dialog text any direction goes to the first enabled button. If none is
            // enabled, that target is null.
            DialogSelectable.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnRight = first,
                selectOnUp = first,
                selectOnDown = first,
                selectOnLeft = first,
            };
            return;
        }
        else
        {
            // Non-dialog bubbles show text only, so the button area and close button are hidden.
            this.ButtonBackplate.gameObject.SetActive(false);
            this.CloseButton.gameObject.SetActive(false);
        }
    }
}
