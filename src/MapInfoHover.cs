/*
 * Makes an info panel follow the mouse on the UI canvas and mirror itself horizontally when it
 * would run past the right edge of a viewport. Each frame Update moves the panel unless a gamepad
 * is active, then compares the panel's right edge with the viewport's right edge. Flip remembers
 * the current state, so both x scales are negated only on the frame that state changes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;

public class MapInfoHover : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnEnable()
    {

    }

    /// <summary>
    /// Moves the panel directly. While the mouse is in use, Update overwrites this position every
    /// frame, so the value only holds while a gamepad is active.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        this.transform.position = position;
    }

    // Update is called once per frame
    public void Update()
    {
        if(GameData.Instance != null)
        {
            if (!GameInputManager.GamepadActive)
            {
                var posi = Mouse.current.position.ReadValue();
                var pos = new Vector3(posi.x, posi.y, 0);
            
                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, pos, GameData.Instance.UICamera, out var worldPoint))
                    this.transform.position = worldPoint;
            }

            bool flip = false;

            // The right edge is FlipFirst's x plus FlipSecond's width in world units. For example,
            // 900 + 300 × 1 = 1200 is past a viewport edge of 0 + 1000 × 1, so the panel flips.
            if(FlipFirst.position.x + FlipSecond.rect.width * FlipSecond.lossyScale.x > ViewPort.position.x + ViewPort.rect.xMax * ViewPort.lossyScale.x)
            {
                flip = true;
            }

            if(flip != Flip)
            {
                Flip = flip;
                FlipFirst.localScale = new Vector3(FlipFirst.localScale.x * -1f, 1f, 1f);
                FlipSecond.localScale = new Vector3(FlipSecond.localScale.x * -1f, 1f, 1f);
            }
        }
    }

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Tags;
    public TextMeshProUGUI Description;

    public GameObject Map;

    public bool Flip;
    public RectTransform FlipFirst;
    public RectTransform FlipSecond;

    public RectTransform ViewPort;
}
