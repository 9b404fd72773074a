/*
 * Holds the button and label that PillarScreen instantiates for each requirement.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PillarPanel : MonoBehaviour
{
    public Button Button;
    public TextMeshProUGUI Text;
}
