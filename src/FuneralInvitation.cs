/*
 * Holds the title, preface, date, portrait and yes/no buttons of a funeral invitation panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FuneralInvitation : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Preface;
    public TextMeshProUGUI Date;
    public VillagerPortrait VillagerPortrait;
    public Button YesButton;
    public Button NoButton;
}
