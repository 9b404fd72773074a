/*
 * Rotates this object about z every frame with the simulation's time of day, starting from
 * InitialRotate. One full turn equals 86400 units of GetTimeOfDay, so with InitialRotate 0, a
 * value of 21600 gives 90 degrees. Nothing changes while GameData or its simulation is missing.
 */
using UnityEngine;

public class RotateWithTime : MonoBehaviour
{
    public float InitialRotate;

    private GameData _oldGameData;
    
    void Start()
    {
        AttachAndRotate();
    }

    void Update()
    {
        AttachAndRotate();
    }

    private void AttachAndRotate()
    {
        if (_oldGameData != GameData.Instance)
        {
            _oldGameData = GameData.Instance;
        }
        
        if (_oldGameData != null && _oldGameData.CurrentSimulation != null)
        {
            transform.localEulerAngles = new Vector3(
                0,
                0,
                InitialRotate + 360 * _oldGameData.CurrentSimulation.CurrentTime.GetTimeOfDay() / 86400f
            );
        }

    }
}
