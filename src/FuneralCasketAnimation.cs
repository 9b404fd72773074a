/*
 * Moves this object from StartPosition to EndPosition as the time of day runs from the funeral
 * start time to the funeral end time.
 */
using UnityEngine;

public class FuneralCasketAnimation : MonoBehaviour
{
    public Vector3 StartPosition;
    public Vector3 EndPosition;
    public float StartTime;
    public float EndTime;
    void Start()
    {
        Update();
    }

    void Update()
    {
        if(GameData.Instance != null)
        {
            // Gives the fraction of the funeral elapsed. For example, start 100, end 200 and time
            // 150 give 0.5. Vector3.Lerp clamps the fraction to the range 0 to 1, so the object
            // rests at either end outside that window.
            float value = (GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() - GameData.Instance.ConfigData.SocialParameters.FuneralStartTime)
                        / (float)(GameData.Instance.ConfigData.SocialParameters.FuneralEndTime - GameData.Instance.ConfigData.SocialParameters.FuneralStartTime);
            transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, value);
        }
    }
}
