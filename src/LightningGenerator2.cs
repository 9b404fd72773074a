/*
 * Turns each not-yet-shown lightning hit in the storm data into a flash: it restarts the single
 * Lightning, scales LightningParent by distance, mirrors it when flipped, places it along x by
 * angle, then marks the hit as created.
 */
using UnityEngine;

public class LightningGenerator2 : MonoBehaviour
{
    public float MinX;
    public float MaxX;

    public float MinScale;
    public float MaxScale;
    public Vector3 OriginalScale;
    public Transform LightningParent;

    public Lightning Lightning;

    void Start()
    {
        OriginalScale = LightningParent.localScale;
    }

    void Update()
    {
        if (GameData.Instance != null)
        {
            foreach (LightningData lightning in GameData.Instance.StormData.LightningHits)
            {
                if (!lightning.LightningCreated)
                {
                    // Toggling off then on runs Lightning.OnEnable, restarting a flash even
                    // mid-play; with several new hits in one frame only the last placement
                    // remains.
                    Lightning.gameObject.SetActive(false);
                    Lightning.gameObject.SetActive(true);

                    // 1 at MinDistance and 0 at MaxDistance, so nearer hits get MaxScale; with Min
                    // 0 and Max 100, distance 25 gives 0.75.
                    float distanceScale = (GameData.Instance.ConfigData.StormInfo.MaxDistance - lightning.Distance) / (GameData.Instance.ConfigData.StormInfo.MaxDistance - GameData.Instance.ConfigData.StormInfo.MinDistance);
                    LightningParent.localScale = new Vector3(OriginalScale.x * (lightning.Flipped ? -1 : 1), OriginalScale.y, OriginalScale.z) * Mathf.Lerp(MinScale, MaxScale, distanceScale);

                    float angleScale = (GameData.SinDegrees(lightning.Angle) - GameData.SinDegrees(GameData.Instance.ConfigData.StormInfo.MinAngle)) / (GameData.SinDegrees(GameData.Instance.ConfigData.StormInfo.MaxAngle) - GameData.SinDegrees(GameData.Instance.ConfigData.StormInfo.MinAngle));
                    LightningParent.transform.localPosition = new Vector3(Mathf.Lerp(MinX, MaxX, angleScale), LightningParent.transform.localPosition.y, LightningParent.transform.localPosition.z);

                    lightning.LightningCreated = true;
                }
            }
        }
    }
}
