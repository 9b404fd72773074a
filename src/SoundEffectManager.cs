/*
 * Plays FMOD events for two kinds of sound effect: free sounds looked up by type and started at a
 * fixed volume, and location sounds chosen from a per-type list of candidate infos. Start
 * registers the singleton, builds the lookup dictionaries and applies the player's effect volume,
 * then re-applies it to the Effects bus whenever the config changes. PlayLocationSound walks the
 * candidates in order and takes the first one whose location, task, entity, scene, caller-tag and
 * season rules all pass. It then enforces that info's volume and concurrency limit, positions the
 * event and starts it. Events with no position source follow the listener through Update until
 * they stop.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using SocialSimulator.Data;
using System.Linq;

/// <summary>
/// A Limit above zero caps concurrent instances of an info, zero refuses every play, and a negative
/// value (the default) leaves the info untracked and unlimited; PlayLocationSound is where this is
/// enforced.
/// </summary>
[Serializable]
public class SoundEffectInfo
{
    /// <summary>
    /// Name appears here only in warning messages.
    /// </summary>
    [HideInInspector]
    public string Name;

    /// <summary>
    /// FMOD event paths, one of which is picked at random per play.
    /// </summary>
    public string[] Clips;

    /// <summary>
    /// If more than this amount of that type of event is fired recently, don't start a new one
    /// </summary>
    public int Limit = -1;
}

[Serializable]
public class FreeSoundEffectInfo : SoundEffectInfo
{
    /// <summary>
    /// Key in FreeSoundEffectsInfosBy, so each Type may appear only once; ToDictionary throws on a
    /// duplicate.
    /// </summary>
    public FreeSoundEffect Type;
    /// <summary>
    /// Applied to each created instance through setVolume.
    /// </summary>
    public float Volume = 0.5f;
}

public class SoundEffectManager : MonoBehaviour
{
    public AudioMixer Mixer;

    public LocationSoundEffectInfos LocationSoundEffectInfos;

    public FreeSoundEffectInfos FreeSoundEffectInfos;

    /// <summary>
    /// When set, PlayLocationSound returns null at once.
    /// </summary>
    public bool Mute;

    /// <summary>
    /// Position source for area sounds that have neither an object nor a location.
    /// </summary>
    public Transform Listener;

    public Transform GhostAmbience;

    /// <summary>
    /// Set by Start; a second manager logs a warning and replaces the first.
    /// </summary>
    public static SoundEffectManager Instance;

    /// <summary>
    /// Last value passed to ChangeVolume. It is meaningful between 0 and 1, because Lerp clamps
    /// anything outside that range.
    /// </summary>
    public float GlobalVolume = 0.5f;

    /// <summary>
    /// This dictionary maps the location sound effect infos by type
    /// </summary>
    private Dictionary<LocationSoundEffect, List<LocationSoundEffectInfo>> LocationSoundEffectsInfosBy;

    /// <summary>
    /// This dictionary maps the free sound effect infos by free sound effect type
    /// </summary>
    private Dictionary<FreeSoundEffect, FreeSoundEffectInfo> FreeSoundEffectsInfosBy;

    /// <summary>
    /// Live instances per info, keyed by the info object itself and filled only for infos with a
    /// Limit above zero.
    /// </summary>
    private Dictionary<SoundEffectInfo, List<EventInstance>> EventsByInfo;

    private System.Random r = new System.Random();

    /// <summary>
    /// Area sounds that Update keeps moving to the Listener until they stop.
    /// </summary>
    private List<EventInstance> _events;

    // Use this for initialization
    private void Start()
    {
        _events = new List<EventInstance>();

        if (Instance != null)
        {
            Debug.LogWarning("SoundEffect Instance already exists!");
        }

        Instance = this;

        LocationSoundEffectsInfosBy = new Dictionary<LocationSoundEffect, List<LocationSoundEffectInfo>>();
        // Infos keep their order from LocationSoundEffectInfos.All within each type list, and that
        // order decides which candidate wins in PlayLocationSound.
        foreach (LocationSoundEffectInfo info in LocationSoundEffectInfos.All)
        {
            if (LocationSoundEffectsInfosBy.ContainsKey(info.Type))
            {
                LocationSoundEffectsInfosBy[info.Type].Add(info);
            }
            else
            {
                LocationSoundEffectsInfosBy[info.Type] = new List<LocationSoundEffectInfo> { info };
            }
        }

        FreeSoundEffectsInfosBy =
            FreeSoundEffectInfos.All.ToDictionary(info => info.Type, info => info);

        EventsByInfo = new Dictionary<SoundEffectInfo, List<EventInstance>>();
        // The current config volume is applied before subscribing, so the bus is set even if no
        // change event ever fires.
        ChangeVolume(FarmSceneManager.PlayerConfig.SoundEffectVolume);
        // Start subscribes to the config event and OnDestroy unsubscribes.
        FarmSceneManager.PlayerConfigChanged += FarmSceneManager_ConfigLoaded;
    }

    private void FarmSceneManager_ConfigLoaded(object sender, EventArgs e)
    {
        ChangeVolume(FarmSceneManager.PlayerConfig.SoundEffectVolume);
    }

    private void OnDestroy()
    {
        FarmSceneManager.PlayerConfigChanged -= FarmSceneManager_ConfigLoaded;
    }
    /// <summary>
    /// Zero mutes the Effects bus outright; other values map logarithmically as 10^Lerp(-1, 0, v).
    /// So 0.5 gives about 0.316, 1 gives 1, and values near 0 approach 0.1 rather than silence.
    /// </summary>
    internal void ChangeVolume(float prevSoundEffect)
    {
        GlobalVolume = prevSoundEffect;
        Bus fmodBus = RuntimeManager.GetBus("bus:/Effects");
        if (GlobalVolume == 0.0f)
        {
            fmodBus.setMute(true);
            return;
        }

        fmodBus.setMute(false);

        float val = Mathf.Pow(10.0f, Mathf.Lerp(-1.0f, 0.0f, GlobalVolume));
        fmodBus.setVolume(val);
    }

    /// <summary>
    /// Creates the instance but neither starts nor releases it, so the caller owns it. The
    /// dictionary indexer throws for an effect with no info.
    /// </summary>
    public EventInstance CreateFreeSoundInstance(FreeSoundEffect effect)
    {
        FreeSoundEffectInfo info = FreeSoundEffectsInfosBy[effect];
        int index = r.Next(info.Clips.Length);
        EventInstance instance = RuntimeManager.CreateInstance(info.Clips.Length == 1 ? info.Clips[0] : info.Clips[index]);
        instance.setVolume(info.Volume);

        return instance;
    }

    /// <summary>
    /// Attempts to play a free sound effect (a non-location based sound effect)
    /// </summary>
    /// <param name="effect"></param>
    /// <returns></returns>
    public void PlayFreeSound(FreeSoundEffect effect)
    {
        if (FreeSoundEffectsInfosBy.ContainsKey(effect))
        {
            EventInstance instance = CreateFreeSoundInstance(effect);
            instance.start();
            // Releasing right after start lets FMOD destroy the instance once it finishes, so no
            // handle is kept here.
            instance.release();
        }
        else
        {
            Debug.LogWarning(string.Format("Free sound effect {0} does not have an infos.", effect));
        }
    }

    /// <summary>
    /// Attempts to play a location based sound effect.
    /// At least one parameter must be specified to ascertain the location.
    /// If all parameters are specified, they override in the following order:
    /// location
    /// soundLocationObject
    /// entity
    /// If none are specified then it uses listener, but you should never get here because none = nulls are not allowed at the base
    /// </summary>
    /// <param name="effect">The effect to play</param>
    /// <param name="soundLocationObject">The object to relate the sound from</param>
    /// <param name="location"></param>
    /// <param name="isPlayer">Whether this is a player or not</param>
    /// <param name="entityState">The entity the sound effect is being played with</param>
    /// <param name="tags"></param>
    /// <param name="lastTask"></param>
    /// <param name="entityStateStrict">entityState for people that artists may check - we dont want sound pitch moved</param>
    /// <param name="suppressRelease">do not release the sound even if the sound is not looping (caller will release)</param>
    public Tuple<LocationSoundEffectInfo, EventInstance> PlayLocationSound(LocationSoundEffect effect, GameObject soundLocationObject, UnityLocation location = null, bool isPlayer = false, EntityState entityState = null, List<string> tags = null, CurrentTask lastTask = null, EntityState entityStateStrict = null, bool suppressRelease = false)
    {
        if (Mute)
        {
            return null;
        }
        if (!LocationSoundEffectsInfosBy.ContainsKey(effect))
        {
            Debug.LogWarning(string.Format("No location sound effect for: {0}", effect));
            return null;
        }
        List<LocationSoundEffectInfo> infos = LocationSoundEffectsInfosBy[effect];
        string[] locationtags;
        // Location tags apply only when a location with a tagged First exists and it is not
        // traveling. Otherwise an empty set is used, so any plain LocationTags fail and negated
        // ones pass.
        if (location != null && location.First != null && location.First.Tags != null && !location.Traveling)
        {
            locationtags = location.First.Tags;
        }
        else
        {
            locationtags = new string[] { };
        }

        LocationSoundEffectInfo info = null;
        // fail starts true and stays true while the candidate matches; the first candidate still
        // true after every stage is chosen.
        for (int i = 0; i < infos.Count; i++)
        {
            bool fail = true;
            if (infos[i].LocationTags != null)
            {
                // In the generic pass, a plain tag must be among the location tags and a tag
                // starting with '!' must be absent. The first violation sets fail to false.
                foreach (string tag in infos[i].LocationTags)
                {
                    if (tag.Length > 0 && tag[0] == '!') // negated tag
                    {
                        string trimmed = tag.Substring(1);
                        bool isInBase = false;
                        for (int t = 0; t < locationtags.Length; t++)
                        {
                            if (locationtags[t].Equals(trimmed))
                            {
                                isInBase = true;
                                break;
                            }
                        }
                        if (!isInBase)
                        {
                            continue;
                        }
                        fail = false;
                        break;
                    }
                    else // regular tag
                    {
                        bool isInBase = false;
                        for (int t = 0; t < locationtags.Length; t++)
                        {
                            if (locationtags[t].Equals(tag))
                            {
                                isInBase = true;
                                break;
                            }
                        }
                        if (!isInBase)
                        {
                            fail = false;
                            break;
                        }
                    }
                }
            }

            // Special first tags replace the generic result. PlaceTag matches only when the last
            // task is task 3000 and its target slot 1 is a Placeable item. That item's entity,
            // found by parsing its EntityId value, must carry any of the listed tags.
            if (infos[i].LocationTags != null && infos[i].LocationTags.Length > 1 && infos[i].LocationTags[0] == "PlaceTag")
            {
                fail = false;
                if (lastTask != null && lastTask.BaseTask.Id == 3000) // place task
                {
                    for (int l = 1; l < infos[i].LocationTags.Length; l++)
                    {
                        if (lastTask.Targets.ContainsKey(1) && lastTask.Targets[1].BaseItem.Tags.Contains("Placeable") && BaseEntity.BaseEntityById[long.Parse(lastTask.Targets[1].BaseItem.Values["EntityId"])].Tags.Contains(infos[i].LocationTags[l]))
                        {
                            fail = true; 
                            break;
                        }
                    }
                }
            }
            // TaskTag matches when the last task's base task has any of the listed tags.
            if (infos[i].LocationTags != null && infos[i].LocationTags.Length > 1 && infos[i].LocationTags[0] == "TaskTag")
            {
                fail = false;
                if (lastTask != null && lastTask.BaseTask != null && lastTask.BaseTask.Tags != null)
                {
                    for (int l = 1; l < infos[i].LocationTags.Length; l++)
                    {
                        if (lastTask.BaseTask.Tags.Contains(infos[i].LocationTags[l]))
                        {
                            fail = true;
                            break;
                        }
                    }
                }
            }
            // TaskId matches when the last task's base task id equals any listed id, with each id
            // parsed as a long.
            if (infos[i].LocationTags != null && infos[i].LocationTags.Length > 1 && infos[i].LocationTags[0] == "TaskId")
            {
                fail = false;
                if (lastTask != null)
                {
                    for (int l = 1; l < infos[i].LocationTags.Length; l++)
                    {
                        if (lastTask.BaseTask.Id == long.Parse(infos[i].LocationTags[l]))
                        {
                            fail = true;
                            break;
                        }
                    }
                }
            }

            // Entity:X matches only when an entityState is given and its base tags contain X.
            if (infos[i].LocationTags != null && infos[i].LocationTags.Length == 1 && infos[i].LocationTags[0].StartsWith("Entity:"))
            {
                if (entityState == null)
                {
                    fail = false;
                }
                else
                {
                    string tag = infos[i].LocationTags[0].Substring("Entity:".Length);
                    if (entityState.Base.Tags.Contains(tag))
                    {
                        fail = true;
                    }
                    else
                    {
                        fail = false;
                    }
                }
            }

            // With the single tag Entity, a missing entityState fails and an empty Entities array
            // matches any entity. An id of 0, or the entity's own id, also matches; with no
            // matching id, fail keeps its value from the generic pass.
            if (infos[i].LocationTags != null && infos[i].LocationTags.Length == 1 && infos[i].LocationTags[0] == "Entity" && infos[i].Entities != null)
            {
                if (entityState == null)
                {
                    fail = false;
                }
                else
                {
                    if (infos[i].Entities.Length == 0)
                    {
                        fail = true;
                    }
                    else
                    {
                        foreach (long id in infos[i].Entities)
                        {
                            if (id == 0 || id == entityState.Base.Id)
                            {
                                fail = true;
                                break;
                            }
                        }
                    }
                }
            }
            // Same rule as Entity, but read from entityStateStrict.
            if (infos[i].LocationTags != null && infos[i].LocationTags.Length == 1 && infos[i].LocationTags[0] == "EntityStrict" && infos[i].Entities != null)
            
            {
                if (entityStateStrict == null)
                {
                    fail = false;
                }
                else
                {
                    if (infos[i].Entities.Length == 0)
                    {
                        fail = true;
                    }
                    else
                    {
                        foreach (long id in infos[i].Entities)
                        {
                            if (id == 0 || id == entityStateStrict.Base.Id)
                            {
                                fail = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Scene tags are checked only for a candidate that still matches. Each plain tag must
            // be in the current scene's tags and each '!' tag must be absent, stopping at the
            // first failure. With no scene tags available, plain tags fail and negated tags pass.
            if (fail && infos[i].SceneTags != null)
            {
                string scene = GameData.Instance._atlas.CurrentScene;
                string[] sceneTags = null;
                if (GameData.Instance && GameData.Instance.SceneInfos != null)
                {
                    sceneTags = GameData.Instance.GetSceneInfos(scene) == null ? new string[] { } : GameData.Instance.GetSceneInfos(scene).Tags;
                }
                for (int j = 0; j < infos[i].SceneTags.Length; j++)
                {
                    string tag = infos[i].SceneTags[j];
                    bool isNegation = false;
                    if (tag.StartsWith("!"))
                    {
                        tag = tag.Substring(1);
                        isNegation = true;
                    }
                    fail = isNegation ? sceneTags == null || !sceneTags.Contains(tag) : sceneTags != null && sceneTags.Contains(tag);
                    if (!fail)
                    {
                        break;
                    }
                }
            }

            // Caller-supplied tags follow the same rule; a null tags list fails any plain tag and
            // passes any negated one.
            if (fail && infos[i].Tags != null)
            {
                for (int j = 0; j < infos[i].Tags.Length; j++)
                {
                    string tag = infos[i].Tags[j];
                    bool isNegation = false;
                    if (tag.StartsWith("!"))
                    {
                        tag = tag.Substring(1);
                        isNegation = true;
                    }
                    fail = isNegation ? tags == null || !tags.Contains(tag) : tags != null && tags.Contains(tag);
                    if (!fail)
                    {
                        break;
                    }
                }
            }

            if (fail)
            {
                // The current flagged season must lie within the candidate's Season mask.
                FLAGGED_SEASON currentSeason = GameData.Instance.CurrentSimulation.CurrentTime.GetFlaggedSeason();
                if ((currentSeason & infos[i].Season) != currentSeason)
                {
                    fail = false;
                }
            }

            if (fail)
            {
                info = infos[i];
                break;
            }
        }
        if (info != null && info.Clips.Length != 0)
        {
            // Uses the info's player or NPC volume; anything under 0.01 is treated as silent, and
            // no instance is created.
            float volume = isPlayer ? info.PlayerVolume : info.NPCVolume;
            if (volume < .01f)
            {
                return null;
            }
            List<EventInstance> events = null;
            if (info.Limit > 0)
            {
                if (EventsByInfo.ContainsKey(info))
                {
                    events = EventsByInfo[info];
                    // Dead entries are pruned only once the limit is reached, so a list under the
                    // limit keeps stopped instances until it fills. For example, with Limit 2 and
                    // one of two instances stopped, pruning leaves one and the new play goes
                    // ahead.
                    if (events.Count >= info.Limit)
                    {
                        // Stopped or unreadable instances are pruned in place, and the new sound
                        // is refused if the count is still at the limit after pruning.
                        for (int i = 0; i < events.Count; i++)
                        {
                            PLAYBACK_STATE state;
                            if (events[i].getPlaybackState(out state) == FMOD.RESULT.OK)
                            {
                                switch (state)
                                {
                                    case PLAYBACK_STATE.PLAYING:
                                        break;
                                    case PLAYBACK_STATE.SUSTAINING:
                                        break;
                                    case PLAYBACK_STATE.STARTING:
                                        break;
                                    default:
                                        // Any state other than playing, sustaining or starting
                                        // frees a slot; RemoveAt followed by i-- keeps the index
                                        // on the next element.
                                        events.RemoveAt(i);
                                        i--;
                                        break;
                                }
                            }
                            else
                            {
                                events.RemoveAt(i);
                                i--;
                            }
                        }
                        if (events.Count >= info.Limit)
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    events = new List<EventInstance>();
                    EventsByInfo[info] = events;
                }
            }
            else if (info.Limit == 0)
            {
                // A Limit of 0 blocks the sound entirely, while negative limits skip tracking.
                return null;
            }

            // A random index is drawn even for a single clip; the single-clip case below uses
            // index 0 directly.
            int index = r.Next(info.Clips.Length);

            if (info.Clips.Length != 0)
            {
                string clip = info.Clips.Length == 1 ? info.Clips[0] : info.Clips[index];
                // A blank event path logs a warning and returns null instead of creating an
                // instance.
                if (string.IsNullOrWhiteSpace(clip))
                {
                    Debug.LogWarning("Picked " + info.Name + " clip name was empty");
                    return null;
                }
                EventInstance instance = RuntimeManager.CreateInstance(clip);
                // Positioning order is the given object first, then the location's last known
                // position, then the listener.
                if (soundLocationObject)
                {
                    instance.set3DAttributes(RuntimeUtils.To3DAttributes(soundLocationObject));
                }
                else if (location != null)
                {
                    instance.set3DAttributes(RuntimeUtils.To3DAttributes(location.LastKnownLocation.ToVector3()));
                }
                else
                {
                    instance.set3DAttributes(RuntimeUtils.To3DAttributes(Listener));
                    _events.Add(instance); // area sound, not tracked by mono behaviour, track it
                }
                instance.setVolume(volume);
                instance.start();

                // With suppressRelease set, the caller must release the returned instance itself.
                if (!suppressRelease)
                {
                    instance.release();
                }

                // The instance is tracked for the limit only when Limit is above zero.
                if (events != null)
                {
                    events.Add(instance);
                }

                // Returns the chosen info with the started instance; every refusal path returns
                // null.
                return new Tuple<LocationSoundEffectInfo, EventInstance>(info, instance);
            }
            else
            {
                Debug.LogWarning("Could not find clips for " + info.Name);
            }
        }
        else if (info == null)
        {
            // Reached when no candidate passed every stage.
            Debug.LogWarning(string.Format("No matching info for {0} at location {1} with tags {2} ", effect, location, string.Join(",", locationtags)));
        }
        else
        {
            Debug.LogWarning("No sound clips for effect type");
        }

        return null;
    }

    // Update is called once per frame
    private void Update()
    {
        // Each frame drops stopped or unreadable area sounds and moves the rest to the Listener,
        // so they stay centered on it.
        for (int i = 0; i < _events.Count; i++)
        {
            PLAYBACK_STATE state;
            if (_events[i].getPlaybackState(out state) != FMOD.RESULT.OK || state == PLAYBACK_STATE.STOPPED)
            {
                _events.RemoveAt(i);
                i--;
            }
            else
            {
                _events[i].set3DAttributes(RuntimeUtils.To3DAttributes(Listener));
            }
        }
    }
    internal void PauseAll()
    {
    }
}
