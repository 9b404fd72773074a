/*
 * Handles scene changes, fast travel, sleeping and the shop and hover panels. Scene entities are
 * spawned at random points inside a box collider or on cells of a plot grid. LoadScene sets
 * UnloadingScene to block re-entry, clears per-scene state and starts FadeThenUnload. That
 * coroutine fades out, saves travel distances and dropped items, and hands off to Game.LoadScene.
 * SetDestination clears UnloadingScene once the player has been sent to its point. FadeOut and
 * FadeIn advance with unscaled time, so they still run while Sleep or the shop has set
 * Time.timeScale to 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ShopHours;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Instantiates an interactable for a simulation entity and binds the two together. An entity
    /// whose base id is 6000 gets InteractablePrefabWithCrop; every other entity gets the plain
    /// prefab.
    /// </summary>
    private void SpawnEntityAtLocation(SocialSimulator.Data.Entity entity, Vector3 position, Transform parent, Quaternion rotation)
    {
        GameObject obj = null;
        GameObject toSpawn = (entity.EntityState.Base.Id == 6000L ? this.InteractablePrefabWithCrop : this.InteractablePrefab);
        if (parent != null)
        {
            obj = UnityEngine.Object.Instantiate(toSpawn, position, rotation, parent);
        }
        else
        {
            obj = UnityEngine.Object.Instantiate(toSpawn, position, rotation);
        }
        Interactable i = obj.GetComponent<Interactable>();
        // If the Interactable has no Data reference assigned, the InteractableData component on
        // the same object is used instead.
        if (i.Data == null)
        {
            i.Data = i.GetComponent<InteractableData>();
        }
        // The entity is registered in EntityToInteractable before Start runs. LoadScene clears
        // this map, so the entries last only for the current scene.
        this.EntityToInteractable[entity] = i.Data;
        i.Data.Entity = entity;
        // Start is called only after Entity has been assigned, so its setup can read the bound
        // entity.
        i.Data.Start();
    }

    /// <summary>
    /// Picks a spawn point for an entity from the scene object named by its SpawnArea, then spawns
    /// it as a child of that object. The entity must already exist in the current simulation, and a
    /// missing spawn object is an error.
    /// </summary>
    private void PositionEntity(SocialSimulator.Data.Entity entity)
    {
        if (!CurrentSimulation.EntitiesById.ContainsKey(entity.UId))
            throw new Exception("Entity that requires random position does not exist");
        GameObject spawnArea = GameObject.Find(entity.SpawnArea);
        if (spawnArea == null) throw new Exception("Spawn Zone " + entity.SpawnArea + " does not exist in the scene it should");
        Quaternion rot = Quaternion.identity;
        BoxCollider zone = spawnArea.GetComponent<BoxCollider>();
        Vector3 position;
        if (zone != null)
        {
            // Each axis is drawn from [-size, size) and then halved, giving a point in [-size/2,
            // size/2) around the spawn object's local origin. TransformPoint then turns it into
            // world space, so the spawn object's rotation and scale apply. Y is always 0 locally.
            position = new Vector3((float) (r.NextDouble() * zone.size.x * 2 - zone.size.x), 0,
                (float) (r.NextDouble() * zone.size.z * 2 - zone.size.z));
            position = spawnArea.transform.TransformPoint(position * 0.5f);
        }
        else
        {
            // Without a box collider, the spawn object must carry a PlotSpawner, and the entity is
            // placed on a grid cell of its SpawnerPlot.
            PlotSpawner spawner = spawnArea.GetComponent<PlotSpawner>();
            if (spawner == null)
            {
                throw new Exception("No box collider or plot spawner found on entity spawner");
            }

            SocialSimulator.Data.Plot plot = entity.SpawnerPlot;
            long first = plot.GetFirstId();
            // Cells are numbered row by row from the plot's first id. For example, with first id
            // 100, DimensionX 4 and UId 109, the offset is 9, so x = 9 % 4 = 1 and z = 9 / 4 = 2.
            long x = (entity.UId - first) % plot.Base.DimensionX;
            long z = (entity.UId - first) / plot.Base.DimensionX;
            // An id past the last row is not a plain cell. It is mapped through the floor layout
            // first and then through the wall layout, which returns x and z swapped. If neither
            // mapping gives a row inside the plot, an exception is thrown.
            if (z >= plot.Base.DimensionZ)
            {
                SocialSimulator.Data.Dim2 floor = plot.GetDimensionFromIdFloor(entity.UId);
                x = floor.x;
                z = floor.z;
                if (z >= plot.Base.DimensionZ || z < 0)
                {
                    SocialSimulator.Data.Dim2 wall = plot.GetDimensionFromIdWall(entity.UId);
                    x = wall.z;
                    z = wall.x;
                    if (z >= plot.Base.DimensionZ || z < 0)
                    throw new Exception("Entity should not exist in plot: " + plot.Base.Name);
                }
            }

            // The +0.5 puts the entity at the centre of its cell. For example, x = 1 gives an
            // offset of 1.5 × PlotOffset from the spawner.
            position = spawner.transform.position + new Vector3((x + 0.5f) * PlotOffset, 0, (z + 0.5f) * PlotOffset);
        }

        SpawnEntityAtLocation(entity, position, spawnArea.transform, rot);
    }

    /// <summary>
    /// Coroutine that waits one frame, sends the player to a position, and clears UnloadingScene
    /// two frames later. That last step is what lets LoadScene accept the next scene change.
    /// </summary>
    private IEnumerator SetDestination(Vector3 position)
    {
        yield return 0;
        PlayerScript player = FindObjectOfType<PlayerScript>();
        UnityEngine.AI.NavMeshAgent playerAgent = player.GetComponent<UnityEngine.AI.NavMeshAgent>();
        float oldAcceleration = playerAgent.acceleration;
        // For one frame the agent's acceleration is 100 times its normal value, so the move toward
        // the target starts at once. The original value is restored afterwards.
        playerAgent.acceleration = oldAcceleration * 100;
        player.GotoPoint(position);
        yield return 0;
        playerAgent.acceleration = oldAcceleration;
        UnloadingScene = false;
    }

    /// <summary>
    /// IsSceneOpen returns an open flag and the scene's hours record. An open scene is loaded
    /// directly. A closed scene shows the shop-hours overlay, using the demo name and demo hours
    /// text when demo mode is on and the record sets DemoAlwaysKicks.
    /// </summary>
    public void LoadSceneIfOpenOrShowSign(string newScene, string newSceneLocation = null)
    {
        var sceneOpen = IsSceneOpen(newScene);
        if (sceneOpen.Item1)
        {
            LoadScene(newScene, newSceneLocation);
        }
        else
        {
            if (FarmSceneManager.Singleton.DemoMode && sceneOpen.Item2.DemoAlwaysKicks)
            {
                // An empty DemoName falls back to the regular ShopName.
                OpenShopHoursOverlay(string.IsNullOrEmpty(sceneOpen.Item2.DemoName) ? StringTables.GetLocalizedString(StringTables.AllStringTables.MapStrings, sceneOpen.Item2.ShopName) : StringTables.GetLocalizedString(StringTables.AllStringTables.MapStrings, sceneOpen.Item2.DemoName), GetDemoShopHoursString(sceneOpen.Item2));
            }
            else
            {
                OpenShopHoursOverlay(StringTables.GetLocalizedString(StringTables.AllStringTables.MapStrings, sceneOpen.Item2.ShopName), GetShopHoursString(sceneOpen.Item2));

            }
        }
    }

    /// <summary>
    /// Fills a map's hours template with times from the first ShopHours entry whose MapNum matches.
    /// If no entry matches, the template is returned unformatted.
    /// </summary>
    public string GetMapHoursString(string mapHours, int mapIndex )
    {
        ShopHoursInfo info = null;
        foreach (var shopHoursInfo in ConfigData.ShopHours.All)
        {
            if (shopHoursInfo.MapNum == mapIndex)
            {
                info = shopHoursInfo;
                break;
            }
        }

        if (info == null)
        {
            return mapHours;
        }

        long fragmentStart = 0;
        long fragmentEnd = 0;
        long demoFragmentStart = 0;
        long demoFragmentEnd = 0;
        // Placeholders {0} and {1} take the first fragment's start and end, and {2} and {3} take
        // the second fragment's. A missing fragment is formatted from 0.
        if (info.Fragments.Length > 0)
        {
            fragmentStart = info.Fragments[0].Start;
            fragmentEnd = info.Fragments[0].End;
        }
        if (info.Fragments.Length > 1)
        {
            demoFragmentStart = info.Fragments[1].Start;
            demoFragmentEnd = info.Fragments[1].End;
        }

        return string.Format(mapHours, TimeDisplay.Format(fragmentStart), TimeDisplay.Format(fragmentEnd), TimeDisplay.Format(demoFragmentStart), TimeDisplay.Format(demoFragmentEnd));
    }

    /// <summary>
    /// Same fragment handling as GetMapHoursString, but the template is the localized string named
    /// by info.ShopHours.
    /// </summary>
    public string GetShopHoursString(ShopHoursInfo info)
    {
        long shopStart = 0;
        long shopEnd = 0;
        long demoStart = 0;
        long demoEnd = 0;
        if (info.Fragments.Length > 0)
        {
            shopStart = info.Fragments[0].Start;
            shopEnd = info.Fragments[0].End;
        }
        if (info.Fragments.Length > 1)
        {
            demoStart = info.Fragments[1].Start;
            demoEnd = info.Fragments[1].End;
        }

        return string.Format(StringTables.GetLocalizedString(StringTables.AllStringTables.ShopHourStrings, info.ShopHours), TimeDisplay.Format(shopStart), TimeDisplay.Format(shopEnd), TimeDisplay.Format(demoStart), TimeDisplay.Format(demoEnd));
    }
    /// <summary>
    /// Uses the localized DemoShopHours template when it is set and falls back to ShopHours
    /// otherwise. The four time arguments are the same as in GetShopHoursString.
    /// </summary>
    public string GetDemoShopHoursString(ShopHoursInfo info)
    {
        long shopStart = 0;
        long shopEnd = 0;
        long demoStart = 0;
        long demoEnd = 0;
        if (info.Fragments.Length > 0)
        {
            shopStart = info.Fragments[0].Start;
            shopEnd = info.Fragments[0].End;
        }
        if (info.Fragments.Length > 1)
        {
            demoStart = info.Fragments[1].Start;
            demoEnd = info.Fragments[1].End;
        }

        return string.Format(string.IsNullOrEmpty(info.DemoShopHours) ? StringTables.GetLocalizedString(StringTables.AllStringTables.ShopHourStrings, info.ShopHours) : StringTables.GetLocalizedString(StringTables.AllStringTables.ShopHourStrings, info.DemoShopHours), TimeDisplay.Format(shopStart), TimeDisplay.Format(shopEnd), TimeDisplay.Format(demoStart), TimeDisplay.Format(demoEnd));
    }

    /// <summary>
    /// The scene loads only if some item in the player's inventory carries the "Light" tag.
    /// Otherwise the cave alert is shown, and closing it clears MenuOpen.
    /// </summary>
    public void LoadSceneIfLanternOrShowSign(string newScene, string newSceneLocation = null)
    {
        bool found = false;
        foreach (var item in PlayerCharacter.Inventory)
        {
            if (item.Key.BaseItem.Tags.Contains("Light"))
            {
                found = true;
            }
        }
        if (found)
        {
            LoadScene(newScene, newSceneLocation);
        }
        else 
        {
            OpenAlertDialog(GetLocalizedUIString("Cave Alert"), (yes, cancel) => { MenuOpen = false; });
        }
    }

    /// <summary>
    /// A closed basement scene shows its own alert instead of the generic shop-hours sign. An open
    /// one goes through LoadSceneIfOpenOrShowSign with the arrival point set, which checks the
    /// scene again before loading.
    /// </summary>
    internal void ShowWitchSign()
    {
        var sceneOpen = IsSceneOpen("Section_08_Staircase");
        if (!sceneOpen.Item1)
        {
            OpenAlertDialog(GetLocalizedUIString("Witch's House Basement Alert"), (yes, cancel) => { MenuOpen = false; });
            return;
        }
        LoadSceneIfOpenOrShowSign("Section_08_Staircase", "Section_05_Special_WitchCottage_Interior_Transition");
    }

    internal void ShowStumpHouseSign()
    {
        var sceneOpen = IsSceneOpen("Section_04_Cave_Interior_StumpHouse_Exterior");
        if (!sceneOpen.Item1)
        {
            OpenAlertDialog("This path forward is blocked.", (yes, cancel) => { MenuOpen = false; });
            return;
        }
        LoadSceneIfOpenOrShowSign("Section_04_Cave_Interior_StumpHouse_Exterior", "Section_04_Cave_Interior_Center_Transition");
    }

    internal void ShowPotionRoomSign()
    {
        var sceneOpen = IsSceneOpen("Section_08_PotionRoom");
        if (!sceneOpen.Item1)
        {
            OpenAlertDialog(GetLocalizedUIString("Potion Room Alert"), (yes, cancel) => { MenuOpen = false; });
            return;
        }
        LoadSceneIfOpenOrShowSign("Section_08_PotionRoom", "Section_08_Staircase_Transition");
    }

    /// <summary>
    /// Linear, case-sensitive string comparison over the array. An empty array gives false.
    /// </summary>
    bool Contains(string[] array, string tag)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == tag)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Decides the door sound for a scene change from the scene tags. "NoDoor" on either side means
    /// no sound. Entering an "Inside" scene gives DOOR_OPEN, leaving one for a scene not tagged
    /// "Inside" gives DOOR_CLOSE, and anything else gives NONE. For open and close, the list holds
    /// the non-blank DoorTag of each scene, or is null if both are blank.
    /// </summary>
    public Tuple<LocationSoundEffect, List<string>>  PlayDoorSoundBetweenScenes(string previous, string next)
    {
        if (Contains(GetSceneInfos(previous).Tags, "NoDoor") || Contains(GetSceneInfos(next).Tags, "NoDoor"))
        {
            return new Tuple<LocationSoundEffect, List<string>>(LocationSoundEffect.NONE, null);
        }
        List<string> doorTags = null;
        if (!string.IsNullOrWhiteSpace(GetSceneInfos(previous).DoorTag) || !string.IsNullOrWhiteSpace(GetSceneInfos(next).DoorTag))
        {
            doorTags = new List<string>();
            if (!string.IsNullOrWhiteSpace(GetSceneInfos(previous).DoorTag))
            {
                doorTags.Add(GetSceneInfos(previous).DoorTag);
            }
            if (!string.IsNullOrWhiteSpace(GetSceneInfos(next).DoorTag))
            {
                doorTags.Add(GetSceneInfos(next).DoorTag);
            }
        }
        var previousInside = Contains(GetSceneInfos(previous).Tags, "Inside");
        if (Contains(GetSceneInfos(next).Tags, "Inside"))
        {
            return new Tuple<LocationSoundEffect, List<string>>(LocationSoundEffect.DOOR_OPEN, doorTags);
        }
        if (previousInside)
        {
            return new Tuple<LocationSoundEffect, List<string>>(LocationSoundEffect.DOOR_CLOSE, doorTags);
        }
        return new Tuple<LocationSoundEffect, List<string>>(LocationSoundEffect.NONE, null);
    }

    /// <summary>
    /// Starts a transition to newScene. Calls made while a transition is still unloading are
    /// ignored until SetDestination clears UnloadingScene. The optional cutscene name is stored so
    /// it can play once the new scene has loaded.
    /// </summary>
    public void LoadScene(string newScene, string newSceneLocation = null, OnCollideChangeScene callingBox = null, Action whileFaded = null, string cutsceneToPlay = "")
    {
        if (UnloadingScene)
        {
            return;
        }
        _playCutsceneOnLoad = cutsceneToPlay;

        foreach (var balloon in _speechBubbles)
        {
            Destroy(balloon.Value.gameObject);
        }
        _speechBubbles.Clear();
        PlayerScript player = FindObjectOfType<PlayerScript>();
        UnityEngine.AI.NavMeshAgent playerAgent = player.GetComponent<UnityEngine.AI.NavMeshAgent>();
        var doorInfo = PlayDoorSoundBetweenScenes(_currentScene, newScene);
        // The door-open sound plays now, before the fade, but never in the PLACEMENT,
        // POST_PLACEMENT or TOTAL cutscene modes. "PlayerDoor" is appended only when the scenes
        // supplied door tags, because a null list is passed through as is.
        if (doorInfo.Item1 == LocationSoundEffect.DOOR_OPEN && CutsceneMode != global::CutsceneMode.PLACEMENT && CutsceneMode != global::CutsceneMode.POST_PLACEMENT && CutsceneMode != global::CutsceneMode.TOTAL)
        {
            if (doorInfo.Item2 != null)
            {
                doorInfo.Item2.Add("PlayerDoor");
            }
            SoundEffectManager.Instance.PlayLocationSound(doorInfo.Item1, player.gameObject, null, true, null,doorInfo.Item2);

        }
        // The player's agent is re-registered here because FastTravel reads it from _navAgents.
        // FadeThenUnload later replaces the whole dictionary.
        _navAgents[PlayerCharacter] = playerAgent;
        UnloadingScene = true;
        _newScene = newScene;
        // When the trigger box gives a walk-to point, the player is forced toward it with a very
        // high acceleration while the screen fades.
        if (callingBox != null && callingBox.WalkTo != null)
        {
            player.GotoPoint(callingBox.WalkTo.position);
            playerAgent.acceleration = 10000;
            player.ForcedMove = true;
        }
        _newSceneLocation = newSceneLocation;
        EntityToInteractable.Clear();
        StartCoroutine(FadeThenUnload(newScene, doorInfo, whileFaded));
    }

    /// <summary>
    /// Coroutine that freezes game time, fades out and advances the simulation with Run. It then
    /// waits for any pending schedule calculation and for waitTime real seconds, and fades back in
    /// unless suppressFade is set. Finally it restores timeScale to SpeedMultiplier.
    /// </summary>
    private IEnumerator Sleep(long taskTime, float waitTime, System.Action whileFaded = null, System.Action afterFaded = null, bool suppressFade = false, bool scheduleSkipped = false)
    {
        Time.timeScale = 0;
        Sleeping = true;
        yield return FadeOut();
        Run(taskTime, true, false, scheduleSkipped);
        if (whileFaded != null)
        {
            whileFaded();
        }
        while (NeedScheduleCalculate)
        {
            yield return null;
        }
        // The wait is realtime because timeScale is 0 here, which would stall a scaled wait.
        // Values of 0.1 s or less are skipped.
        if (waitTime > 0.1f)
        {
            yield return new WaitForSecondsRealtime(waitTime);
        }
        if (!suppressFade)
        {
            yield return  FadeIn();
        }
        if (afterFaded != null)
        {
            afterFaded();
        }
        Sleeping = false;
        Time.timeScale = SpeedMultiplier;
    }


    /// <summary>
    /// Estimates the walking time to a named destination and, after asking the player, loads that
    /// scene while the simulation is advanced by that time. Nothing happens if the estimate rounds
    /// to 0 or less.
    /// </summary>
    public void FastTravel(string section, string location)
    {
        UnityDestination destination = _atlas.DestinationsBySceneAndName[section][location];
        Dictionary<UnityDestination, float> globals = new Dictionary<UnityDestination, float>();
        // Lowering the agent's position by its baseOffset gives the foot position on the navmesh,
        // which is where the path queries start.
        Vector3 position = _navAgents[PlayerCharacter].transform.position + Vector3.down * _navAgents[PlayerCharacter].baseOffset;
        Queue<UnityDestination> destinations = new Queue<UnityDestination>();
        Dictionary<UnityDestination, UnityDestination> parents = new Dictionary<UnityDestination, UnityDestination>();
        // Every destination in the current scene that the navmesh can reach becomes a seed for the
        // atlas search. Its starting cost is the walked path length and its parent is null.
        // Unreachable destinations are left out.
        foreach (UnityDestination globalLocation in _atlas.DestinationsBySceneAndName[_currentScene].Values)
        {
            UnityEngine.AI.NavMeshPath path = new UnityEngine.AI.NavMeshPath();
            // Get the path
            if (UnityEngine.AI.NavMesh.CalculatePath(position, globalLocation.Position, -1, path))
            {
                float distance = 0;
                Vector3 lastPosition = position;
                foreach (Vector3 wayPoint in path.corners)
                {
                    distance += Vector3.Distance(lastPosition, wayPoint);
                    lastPosition = wayPoint;
                }
                distance += Vector3.Distance(lastPosition, globalLocation.Position);
                globals[globalLocation] = distance;
                parents[globalLocation] = null;
                destinations.Enqueue(globalLocation);
            }
        }
        long timeUntilFaint = PlayerCharacter.TimeUntilFaint(CurrentSimulation.CurrentTime);
        // The atlas distance is divided by the agent's speed and rounded. For example, a distance
        // of 250 at speed 5 gives 50, which is used as 50 × 60 = 3000 simulation time units.
        int distance2 = Mathf.RoundToInt(_atlas.FindPathAndDistance(destination, globals, parents, destinations, PlayerCharacter.Allowances).Item1 / _navAgents[PlayerCharacter].speed);
        // A TimeUntilFaint of -1 or less skips this check. Otherwise travel is refused if the
        // player would faint within the trip time plus 300. For example, with distance2 = 10 the
        // limit is 900, so 800 remaining is refused.
        if (-1 < timeUntilFaint && timeUntilFaint < distance2 * 60 + 300)
        {
            OpenAlertDialog(GetLocalizedUIString("Fast Travel - No - Tired"));
            return;
        }
        else if (PlayerCharacter.HasCondition(SocialSimulator.Data.Condition.Nauseated))
        {
            OpenAlertDialog(GetLocalizedUIString("Fast Travel - No - Nauseasted"));
            return;
        }
        else if (PlayerCharacter.HasCondition(SocialSimulator.Data.Condition.Drunk))

        {
            OpenAlertDialog(string.Format(new DialogFormat(), GetLocalizedUIString("Fast Travel - No - Drunk"), GenderString[PlayerCharacter.Gender]));
            return;
        }
        else if (FollowGhostQuest.Quest != null && FollowGhostQuest.Quest.Status is QuestStatus.ACTIVE && FollowGhostQuest.Ghost != null && !FollowGhostQuest.CutscenePlayed)
        {
            OpenAlertDialog(GetLocalizedUIString("Fast Travel - No"));
            return;
        }
        // Accepting sets InstantTraveling and loads the target. The whileFaded action runs the
        // simulation forward by the same distance2 × 60 shown in the arrival time.
        if (distance2 > 0)
            OpenYesNoDialog(string.Format(GetLocalizedUIString("Fast Travel - Time to Travel"), TimeDisplay.Format(CurrentSimulation.CurrentTime.CurrentTime + (distance2 * 60))), (yes, cancel) => { if (yes) { InstantTraveling = true; LoadScene(section, location, null, () => Run(distance2 * 60)); } });
    }

    /// <summary>
    /// Second half of LoadScene, run as a coroutine. The steps must happen in this order: fade out,
    /// run whileFaded, play the door-close sound, snapshot the scene state, reset the per-scene
    /// dictionaries, and only then let Game load the new scene.
    /// </summary>
    private IEnumerator FadeThenUnload(string newScene, Tuple<LocationSoundEffect, List<string>> doorInfo, Action whileFaded = null)
    {
        yield return FadeOut();
        if (whileFaded != null)
        {
            whileFaded();
        }
        if (doorInfo.Item1 == LocationSoundEffect.DOOR_CLOSE && cutsceneMode != global::CutsceneMode.PLACEMENT)
        {
            SoundEffectManager.Instance.PlayLocationSound(doorInfo.Item1, null, null, true, null,doorInfo.Item2);
        }
        // Characters travelling inside the scene being left get their progress stored as navmesh
        // distances. DistanceFromFirst is measured from the path start, and DistanceToNextPoint to
        // the current waypoint. When the first point and the current target are in different
        // scenes, both distances are set to 0.
        foreach (SocialSimulator.Data.Character character in CurrentSimulation.Characters)
        {
            UnityLocation location = character.Location;
            if (location != null && location.Scene != null && location.Scene == _currentScene && location.Traveling)
            {
                if (location.First != null && location.First.Scene == location.TravelingTo[location.PathIndex].Scene)
                {
                    location.DistanceFromFirst = PathDistance(location.First.Position, location.LastKnownLocation.ToVector3());
                    location.DistanceToNextPoint = PathDistance(location.LastKnownLocation.ToVector3(), location.TravelingTo[location.PathIndex].Position);
                    // Unreachable or unsampled points give infinity. In that case both
                    // distances are reset.
                    if (float.IsInfinity(location.DistanceFromFirst) || float.IsInfinity(location.DistanceToNextPoint))
                    {
                        location.DistanceFromFirst = 0;
                        location.DistanceToNextPoint = 0;
                    }
                }
                else
                {
                    location.DistanceFromFirst = 0;
                    location.DistanceToNextPoint = 0;
                }
            }

        }

        // Each dropped item in the scene is copied into _itemDrops, tagged with the scene being
        // left, before its GameObject is destroyed. This keeps the drops after the scene unloads.
        for (int i = 0; i < _sceneItemDrops.Count; i++)
        {
            ItemDrop item =_sceneItemDrops[i];
            _itemDrops.Add(new ItemDropInfo()
            {
                Items = item.Items,
                DayCreated = item.DayCreated,
                Location = item.LastPosition,
                Scene = _currentScene
            });
        }

        while (_sceneItemDrops.Count > 0)
        {
            Destroy(_sceneItemDrops[0].gameObject);
            _sceneItemDrops.RemoveAt(0);
        }
        _speechBubbles = new Dictionary<SocialSimulator.Data.Character, SpeechBubble2>();
        _navAgents = new Dictionary<SocialSimulator.Data.Character, UnityEngine.AI.NavMeshAgent>();
        _charactersPrefab = new Dictionary<SocialSimulator.Data.Character, GameObject>();
        _walkingScripts = new Dictionary<SocialSimulator.Data.Character, WalkingScript>();

        Game MainManagerScript = GetComponent<Game>();
        yield return MainManagerScript.LoadScene(newScene);
    }

    /// <summary>
    /// Snaps both points to the navmesh within 5 units and sums the path corners from the snapped
    /// start, plus the last leg to the snapped end. If either point cannot be snapped, the result
    /// is positive infinity. Both samples run because &amp;= does not short-circuit.
    /// </summary>
    private static float PathDistance(Vector3 start, Vector3 end)
    {
        bool sampled = UnityEngine.AI.NavMesh.SamplePosition(start, out UnityEngine.AI.NavMeshHit startHit, 5f, -1);
        sampled &= UnityEngine.AI.NavMesh.SamplePosition(end, out UnityEngine.AI.NavMeshHit endHit, 5f, -1);
        if (!sampled) return float.PositiveInfinity;
        UnityEngine.AI.NavMeshPath path = new UnityEngine.AI.NavMeshPath();
        UnityEngine.AI.NavMesh.CalculatePath(startHit.position, endHit.position, -1, path);
        float distance = 0;
        Vector3 previous = startHit.position;
        foreach (var point in path.corners)
        {
            distance += Vector3.Distance(previous, point);
            previous = point;
        }

        distance += Vector3.Distance(previous, endHit.position);
        return distance;
    }

    /// <summary>
    /// Fade duration by cutscene mode. CHARACTER uses CharacterCutsceneFade. Any other mode except
    /// NONE, PLACEMENT, POST_PLACEMENT and TAILOR uses CutsceneFade. Those four use FadeTime.
    /// </summary>
    private float GetFadeTime()
    {
        if (CutsceneMode == global::CutsceneMode.CHARACTER)
        {
            return CharacterCutsceneFade;
        }
        if (CutsceneMode != global::CutsceneMode.NONE && CutsceneMode != global::CutsceneMode.PLACEMENT && CutsceneMode != global::CutsceneMode.POST_PLACEMENT && CutsceneMode != global::CutsceneMode.TAILOR)
        {
            return CutsceneFade;
        }
        return FadeTime;
    }

    /// <summary>
    /// Waits BeforeFadeOut real seconds, then ramps the overlay alpha from 0 to 1 over GetFadeTime
    /// seconds. The ramp only runs if the overlay is almost clear (alpha &lt; 0.1), and in a
    /// cutscene mode only if the cutscene's FadeTotalTime does not exceed its FadeTime. Fading is
    /// true for the whole coroutine.
    /// </summary>
    private IEnumerator FadeOut()
    {
        Fading = true;
        float t = 0f;

        while (t < 1f)
        {
            yield return null;
            // The step is divided by the duration, so t reaches 1 after about BeforeFadeOut
            // seconds. Unscaled time keeps this working while timeScale is 0.
            t += Time.unscaledDeltaTime / BeforeFadeOut;
        }

        if (FadeOverlay.color.a < 0.1f)
        {
            if (CutsceneMode == global::CutsceneMode.NONE || CutsceneMode == global::CutsceneMode.PLACEMENT || CutsceneMode == global::CutsceneMode.POST_PLACEMENT || CutsceneMode == global::CutsceneMode.TAILOR || (CurrentCutscene != null && CurrentCutscene.FadeTotalTime <= CurrentCutscene.FadeTime))
            {
                t = 0f;
                while (t < 1f)
                {
                    FadeOverlay.color = new Color(0, 0, 0, t);
                    yield return null;
                    t += Time.unscaledDeltaTime / GetFadeTime();
                }
                // The last step can stop short of 1, so alpha is set to exactly 1 at the end.
                FadeOverlay.color = new Color(0, 0, 0, 1);
            }
        }

        Fading = false;
        yield return 0;
    }

    /// <summary>
    /// Mirror of FadeOut. It waits for schedule calculation and the BeforeFadeOut delay, then ramps
    /// the overlay from opaque to clear when the overlay is almost opaque (alpha &gt; 0.9).
    /// </summary>
    private IEnumerator FadeIn()
    {
        if (cutsceneMode == global::CutsceneMode.POST_PLACEMENT)
        {
            Overlay.SetActive(true);
        }
        while (NeedScheduleCalculate)
        {
            yield return null;
        }
        Fading = true;

        float t = 0f;

        while (t < 1f)
        {
            yield return null;
            t += Time.unscaledDeltaTime/ BeforeFadeOut;
        }

        if (FadeOverlay.color.a > 0.9f)
        {
            if (CutsceneMode == global::CutsceneMode.NONE || CutsceneMode == global::CutsceneMode.PLACEMENT || CutsceneMode == global::CutsceneMode.POST_PLACEMENT || CutsceneMode == global::CutsceneMode.TAILOR || CurrentCutscene.FadeTotalTime <= CurrentCutscene.FadeTime)
            {
                t = 0f;
                float start = 0;
                while (start < 1f)
                {
                    t += Time.unscaledDeltaTime;
                    FadeOverlay.color = new Color(0, 0, 0, 1 - start);
                    yield return null;
                    start += Time.unscaledDeltaTime / GetFadeTime();
                }
                FadeOverlay.color = new Color(0, 0, 0, 0);
            }
        }
        // When coming back from building placement, this either reopens the building menu on its
        // saved tab and scroll, or shows the confirmation bubble for the character talked to
        // before, if that character is in the current scene. The cutscene mode then returns to
        // NONE.
        if (cutsceneMode == global::CutsceneMode.POST_PLACEMENT)
        {
            if (!Placed || OpenAfterPlaced)
            {
                OpenBuildingMenu(OpenAfterPlacedTab, OpenAfterPlacedScroll);
            }
            else
            {
                if (BeforeTalkedTo != null && BeforeTalkedTo.Location.Scene == _currentScene)
                {
                    AddSpeechBubble(BeforeTalkedTo, GetLocalizedUIStringWithTags("Dialogue - Build or Upgrade Building Confirmation", BeforeTalkedTo), SpeechBubbleType.TALK);
                    UpdateSpeechBubbles(FindObjectOfType<CameraMagnet>().GetComponent<Camera>());
                }
            }
            cutsceneMode = global::CutsceneMode.NONE;
        }
        Fading = false;
        yield return 0;
    }

    /// <summary>
    /// The seller's starting money is its Coin count, or 0 if it has no Coin entry.
    /// </summary>
    public void OpenShop(SocialSimulator.Data.Character Character)
    {
        ShopDescription description = new ShopDescription
        {
            Seller = Character,
            CurrentMoney = Character.Inventory.ContainsKey(Coin) ? Character.Inventory[Coin] : 0,
        };
        OpenShop(description);
    }

    /// <summary>
    /// Starts an empty trade with comparer-backed buying and selling maps, shows the shop panel and
    /// hides the main overlay. Setting timeScale to 0 pauses the scaled game loop while the shop is
    /// open.
    /// </summary>
    private void OpenShop(ShopDescription description)
    {
        CurrentShop = new CurrentShop()
        {
            Description = description,
            Buying = new Dictionary<Tuple<ItemOrAnimal, ShopSource>, int>(ItemOrAnimalWithShopSourceCompararer.Singleton),
            Selling = new Dictionary<ItemOrAnimal, int>(ItemOrAnimalComparer.Singleton),
            CurrentNet = 0,
            Seller = description.Seller
        };
        ShopOverlay.Initialize();
        ShopOverlay.gameObject.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        MenuOpen = true;

        Overlay.SetActive(false);
        Time.timeScale = 0f;
    }

    public void CloseShopMenu()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        MenuOpen = false;
        ShopOverlay.gameObject.SetActive(false);
        Overlay.SetActive(true);
        // After the shop closes, the first speech bubble, if there is one, switches to the
        // "anything else" line and rebuilds its buttons.
        if (_speechBubbles.Count > 0)
        {
            SpeechBubble2 currentSpeechBubble = _speechBubbles.First().Value;
            currentSpeechBubble.SetTextWithName(GetLocalizedUIString("Dialogue - Anything Else"));
            currentSpeechBubble.UpdateButtons();
        }
    }

    /// <summary>
    /// Each hover panel is given its data before it is activated. The recipe panel also calls
    /// SetAttributes after activation.
    /// </summary>
    public void ActivateItemInfoHover(SocialSimulator.Data.StaticItem staticItem)
    {
        ItemInfoHover.StaticItem = staticItem;
        ItemInfoHover.gameObject.SetActive(true);
    }

    public void ActivateAnimalInfoHover(SocialSimulator.Data.Character animal, TradeItemBox tradeItemBox)
    {
        AnimalInfoHover.Animal = animal;
        AnimalInfoHover.TradeItemBox = tradeItemBox;
        AnimalInfoHover.gameObject.SetActive(true);
    }

    public void DeactivateItemInfoHover()
    {
        ItemInfoHover.gameObject.SetActive(false);
    }

    public void DeactivateAnimalInfoHover()
    {
        AnimalInfoHover.gameObject.SetActive(false);
    }

    public void ActivateRecipeInfoHover(SocialSimulator.Data.Recipe recipe, RecipeListItem item)
    {
        RecipeInfoHover.Recipe = recipe;
        RecipeInfoHover.Item = item;
        RecipeInfoHover.gameObject.SetActive(true);
        RecipeInfoHover.SetAttributes();
    }

    public void ActivateBlueprintInfoHover(SocialSimulator.Data.Blueprint blueprint)
    {
        BlueprintInfoHover.Blueprint = blueprint;
        BlueprintInfoHover.gameObject.SetActive(true);
    }

    public void DeactivateRecipeInfoHover()
    {
        RecipeInfoHover.gameObject.SetActive(false);
    }

    public void DeactivateBlueprintInfoHover()
    {
        BlueprintInfoHover.gameObject.SetActive(false);
    }

    public void ActivateCharacterInfoHover(SocialSimulator.Data.Character c)
    {
        CharacterInfoHover.CurrentCharacter = c;
        CharacterInfoHover.gameObject.SetActive(true);
    }

    public void DeactivateCharacterInfoHover()
    {
        CharacterInfoHover.gameObject.SetActive(false);
    }

    public void ActivateDebugField(string message, Action<string, bool> callback)
    {
        DebugField.Message = message;
        DebugField.CallBack = callback;
        DebugField.gameObject.SetActive(true);
    }

    /// <summary>
    /// Opens the item chooser with MenuOpen set. The wrapped callback plays the close sound for a
    /// null pick (a cancel) or the select sound for an item. It clears MenuOpen only when
    /// setMenuClosed is true, then passes the pick on to newCallback.
    /// </summary>
    public void OpenWithItemsAndStopTime(List<SocialSimulator.Data.StaticItem> baseItems, Action<SocialSimulator.Data.StaticItem> newCallback, List<int> values = null, bool setMenuClosed = true)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        MenuOpen = true;
        ItemChooser.OpenWithItems(baseItems, delegate (SocialSimulator.Data.StaticItem obj)
        {
            if (obj == null)
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
            }
            else
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            }
            if (setMenuClosed)
            {
                MenuOpen = false;
            }
            newCallback(obj);
        }, null, values);
    }
}
