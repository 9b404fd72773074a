using TMPro;
using UnityEngine;

/// <summary>
/// Controls the progress animation for cooking
/// </summary>
public class CookingProgressBubble : MonoBehaviour
{
    /// <summary>
    /// Generic reference to the interactable to grab the entity data status
    /// </summary>
    public InteractableData Data;
    /// <summary>
    /// Generic reference to the bobbing object
    /// </summary>
    public GameObject Child;
    /// <summary>
    /// Key for progress numerator
    /// </summary>
    public string ProgressNumerator;
    /// <summary>
    /// Key for progress denominator
    /// </summary>
    public string ProgressDenominator;
    /// <summary>
    /// Indicator to reverse the effect
    /// </summary>
    public bool ProgressReverse;
    /// <summary>
    /// Renderer for progress bar
    /// </summary>
    public Renderer ProgressRenderer;
    /// <summary>
    /// Text for time left
    /// </summary>
    public TMP_Text ProgressTime;
    /// <summary>
    /// Level progress bar material
    /// </summary>
    private Material ProgressBarMaterial;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(ProgressBarMaterial == null)
        {
            // Reading .material creates a per-renderer copy, so each bubble's progress stays
            // independent.
            ProgressBarMaterial = ProgressRenderer.material;
        }
        if(Data && Data.Entity != null && Data.Entity.EntityState != null && Data.Entity.EntityState.Status["Cooking"] == 1)
        {
            if (Data.Entity.EntityState.Base.Id != 34 || GameData.Instance.BakeOffData == null || GameData.Instance.BakeOffData.Running)
            {
                Child.SetActive(true);
                if (ProgressBarMaterial != null)
                {
                    GameData.Instance.CurrentSimulation.UpdateOnlySingleState(Data.Entity.EntityState);
                    var num = Data.Entity.EntityState.Status[ProgressNumerator];
                    var denom = Data.Entity.EntityState.Status[ProgressDenominator];
                    // The bar is left unchanged at zero or when complete, and denom must be
                    // non-zero.
                    if (num > 0 && num != denom)
                    {
                        var value = (float)num / (float)denom;
                        value = ProgressReverse ? 1.0f - value : value;
                        ProgressBarMaterial.SetFloat("_Progress", value);
                    }

                    // num counts down to zero by the negative per-tick CookTime delta, so negating
                    // it and dividing by that delta and then 60 gives the seconds left.
                    var timeDifference = -num / Data.Entity.EntityState.Base.Deltas["CookTime"][0].Value / 60L;
                    // Shown as m:ss, for example 125 seconds becomes "2:05".
                    var minutes = (timeDifference / 60L).ToString();
                    var seconds = (timeDifference % 60).ToString();
                    if (seconds.Length == 1)
                    {
                        seconds = "0" + seconds;
                    }
                    ProgressTime.text = minutes + ":" + seconds;
                }
                return;
            }
        }
        Child.SetActive(false);
    }
} 
