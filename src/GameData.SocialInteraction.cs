/*
 * Gathers game rules that work on GameData's shared state: bake-off judge dishes and the inventory
 * restore afterwards, the spin-wheel and lantern-festival hand-offs, scroll-view positioning
 * helpers, crafting-contest categories, relationship scoring after a social interaction, NPC
 * compatibility and profession succession. EvaluateSocialInteraction and the compatibility methods
 * both read the Tags and Traits dictionaries keyed by Character. TagMatches is the per-tag test
 * used by both compatibility methods, and it walks the Family lists for kinship tags. Relationship
 * changes go through ChangeRelationship. BakeOffData holds the judges' dishes plus a snapshot of
 * the player's inventory, slots and drops, which ReturnBakeOffItems writes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SocialSimulator.Data;
using UnityEngine;
using ScriptableObjects;
using static SocialParameters;
using static StartingInventory;

public partial class GameData : MonoBehaviour
{
    #region Bakeoff
	/// <summary>
	/// Gives judge c a new dish. It finds c's slot in BakeOffData.Judges, collects each recipe
	/// whose product is neither assigned to a judge already nor in the configured exclusion list,
	/// and stores one of those products in the slot. c's own current dish sits in JudgeItems, so it
	/// is among the excluded products.
	/// </summary>
	public void BakeOffRotate(Character c)
    {
        // Position of c in Judges; JudgeItems is indexed the same way, so the two arrays run in
        // parallel.
        int Index = -1;
        for (int i = 0; i < BakeOffData.Judges.Length; i++)
        {
            if (BakeOffData.Judges[i] == c)
            {
                Index = i;
                break;
            }
        }
        
        List<Recipe> Options = new List<Recipe>();
        foreach (Recipe r in Recipe.All)
        {
            bool invalid = false;
            if (BakeOffData.JudgeItems != null)
            {
                foreach (long l in BakeOffData.JudgeItems)
                {
                    if (l == r.ProductId)
                    {
                        invalid = true;
                        break;
                    }
                }
            }

            // The exclusion list is only scanned for recipes that a judge's dish has not already
            // ruled out.
            if (!invalid && ConfigData.BakeOffInfo.Excluded != null)
            {
                foreach (InventoryInfo ii in ConfigData.BakeOffInfo.Excluded.Items)
                {
                    if (ii.Item == r.ProductId)
                    {
                        invalid = true;
                        break;
                    }
                }   
            }
            
            if (!invalid)
            {
                Options.Add(r);
            }
        }
        
        int i2 = r.Next(Options.Count);
        // Only c's slot changes; the other judges keep their dishes.
        BakeOffData.JudgeItems[Index] = Options[i2].ProductId;
    }
    #endregion

	#region Spin Wheel
    /// <summary>
    /// Opens the spin-wheel dialog modally. MenuOpen is raised first, and the dialog is set up
    /// before its GameObject becomes active, so it appears with prepared content. Time scale 0
    /// halts scaled-time updates such as physics while the wheel is shown.
    /// </summary>
    public void SpinWheel()
    {
        MenuOpen = true;

        SpinWheelDialog.Setup();
        SpinWheelDialog.gameObject.SetActive(true);
        Time.timeScale = 0;
    }
    #endregion

    #region Lantern Festival
    /// <summary>
    /// Accepts the lantern festival, spends one lantern from the player's inventory if there is
    /// one, and sends the player to the release spot after sleeping until evening.
    /// </summary>
    public void GoToLanternSpot()
    {
        LanternFestivalData.Accepted = true;
        // Takes the first inventory entry, in enumeration order, whose base item carries the
        // Lantern tag and whose count is positive. With no match FirstOrDefault yields a default
        // pair whose Key is null, which the next check relies on; in that case ItemId keeps its
        // previous value.
        var lantern = Instance.PlayerCharacter.Inventory.FirstOrDefault(kvp => kvp.Key.BaseItem.Tags.Contains("Lantern") && kvp.Value > 0);
        if (lantern.Key != null)
        {
            LanternFestivalData.ItemId = lantern.Key.BaseItem.Id;
            // Removes a single unit; the recorded ItemId is the base item's id, not the
            // StaticItem.
            RemoveFromPlayerInventory(new Tuple<StaticItem, int>(lantern.Key,1));
        }

        // The remainder is the seconds since midnight, so this sleeps until 21:00 of the same day.
        // For example, at 10:00 (36000 s) it sleeps 75600 - 36000 = 39600 s. The scene loads after
        // the sleep completes; behind the fade the villagers are put where their day has them at
        // nine (the festival's participants at the release spot), as after the wedding's hours.
        StartCoroutine(Instance.Sleep((60 * 21 * 60) - CurrentSimulation.CurrentTime.CurrentTime % (60 * 60 * 24), 0, SetNPCsToScheduledAreas, () =>
        {
            Instance.LoadScene("Section_01", "Release_Spot_01");
        }));
    }
    #endregion
    
	#region Utils
	/// <summary>
    /// Alters the content anchored positions to ensure the target item displays within the view.
    /// </summary>
    /// <param name="item">The item or UI element you want within the view</param>
    /// <param name="content">The parent object of item within the scroll view</param>
    /// <param name="view">The view object in the scroll view</param>
    public static void PutItemInContentInView(RectTransform item, RectTransform content, RectTransform view)
    { 
        //Reset the corner arrays
        Vector3[] ViewWorldCorners = new Vector3[4];
        // GetWorldCorners fills the array in world space in Unity's order: bottom-left, top-left,
        // top-right, bottom-right. The code below relies on indices 0 and 1 being the bottom and
        // top of the left edge.
        view.GetWorldCorners(ViewWorldCorners);

        Vector3[] ItemWorldCorners = new Vector3[4];
        item.GetWorldCorners(ItemWorldCorners);
        
        // inView turns false as soon as one item corner lies wholly above or below the view;
        // compareTop then records which side.
        var inView = true;
        var compareTop = false;

        //Check if each corner of the item is within the bounds of the view
        for (var i = 0; i < 4; i++)
        {
            // A corner is upper only if its y is strictly above all four view corners, and lower
            // only if strictly below all four, so a corner exactly on a view edge counts as
            // inside.
            var lower = true;
            var upper = true;
            
            for (var j = 0; j < 4; j++)
            {
                if (ItemWorldCorners[i].y <= ViewWorldCorners[j].y)
                {
                    upper = false;
                }

                if (ItemWorldCorners[i].y >= ViewWorldCorners[j].y)
                {
                    lower = false;
                }
            }

            // Corners are tested bottom-left first, so an item taller than the view that sticks
            // out on both sides is treated as below and scrolled up.
            if (lower || upper)
            {
                compareTop = upper;
                inView = false;
                break;
            }
        }

        if (!inView)
        {
            // The horizontal position is saved here and written back at the end, so only vertical
            // scrolling happens. Each Vector3 difference below loses its z when assigned to the
            // Vector2 anchoredPosition.
            var x = content.anchoredPosition.x;
            // Above the view: the new anchoredPosition is the offset from the item's top-left
            // corner to the content's position, both taken in view-local space. Below the view,
            // the content position is first shifted down by the view's height vector (top-left
            // minus bottom-left) and the item's bottom-left corner is used instead. That puts the
            // item's bottom one view height below where this branch puts its top.
            if (compareTop)
            {
                //move down
                content.anchoredPosition = view.InverseTransformPoint(content.transform.position) - view.InverseTransformPoint(ItemWorldCorners[1]);
            }
            else
            {
                //move up
                content.anchoredPosition = view.InverseTransformPoint(content.transform.position - (ViewWorldCorners[1]-ViewWorldCorners[0])) - view.InverseTransformPoint(ItemWorldCorners[0]);
            }

            content.anchoredPosition = new Vector2(x, content.anchoredPosition.y);
        }
    }
    
    /// <summary>
    /// Horizontal counterpart of PutItemInContentInView. The same corner test runs on x, where
    /// upper means strictly right of every view corner and lower means strictly left of every one.
    /// The offsets are built from the same corners and view height vector as the vertical version,
    /// and the content's y is restored so that only x changes.
    /// </summary>
    public static void PutItemInContentInViewX(RectTransform item, RectTransform content, RectTransform view)
    { 
        //Reset the corner arrays
        Vector3[] ViewWorldCorners = new Vector3[4];
        view.GetWorldCorners(ViewWorldCorners);

        Vector3[] ItemWorldCorners = new Vector3[4];
        item.GetWorldCorners(ItemWorldCorners);
        
        var InView = true;
        var CompareTop = false;

        //Check if each corner of the item is within the bounds of the view
        for (var i = 0; i < 4; i++)
        {
            var lower = true;
            var upper = true;
            
            for (var j = 0; j < 4; j++)
            {
                if (ItemWorldCorners[i].x <= ViewWorldCorners[j].x)
                {
                    upper = false;
                }

                if (ItemWorldCorners[i].x >= ViewWorldCorners[j].x)
                {
                    lower = false;
                }
            }

            if (lower || upper)
            {
                CompareTop = upper;
                InView = false;
                break;
            }
        }

        if (!InView)
        {
            // Despite its name, x holds the content's current y, which is written back below.
            var x = content.anchoredPosition.y;
            if (CompareTop)
            {
                content.anchoredPosition = view.InverseTransformPoint(content.transform.position) - view.InverseTransformPoint(ItemWorldCorners[1]);
            }
            else
            {
                content.anchoredPosition = view.InverseTransformPoint(content.transform.position - (ViewWorldCorners[1] - ViewWorldCorners[0])) - view.InverseTransformPoint(ItemWorldCorners[0]);
            }

            content.anchoredPosition = new Vector2(content.anchoredPosition.x, x);
        }
    }
    #endregion
    
    #region Relational Data
    /// <summary>
    /// Returns the player's WalkingScript, cached per character in _walkingScripts. A missing or
    /// null entry, including a destroyed component that Unity's == treats as null, triggers a
    /// lookup of the GameObject named Player, itself cached in _playerPrefab. If that object can't
    /// be found, the method returns what the cache holds, or null when there is no entry.
    /// </summary>
    public WalkingScript PlayerScript()
    {
        var w = _walkingScripts.ContainsKey(PlayerCharacter) ? _walkingScripts[PlayerCharacter] : null;
        if (w == null)
        {
            if (_playerPrefab == null)
            {
                _playerPrefab = GameObject.Find("Player");
            }

            if (_playerPrefab != null)
            {
                // The chained assignment stores the component both in the cache and in w.
                // GetComponent gives null for an object without a WalkingScript, and that null is
                // cached.
                _walkingScripts[PlayerCharacter] = w = _playerPrefab.GetComponent<WalkingScript>();
            }
        }

        return _walkingScripts.ContainsKey(PlayerCharacter) ? _walkingScripts[PlayerCharacter]: null;
    }
    #endregion
    
    #region Rules

    /// <summary>
    /// Sorts an item for the crafting contest into three category indices, returned as {price,
    /// type, size}. Each index is -1 when the item lacks the data for it.
    /// </summary>
    public int[] GetCraftingContestCategories(BaseItem item)
    {
        int price = -1;
        if (item.Values.ContainsKey("Price"))
        {
            // Price must be an integer string, since int.Parse throws otherwise. Cheap is tested
            // first, so any overlap of CheapMax and ExpensiveMin counts as cheap. Example: with
            // CheapMax 100 and ExpensiveMin 500, a price of 100 gives 0, 300 gives 1 and 500 gives
            // 2.
            int p = int.Parse(item.Values["Price"]);
            if (p <= ConfigData.CraftingContestInfo.CheapMax)
            {
                price = 0;
            }
            else if (p >= ConfigData.CraftingContestInfo.ExpensiveMin)
            {
                price = 2;
            }
            else
            {
                price = 1;
            }
        }
        
        int type = -1;
        // type is the index of the first CraftedRelations entry whose Tag the item carries, so
        // entry order decides between several matching tags.
        for (int i = 0; i < ConfigData.CraftingContestInfo.CraftedRelations.Length; i++)
        {
            CraftedRelations r = ConfigData.CraftingContestInfo.CraftedRelations[i];
            if (item.Tags.Contains(r.Tag))
            {
                type = i;
                break;
            }
        }

        int size = -1;
        if (item.Values.ContainsKey("EntityId"))
        {
            long id = long.Parse(item.Values["EntityId"]);
            BaseEntity e = BaseEntity.BaseEntityById[id];
            // The footprint comes from the placed entity's Rotation0X and Rotation0Z values, each
            // defaulting to 1 when absent.
            int x = e.Values.ContainsKey("Rotation0X") ? int.Parse(e.Values["Rotation0X"]) : 1;
            int z = e.Values.ContainsKey("Rotation0Z") ? int.Parse(e.Values["Rotation0Z"]) : 1;

            // An area above 2 is size 2 and exactly 2 is size 1; anything else is size 0. A 2x2
            // entity gives area 4 and size 2, a 1x2 gives size 1, and an entity with neither value
            // has area 1 and size 0.
            if (x * z > 2)
            {
                size = 2;
            }
            else if (x * z == 2)
            {
                size = 1;
            }
            else
            {
                size = 0;
            }
        }

        return new int[]{price, type, size};
    }

    /// <summary>
    /// An item qualifies when it is Placeable and Craftable, lacks NoCrafting, and its entity is
    /// not tagged External. The &amp;&amp; chain stops at the first failed test, so EntityId is
    /// parsed and looked up only for items that passed the three tag checks; those items need an
    /// EntityId value.
    /// </summary>
    public static bool CanCraftingContest(BaseItem item)
    {
        return item.Tags.Contains("Placeable") &&
               item.Tags.Contains("Craftable") &&
               !item.Tags.Contains("NoCrafting") &&
               !BaseEntity.BaseEntityById[long.Parse(item.Values["EntityId"])].Tags.Contains("External");
    }
    
    /// <summary>
    /// Applies a player social interaction of the given type. The first matching configured
    /// interaction gives the change to c's score, and its network pieces then adjust the score of
    /// each other eligible villager. A type with no configured interaction changes nothing.
    /// </summary>
    public void EvaluateSocialInteraction(Character c, PlayerSocialInteractionType type)
    {
        int interactionIndex = -1;
        for(int i =0; i < ConfigData.SocialParameters.SocialInteractions.Length; i++)
        {
            if (ConfigData.SocialParameters.SocialInteractions[i].Type == type)
            {
                interactionIndex = i;
                break;
            }
        }
        
        if (interactionIndex != -1)
        {
            SocialInteraction interaction = ConfigData.SocialParameters.SocialInteractions[interactionIndex];
            // change starts at the interaction's Base, and each matching piece adjusts it in array
            // order. score is RelationsScore[c], or 0 for a character with no entry.
            int change = interaction.Base;
            int score = RelationsScore.ContainsKey(c) ? RelationsScore[c] : 0;
            for (int j = 0; j < interaction.Pieces.Length; j++)
            {
                SocialInteractionPiece piece = interaction.Pieces[j];
                bool valid = true;
                // A piece whose MinScore equals MaxScore has no score limit. Otherwise both bounds
                // are inclusive, so MinScore 10 and MaxScore 20 accept 10 through 20.
                if (valid && piece.MinScore != piece.MaxScore)
                {
                    if (score < piece.MinScore || piece.MaxScore < score)
                    {
                        valid = false;
                    }
                }

                if (valid && piece.Tags.Length > 0)
                {
                    if (!Instance.Tags.ContainsKey(c))
                    {
                        valid = false;
                    }
                    else
                    {
                        List<string> cTags = new List<string>(Instance.Tags[c]);
                        if (Instance.Traits.ContainsKey(c))
                        {
                            cTags.AddRange(Instance.Traits[c]);
                        }
                        
                        // Only the first entry of Tags is examined. A value like A|B accepts a
                        // character having either A or B after trimming, and the candidates are
                        // the character's tags plus traits. A character without a Tags entry fails
                        // any piece that lists tags.
                        if (piece.Tags[0].Contains('|'))
                        {
                            valid = false;
                            foreach(string s in piece.Tags[0].Split('|'))
                            {
                                if (cTags.Contains(s.Trim()))
                                {
                                    valid = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            valid = cTags.Contains(piece.Tags[0].Trim());
                        }
                    }
                }

                if (valid)
                {
                    // Add is applied before Multiply within a piece, and the result carries into
                    // the next piece. Example: Base 10 and a piece with Add 5 give 15; a following
                    // piece with Multiply 2 gives 30.
                    change += piece.Add;
                    if (piece.Multiply != 0)
                    {
                        // Abs times Sign followed by the int cast truncates the product toward
                        // zero, so 7.5 becomes 7 and -7.5 becomes -7. Multiply 0 means no
                        // multiplication rather than zeroing.
                        change = (int)(Mathf.Abs(change * piece.Multiply) * Mathf.Sign(change * piece.Multiply));
                    }
                }
            }
            ChangeRelationship(c, change);

            foreach (Character o in CurrentSimulation.Characters)
            {
                // Network effects reach characters whose LivesOff is false, who are HUMAN, and who
                // are neither the player nor c.
                if (!o.LivesOff && o.Type == AnimalType.HUMAN && o != Instance.PlayerCharacter && c != o)
                {
                    List<Tuple<int, float>> MultChange = new List<Tuple<int, float>>();
                    List<Tuple<int, int>> AddChange = new List<Tuple<int, int>>();

                    
                    for (int j = 0; j < interaction.NetworkPieces.Length; j++)
                    {
                        SocialInteractionNetworkPiece piece = interaction.NetworkPieces[j];
                        bool valid = true;

                        // playerScore is o's score towards c from AllRelationsScore and is checked
                        // against the Target range. oScore is RelationsScore's entry for o and is
                        // checked against the Player range. Both default to 0, and equal min and
                        // max again disables a range.
                        int playerScore = 0;
                        if (AllRelationsScore.ContainsKey(o) && AllRelationsScore[o].ContainsKey(c))
                        {
                            playerScore = AllRelationsScore[o][c];
                        }
                        int oScore = RelationsScore.ContainsKey(o) ? RelationsScore[o] : 0;
                        if (valid && piece.MinTargetScore != piece.MaxTargetScore)
                        {
                            if (playerScore < piece.MinTargetScore || piece.MaxTargetScore < playerScore)
                            {
                                valid = false;
                            }
                        }
                        
                        if (valid && piece.MinPlayerScore != piece.MaxPlayerScore)
                        {
                            if (oScore < piece.MinPlayerScore || piece.MaxPlayerScore < oScore)
                            {
                                valid = false;
                            }
                        }

                        // Same first-tag rule as for the direct pieces, applied to o's tags and
                        // traits.
                        if (valid && piece.Tags.Length > 0)
                        {
                            if (!Instance.Tags.ContainsKey(o))
                            {
                                valid = false;
                            }
                            else
                            {
                                List<string> cTags = new List<string>(Instance.Tags[o]);
                                if (Instance.Traits.ContainsKey(o))
                                {
                                    cTags.AddRange(Instance.Traits[o]);
                                }
                                
                                if (piece.Tags[0].Contains('|'))
                                {
                                    valid = false;
                                    foreach(string s in piece.Tags[0].Split('|'))
                                    {
                                        if (cTags.Contains(s.Trim()))
                                        {
                                            valid = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    valid = cTags.Contains(piece.Tags[0].Trim());
                                }
                            }
                        }

                        if (valid)
                        {
                            // Matching pieces are queued instead of applied. An add is queued
                            // under AddPriority when Add is nonzero. A multiply is queued under
                            // MultiplyPriority only when that priority is nonzero, so a multiply
                            // with priority 0 is never queued.
                            if (piece.Add != 0)
                            {
                                AddChange.Add(new Tuple<int, int>(piece.AddPriority, piece.Add));
                            }

                            if (piece.MultiplyPriority != 0)
                            {
                                MultChange.Add(new Tuple<int, float>(piece.MultiplyPriority, piece.Multiply));
                            }
                        }
                    }
                    
                    int oChange = 0;
                    // Each round pulls every queued entry that shares the lowest priority value
                    // still waiting, from both lists. It applies that round's multiplies, then its
                    // adds, and repeats until both lists are empty.
                    while (MultChange.Count > 0 || AddChange.Count > 0)
                    {
                        int HPriority = Int32.MaxValue;
                        List<Tuple<int, float>> Highest = new List<Tuple<int, float>>();
                        List<Tuple<int, int>> Highest2 = new List<Tuple<int, int>>();

                        for (int i = 0; i < MultChange.Count; i++)
                        {
                            Tuple<int, float> t = MultChange[i];
                            // A new lowest priority sends the entries gathered so far back to the
                            // end of the list. The loop reaches them again but skips them, because
                            // their priority is now higher.
                            if (t.Item1 < HPriority)
                            {
                                MultChange.AddRange(Highest);
                                Highest.Clear();
                                HPriority = t.Item1;
                                Highest.Add(MultChange[i]);
                                MultChange.RemoveAt(i);
                                i--;
                            }
                            else if (t.Item1 == HPriority)
                            {
                                Highest.Add(MultChange[i]);
                                MultChange.RemoveAt(i);
                                i--;
                            }
                        }
                        
                        for (int i = 0; i < AddChange.Count; i++)
                        {
                            Tuple<int, int> t = AddChange[i];
                            // A lower add priority also sends back the multiplies gathered this
                            // round, so Highest and Highest2 only ever hold a single priority.
                            if (t.Item1 < HPriority)
                            {
                                MultChange.AddRange(Highest);
                                Highest.Clear();
                                AddChange.AddRange(Highest2);
                                Highest2.Clear();
                                HPriority = t.Item1;
                                Highest2.Add(AddChange[i]);
                                AddChange.RemoveAt(i);
                                i--;
                            }
                            else if (t.Item1 == HPriority)
                            {
                                Highest2.Add(AddChange[i]);
                                AddChange.RemoveAt(i);
                                i--;
                            }
                        }
                        
                        foreach (Tuple<int,float> hc in Highest)
                        {
                            // oChange starts at 0, so a multiply ranked before every add has no
                            // effect. Example: add +4 at priority 1, then multiply 1.5 and add +1
                            // at priority 2, gives 4, then (int)(1.5*4)=6, then 7. The cast
                            // truncates toward zero.
                            oChange = (int)(hc.Item2 * oChange);
                        }
                        
                        foreach (Tuple<int,int> hc in Highest2)
                        {
                            oChange += hc.Item2;
                        }
                    }
                    // Called for each eligible o, even when nothing matched and oChange is 0.
                    ChangeRelationship(o, oChange);
                }
            }
        }
    }
    #endregion
    
    #region Compatibility

    /// <summary>
    /// Sums the Delta of each compatibility factor that applies to the pair. A factor applies when
    /// every First tag holds for c1 with respect to c2 and every Second tag holds for c2 with
    /// respect to c1. Unless the factor is OneWay, the swapped assignment is tried too. A factor
    /// counts once even if both directions match, and one with empty First and Second always
    /// applies.
    /// </summary>
    public int CalculateCompatibility(Character c1, Character c2)
    {
        int Total = 0;
        foreach (NPCCompatibilityFactor cf in ConfigData.SocialParameters.NPCCompatibilityFactors)
        {
            bool valid = true;
            foreach (string s in cf.First)
            {
                if (!TagMatches(s, c1, c2))
                {
                    valid = false;
                    break;
                }
            }

            if (valid)
            {
                foreach (string s in cf.Second)
                {
                    if (!TagMatches(s, c2, c1))
                    {
                        valid = false;
                        break;
                    }
                }
            }

            // Example: a factor with First {Farmer} and Second {Baker}, where c1 is a baker and c2
            // a farmer, fails the first pass but matches on the swap unless OneWay is set.
            if (!valid && !cf.OneWay)
            {
                valid = true;
                foreach (string s in cf.First)
                {
                    if (!TagMatches(s, c2, c1))
                    {
                        valid = false;
                        break;
                    }
                }

                if (valid)
                {
                    foreach (string s in cf.Second)
                    {
                        if (!TagMatches(s, c1, c2))
                        {
                            valid = false;
                            break;
                        }
                    }
                }
            }

            if (valid)
            {
                Total += cf.Delta;
            }
        }
        
        return Total;
    }

    /// <summary>
    /// Same evaluation as CalculateCompatibility, but it also lists each applied factor's ToString
    /// text followed by a bar. The two loops must stay identical for the debug total to match.
    /// </summary>
    public Tuple<string, int> CalculateCompatibilityDebug(Character c1, Character c2)
    {
        StringBuilder s1 = new StringBuilder();
        int Total = 0;
        foreach (NPCCompatibilityFactor cf in ConfigData.SocialParameters.NPCCompatibilityFactors)
        {
            bool valid = true;
            foreach (string s in cf.First)
            {
                if (!TagMatches(s, c1, c2))
                {
                    valid = false;
                    break;
                }
            }

            if (valid)
            {
                foreach (string s in cf.Second)
                {
                    if (!TagMatches(s, c2, c1))
                    {
                        valid = false;
                        break;
                    }
                }
            }

            if (!valid && !cf.OneWay)
            {
                valid = true;
                foreach (string s in cf.First)
                {
                    if (!TagMatches(s, c2, c1))
                    {
                        valid = false;
                        break;
                    }
                }

                if (valid)
                {
                    foreach (string s in cf.Second)
                    {
                        if (!TagMatches(s, c1, c2))
                        {
                            valid = false;
                            break;
                        }
                    }
                }
            }

            if (valid)
            {
                s1.Append(cf.ToString());
                s1.Append("|");
                Total += cf.Delta;
            }
        }
        
        return new Tuple<string, int>($"{s1}", Total);
    }

    /// <summary>
    /// Tests one compatibility tag for c1 with respect to c2, and a leading ! negates the result.
    /// tag must be non-empty because tag[0] is read first. Kinship tags walk the Family lists,
    /// where each entry pairs a relative with a relation label; any other tag is looked up in c1's
    /// tags and traits only.
    /// </summary>
    public bool TagMatches(string tag, Character c1, Character c2)
    {
        bool MatchesTag = false;
        bool Invert = false;
        if (tag[0] == '!')
        {
            Invert = true;
            tag = tag.Substring(1);
        }
        // Married: c2 appears in c1's own Family list labelled Spouse.
        if (tag == "Married")
        {
            if (Family.ContainsKey(c1))
            {
                List<Tuple<Character, string>> ts = Family[c1];
                for (int i = 0; i < ts.Count; i++)
                {
                    if (ts[i].Item1 == c2 && ts[i].Item2 == "Spouse")
                    {
                        MatchesTag = true;
                        break;
                    }
                }
            }
        }
        else if (tag == "Direct")
        {
            // Direct: a breadth-first walk up Parent links from c1 looks for c2 as an ancestor at
            // any depth. If that fails, a second walk down Child links looks for c2 as a
            // descendant. The Checked lists stop a cycle from looping forever.
            if (Family.ContainsKey(c1))
            {
                List<Character> Checked = new List<Character>();
                List<Character> ToCheck = new List<Character>();
                ToCheck.Add(c1);
                while (ToCheck.Count > 0 && !MatchesTag)
                {
                    Character c = ToCheck[0];
                    ToCheck.RemoveAt(0);
                    Checked.Add(c);

                    if (Family.ContainsKey(c))
                    {
                        List<Tuple<Character, string>> ts = Family[c];
                        for (int i = 0; i < ts.Count; i++)
                        {
                            if (ts[i].Item1 == c2 && ts[i].Item2 == "Parent")
                            {
                                MatchesTag = true;
                                break;
                            }
                            if (ts[i].Item2 == "Parent" && !Checked.Contains(ts[i].Item1))
                            {
                                ToCheck.Add(ts[i].Item1);
                            }
                        }
                    }
                }
                
                if (!MatchesTag)
                {
                    List<Character> Checked2 = new List<Character>();
                    List<Character> ToCheck2 = new List<Character>();
                    ToCheck2.Add(c1);
                    while (ToCheck2.Count > 0 && !MatchesTag)
                    {
                        Character c = ToCheck2[0];
                        ToCheck2.RemoveAt(0);
                        Checked2.Add(c);

                        if (Family.ContainsKey(c))
                        {
                            List<Tuple<Character, string>> ts = Family[c];
                            for (int i = 0; i < ts.Count; i++)
                            {
                                if (ts[i].Item1 == c2 && ts[i].Item2 == "Child")
                                {
                                    MatchesTag = true;
                                    break;
                                }
                                if (ts[i].Item2 == "Child" && !Checked2.Contains(ts[i].Item1))
                                {
                                    ToCheck2.Add(ts[i].Item1);
                                }
                            }
                        }
                    }
                }
            }
        }
        else if (tag == "Sibling")
        {
            // Sibling: only a direct Sibling entry in c1's list counts; siblings reached through
            // parents do not.
            if (Family.ContainsKey(c1))
            {
                List<Tuple<Character, string>> ts = Family[c1];
                for (int i = 0; i < ts.Count; i++)
                {
                    if (ts[i].Item1 == c2 && ts[i].Item2 == "Sibling")
                    {
                        MatchesTag = true;
                        break;
                    }
                }
            }
        }
        else if (tag == "Related")
        {
            // Related: the walk follows every link except Spouse, so it reaches relatives
            // connected without passing through a marriage. It matches c2 under any non-Spouse
            // label.
            if (Family.ContainsKey(c1))
            {
                List<Character> Checked = new List<Character>();
                List<Character> ToCheck = new List<Character>();
                ToCheck.Add(c1);
                while (ToCheck.Count > 0 && !MatchesTag)
                {
                    Character c = ToCheck[0];
                    ToCheck.RemoveAt(0);
                    Checked.Add(c);

                    if (Family.ContainsKey(c))
                    {
                        List<Tuple<Character, string>> ts = Family[c];
                        for (int i = 0; i < ts.Count; i++)
                        {
                            if (ts[i].Item1 == c2 && ts[i].Item2 != "Spouse")
                            {
                                MatchesTag = true;
                                break;
                            }
                            if (ts[i].Item2 != "Spouse" && !Checked.Contains(ts[i].Item1))
                            {
                                ToCheck.Add(ts[i].Item1);
                            }
                        }
                    }
                }
            }
        }
        else if (tag == "RelatedByMarraige")
        {
            // RelatedByMarraige follows every link, Spouse included, so it matches blood relatives
            // as well as in-laws and the spouse.
            if (Family.ContainsKey(c1))
            {
                List<Character> Checked = new List<Character>();
                List<Character> ToCheck = new List<Character>();
                ToCheck.Add(c1);
                while (ToCheck.Count > 0 && !MatchesTag)
                {
                    Character c = ToCheck[0];
                    ToCheck.RemoveAt(0);
                    Checked.Add(c);

                    if (Family.ContainsKey(c))
                    {
                        List<Tuple<Character, string>> ts = Family[c];
                        for (int i = 0; i < ts.Count; i++)
                        {
                            if (ts[i].Item1 == c2)
                            {
                                MatchesTag = true;
                                break;
                            }

                            if (!Checked.Contains(ts[i].Item1))
                            {
                                ToCheck.Add(ts[i].Item1);
                            }   
                        }
                    }
                }
            }
        }
        else if (tag == "SameProfession")
        {
            // Both characters need a profession, c1's must not be Retired, and the professions are
            // compared by name.
            if (Professions.ContainsKey(c1) && Professions.ContainsKey(c2) && Professions[c1] != Retired && Professions[c1].name == Professions[c2].name)
            {
                MatchesTag = true;
            }
        }
        else if (tag == "ShareHobby")
        {
            // Matches if any configured hobby tag appears in both characters' Tags. Traits are not
            // consulted here, and c1 and c2 need Tags entries.
            foreach(HobbyInfo hi in ConfigData.HobbyInfos.All)
            {
                if (Tags[c1].Contains(hi.Tag) && Tags[c2].Contains(hi.Tag))
                {
                    MatchesTag = true;
                }
            }
        }
        else
        {
            // Plain tags read Tags[c1] first and fall back to Traits; c2 plays no part.
            MatchesTag = Tags[c1].Contains(tag);
            if (!MatchesTag && Traits.ContainsKey(c1))
            {
                MatchesTag = Traits[c1].Contains(tag);
            }
        }

        return Invert ? !MatchesTag :  MatchesTag;
    }
    #endregion

    #region Geometry
	
    /// <summary>
    /// Marks dialog index as shown, first padding ShownDialogs with false entries so the index
    /// exists. Example: Count 3 and index 5 add 3 entries, giving Count 6 with entry 5 set.
    /// </summary>
    private void SetDialogShown(int index)
    {
        if (ShownDialogs.Count <= index)
        {
            ShownDialogs.AddRange(new bool[index - ShownDialogs.Count + 1]);
        }
        ShownDialogs[index] = true;
    }

    #endregion

    #region Inheritance

    /// <summary>
    /// Tries the professions in the given order and returns the most senior available character of
    /// the first profession that has one, or null. A name with no ProfessionData match yields a
    /// null data object, which the overload below treats as having nobody.
    /// </summary>
    public Character HighestSeniority(string[] professions, List<Character> bedridden = null)
    {
        foreach (string profession in professions)
        {
            ProfessionData data = Instance.ProfessionData.FirstOrDefault(kvp => kvp.Key.name == profession).Value;
            Character c = HighestSeniority(data, bedridden);
            if (c != null)
            {
                return c;
            }
        }

        return null;
    }
    
    public Character HighestSeniority(ProfessionData profession, List<Character> bedridden)
    {
        if (profession != null)
        {
            // Ranks are tried in order HEAD, WORKER, APPRENTICE, skipping anyone in bedridden;
            // null means nobody is skipped. Among several at the same rank, the first in
            // CharacterData's enumeration wins. FirstOrDefault returns a pair with a null Key when
            // nobody matches, which lets the next rank be tried.
            Character c = profession.CharacterData.FirstOrDefault(kvp => kvp.Value.Ranking == ProfessionRanking.HEAD && (bedridden == null || !bedridden.Contains(kvp.Key))).Key;
            if (c == null)
            {
                c = profession.CharacterData.FirstOrDefault(kvp => kvp.Value.Ranking == ProfessionRanking.WORKER && (bedridden == null || !bedridden.Contains(kvp.Key))).Key;
            }
            if (c == null)
            {
                c = profession.CharacterData.FirstOrDefault(kvp => kvp.Value.Ranking == ProfessionRanking.APPRENTICE && (bedridden == null || !bedridden.Contains(kvp.Key))).Key;
            }
            if (c != null)
            {
                return c;
            }
        }
        
        return null;
    }
    #endregion

    #region General
	
    /// <summary>
    /// Restores the player's inventory, slots and dropped items from the snapshot held in
    /// BakeOffData.
    /// </summary>
    public void ReturnBakeOffItems()
    {
        // Clearing first keeps items gained during the bake-off from surviving; the saved counts
        // then replace the contents.
        PlayerCharacter.Inventory.Clear();
        foreach (var kvp in BakeOffData.Inventory)
        {
            PlayerCharacter.Inventory[kvp.Key] = kvp.Value;
        }

        // The slot array is rebuilt at BaseInventorySpace length. Saved slots beyond that length
        // are dropped, missing or null ones become empty lists, and the saved List objects
        // themselves are reused rather than copied.
        InventorySlots = new List<Tuple<StaticItem, int>>[BaseInventorySpace];
        for (int i = 0; i < InventorySlots.Length; i++)
        {
            if (BakeOffData.ItemSlots.Length <= i || BakeOffData.ItemSlots[i] == null)
            {
                InventorySlots[i] = new List<Tuple<StaticItem, int>>();
            }
            else
            {
                InventorySlots[i] = BakeOffData.ItemSlots[i];
            }
        }

        // Every live drop in the scene is destroyed before the saved ones are recreated. Unity's
        // Destroy takes effect at the end of the frame, but the list is emptied at once.
        while (_sceneItemDrops.Count > 0)
        {
            Destroy(_sceneItemDrops[0].gameObject);
            _sceneItemDrops.RemoveAt(0);
        }
        _sceneItemDrops.Clear();

        for (int i = 0; i < BakeOffData.ItemDrops.Count; i++)
        {
            ItemDropInfo info = BakeOffData.ItemDrops[i];
            // Only drops saved for the current scene are recreated, each kinematic, with
            // WaitForClose set and its original DayCreated. The final Clear discards the records
            // for other scenes.
            if (info.Scene == _currentScene)
            {
                ItemDrop d = CreateDrop(info.Items, info.Location);
                d.DayCreated = info.DayCreated;
                d.Rigidbody.isKinematic = true;
                d.WaitForClose = true;
                BakeOffData.ItemDrops.RemoveAt(i);
                i--;
            }
        }
        BakeOffData.ItemDrops.Clear();
    }
    #endregion

    #region Items
    /// <summary>
    /// Player shortcut for the overload below.
    /// </summary>
    public void AddCurrentlyEquippedToCollected()
    {
        AddCurrentlyEquippedToCollected(PlayerCharacter);
    }

    /// <summary>
    /// Records each equipped cosmetic in Collected and, for clothes, unlocks the dye currently worn
    /// on that item. DyesUnlocked holds one flag per CosmeticInks entry, created all false the
    /// first time an item id is seen.
    /// </summary>
    public void AddCurrentlyEquippedToCollected(Character c)
    {
        foreach (KeyValuePair<CosmeticSlots, BaseItem> kvp in c.Cosmetics)
        {
            if (kvp.Value != null)
            {
                Collected.Add(kvp.Value.Id);
                if (kvp.Key == CosmeticSlots.CLOTHES)
                {
                    if (!DyesUnlocked.ContainsKey(kvp.Value.Id))
                    {
                        DyesUnlocked[kvp.Value.Id] = new bool[CosmeticInks.Length];
                    }

                    // With no ink recorded for the clothes slot, index 0 is marked; otherwise
                    // InkToIndex maps the worn ink to its flag.
                    if (!c.CosmeticInks.ContainsKey(CosmeticSlots.CLOTHES))
                    {
                        DyesUnlocked[kvp.Value.Id][0] = true;
                    }
                    else
                    {
                        DyesUnlocked[kvp.Value.Id][InkToIndex[c.CosmeticInks[CosmeticSlots.CLOTHES]]] = true;
                    }
                }   
            }
        }
    }
    #endregion

    #region Whitebrook
    /// <summary>
    /// Reports whether any item drop holds an item whose base id equals id. The stored drop records
    /// in _itemDrops are searched first, then the drops present in the scene; false comes back when
    /// neither has one.
    /// </summary>
    public bool CheckAllDrops(long id)
    {
        foreach (ItemDropInfo p in _itemDrops)
        {
            if(p.Items.Any(kvp2 => kvp2.Item1.BaseItem.Id == id))
            {
                return true;
            }
        }
        
        foreach (ItemDrop d in _sceneItemDrops)
        {            
            if(d.Items.Any(kvp2 => kvp2.Item1.BaseItem.Id == id))
            {
                return true;
            }
        }
        
        return false;
    }
    #endregion
}
