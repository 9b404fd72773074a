/*
 * Holds the UI references and the farmhand task for one farm work button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static SocialParameters;

public class FarmWorkButton : MonoBehaviour
{
    public Button Button;
    public TextMeshProUGUI Text;
    public Image Image;
    public FarmhandTask Task;
}
