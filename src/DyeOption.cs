/*
 * Bundles a button, its text label and the ink type for one dye choice.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DyeOption : MonoBehaviour
{
    public Button Button;
    public TextMeshProUGUI Text;
    public SocialSimulator.Data.InkType Dye;
}
