/*
 * Positions the moodlet hover panel and mirrors it vertically when it would go above the screen.
 * With the mouse, it follows the pointer and checks the panel's top against Screen.height; with a
 * gamepad it always flips. Flip records the current state, so OuterFlip and InnerFlip get their y
 * scales negated only when that state changes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;

public class MoodletHover : MonoBehaviour
{
    private Vector3[] _worldCorners = new Vector3[4];

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(GameData.Instance != null)
        {
            var currFlip = false;
            if (!GameInputManager.GamepadActive)
            {
                // The corners are read with the current flip applied. When already flipped, each
                // screen y is mirrored about the mouse y (2 × mouseY − y) to recover the unflipped
                // extent. For example, a mouse y of 500 and a corner y of 300 give 700. Measuring
                // the unflipped extent keeps the result from switching back and forth between
                // frames.
                InnerFlip.GetWorldCorners(_worldCorners);
                // Starting at 0 means corners below the screen bottom never raise maxY.
                float maxY = 0;
                for (int i = 0; i < _worldCorners.Length; i++)
                {
                    var unFlippedY = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, _worldCorners[i]).y;
                    var flippedY = Flip ? Mouse.current.position.ReadValue().y * 2 - unFlippedY : unFlippedY;

                    if (flippedY > maxY)
                        maxY = flippedY;
                }

                var posi = Mouse.current.position.ReadValue();
                var pos = new Vector3(posi.x, posi.y, 0);

                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, pos, GameData.Instance.UICamera, out var worldPoint))
                    this.transform.position = worldPoint;

                if (maxY > Screen.height)
                {
                    currFlip = true;
                }
            }
            else
            {
                currFlip = true;
            }

            if(currFlip != Flip)
            {
                Flip = currFlip;
                OuterFlip.localScale = new Vector3(1f, OuterFlip.localScale.y * -1f, 1f);
                InnerFlip.localScale = new Vector3(1f, InnerFlip.localScale.y * -1f, 1f);
            }
        }
    }

    public MoodletContainer Container;

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI Duration;

    public RectTransform OuterFlip;
    public RectTransform InnerFlip;

    public Vector3 ControllerOffset;

    /// <summary>
    /// True while the y scales are negated. It starts false, so the scales as authored count as
    /// unflipped.
    /// </summary>
    private bool Flip;
}
