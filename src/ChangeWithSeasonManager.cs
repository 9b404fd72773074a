/*
 * Pushes the current month and snow setting to every registered ChangeWithSeason. Update checks
 * both each frame and calls ChangeSeason on all registered components only when either has
 * changed. Components that register before a manager is enabled wait in the static ToAdd list, and
 * OnEnable registers them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeWithSeasonManager : MonoBehaviour
{
    public static ChangeWithSeasonManager Instance;
    public List<ChangeWithSeason> Current;
    /// <summary>
    /// Month last pushed; -1 until it is known.
    /// </summary>
    private int _lastSeason = -1;
    private SnowEffectsOptions _lastSnow;
    public static List<ChangeWithSeason> ToAdd = new List<ChangeWithSeason>();

    private void OnEnable()
    {
        Current = new List<ChangeWithSeason>();
        Instance = this;
        if (GameData.Instance)
        {
            _lastSeason = GameData.Instance.CurrentSimulation.CurrentTime.GetMonth();
        }

        foreach (var add in ToAdd)
        {
            Register(add);
        }
        ToAdd.Clear();

    }

    private void OnDisable()
    {
        // Disabling forgets every waiting and registered component.
        ToAdd.Clear();
        Current.Clear();
        Instance = null;
    }

    public static void Register(ChangeWithSeason newScript)
    {
        if (Instance)
        {
            Instance.Current.Add(newScript);
            if (GameData.Instance)
            {
                // With no month known yet or snow off, Update decides what to push. Otherwise the
                // cached month and snow setting go to the new script only, without touching the
                // others.
                if ((Instance._lastSeason == -1) || (Instance._lastSnow == SnowEffectsOptions.OFF))
                {
                    Instance.Update();
                }
                else
                {
                    newScript.ChangeSeason(Instance._lastSeason,Instance._lastSnow);
                }
                
            }
        }
        else
        {
            ToAdd.Add(newScript);
        }
        
    }

    public static void Unregister(ChangeWithSeason newScript)
    {
        if (Instance)
        {
            Instance.Current.Remove(newScript);
        }
        
    }   

    private void Update()
    {
        if (GameData.Instance)
        {
            int newMonth = GameData.Instance.CurrentSimulation.CurrentTime.GetMonth();
            SnowEffectsOptions snowEffects = FarmSceneManager.PlayerConfig.SnowEffects;
            if (_lastSeason != newMonth || _lastSnow != snowEffects)
            {
                foreach (ChangeWithSeason c in Current)
                {
                    c.ChangeSeason(newMonth,snowEffects);
                }
                _lastSeason = newMonth;
                _lastSnow = snowEffects;
            }
        }
    }
}
