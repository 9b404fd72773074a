/*
 * Gives each Image its own material copy on Start, with _PixelWidth and _PixelHeight set to its
 * rect size times its world scale; for example, width 100 at scale 2 gives 200. The copy is
 * destroyed when the object is.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class SetUIMaterialDim : MonoBehaviour
{
    private static Dictionary<string, string> MaterialNamesToPath = new Dictionary<string, string>()
    {
        { "HalfUI", "Character/Materials/HalfUI.mat" },
        { "CircleUI", "Character/Materials/CircleUI.mat" },
        { "UISampled", "Character/Materials/UISampled.mat" }
    };

    private Material copiedMaterial;

    private void Start()
    {
        RectTransform r = (RectTransform)transform;
        Image i = GetComponent<Image>();
        // Copying keeps these size values off the material shared by other images.
        Material str = new Material(i.material);
        str.SetFloat("_PixelWidth", r.rect.width * r.lossyScale.x);
        str.SetFloat("_PixelHeight", r.rect.height * r.lossyScale.y);
        i.material = str;
        copiedMaterial = str;
    }

    private void Update()
    {
    }

    private void OnDestroy()
    {
        // Materials created with new are not freed along with the GameObject, so the copy is
        // destroyed here.
        if (copiedMaterial != null)
        {
            Destroy(copiedMaterial);
        }
    }
}
