/*
 * Zooms a scrollable map image by scaling this object, and steers the ScrollRect so the view
 * follows the input. With a gamepad, the left stick moves a cursor kept inside the viewport, and
 * the view scrolls to centre on it. Otherwise, while the mouse is over the viewport, the right
 * stick's vertical axis zooms about the point under the mouse. OnEnable records the starting scale
 * and image size the first time and restores that scale on each later enable; Reset repeats this.
 * Each frame ends by halting scroll momentum that would carry the view past either end.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class SimpleContentZoom : MonoBehaviour
{
    public float MinZoom = 0.26f;
    public float MaxZoom = 1.6f;
    [HideInInspector]
    public float ActualMinZoom = 0.26f;
    public float StepScalar = 0.1f;
    public float GamepadSpeed = 150f;
    public ScrollRect ScrollRect;
    public RectTransform ParentRect;
    public RectTransform ImageRect;
    public Image Cursor;

    /// <summary>
    /// Unscaled image size captured on the first enable; the zoom maths multiplies it by ZoomAmount
    /// to get the content's current size.
    /// </summary>
    private Vector2 _originalDimensions;
    private float ZoomAmount = 1f;
    private MapInfo _currentInfo;
    private float OriginalZoom;
    /// <summary>
    /// Set after the first enable so that later enables restore OriginalZoom instead of measuring
    /// again.
    /// </summary>
    private bool ZoomSet = false;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnEnable()
    {
        if (ZoomSet)
        {
            ZoomAmount = OriginalZoom;
            transform.localScale = new Vector3(ZoomAmount, ZoomAmount, ZoomAmount);
        }
        else
        {
            ZoomAmount = transform.localScale.x;

            _originalDimensions = new Vector2(ImageRect.rect.width, ImageRect.rect.height);
            OriginalZoom = ZoomAmount;
            ZoomSet = true;
        }
    }

    public void Reset()
    {
        OnEnable();
    }
    

    Vector3 diff = new Vector3();
    
    // Update is called once per frame
    void Update()
    {
        var gamepad = GameInputManager.GamepadActive;
        if (gamepad)
        {
            if (Cursor)
            {
                var viewRect = ScrollRect.GetComponent<RectTransform>();
                Vector3[] corners0 = new Vector3[4];
                // Unity fills the corners in the order bottom-left, top-left, top-right,
                // bottom-right, so [0] to [1] spans the height and [0] to [2] the width used in
                // the clamp below.
                viewRect.GetWorldCorners(corners0);
                var curRect = Cursor.GetComponent<RectTransform>();
                if (!Cursor.isActiveAndEnabled)
                {
                    Cursor.gameObject.SetActive(true);
                    Debug.Log(Cursor.transform.position-((corners0[0]+corners0[1]+corners0[2]+corners0[3])*0.25f));
                    // Averaging the four corners places a newly shown cursor at the viewport's
                    // centre.
                    Cursor.transform.position = (corners0[0]+corners0[1]+corners0[2]+corners0[3])*0.25f;
                    
                }

                var left = GameInputManager.LeftStick;
                // Stick motion uses unscaled time, so cursor speed does not depend on
                // Time.timeScale.
                Cursor.transform.localPosition += new Vector3(left.x,left.y)*GamepadSpeed*Time.unscaledDeltaTime;
                Cursor.transform.position = new Vector3(Mathf.Clamp(Cursor.transform.position.x,corners0[0].x,corners0[2].x),
                    Mathf.Clamp(Cursor.transform.position.y,corners0[0].y,corners0[1].y),Cursor.transform.position.z);
                
                // fx and fy are the cursor's fractional position across the image: 0 at its left
                // or bottom edge and 1 at its right or top edge.
                float fx = (Cursor.transform.localPosition.x - ImageRect.rect.x) / ImageRect.rect.width;
                float fy = (Cursor.transform.localPosition.y - ImageRect.rect.y) / ImageRect.rect.height;
                // Each ratio is the fraction of the zoomed content that the viewport shows on that
                // axis.
                var widthRatio = ParentRect.rect.width / (ImageRect.rect.width*ZoomAmount);
                var heightRatio = ParentRect.rect.height / (ImageRect.rect.height*ZoomAmount);
                // Centres the view on the cursor. With ratio 0.5, fx 0.5 gives (0.5-0.25)/0.5 =
                // 0.5, fx 0.25 gives 0, and fx 0.9 gives 1.3, which is clamped to 1 below.
                ScrollRect.horizontalNormalizedPosition = (fx - (widthRatio / 2)) / (1f - widthRatio);
                ScrollRect.verticalNormalizedPosition = (fy - (heightRatio / 2)) / (1f - heightRatio);
                ScrollRect.horizontalNormalizedPosition = Mathf.Clamp(ScrollRect.horizontalNormalizedPosition, 0, 1);
                ScrollRect.verticalNormalizedPosition = Mathf.Clamp(ScrollRect.verticalNormalizedPosition, 0, 1);
                
            }

            return;
        }

        if (Cursor)
        {
            Cursor.gameObject.SetActive(false);
        }
        
        var success = RectTransformUtility.ScreenPointToLocalPointInRectangle(ParentRect, ((Vector2) Mouse.current.position
            .ReadValue()), GameData.Instance.UICamera,
            out Vector2 position);
        bool mouseOver = false;
        if (success)
        {
            // Strict bounds test of the mouse against the viewport rect; a point exactly on an
            // edge counts as outside.
            if (position.x > ParentRect.rect.x)
            {
                if (position.y > ParentRect.rect.y)
                {
                    if (position.x < ParentRect.rect.x + ParentRect.rect.width)
                    {
                        if (position.y < ParentRect.rect.y + ParentRect.rect.height)
                        {
                            mouseOver = true;
                        }
                    }
                }
            }
        }

        if (mouseOver && !GameInputManager.GamepadActive)
        {
            if (Mathf.Abs(GameInputManager.RightStick.y) > 0.01f)
            {
                //ZOOMYYY!
                var success2 = RectTransformUtility.ScreenPointToLocalPointInRectangle(ImageRect, ((Vector2) Mouse.current.position.ReadValue()),
                    GameData.Instance.UICamera,
                    out Vector2 childPosition);
                float fx = (childPosition.x - ImageRect.rect.x) / ImageRect.rect.width;
                float fy = (childPosition.y - ImageRect.rect.y) / ImageRect.rect.height;

                var oldZoom = transform.localScale.x;
                ZoomAmount = oldZoom;
                // Each frame scales the current zoom by a factor. E.g. axis 1 with StepScalar 0.1
                // turns 1.0 into 1.1, and axis -1 turns it into 0.9, before the clamp.
                ZoomAmount *= 1f + GameInputManager.RightStick.y * StepScalar;

                ZoomAmount = Mathf.Clamp(ZoomAmount, ActualMinZoom, MaxZoom);
                transform.localScale = new Vector3(ZoomAmount, ZoomAmount, ZoomAmount);
                if (Mathf.Abs(oldZoom - ZoomAmount) < 0.001f)
                {
                    //nothing has changed so don't alter anything!
                }
                else
                {
                    // Both axes need a scrollable range away from zero, because that range is the
                    // divisor below.
                    if (Mathf.Abs((_originalDimensions.x) * ZoomAmount - ParentRect.rect.width) > 0.001f && Mathf.Abs(
                        (_originalDimensions.y) * ZoomAmount - ParentRect.rect.height) > 0.001f
                    )
                    {
                        // Picks the scroll offset that keeps the zoomed point under the mouse. An
                        // image 1000 wide at zoom 2 is 2000 wide; with a 500 viewport and the
                        // mouse 250 from its left over fx 0.5, (1000 - 250) / 1500 gives 0.5.
                        ScrollRect.horizontalNormalizedPosition = ((fx * (_originalDimensions.x) * ZoomAmount) - (position.x) +  ParentRect.rect.x) /
                                                                  ((_originalDimensions.x) * ZoomAmount -
                                                                   ParentRect.rect.width);
                    
                        ScrollRect.verticalNormalizedPosition = ((fy * (_originalDimensions.y) * ZoomAmount) - (position.y) + ParentRect.rect.y) /
                                                                ((_originalDimensions.y ) * ZoomAmount -
                                                                 ParentRect.rect.height);
                    }
                }
                ScrollRect.horizontalNormalizedPosition = Mathf.Clamp(ScrollRect.horizontalNormalizedPosition, 0, 1);
                ScrollRect.verticalNormalizedPosition = Mathf.Clamp(ScrollRect.verticalNormalizedPosition, 0, 1);
            }
        }

        // These four checks stop inertia at each end: when the position already sits at 0 or 1 and
        // the velocity would carry it further, that axis's velocity is zeroed and the position
        // pinned.
        if (ScrollRect.velocity.x < 0 && Mathf.Abs(ScrollRect.horizontalNormalizedPosition - 1f) < 0.001f)
        {
            ScrollRect.velocity = new Vector2(0, ScrollRect.velocity.y);
            ScrollRect.horizontalNormalizedPosition = 1f;
        }

        if (ScrollRect.velocity.x > 0 && Mathf.Abs(ScrollRect.horizontalNormalizedPosition) < 0.001f)
        {
            ScrollRect.velocity = new Vector2(0, ScrollRect.velocity.y);
            ScrollRect.horizontalNormalizedPosition = 0f;
        }
        
        if (ScrollRect.velocity.y < 0 && Mathf.Abs(ScrollRect.verticalNormalizedPosition - 1f) < 0.001f)
        {
            ScrollRect.velocity = new Vector2(ScrollRect.velocity.x, 0f);
            ScrollRect.verticalNormalizedPosition = 1f;
        }

        if (ScrollRect.velocity.y > 0 && Mathf.Abs(ScrollRect.verticalNormalizedPosition) < 0.001f)
        {
            ScrollRect.velocity = new Vector2(ScrollRect.velocity.x, 0f);
            ScrollRect.verticalNormalizedPosition = 0f;
        }
    }
}
