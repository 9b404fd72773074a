/*
 * Runs SingleUpdate on every registered InteractableData each frame from one static instance.
 * Register and Unregister change the set at once when they can. Otherwise they queue the change in
 * static lists until the next Update, so the set is never modified while it is being enumerated.
 * Objects registered before any updater is enabled are kept that way.
 */
using System.Collections.Generic;
using UnityEngine;

public class InteractableUpdater : MonoBehaviour
{
    private static InteractableUpdater _instance;

    private HashSet<InteractableData> _registered = new HashSet<InteractableData>();
    private bool _updating;

    private static List<InteractableData> _toRegister = new List<InteractableData>();
    private static List<InteractableData> _toUnregister = new List<InteractableData>();

    private void OnEnable()
    {
        _instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance)
        {
            _updating = true;
            foreach (InteractableData interactable in _registered)
            {
                interactable.SingleUpdate();
            }
            _updating = false;
            if (_toRegister.Count > 0)
            {
                // The queues are replayed after the loop with _updating false, so each call goes
                // straight into the set.
                foreach (var obj in _toRegister)
                {
                    Register(obj);
                }
                _toRegister.Clear();
            }
            if (_toUnregister.Count > 0)
            {
                foreach (var obj in _toUnregister)
                {
                    Unregister(obj);
                }
                _toUnregister.Clear();
            }
        }
    }

    public static void Register(InteractableData interactable)
    {
        // While iterating, or with no instance yet, the call is queued and any opposite queued
        // request for the same object is dropped.
        if (_instance == null || _instance._updating)
        {
            _toUnregister.Remove(interactable);
            _toRegister.Add(interactable);
        } else
        {
            _instance._registered.Add(interactable);
        }
    }

    public static void Unregister(InteractableData interactable)
    {
        if (_instance == null || _instance._updating)
        {
            _toRegister.Remove(interactable);
            _toUnregister.Add(interactable);
        } else
        {
            _instance._registered.Remove(interactable);
        }
    }
}
