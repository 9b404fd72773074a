using UnityEngine;

public class SimpleStars : MonoBehaviour
{
    public Material[] StarMaterials;
    public float StarRotationScalar;

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        foreach (Material mat in StarMaterials)
        {
            // The fraction of the day elapsed is scaled; for example, at 21600 seconds with a
            // scalar of 360 the value is 0.25 × 360 = 90.
            mat.SetFloat("RotationAmount", ((GameData.Instance.GetCosmeticTime() % SocialSimulator.Data.FarmTime.TICKS_IN_DAY) / 86400f) * StarRotationScalar);
        }
    }
}
