/*
 * Keeps scene objects in step with the boat that GameData reports. Update polls the current boat
 * each frame. Only when it differs from the last one seen does it deactivate the old boat's
 * objects and activate the new boat's. The Boats table maps a boat type to its objects, and
 * ToActivate is the set shown while there is no boat. When the boat goes away, a player standing
 * inside InShip's box is moved to TeleportTo.
 */
using SocialSimulator.Data;
using UnityEngine;

public class BoatActivate : MonoBehaviour
{
    public BoatActivateFragment[] Boats;
    public GameObject[] ToActivate;

    public Transform InShip;
    public Transform TeleportTo;
    public Transform Player;
    /// <summary>
    /// Last boat seen; null means the no-boat set is showing. Because this starts null, a null boat
    /// on the first frame counts as no change, and the scene is left as it was placed.
    /// </summary>
    private BoatScheduleFragment _oldState;
	// Start is called before the first frame update
	void Start()
    {
        Update();
	}

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance != null)
        {
            var currentBoat = GameData.Instance.GetCurrentBoat();
            if (currentBoat != _oldState)
            {
                if (_oldState != null)
                {
                    ClearActivate(FindBoatActivates(_oldState.Type));
                }
                else
                {
                    ClearActivate(ToActivate);
                }
                if (currentBoat != null)
                {
                    SetActiveState(FindBoatActivates(currentBoat.Type));
                }
                else
                {
                    SetActiveState(ToActivate);
                    var diff = InShip.InverseTransformPoint(Player.position);
                    // InverseTransformPoint includes InShip's scale, so ±0.5 on each axis covers
                    // the whole box; an InShip scaled (4,2,10) tests a 4 by 2 by 10 volume.
                    if (diff.x < .5 && diff.x > -.5 && diff.y < .5 && diff.y > -.5 && diff.z < .5 && diff.z > -.5)
                    {
                        if (GameData.Instance.CutsceneMode != CutsceneMode.PLACEMENT)
                        {
                            Player.position = TeleportTo.position;     
                        }
                        
                    }

                }
                _oldState = currentBoat;
            }
        }
    }

    /// <summary>
    /// Returns the first entry whose type matches, or an empty array so the clear and set loops do
    /// nothing for an unlisted type.
    /// </summary>
    private GameObject[] FindBoatActivates(BoatType type)
    {
        foreach (var b in Boats)
        {
            if (b.Type == type)
            {
                return b.ToActivate;
            }
        }
        return new GameObject[0];
    }

    private void ClearActivate(GameObject[] ToDeactivate)
    {
        foreach(var obj in ToDeactivate)
        {
            obj.SetActive(false);
        }
    }

    private void SetActiveState(GameObject[] ToActivate)
    {
        foreach (var obj in ToActivate)
        {
            obj.SetActive(true);
        }
    }
}
