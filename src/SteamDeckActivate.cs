/*
 * Switches a UI between a normal layout and a small-screen layout reported by
 * FarmSceneManager.IsSmallScreen. On the first Update after Start or OnEnable, and whenever that
 * result changes, it reparents the Transfer objects and applies per-target scales, rect sizes and
 * font size ranges. It then forces a layout rebuild of ToRebuild in the same frame. Separately,
 * while the small layout is in use, it mirrors ActivateIf's own active flag onto ToActivate, and
 * it hides ToActivate when switching to the normal layout.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

[System.Serializable]
public class ScalarDiff
{
    public Transform ToScale;
    public Vector3 Off;
    public Vector3 On;
    /// <summary>
    /// Used in place of On while SpecialIfActivate is active in the hierarchy. It is read only
    /// during a layout switch, so toggling SpecialIfActivate later has no effect until the next
    /// switch or re-enable.
    /// </summary>
    public Vector3 Special;
    /// <summary>
    /// Requires ToScale to be a RectTransform, since it is cast for SetSizeWithCurrentAnchors.
    /// </summary>
    public bool ChangeDimensions;
    public Vector2 OffDimensions;
    public Vector2 OnDimensions;
}

[System.Serializable]
public class FontSizeDiff
{
    public TextMeshProUGUI Text;
    public float OffNormal;
    public float OffMin;
    public float OffMax;
    public float OnNormal;
    public float OnMin;
    public float OnMax;
}

public class SteamDeckActivate : MonoBehaviour
{
    public ScalarDiff[] Scalars;

    public FontSizeDiff[] FontScalars;

    public RectTransform[] ToRebuild;

    public GameObject[] Transfer;
    public GameObject TransferFrom;
    public GameObject TransferTo;
    public GameObject ActivateIf;
    public GameObject[] ToActivate;
    public GameObject SpecialIfActivate;

    private bool _init;
    /// <summary>
    /// _old is the last small-screen result, and _oldActivate is the last ActivateIf state that was
    /// mirrored.
    /// </summary>
    private bool _old;
    private bool _oldActivate;

    // Start is called before the first frame update
    private void Start()
    {
        _init = false;
        Update();
    }
    private void OnEnable()
    {
        // Clearing _init forces a full reapply when the object is enabled again.
        _init = false;
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        bool rebuildNow = false;
        bool current = FarmSceneManager.IsSmallScreen();
        if (!_init || _old != current)
        {
            _old = current;
            rebuildNow = true;

            // Transfer reparenting runs in both directions only when TransferTo is set; assigning
            // transform.parent keeps world positions.
            if (TransferTo)
            {
                if (_old)
                {
                    foreach (GameObject go in Transfer)
                    {
                        go.transform.parent = TransferTo.transform;
                    }
                }
                else
                {
                    foreach (GameObject go in Transfer)
                    {
                        go.transform.parent = TransferFrom.transform;
                    }
                }
            }

            _init = true;
            foreach (ScalarDiff hackDiff in Scalars)
            {
                if (SpecialIfActivate && SpecialIfActivate.activeInHierarchy)
                {
                    hackDiff.ToScale.localScale = _old ? hackDiff.Special : hackDiff.Off;
                }
                else
                {
                    hackDiff.ToScale.localScale = _old ? hackDiff.On : hackDiff.Off;
                }

                if (hackDiff.ChangeDimensions)
                {
                    ((RectTransform)hackDiff.ToScale).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _old ? (float)hackDiff.OnDimensions.x : (float)hackDiff.OffDimensions.x);
                    ((RectTransform)hackDiff.ToScale).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _old ? (float)hackDiff.OnDimensions.y : (float)hackDiff.OffDimensions.y);
                }
            }
            foreach (FontSizeDiff hackDiff in FontScalars)
            {
                hackDiff.Text.fontSize = _old ? hackDiff.OnNormal : hackDiff.OffNormal;
                hackDiff.Text.fontSizeMin = _old ? hackDiff.OnMin : hackDiff.OffMin;
                hackDiff.Text.fontSizeMax = _old ? hackDiff.OnMax : hackDiff.OffMax;
            }
        }
        if (ActivateIf && ToActivate != null)
        {
            // For example, on a small screen ActivateIf turns on, so ToActivate turns on.
            // Switching to normal hides them and resets _oldActivate, so returning to small with
            // ActivateIf still on shows them again.
            if (_old && _oldActivate != ActivateIf.activeSelf)
            {
                _oldActivate = ActivateIf.activeSelf;
                if (_oldActivate)
                {
                    foreach (GameObject go in ToActivate)
                    {
                        go.SetActive(true);
                    }
                }
                else
                {
                    foreach (GameObject go in ToActivate)
                    {
                        go.SetActive(false);
                    }
                }
            }
            else if (rebuildNow && !_old)
            {
                _oldActivate = false;
                foreach (GameObject go in ToActivate)
                {
                    go.SetActive(false);
                }
            }
        }
        // The rebuild runs after the scale and font changes so the layout picks them up
        // immediately.
        if (rebuildNow)
        {
            foreach (RectTransform rt in ToRebuild)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            }
        }
    }
}
