using UnityEngine;

/// <summary>
/// Turns ToHide on while there is unread mail that either has no quest or has a quest not yet
/// started.
/// </summary>
public class HideNoMail : MonoBehaviour
{
    public GameObject ToHide;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance)
        {
            bool no_mail = false;
            // Stops at the first mail that qualifies, since one is enough to show the icon.
            for (int i = 0; i < GameData.Instance.Mail.Count; i++)
            {
                Mail mail = GameData.Instance.Mail[i];
                if (!mail.Read && (mail.Quest == null || mail.QuestStatus == MailQuestStatus.UNDECIDED))
                {
                    no_mail = true;
                    break;
                }
            }

            ToHide.SetActive(no_mail);
        }
    }
}
