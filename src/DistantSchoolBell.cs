/*
 * Turns on the bell sound object while any character stands at the school-yard bell location.
 * After a detection it waits SchoolBellInterval seconds before checking again, and during the wait
 * the object is left as it was.
 */
using UnityEngine;

public class DistantSchoolBell : MonoBehaviour
{
    public GameObject SoundObject;
    public float SchoolBellInterval = 1.0f;
    private float _schoolBellTime;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // School bell
        if (GameData.Instance && _schoolBellTime <= 0)
        {
            var activateState = false;
            foreach (var c in GameData.Instance.CurrentSimulation.Characters)
            {
                // A character counts when its location's first point is named as the bell spot and
                // it is within 0.01 of it.
                if (c.Location != null && c.Location.First != null && c.Location.DistanceFromFirst <= 0.01f && c.Location.First.Name == "School_Yard_Bell")
                {
                    // Turning the object off before the SetActive(true) below makes Unity run its
                    // disable and enable callbacks again.
                    SoundObject.SetActive(false);
                    activateState = true;
                    _schoolBellTime = SchoolBellInterval;
                    break;
                }
            }
            SoundObject.SetActive(activateState);
        }
        else
        {
            // This also counts down while GameData is missing.
            _schoolBellTime -= Time.deltaTime;
        }
    }
}
