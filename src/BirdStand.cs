/*
 * Shows or hides Bird from the parent entity's "BirdTaken" status, and puts the bird back when it
 * is hidden but the player character's "BirdEntity" stat no longer points at this entity. Init
 * runs from both Start and OnEnable and calls Update at once, so visibility is correct before the
 * next frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class BirdStand : MonoBehaviour
{
    public GameObject Bird;

    private InteractableData _data;
    private SocialSimulator.Data.EntityState _oldState;

    void Start()
    {
        Init();
    }

    private void OnEnable()
    {
        Init();
    }

    private void Init()
    {
        _data = GetComponentInParent<InteractableData>();
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if (_data)
        {
            if (_oldState != _data.Entity.EntityState)
            {
                _oldState = _data.Entity.EntityState;
                // A missing "BirdTaken" status or a value of 0 means the bird is on its stand.
                Bird.SetActive((!_oldState.Status.ContainsKey("BirdTaken")) ? true : (_oldState.Status["BirdTaken"] == 0));
            }
            else if (!Bird.activeInHierarchy)
            {
                
                if (GameData.Instance && GameData.Instance.PlayerCharacter is {})
                {
                    bool shouldReturn = true;
                    if (GameData.Instance.PlayerCharacter.HasStat("BirdEntity"))
                    {
                        shouldReturn = (GameData.Instance.PlayerCharacter.GetStat("BirdEntity") != _data.Entity.UId);
                    }

                    if (shouldReturn)
                    {
                        Bird.SetActive(true);
                        var oldState = _data.Entity.EntityState;
                        _data.Entity.SetStatus(_data.Entity.EntityState.Base.DefaultStatus);
                        GameData.Instance.CurrentSimulation.SetSingleEntityState(oldState, _data.Entity);
                        // Recording the state just written keeps the next frame from treating it
                        // as a change.
                        _oldState = _data.Entity.EntityState;
                    }
                }
            }
        }
    }
}
