/*
 * Fires the parent Interactable, as if clicked, once the player stands inside this object's box
 * and holds the stick toward an allowed direction for longer than TimeToEnter. The box is the unit
 * cube in local space, so the transform's scale sets its size. The check runs only while no menu
 * is open and the cutscene mode is not placement.
 */
using UnityEngine;

public class WalkIntoDoor : MonoBehaviour
{
    public bool DebugWalkIntoDoor;
    public float TimeToEnter = 2;
    /// <summary>
    /// A set of flags: each direction is tested with a bitwise AND, so several can be allowed at
    /// once.
    /// </summary>
    public WalkDirection Directions;

    private bool _inBox;
    private PlayerScript _player;

    private float WalkTime;

    // Start is called before the first frame update
    void Start()
    {
        _player = FindObjectOfType<PlayerScript>();        
    }

    // Update is called once per frame
    void Update()
    {
        if(GameData.Instance && !GameData.Instance.MenuOpen)
        {
            var relativePos = transform.InverseTransformPoint(_player.transform.position);
            if (relativePos.x < 0.5 && relativePos.x > -0.5 &&
                relativePos.y < 0.5 && relativePos.y > -0.5 &&
                relativePos.z < 0.5 && relativePos.z > -0.5 &&
                GameData.Instance.CutsceneMode != CutsceneMode.PLACEMENT)
            {
                if (!_inBox)
                {
                    WalkTime = 0;
                    _inBox = true;
                    if (DebugWalkIntoDoor) Debug.Log("Close door: " + gameObject.name);
                }

                // The stick axes are negated, so pushing left gives a positive xInput that matches
                // LEFT, and pushing down gives a positive yInput that matches DOWN.
                float xInput = -GameInputManager.LeftStick.x;
                float yInput = -GameInputManager.LeftStick.y;

                var walk = false;

                if (xInput > 0 && (Directions & WalkDirection.LEFT) == WalkDirection.LEFT) walk = true;
                if (xInput < 0 && (Directions & WalkDirection.RIGHT) == WalkDirection.RIGHT) walk = true;

                if (yInput < 0 && (Directions & WalkDirection.UP) == WalkDirection.UP) walk = true;
                if (yInput > 0 && (Directions & WalkDirection.DOWN) == WalkDirection.DOWN) walk = true;

                if (walk)
                {
                    // Uses unscaled time, so the time scale does not slow the countdown. With
                    // TimeToEnter at 2, the click fires on the first frame the sum passes 2
                    // seconds, and the reset lets a held stick repeat every 2 seconds.
                    WalkTime += Time.unscaledDeltaTime;

                    if (WalkTime > TimeToEnter)
                    {
                        var interactable = GetComponentInParent<Interactable>();
                        _player.OnInteractableClick(interactable, null);
                        WalkTime = 0;
                    }
                }
                else
                {
                    WalkTime = 0;
                }
            }
            else
            {
                if (_inBox)
                {
                    _inBox = false;
                    if (DebugWalkIntoDoor) Debug.Log("Far door: " + gameObject.name);
                }
            }
        }
    }
}
