/*
 * Tracks whether the player stands inside any of this spot's boxes and which way the water lies,
 * and reports that to the player character. Each frame, Update resets CurrentFacing, tests the
 * player's position against each collider's local unit cube and merges the Facing of every box hit
 * into one value. On the frame the player enters, it sets the Water and Fish stats and registers
 * itself as GameData's PlayerWaterSpot. On the frame the player leaves, it zeroes both stats and
 * clears that reference.
 */
using System;
using UnityEngine;

[Serializable]
public class WaterSpotColliderInfo
{
    /// <summary>
    /// Only its transform is used: the test is the unit cube in that transform's space, not the
    /// collider's own bounds.
    /// </summary>
    public BoxCollider Collider;
    public Facing Facing;
}

public class WaterSpot : MonoBehaviour
{
    public WaterSpotColliderInfo[] Colliders;
    public int WaterType;
    public int FishType = 1;
    public FishingSpotInfo FishingSpotInfo;

    /// <summary>
    /// Recomputed every frame, and EITHER when the player is in none of the boxes.
    /// </summary>
    [HideInInspector] public Facing CurrentFacing;

    private PlayerScript _player;
    /// <summary>
    /// Edge flag, so the stats are written once per entry and once per exit, not every frame.
    /// </summary>
    private bool WasIn;

    // Start is called before the first frame update
    void Start()
    {
        _player = FindObjectOfType<PlayerScript>();
    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance)
        {
            CurrentFacing = Facing.EITHER;
            var playerIn = false;
            for (int i = 0; i < Colliders.Length; i++)
            {
                var relativePos =
                    Colliders[i].Collider.transform.InverseTransformPoint(_player.transform.position);

                if (relativePos.x < 0.5 && relativePos.x > -0.5 &&
                    relativePos.y < 0.5 && relativePos.y > -0.5 &&
                    relativePos.z < 0.5 && relativePos.z > -0.5 &&
                    GameData.Instance.CutsceneMode != CutsceneMode.PLACEMENT)
                {
                    playerIn = true;
                    var newFacing = Colliders[i].Facing;
                    // The merge depends on what is already set. A cardinal BACK, FRONT, LEFT or
                    // RIGHT combines with a box on the crossing axis into a diagonal: BACK then
                    // LEFT gives LEFT_BACK, and FRONT then RIGHT_BACK gives RIGHT_FRONT. A
                    // diagonal already set, or a box on the same axis such as BACK then FRONT,
                    // leaves the value unchanged, so LEFT_FRONT first and BACK second stays
                    // LEFT_FRONT.
                    if (CurrentFacing == Facing.EITHER)
                    {
                        CurrentFacing = newFacing;
                    }
                    else if (CurrentFacing == Facing.BACK)
                    {
                        if (newFacing == Facing.LEFT_BACK ||
                            newFacing == Facing.LEFT_FRONT ||
                            newFacing == Facing.LEFT)
                            CurrentFacing = Facing.LEFT_BACK;
                        else if (newFacing == Facing.RIGHT_BACK ||
                                 newFacing == Facing.RIGHT_FRONT ||
                                 newFacing == Facing.RIGHT)
                            CurrentFacing = Facing.RIGHT_BACK;
                    }
                    else if (CurrentFacing == Facing.FRONT)
                    {
                        if (newFacing == Facing.LEFT_BACK ||
                            newFacing == Facing.LEFT_FRONT ||
                            newFacing == Facing.LEFT)
                            CurrentFacing = Facing.LEFT_FRONT;
                        else if (newFacing == Facing.RIGHT_BACK ||
                                 newFacing == Facing.RIGHT_FRONT ||
                                 newFacing == Facing.RIGHT)
                            CurrentFacing = Facing.RIGHT_FRONT;
                    }
                    else if (CurrentFacing == Facing.LEFT)
                    {
                        if (newFacing == Facing.LEFT_BACK ||
                            newFacing == Facing.RIGHT_BACK ||
                            newFacing == Facing.BACK)
                            CurrentFacing = Facing.LEFT_BACK;
                        else if (newFacing == Facing.LEFT_FRONT ||
                                 newFacing == Facing.RIGHT_FRONT ||
                                 newFacing == Facing.FRONT)
                            CurrentFacing = Facing.LEFT_FRONT;
                    }
                    else if (CurrentFacing == Facing.RIGHT)
                    {
                        if (newFacing == Facing.LEFT_BACK ||
                            newFacing == Facing.RIGHT_BACK ||
                            newFacing == Facing.BACK)
                            CurrentFacing = Facing.RIGHT_BACK;
                        else if (newFacing == Facing.LEFT_FRONT ||
                                 newFacing == Facing.RIGHT_FRONT ||
                                 newFacing == Facing.FRONT)
                            CurrentFacing = Facing.RIGHT_FRONT;
                    }
                }
            }

            if (playerIn)
            {
                if (!WasIn)
                {
                    // The stats take the spot's configured numbers; exiting writes 0 to both, so 0
                    // is what they hold outside any spot.
                    GameData.Instance.PlayerCharacter.SetStat("Water", WaterType);
                    GameData.Instance.PlayerCharacter.SetStat("Fish", FishType);
                    WasIn = true;
                    GameData.Instance.PlayerWaterSpot = this;
                    if (GameData.Instance.DebugMode) Debug.Log("Entered water spot: " + gameObject.name);
                }
            }
            else
            {
                if (WasIn)
                {
                    GameData.Instance.PlayerCharacter.SetStat("Water", 0);
                    GameData.Instance.PlayerCharacter.SetStat("Fish", 0);
                    WasIn = false;
                    GameData.Instance.PlayerWaterSpot = null;
                    if (GameData.Instance.DebugMode) Debug.Log("Exited water spot: " + gameObject.name);
                }
            }
        }
    }
}
