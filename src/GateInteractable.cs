/*
 * Animates a gate between closed and open from the "Open" status of its simulation entity and
 * keeps navigation in step with it. The gate registers its off-mesh link endpoints in a list
 * shared through GameData, rebuilt when the scene changes and pruned on destroy. Each frame, if
 * holiday hours are set, it first forces the status to match them and reports any change to the
 * simulation. It then moves an animation value toward 1 or 0, toggling nav-mesh obstacles, playing
 * open and close sounds on threshold crossings and rotating each pivot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using ScriptableObjects;

public class GateInteractable : MonoBehaviour
{
    public InteractableData EntityData;
    public AnimationCurve OpenCurve;
    public float OpenTime;
    public bool Once;
    public GatePivotInfo[] Pivots;

    public OffMeshLink OffMeshLink;

    public NavMeshObstacle[] Obstacles;
    public LocationSoundEffect OpenSound = LocationSoundEffect.GATE_OPEN;
    public LocationSoundEffect CloseSound = LocationSoundEffect.GATE_CLOSE;

    public float SoundTrigger = 0.1f;
    public float SoundTriggerClose = 0.1f;

    //holidays
    public HolidayHours[] Holidays;

    /// <summary>
    /// Progress from 0 closed to 1 open; pivots turn by Scalar times this times 90 degrees.
    /// </summary>
    private float _animationTime;


    //This is added to GameData.CurrentGates.
    private Tuple<GateInteractable,Vector3, Vector3> _addedLink;

    private long oldOpen=0;



    // Start is called before the first frame update
    void Start()
    {
        if (EntityData == null)
        {
            EntityData = GetComponentInParent<InteractableData>();
        }

        if (EntityData != null)
        {
            // One Update pass runs during Start, so when Once begins false the gate snaps to its
            // stored state here instead of animating.
            this.Update();

        }

        this.AddLink();
    }

    void OnDestroy()
    {

        if(_addedLink!=null && GameData.Instance &&  GameData.Instance.CurrentGates != null && GameData.Instance.CurrentGates.Contains(_addedLink)){
            GameData.Instance.CurrentGates.Remove(_addedLink);
        }


    }


    

    void AddLink()
    {
        // The link is added once, and only when an off-mesh link exists and GameData is available;
        // Update retries each frame until it succeeds.
        if (_addedLink==null && OffMeshLink != null && GameData.Instance)
        {
            // The shared list belongs to one scene; the first gate of a differently named scene
            // replaces it, dropping the previous scene's entries.
            if(GameData.Instance.CurrentGatesScene!=gameObject.scene.name){
                GameData.Instance.CurrentGatesScene=gameObject.scene.name;
                GameData.Instance.CurrentGates = new List<Tuple<GateInteractable,Vector3, Vector3>>();
            }

            
            _addedLink = new Tuple<GateInteractable, Vector3, Vector3>(this, OffMeshLink.startTransform.position, OffMeshLink.endTransform.position);

            GameData.Instance.CurrentGates.Add(
                _addedLink
            );
        }
    }


    // Update is called once per frame
    void Update()
    {
        AddLink();

        if (GameData.Instance && EntityData != null && EntityData.Entity != null)
        {
            var open = EntityData.Entity.EntityState.Status["Open"];


            //holidays
            if (Holidays != null && Holidays.Length > 0) {
                int shouldBeOpen = 0;
                string curHoliday = GameData.Instance.IsHoliday();

                foreach (HolidayHours hh in Holidays) {
                    if (hh.Holiday == curHoliday) {
                        foreach (HolidayHoursFragment hhf in hh.Frag) {
                            // Fragment bounds are inclusive at both ends.
                            if (hhf.Start <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() && GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() <= hhf.End) {
                                shouldBeOpen = 1;
                                break;
                            }
                        }
                    }

                    if (shouldBeOpen == 1) {
                        break;
                    }
                }

                if (open != shouldBeOpen) {
                    if (open == 0) { //should open it
                        var oldEState = EntityData.Entity.EntityState;
                        // The status is copied into a new dictionary so the current state stays
                        // untouched and can be compared and reported as the old state.
                        var newEState = EntityData.Entity.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                        newEState["Open"] = 1;

                        //must also make sure NPCOpened is set to 0, as it could be set if an NPC interacted with the gate before the holiday hours open it up, but doesn't close it.

                        newEState["NPCOpened"] = 0;


                        EntityData.Entity.SetStatus(newEState);
                        // The simulation is told only when SetStatus produced a different state.
                        if (!oldEState.Equals(EntityData.Entity.EntityState)) {
                            GameData.Instance.CurrentSimulation.SetSingleEntityState(oldEState, EntityData.Entity);
                        }
                    }
                    else if (open == 1) {//should close it
                        var oldEState = EntityData.Entity.EntityState;
                        var newEState = EntityData.Entity.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                        newEState["Open"] = 0;
                        EntityData.Entity.SetStatus(newEState);

                        if (!oldEState.Equals(EntityData.Entity.EntityState)) {
                            GameData.Instance.CurrentSimulation.SetSingleEntityState(oldEState, EntityData.Entity);
                        }
                    }
                }
            }

            // Rate per second; OpenTime 0 gives an effectively infinite rate, so the gate jumps
            // fully in one frame.
            var direction = OpenTime == 0 ? float.MaxValue : 1 / OpenTime;
            // Moves toward 1 when open is 1 and toward 0 when it is 0; with OpenTime 2 and a 0.1 s
            // frame, 0.4 becomes 0.45.
            var ntime = Mathf.Clamp(_animationTime + Time.deltaTime * direction * (open * 2 - 1), 0, 1);

            // Obstacles stop blocking once the gate is more than half open.
            if (ntime > 0.5f)
            {
                foreach (var obstacle in Obstacles)
                {
                    obstacle.enabled = false;
                }
            }
            else
            {
                foreach (var obstacle in Obstacles)
                {
                    obstacle.enabled = true;
                }
            }

            // Plays when the value crosses SoundTrigger upward, e.g. 0.05 to 0.15 with 0.1;
            // nothing plays while Once is false.
            if (ntime>SoundTrigger && _animationTime<=SoundTrigger && Once){
                SoundEffectManager.Instance.PlayLocationSound(
                    OpenSound,
                    gameObject,
                    null,
                    false,
                    EntityData.Entity.EntityState
                );

            }
            if (ntime<SoundTriggerClose && _animationTime>=SoundTriggerClose && Once){
                SoundEffectManager.Instance.PlayLocationSound(
                    CloseSound,
                    gameObject,
                    null,
                    false,
                    EntityData.Entity.EntityState
                );

            }

            if (ntime!=_animationTime || !Once)
            {
                
                // With Once false the first pass jumps straight to the stored state, and later
                // frames animate.
                if (!Once){
                    ntime = open;
                    Once=true;
                }
                foreach (var pivot in Pivots)
                {
                    // Scalar -1 at 0.5 gives -45 degrees about Y, so paired pivots can swing
                    // opposite ways.
                    pivot.Transform.localRotation = Quaternion.Euler(
                        0,
                        pivot.Scalar * ntime * 90,
                        0
                    );
                }

                _animationTime = ntime;
            }
            oldOpen=open;
        }
    }
}
