/*
 * Swaps sets of scene objects, plays a PlayableDirector timeline, and then undoes the swap.
 * StartCutscene can set the simulation clock, sends NPCs to their scheduled areas, toggles the
 * Activate and Deactivate objects and starts the director. Update waits for the director to report
 * Paused, reverts the changed objects and clears the time override.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Serialization;

using SocialSimulator.Data;
using SocialSimulator;


public class Cutscene : MonoBehaviour
{
    public PlayableDirector Director;
    public GameObject[] Activate;
    public GameObject[] Deactivate;
    public long TimeAt;

    List<GameObject> DeactivateAfter = new List<GameObject>();
    List<GameObject> ActivateAfter = new List<GameObject>();

    bool _started = false;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // _started keeps a director that was already paused before StartCutscene from triggering
        // the restore.
        if (_started && Director.state == PlayState.Paused)
        {
            foreach (var go in DeactivateAfter)
                go.SetActive(false);
            foreach (var go in ActivateAfter)
                go.SetActive(true);

            _started = false;
            GameData.Instance.OverrideTime = 0;
        }
    }

    public void StartCutscene()
    {
        if (!_started)
        {
            // -1 keeps the current simulation time; any other value becomes a FarmTime that
            // replaces it.
            if (TimeAt != -1)
                GameData.Instance.CurrentSimulation.CurrentTime = new FarmTime(TimeAt);

            GameData.Instance.SetNPCsToScheduledAreas();

            DeactivateAfter.Clear();
            ActivateAfter.Clear();

            foreach (var go in Activate)
            {
                // Only objects that were inactive are recorded, so an object that was already
                // active stays active after the cutscene.
                if (!go.activeInHierarchy)
                {
                    go.SetActive(true);
                    DeactivateAfter.Add(go);
                }
            }
            foreach (var go in Deactivate)
            {
                if (go.activeInHierarchy)
                {
                    go.SetActive(false);
                    ActivateAfter.Add(go);
                }
            }

            Director.Play();
            _started = true;
        }
    }
}
