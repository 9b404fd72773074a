/*
 * Offers three blessing cards drawn at random from the configured blessings. Clicking a card
 * records a BlessingData with duration 21 and the card's Id, stores that Id in Chosen and hides
 * the dialog. Curse options show a portrait of a chosen villager instead of an image. That
 * villager is saved with the blessing only while the card's portrait object is active.
 */
using System;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card's UI references plus the Id of the option it currently shows.
/// </summary>
[Serializable]
public class BlessingCard
{
    public Button Button;
    public TextMeshProUGUI Text;
    public Image Image;

    public VillagerPortrait Portrait;
    public GameObject PortraitGO;
    public int Id;
}

public class BlessingDialog : MonoBehaviour
{
    public BlessingCard[] Cards;

    public int Chosen;
    
    private void Start()
    {
        for (int i = 0; i < Cards.Length; i++)
        {
            // Copying i gives each listener its own index instead of the loop's final value.
            int j = i;
            Cards[i].Button.onClick.AddListener(() => OnBlessingClick(j));
        }
    }

    void OnBlessingClick(int i)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        // Only cards filled as curses have an active portrait. Other cards store a null Character.
        GameData.Instance.Blessings.Add(new BlessingData {Character = Cards[i].PortraitGO.activeInHierarchy ? Cards[i].Portrait.Character : null, Duration = 21, Id = Cards[i].Id});
        Chosen = Cards[i].Id;
        CloseDialog();
    }
    
    private void Update()
    {
        
    }

    public void Initialize()
    {
        var options = new List<Blessing>();
        foreach (var b in GameData.Instance.ConfigData.Blessings.Infos)
        {
            options.Add(b);
        }

        System.Random r = GameData.Instance.r;
        // Cards are filled in order and options are drawn at random without repeats, so at least
        // three options and three cards are needed.
        for (int i = 0; i < 3; i++)
        {
            var rInt = GameData.Instance.r.Next(options.Count);
            var opt = options[rInt];
            options.RemoveAt(rInt);
            Cards[i].Text.text = GameData.GetLocalizedString(opt.Description, StringTableId.BLESSINGS);
            Cards[i].Id = opt.Id;
            if (opt.Curse)
            {
                
                Cards[i].Image.gameObject.SetActive(false);
                // A candidate must be adult or elder, not LivesOff, not the player, not a Witch by
                // profession, and have tags without OtherWitch, Rickett or Mermaid. A random key
                // shuffles the candidates, then a stable sort by score puts the lowest first with
                // ties in random order. For example, scores 5, 2, 2 yield one of the two 2s.
                var kvps = GameData.Instance.RelationsScore.Select(kvp=> kvp).Where(kvp =>
                {
                    if ((kvp.Key.IsAdult() || kvp.Key.IsElder()) && !kvp.Key.LivesOff && kvp.Key != GameData.Instance.PlayerCharacter
                                                                                       && (!GameData.Instance.Professions.
                                                                                               ContainsKey(kvp.Key) || GameData.Instance.Professions[kvp.Key].name != "Witch")
                                                                                       && GameData.Instance.Tags.ContainsKey(kvp.Key) 
                                                                                       && !GameData.Instance.Tags[kvp.Key].Contains("OtherWitch")
                                                                                       && !GameData.Instance.Tags[kvp.Key].Contains("Rickett")
                                                                                       && !GameData.Instance.Tags[kvp.Key].Contains("Mermaid"))
                        return true;
                    return false;
                    
                }).OrderBy(kvp => r.Next()).OrderBy(kvp => kvp.Value);

                var l = kvps.ToList();
                if (kvps.Count() > 0)
                {
                    Cards[i].Portrait.Character = kvps.First().Key;
                }
                else
                {
                    // With no candidates, a random adult human other than the player who is not
                    // LivesOff is picked from all characters.
                    var l2 = GameData.Instance.CurrentSimulation.Characters.Where(c => c.Type == AnimalType.HUMAN && c.IsAdult() && c != GameData.Instance.PlayerCharacter && !c.LivesOff).ToArray();
                    Cards[i].Portrait.Character = l2[r.Next(l2.Length)];
                }

                Cards[i].PortraitGO.SetActive(true);
            }
            else
            {
                Cards[i].PortraitGO.SetActive(false);
                Cards[i].Image.sprite = opt.Image;
                Cards[i].Image.gameObject.SetActive(true);
            }
            
        }
        // The dialog shows itself only after all three cards are filled.
        gameObject.SetActive(true);
    }

    public void CloseDialog()
    {
        gameObject.SetActive(false);
    }
}
