using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Holds the UI references for one mail entry; the behaviour methods are empty, so the fields are
/// set up elsewhere.
/// </summary>
public class MailButton : MonoBehaviour
{
	public TextMeshProUGUI			QuestTitle;
	public TextMeshProUGUI			QuestStatus;
	public Button					Button;
	public Mail						Mail;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
