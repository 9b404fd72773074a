/*
 * Inspector data only: two cameras, an auto-update flag, and entries that pair an original and a
 * new object with a distance and a scalar.
 */
using UnityEngine;

[System.Serializable]
public class BackgroundMoveSetting
{
    public GameObject Original;
    public GameObject New;
    public float Distance;
    public float Scalar;
}

[ExecuteInEditMode]
public class BackgroundMover : MonoBehaviour
{
    public Camera BackgroundCamera;
    public Camera SceneCamera;

    public BackgroundMoveSetting[] Settings;
    public bool AutoUpdate;
}
