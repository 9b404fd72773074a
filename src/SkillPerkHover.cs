/*
 * Positions the perk tooltip each frame: at the mouse or, with a gamepad, where it already stands.
 * It flips the tooltip vertically when its top would pass the screen's top edge. It also holds the
 * box that last filled it, which SkillPerkBox checks before hiding it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class SkillPerkHover : MonoBehaviour
{
    public MoodletContainer Container;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI Duration;
    public RectTransform OuterFlip;
    public RectTransform InnerFlip;

    public SkillPerkBox SkillPerkBox;
    
    private bool Flip = false;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    private Vector3[] _worldCorners = new Vector3[4];

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance == null)
        {
            return;
        }
        if (Mouse.current != null && Mouse.current.position != null)
        {
            var pos = Mouse.current.position.ReadValue();
            var query = new Vector3(pos.x, pos.y);
            if (GameInputManager.GamepadActive)
            {
                // With a gamepad, the tooltip's own position becomes the query, which leaves it
                // where SkillPerkBox placed it.
                query = GameData.Instance.UICamera.WorldToScreenPoint(transform.position);
            }
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, query,
                GameData.Instance.UICamera, out var position))
            {
                transform.position = position;
            }

            bool change = false;
            
            InnerFlip.GetWorldCorners(_worldCorners);
            // The highest corner in screen pixels decides the flip; in the unflipped layout this
            // is the top edge.
            float highestPosition = 0f;
            for (int i = 0; i < _worldCorners.Length; i++)
            {
                var adjusted = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, _worldCorners[i]).y;
                // When flipped, corners are reflected about the anchor y to give their unflipped
                // height; e.g. anchor 500, corner 300 gives 700.
                var width = Flip ? (query.y * 2) - adjusted : adjusted;
                if (width > highestPosition)
                {
                    highestPosition = width;
                }
            }

            if (highestPosition > Screen.height)
            {
                change = true;
            }

            // Both rects are negated on y only when the state changes, so the flip is applied once
            // instead of toggling every frame.
            if (change != Flip)
            {
                Flip = change;
                OuterFlip.localScale = new Vector3(1f, OuterFlip.localScale.y*-1, 1f);
                InnerFlip.localScale = new Vector3(1f, InnerFlip.localScale.y*-1, 1f);
            }
            
        }
    }
}
