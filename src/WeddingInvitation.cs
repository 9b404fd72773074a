/*
 * Only holds references to an invitation's text fields, two portraits and yes/no buttons; it has
 * no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WeddingInvitation : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Preface;
    public TextMeshProUGUI Date;
    public TextMeshProUGUI Subtitle;

    public VillagerPortrait VillagerPortrait1;
    public VillagerPortrait VillagerPortrait2;

    public Button YesButton;
    public Button NoButton;
}
