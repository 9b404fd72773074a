/*
 * Builds a two-column recipe list once, on the first Update after GameData exists. It sizes the
 * content container, then places every known recipe followed by every unknown one, alternating
 * between the two columns. Each entry is a RecipeListItem told its recipe and whether that recipe
 * is known. Close only hides the object, so the list is not rebuilt when it is shown again.
 */
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;

public class RecipeList : MonoBehaviour
{
    public GameObject RecipeItemPrefab;
    public GameObject RecipeItemSeperatorPrefab;
    public GameObject FirstColumn;
    public GameObject SecondColumn;
    public GameObject ContentContainer;
    public float RowHeight;
    public float ColumnSeperatorMargin;
    public Button CloseButton;

    private int currentColumn = 0;
    private bool initialized = false;
    /// <summary>
    /// The column and separator state carries across both loops, so unknown recipes continue
    /// exactly where the known ones stopped.
    /// </summary>
    private bool lastFirstRow = false;
    private bool firstRowDone =false;

    void Start()
    {
        CloseButton.onClick.AddListener(Close);
    }

    void Update()
    {
        if (GameData.Instance != null && !initialized)
        {
            var allRecipes = Recipe.All.ToList();
            
            // The height is rows times RowHeight, rounding up for an odd count; 5 recipes give
            // (5+1)/2 = 3 rows.
            ContentContainer.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ((allRecipes.Count + 1) / 2) * RowHeight);

            var unknownList = new List<Recipe>();
            
            foreach (var recipe in allRecipes)
            {
                if (GameData.Instance.CurrentSimulation.KnownRecipes.Contains(recipe.Id))
                {
                    Transform parent;
                    if (currentColumn == 0)
                    {
                        parent = FirstColumn.transform;
                        currentColumn += 1;
                    }
                    else
                    {
                        parent = SecondColumn.transform;
                        currentColumn = 0;
                        lastFirstRow = true;
                    }

                    // The first item goes left with no separator. The second goes right and sets
                    // lastFirstRow and then firstRowDone, still with no separator. From the third
                    // item on, each item gets a separator above it in its column.
                    if (firstRowDone)
                    {
                        Instantiate(RecipeItemSeperatorPrefab, parent);
                    }
                    else if (lastFirstRow)
                    {
                        firstRowDone = true;
                    }

                    RecipeListItem newListItem = Instantiate(RecipeItemPrefab, parent).GetComponent<RecipeListItem>();
                    newListItem.ThisRecipe = recipe;
                    newListItem.KnownRecipe = true;
                }
                else
                {
                    unknownList.Add(recipe);
                }
            }

            foreach (var recipe in unknownList)
            {
                Transform parent;
                if (currentColumn == 0)
                {
                    parent = FirstColumn.transform;
                    currentColumn += 1;
                }
                else
                {
                    parent = SecondColumn.transform;
                    currentColumn = 0;
                    lastFirstRow = true;
                }

                if (firstRowDone)
                {
                    Instantiate(RecipeItemSeperatorPrefab, parent);
                }
                else if (lastFirstRow)
                {
                    firstRowDone = true;
                }

                RecipeListItem newListItem = Instantiate(RecipeItemPrefab, parent).GetComponent<RecipeListItem>();
                newListItem.ThisRecipe = recipe;
                newListItem.KnownRecipe = false;
            }
            
            initialized = true;
        }
    }

    private void Close()
    {
        gameObject.SetActive(false);
    }
}
