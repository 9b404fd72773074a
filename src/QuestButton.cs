/*
 * Component with no logic; inspector-set references let other code show one quest as a button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestButton : MonoBehaviour
{


    public TextMeshProUGUI QuestTitle;
    public TextMeshProUGUI QuestStatus;

    public Button Button;

    public Quest Quest;

    public ColorBlock ColorsNormal, ColorsActive;
    public GameObject Backplate;

}
