/*
 * Drives Crop2 updates from one place. Crops add and remove themselves through the static Register
 * and Unregister methods. Each frame, once GameData exists, the updater fills Crop2's shared
 * ground patterns if needed and calls SingleUpdate on every registered crop.
 */
using System.Collections.Generic;
using UnityEngine;

public class CropUpdater : MonoBehaviour
{
    private static CropUpdater _instance;
    private static List<Crop2> _toRegister = new List<Crop2>();
    private HashSet<Crop2> _registered = new HashSet<Crop2>();

    void OnEnable()
    {
        // The most recently enabled updater becomes the target of the static calls.
        _instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance != null)
        {
            if (Crop2.GroundPatterns == null)
            {
                Crop2.GroundPatterns = GameData.Instance.ConfigData.GroundPatterns;
            }
            foreach (var current in _registered)
            {
                current.SingleUpdate();
            }
        }
    }

    /// <summary>
    /// Does nothing while no updater has been enabled. The set makes a repeated registration
    /// harmless.
    /// </summary>
    public static void Register(Crop2 interactable)
    {
        if (_instance != null)
        {
            _instance._registered.Add(interactable);
        }
    }

    public static void Unregister(Crop2 interactable)
    {
        if (_instance != null)
        {
            _instance._registered.Remove(interactable);
        }
    }
}
