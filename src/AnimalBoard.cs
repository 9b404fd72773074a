/*
 * Fills an animal board for one building. Initialize reads the building's animals, house type and
 * spot count, and sets the title and occupancy text. It then clears the container and adds one
 * filled panel per animal, followed by one empty panel per free spot. It can run again on the same
 * board, because it removes the earlier panels first.
 */
using System;
using System.Collections.Generic;
using SocialSimulator;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimalBoard : MonoBehaviour
{
	void Start()
    {
        CloseButton.onClick.AddListener(OnCloseClicked);
    }

    void Update()
    {
    }

    public Button CloseButton;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI SlotsText;
    public Transform AnimalsContainer;
    public AnimalBoardEmptyTemplate EmptyTemplate;
    public AnimalBoardTemplate AnimalTemplate;

    void OnCloseClicked()
    {
        GameData.Instance.CloseAnimalBoard();
    }

    /// <summary>
    /// The entity must have a BuildingInfos entry and HouseType and HouseSpots values that parse as
    /// integers. A missing key or a non-numeric value throws before any text or panel on the board
    /// changes.
    /// </summary>
    internal void Initialize(Entity entity)
    {
        List<Character> animals = GameData.Instance.BuildingInfos[entity].Animals;
        // A null list is treated as empty, so the count is zero and every spot becomes an empty
        // panel.
        if (animals == null)
        {
            animals = new List<Character>();
        }

        int houseType = int.Parse(entity.EntityState.Base.Values["HouseType"]);
        int houseSpots = int.Parse(entity.EntityState.Base.Values["HouseSpots"]);

        TitleText.text = GameData.Instance.BuildingInfos[entity].IsStringId ? GameData.GetLocalizedString(GameData.Instance.BuildingInfos[entity].Name, GameData.Instance.BuildingInfos[entity].StringTable) : GameData.Instance.BuildingInfos[entity].Name;
        // The localized format gets the animal count and the spot count, e.g. 3 and 5 for three
        // animals in a five-spot house.
        SlotsText.text = string.Format(GameData.GetLocalizedUIString("Buildings"), animals.Count, houseSpots);

        // Children are collected first because destroying them while enumerating the transform
        // would change the list being walked. DestroyImmediate removes them within this call,
        // before the new panels are added.
        List<Transform> destroys = new List<Transform>();
        foreach (Transform child in AnimalsContainer)
        {
            destroys.Add(child);
        }
        for (int i = 0; i < destroys.Count; i++)
        {
            DestroyImmediate(destroys[i].gameObject);
        }

        for (int j = 0; j < animals.Count; ++j)
        {
            AnimalBoardTemplate panel = Instantiate<AnimalBoardTemplate>(AnimalTemplate, AnimalsContainer);

            Character animal = animals[j];
            // Age is stored in ticks, and integer division gives whole years, so an animal just
            // short of two years shows 1.
            panel.Age.text = (animal.GetStat("Age") / FarmTime.TICKS_IN_YEAR).ToString();
            panel.Name.text = animal.DisplayFirstName;
            panel.Pregnant.gameObject.SetActive(animal.GetStat("Pregnant", 0L) > 0L);
            panel.Gender.sprite = animal.Gender == Gender.FEMALE ? panel.FemaleSymbol : panel.MaleSymbol;
            panel.Price.text = Shop.SellPrice(new ItemOrAnimal(animal)).ToString();
            panel.Move.interactable = false;
            panel.Rename.onClick.AddListener(() => { EventSystem.current.SetSelectedGameObject(panel.Name.gameObject); });

            AnimalPrefab info = GameData.Instance.AnimalTypeToInfo[animal.Type];
            GameObject source = info.ImagePrefab;
            long variation = animal.GetStat("Variation", 0L);

            // An animal is young when its type has an adult age in days and its tick age is below
            // that many days of ticks. A young animal uses its child variation, else the child
            // prefab, else the plain image. An adult uses its variation only if the index is in
            // range and set, so variation 3 with three entries falls back to ImagePrefab.
            if (info.AdultAge > 0 && animal.GetStat("Age") < info.AdultAge * FarmTime.TICKS_IN_DAY)
            {
                if (info.ImageChildVariations.Length > variation && info.ImageChildVariations[variation] != null)
                {
                    source = info.ImageChildVariations[variation];
                }
                else if (info.ImageChildPrefab != null)
                {
                    source = info.ImageChildPrefab;
                }
            }
            else
            {
                if (info.ImageVariations.Length > variation && info.ImageVariations[variation] != null)
                {
                    source = info.ImageVariations[variation];
                }
            }

            Instantiate(source, panel.AnimalContainer.transform);

            // Each bar scales on x by the stat over the third value of its range, e.g. Health 40
            // of 80 gives half width.
            float healthRatio = (float)animal.GetStat("Health") / (float)Character.GetStatRange("Health").Item3;
            panel.Health.localScale = new Vector3(healthRatio, 1, 1);

            float hungerRatio = (float)animal.GetStat("Hunger") / (float)Character.GetStatRange("Hunger").Item3;
            panel.Food.localScale = new Vector3(hungerRatio, 1, 1);

            panel.Name.onValueChanged.AddListener((string value) =>
            {
                // Empty input is ignored, so clearing the field never leaves the animal nameless;
                // every other change renames it at once.
                if (!string.IsNullOrEmpty(value)) 
                { 
                    animal.SetFirstName(value);
                }
            });
            panel.Name.onEndEdit.AddListener((string value) =>
            {
            });

            panel.AnimalBackground.sprite = houseType == 1 ? panel.BirdBackground : panel.NotBirdBackground;
        }

        // If the house holds more animals than spots, the count is negative and no empty panels
        // are added.
        for (int j = 0; j < houseSpots - animals.Count; ++j)
        {
            AnimalBoardEmptyTemplate panel = Instantiate<AnimalBoardEmptyTemplate>(EmptyTemplate, AnimalsContainer);
            panel.AnimalImage.sprite = houseType == 1 ? panel.ChickenSprite : panel.CowSprite;
        }
    }

    Vector3[] _worldCorners = new Vector3[4];
}
