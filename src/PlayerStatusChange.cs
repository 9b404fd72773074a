/*
 * Shows a short "+name" or "-name" label for a status change. The label stays fully visible for
 * TimeToDisplay seconds, fades to transparent over TimeToFade seconds, and is then hidden.
 */
using SocialSimulator.Data;
using TMPro;
using UnityEngine;

public class PlayerStatusChange : MonoBehaviour
{
    public TextMeshPro Label;
    public float TimeToDisplay = 1f;
    public float TimeToFade = 1f;
    
    private float TimeSinceDisplay = 0;
    
    private void Start()
    {
        
    }

    // Update is called once per frame
    private void Update()
    {
        if (TimeSinceDisplay > TimeToDisplay + TimeToFade)
        {
            Label.gameObject.SetActive(false);
        }
        if (TimeSinceDisplay > TimeToDisplay)
        {
            // Alpha falls linearly from 1 to 0. With both times at 1, alpha is 0.5 at 1.5 seconds.
            Label.color = new Color(1, 1, 1, (1f*(TimeToDisplay+TimeToFade - TimeSinceDisplay) / TimeToFade));
        }

        TimeSinceDisplay += Time.deltaTime;
    }

    public void ShowStatusChange(string name, long delta)
    {
        TimeSinceDisplay = 0;
        Label.gameObject.SetActive(true);

        Label.color = Color.white;

        // Uses the display name when a mapping exists, otherwise the name as given.
        if (Character.TextFriendlyNames.ContainsKey(name))
        {
            name = Character.TextFriendlyNames[name];
        }
        
        // A zero delta leaves the previous text but still reshows the label.
        if (delta > 0)
        {
           Label.text = "+" + name;
        }
        else if(delta < 0)
        {
           Label.text = "-" + name;
        }
    }
}
