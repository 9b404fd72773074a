/*
 * Holds one skin tone option's button, back plate and id.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinToneOption : MonoBehaviour
{
    public Button Button;
    public GameObject BackPlate;
    public long Id;
}
