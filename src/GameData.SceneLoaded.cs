/*
 * Binds a freshly loaded Unity scene to the social simulation and decides what happens on arrival.
 * SceneLoaded reads the scene key and links each placed Interactable to a simulation Entity. It
 * then re-registers the player's agent, restores pending item drops, and places the player at the
 * arrival point, preview origin or saved position. Next it spawns NPCs, plot cells, scheduled
 * birds and any unbound entities, and chooses a cutscene or special screen mode. Fields such as
 * _newSceneLocation, _playCutsceneOnLoad, CutsceneMode, PlayedCutscenes and EntityToInteractable
 * carry state between loads. The one-shot _onLoad callback runs last, so it sees the finished
 * scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FMODUnity;
using Humanizer;
using Newtonsoft.Json;
using Steamworks;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static FarmSceneManager;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// currentScene is a scene key, optionally suffixed with ":" and the UId of the entity whose
    /// interior this scene is. For example, "House:3000010" gives locName "House" and entityId
    /// 3000010. firstLoad selects restoring player and NPC positions from a non-new save instead of
    /// the normal arrival placement.
    /// </summary>
    public void SceneLoaded(string currentScene, bool firstLoad)
    {
        string locName = currentScene;
        // -1 means the scene belongs to no entity, and it gates the EntityScenes lookup in the
        // binding loop.
        long entityId = -1;
        if (currentScene.Contains(':'))
        {
            locName = locName.Substring(0, currentScene.IndexOf(':'));
            // Only the first ':' splits the key, and long.Parse throws FormatException if the
            // remainder is not a plain integer; "A:12" parses, "A:1:2" does not.
            entityId = long.Parse(currentScene.Substring(currentScene.IndexOf(':')+1));
        }
        // Both are stored with the full key, suffix included, before any comparison below. Item
        // drops, plots and entity spawns all match against this full form.
        _currentScene = currentScene;
        _atlas.CurrentScene = currentScene;
        // FindObjectsOfType returns only active objects, so inactive Interactables are not bound
        // to entities.
        Interactable[] objects = FindObjectsOfType<Interactable>();
        AllSceneEntities sceneEntities = GetComponent<AllSceneEntities>();
        foreach (Interactable iObj in objects)
        {
            // Falls back to the InteractableData on the same object when Data was not assigned.
            // BaseEntityById throws KeyNotFoundException for an unknown BaseId.
            if (iObj.Data == null)
            {
                iObj.Data = iObj.GetComponent<InteractableData>();
            }
            SocialSimulator.Data.BaseEntity baseEntity = SocialSimulator.Data.BaseEntity.BaseEntityById[iObj.Data.BaseId];
            SocialSimulator.Data.Entity entity = null;
            // EntityId 0 means the object takes the next id in the sequence. If the simulation
            // already holds an entity at NextId, as after loading, that entity is reused and the
            // counter advanced. Its base must match or the whole load stops with an exception.
            if (iObj.Data.EntityId == 0)
            {
                if (CurrentSimulation.EntitiesById.ContainsKey(SocialSimulator.Data.Entity.NextId))
                {
                    entity = CurrentSimulation.EntitiesById[SocialSimulator.Data.Entity.NextId];
                    if(entity.EntityState.Base != baseEntity)
                    {
                        throw new Exception("Entity mismatch!");
                    }
                    SocialSimulator.Data.Entity.NextId++;
                }
                else
                {
                    // No entity exists at NextId, so a new one is created from the base and added
                    // to the simulation.
                    entity = new SocialSimulator.Data.Entity(baseEntity);
                    CurrentSimulation.AddEntity(entity);
                }
            }
            else if(entityId != -1 && EntityScenes[CurrentSimulation.EntitiesById[entityId]].Entities.ContainsKey(iObj.Data.EntityId))
            {
                // Inside an entity's interior, a fixed id is resolved through that owner's
                // EntityScenes map first, so each owner gets its own entity for the same placed
                // id.
                entity = EntityScenes[CurrentSimulation.EntitiesById[entityId]].Entities[iObj.Data.EntityId];
            }
            else if (CurrentSimulation.EntitiesById.ContainsKey(iObj.Data.EntityId))
            {
                // A fixed id already known to the simulation is reused, provided its base matches
                // the placed object's base.
                entity = CurrentSimulation.EntitiesById[iObj.Data.EntityId];
                if (entity.EntityState.Base != baseEntity)
                {
                    throw new Exception("Entity mismatch!");
                }
            }
            else if(sceneEntities.Entities.FirstOrDefault(entity => iObj.Data.EntityId == entity.EntityId) != null)
            {
                // The id is listed in AllSceneEntities but absent from the simulation, so the
                // placed object is destroyed and no entity is created for it.
                Destroy(iObj.gameObject);
                continue;
            }
            else
            {
                // An unknown fixed id is registered as a new entity that keeps that exact id.
                entity = new SocialSimulator.Data.Entity(baseEntity, iObj.Data.EntityId);
                CurrentSimulation.AddEntity(entity);
            }
            if(entity != null)
            {
                // Links both ways: the object's data points at its entity, and
                // EntityToInteractable maps back. The spawn loop near the end uses that map to
                // avoid spawning a second copy of entities already placed in the scene.
                iObj.Data.Entity = entity;
                EntityToInteractable[entity] = iObj.Data;
            }
        }

        // The player object is new in every scene, so its NavMeshAgent and WalkingScript are
        // re-registered under PlayerCharacter on each load.
        PlayerScript player = FindObjectOfType<PlayerScript>();
        NavMeshAgent playerAgent = player.GetComponent<NavMeshAgent>();
        _navAgents[PlayerCharacter] = playerAgent;
        _walkingScripts[PlayerCharacter] = player.GetComponent<WalkingScript>();
        // Looked up by the object name "Player" only while no reference is held.
        if (_playerPrefab == null)
        {
            _playerPrefab = GameObject.Find("Player");
        }
        // The NewYou scene swaps the player's sprite character for NewYouCharacter.
        if (currentScene == "NewYou" )
        {
            Instance.GetPlayerWalkingScript().SpriteReferences.Character = NewYouCharacter;
        }
        // Every pending drop for this scene is consumed. Drops with items are recreated and empty
        // ones are just removed. The i-- offsets RemoveAt shifting later entries left: removing
        // index 2 moves the old index 3 into slot 2, which the decrement then revisits.
        for (int i = 0; i < _itemDrops.Count; i++)
        {
            ItemDropInfo info = _itemDrops[i];
            if (info.Scene == _currentScene)
            {
                if (info.Items.Count > 0)
                {
                    ItemDrop drop = CreateDrop(info.Items, info.Location);
                    // The recreated drop keeps its original creation day and is made kinematic, so
                    // physics does not move it from its stored location.
                    drop.DayCreated = info.DayCreated;
                    drop.Rigidbody.isKinematic = true;
                    drop.WaitForClose = true;
                }
                _itemDrops.RemoveAt(i);
                i--;
            }
        }
        // _newSceneLocation is the name of the arrival point in the new scene.
        if(_newSceneLocation == "FarmHouseEntrance")
        {
            //Move the FarmHouseEntrance in the farmhouse to the right place
            SocialSimulator.Data.Entity houseEntity = null;
            // Picks the first building whose base defines "HouseScene"; with several such
            // buildings, dictionary enumeration order decides which one.
            foreach(KeyValuePair<SocialSimulator.Data.Entity, BuildingInfo> kvp in BuildingInfos)
            {
                if(kvp.Key.EntityState.Base.Values.ContainsKey("HouseScene"))
                {
                    houseEntity = kvp.Key;
                    break;
                }
            }
            if(houseEntity != null)
            {
                // Door offsets are parsed with the invariant culture so "1.5" reads the same under
                // any locale, and a missing DoorX/Y/Z key throws. The door lands at the building's
                // position plus the offset: a building at (10,0,4) with offset (0,0,-2) gives
                // (10,0,2).
                Vector3 doorOffset = new Vector3(
                    float.Parse(houseEntity.EntityState.Base.Values["DoorX"], System.Globalization.CultureInfo.InvariantCulture), 
                    float.Parse(houseEntity.EntityState.Base.Values["DoorY"], System.Globalization.CultureInfo.InvariantCulture), 
                    float.Parse(houseEntity.EntityState.Base.Values["DoorZ"], System.Globalization.CultureInfo.InvariantCulture));
                // Writing the position into the atlas lets the general arrival code below find the
                // moved entrance through its atlas branch.
                _atlas.DestinationsBySceneAndName[currentScene][_newSceneLocation].Position = houseEntity.Destination.Position + doorOffset;
            }
        }

        // Becomes true when the player keeps walking from the arrival trigger, and is copied to
        // UnloadingScene further down.
        bool isNextLocation = false;
        // Coming back to the scene a preview started from puts the player at the remembered spot
        // instead of an arrival point.
        if(BeforePreviewScene == currentScene)
        {
            // Cleared first so a later load of the same scene does not restore the preview spot
            // again.
            BeforePreviewScene = string.Empty;
            // An enabled NavMeshAgent drives the transform itself, so it is switched off around
            // the direct position write and back on afterwards.
            playerAgent.enabled = false;
            player.transform.position = BeforePreviewLocation;
            playerAgent.enabled = true;
        }
        else if (!string.IsNullOrEmpty(_newSceneLocation) && CutsceneMode == CutsceneMode.NONE)
        {
            //Move player into and face a direction
            GameObject location = GameObject.Find(_newSceneLocation);
            // When the arrival point is a scene object, its OnCollideChangeScene supplies the
            // facing and an optional SpawnPoint that overrides the object's own position. Without
            // that component, the atlas entry's facing is used if one exists.
            if (location != null)
            {
                OnCollideChangeScene onCollide = location.GetComponent<OnCollideChangeScene>();
                UnityEngine.Vector3 spawnLocation = location.transform.position;
                Facing spawnFacing = Facing.EITHER;
                if(onCollide != null)
                {
                    spawnFacing = onCollide.SpawnFacing;
                    if (onCollide.SpawnPoint != null)
                    {
                        spawnLocation = onCollide.SpawnPoint.transform.position;
                    }
                }
                else if (_atlas.DestinationsBySceneAndName.ContainsKey(currentScene) && _atlas.DestinationsBySceneAndName[currentScene].ContainsKey(_newSceneLocation))
                {
                    spawnFacing = _atlas.DestinationsBySceneAndName[currentScene][_newSceneLocation].Facing;
                }
                // Same disable, move, enable sequence as above, so the agent accepts the new
                // position.
                playerAgent.enabled = false;
                player.transform.position = spawnLocation;
                playerAgent.enabled = true;
                // A WalkingTo target makes the player walk on from the spawn point through the
                // SetDestination coroutine.
                if (onCollide != null && onCollide.WalkingTo != null)
                {
                    isNextLocation = true;
                    StartCoroutine(SetDestination(onCollide.WalkingTo.position));
                }
                //Set locked forward/backwards based on the location.
                WalkingScript ws = _playerPrefab.GetComponent<WalkingScript>();
                // Uses Unity's implicit bool, which is false for a missing or destroyed component.
                // The WalkingScript is read from _playerPrefab rather than from _walkingScripts.
                if (ws)
                {
                    // Two separate switches: left-facing spawns flip the sprites, and back-facing
                    // spawns show the back walk cycle. LEFT_BACK flips and uses the back walk,
                    // and RIGHT_BACK uses the back walk without a flip.
                    switch (spawnFacing)
                    {
                        case Facing.LEFT:
                        case Facing.LEFT_BACK:
                        case Facing.LEFT_FRONT:
                            ws.FrontCharacterScale.LookRight();
                            ws.BackCharacterScale.LookRight();
                            break;
                    }
                    switch (spawnFacing)
                    {
                        case Facing.BACK:
                        case Facing.RIGHT_BACK:
                        case Facing.LEFT_BACK:
                            ws.BackWalk.SetActive(true);
                            ws.FrontWalk.SetActive(false);
                            break;
                    }
                }
            }
            else if(_atlas.DestinationsBySceneAndName.ContainsKey(currentScene) && _atlas.DestinationsBySceneAndName[currentScene].ContainsKey(_newSceneLocation))
            {
                // No object carries that name, but the atlas has the point. It is snapped onto the
                // navmesh within 5 units and the agent is warped half its height above the hit.
                // For example, a hit at y=0 with height 2 places the agent at y=1.
                if(NavMesh.SamplePosition(_atlas.DestinationsBySceneAndName[currentScene][_newSceneLocation].Position, out NavMeshHit hit, 5f, NavMesh.AllAreas))
                {
                    playerAgent.Warp(hit.position + playerAgent.height / 2 * Vector3.up);
                }
                else
                {
                    // Sampling found no navmesh near the point, so the player is not moved. The
                    // location name and the unscaled time are recorded instead.
                    LoadedLocation = _newSceneLocation;
                    TimeSinceLoaded = Time.unscaledTime;
                }
            }
            else
            {
                GameObject go = UnityEngine.GameObject.Find(_newSceneLocation);
                if (go)
                {
                    if (NavMesh.SamplePosition(go.transform.position, out NavMeshHit hit, 5f, NavMesh.AllAreas))
                    {
                        playerAgent.Warp(hit.position + playerAgent.height / 2 * Vector3.up);
                    }
                    else
                    {
                        LoadedLocation = _newSceneLocation;
                        TimeSinceLoaded = Time.unscaledTime;
                    }
                }
                else
                {
                    Debug.Log("Could not find location: " + _newSceneLocation);
                }
            }
        }

        // The scene must contain a CameraMagnet. Its Start and an Update(true) run here, after the
        // player has been placed, so the camera setup uses the final spawn position.
        CameraMagnet cameraMagnet = FindObjectOfType<CameraMagnet>();
        if(cameraMagnet.enabled)
        {
            cameraMagnet.Start();
            cameraMagnet.Update(true);
        }
        // The first load after the follow-the-ghost quest has begun places the characters for the
        // time, which makes its ghost (and places it); later loads only place the ghost.
        if (FollowGhostQuest.Quest != null && FollowGhostQuest.Quest.Status != QuestStatus.COMPLETED && FollowGhostQuest.Ghost == null)
        {
            SetNPCsToScheduledAreas();
        }
        else
        {
            PlaceFollowGhostWhereNeeded();
        }
        // Only the first load of an existing save restores positions from SaveData. The player
        // moves only when a location was stored, and NPCs in this scene are created with the
        // restore flag.
        if (firstLoad && FarmSceneManager.Singleton != null && FarmSceneManager.Singleton.SaveDescription != null && !FarmSceneManager.Singleton.SaveDescription.IsNew)
        {
            SaveData save = FarmSceneManager.Singleton.SaveDescription.SaveData;
            playerAgent.enabled = false;
            if (!save.PlayerLocation.LocationNotSet)
            {
                player.transform.position = save.PlayerLocation.Position.ToVector3();
            }
            playerAgent.enabled = true;
            // The player, babies, and characters in neither Characters nor CutsceneCharacters are
            // skipped; the rest are created only if their location's scene equals the full key.
            foreach (SocialSimulator.Data.Character c in CurrentSimulation.AllCharacters)
            {
                if (c == PlayerCharacter)
                {
                    continue;
                }
                //Normally, _navAgents won't have a separate entry for Sarah, but check and ignore just in case.
                if (c.Location != null && !c.IsBaby() && (CurrentSimulation.Characters.Contains(c) || CurrentSimulation.CutsceneCharacters.Contains(c)))
                {
                    UnityLocation loc = c.Location;
                    if (loc.Scene == currentScene)
                    {
                        CreateNPCInScene(c, loc, true);
                    }
                }
            }
        }
        else
        {
            foreach (SocialSimulator.Data.Character c in CurrentSimulation.AllCharacters)
            {
                if (c == PlayerCharacter)
                {
                    continue;
                }
                //Normally, _navAgents won't have a separate entry for Sarah, but check and ignore just in case.
                if (c.Location != null && !c.IsBaby() && (CurrentSimulation.Characters.Contains(c) || CurrentSimulation.CutsceneCharacters.Contains(c)))
                {
                    UnityLocation loc = c.Location;
                    // The normal path additionally needs a First destination before an NPC is
                    // created here.
                    if (loc.First != null && loc.Scene == currentScene)
                    {
                        CreateNPCInScene(c, loc, false);
                    }
                }
            }
        }
        foreach (SocialSimulator.Data.Plot plot in CurrentSimulation.Plots)
        {
            // Builds the plot's scene key in the same "scene:UId" form parsed at the top, with the
            // suffix only when the plot has a parent entity.
            string simulation = plot.ParentEntity == null ? SpawnZoneLocations[plot.Base.Name].Scene : SpawnZoneLocations[plot.Base.Name].Scene + ":" + plot.ParentEntity.UId.ToString();
            if (_currentScene == simulation)
            {
                long firstId = plot.GetFirstId();
                for (int y = 0; y < plot.Base.DimensionZ; y++)
                {
                    for (int x = 0; x < plot.Base.DimensionX; x++)
                    {
                        // Cell ids are row-major from firstId. With DimensionX 4 and firstId 100,
                        // cell x=1, y=2 is 100+1+8 = 109. Ids absent from the simulation are empty
                        // cells and are skipped.
                        long id = firstId + x + y * plot.Base.DimensionX;
                        if (CurrentSimulation.EntitiesById.ContainsKey(id))
                        {
                            PositionEntity(CurrentSimulation.EntitiesById[id]);
                        }
                    }
                }
            }
        }

        int time = CurrentSimulation.CurrentTime.GetTimeOfDay();
        // Birds are only placed outside cutscenes. LastBird is stamped with the current time of
        // day.
        if (CutsceneMode == CutsceneMode.NONE)
        {
            BirdController.LastBird = time;
            // BirdSchedule[i] matches ConfigData.BirdInfo.All[i] and SubGroups[i]. Each subgroup j
            // holds windows of (start, end, mask). The loop bounds stop at the shortest of the
            // schedule and subgroup arrays.
            for (int i = 0; i < BirdController.BirdSchedule.Length; i++)
            {
                List<Tuple<int, int, bool[]>>[] schedules = BirdController.BirdSchedule[i];
                for (int j = 0; schedules != null && j < schedules.Length && i < BirdController.SubGroups.Length && j < BirdController.SubGroups[i].Length; j++)
                {
                    // A subgroup's scene is judged by its first spot only.
                    if (BirdController.SubGroups[i][j][0].Scene != currentScene)
                    {
                        continue;
                    }
                    foreach (Tuple<int, int, bool[]> sched in schedules[j])
                    {
                        // Both ends of the window are exclusive: with start 600 and end 900, a
                        // time of 600 places no birds. Mask entry k selects whether spot k gets a
                        // bird.
                        if (sched.Item1 < time && time < sched.Item2)
                        {
                            for (int k = 0; k < sched.Item3.Length && k < BirdController.SubGroups[i][j].Length; k++)
                            {
                                if (!sched.Item3[k])
                                {
                                    continue;
                                }
                                bool doScatter = false;
                                // A spot is left empty if any registered nav agent, player or NPC,
                                // stands closer than ScatterHuman. Destroyed agents fail the
                                // implicit bool test and are ignored.
                                foreach(KeyValuePair<SocialSimulator.Data.Character, NavMeshAgent> kvp in _navAgents)
                                {
                                    if(kvp.Value && Vector3.Distance(BirdController.SubGroups[i][j][k].Position, kvp.Value.transform.position) < ConfigData.BirdInfo.ScatterHuman)
                                    {
                                        doScatter = true;
                                        break;
                                    }
                                }
                                if(doScatter)
                                {
                                    continue;
                                }
                                // Each bird is recorded with its (type, subgroup, spot) indices in
                                // _birds. r.Next(2) == 0 gives the Initialize flag a 50/50 chance.
                                FlyingBird bird = Instantiate(ConfigData.BirdInfo.All[i].Prefab, BirdController.SubGroups[i][j][k].Position, ConfigData.BirdInfo.All[i].PrefabRotation);
                                _birds.Add(new Tuple<int, int, int, FlyingBird>(i, j, k, bird));
                                bird.Initialize(false, BirdController.SubGroups[i][j][k].Position, r.Next(2) == 0, 0);
                            }
                        }
                    }
                }
            }
        }
        // Spawns simulation entities whose destination is in this scene but which were not bound
        // to a placed Interactable earlier. It relies on the binding loop having filled
        // EntityToInteractable first. One UId is excluded, and all spawns go to the scene root.
        foreach (SocialSimulator.Data.Entity entity in CurrentSimulation.Entities)
        {
            UnityDestination dest = entity.Destination;
            //Certain entities will be part of the scene, such as cameras or something, rather than entities generally
            if(dest != null && dest.Scene == _currentScene && !EntityToInteractable.ContainsKey(entity))
            {
                Transform parent = null;
                if (entity.UId != 3000042L)
                {
                    SpawnEntityAtLocation(entity, dest.Position, parent, Quaternion.identity);
                }
            }
        }
        UnloadingScene = isNextLocation;

        // Only a requested cutscene with SuppressFadeIn sets this, and it stops the fade-in near
        // the end.
        bool skipFadeIn = false;
        // A cutscene requested by object name is started directly, and the scene is marked played
        // so the automatic pick below does not replay it. The request is cleared even when no
        // cutscene has that name.
        if (!string.IsNullOrWhiteSpace(_playCutsceneOnLoad))
        {
            DialogCutscene[] cutscenes = FindObjectsOfType<DialogCutscene>();
            DialogCutscene chosenCutscene = null;
            foreach (DialogCutscene test in cutscenes)
            {
                if (test.name == _playCutsceneOnLoad)
                {
                    chosenCutscene = test;
                    break;
                }
            }
            if (chosenCutscene)
            {
                PlayedCutscenes.Add(currentScene);
                StartCutscene(chosenCutscene);
                skipFadeIn = chosenCutscene.SuppressFadeIn;
            }
            _playCutsceneOnLoad = string.Empty;
        }
        else if (currentScene == "Intro_England_TailorShop")
        {
            // The intro tailor shop starts character creation: an empty cutscene state, the
            // creation overlay, a hidden HUD, and cancelled NPC tasks. The player is placed at the
            // scene's "Stand" destination, which must exist or the indexer throws.
            CutsceneMode = CutsceneMode.CHARACTER;
            CurrentCutscene = new CurrentCutscene()
            {
                Animation = new Dictionary<SocialSimulator.Data.Character, CutsceneAnimation>(),
                LoopInfo = new Dictionary<SocialSimulator.Data.Character, CutsceneLoopInfo>(),
                ReplaceStrings = new Dictionary<string, string>()
            };
            CharacterCreationOverlay.gameObject.SetActive(true);
            foreach (GameObject hudItem in HUD)
            {
                hudItem.SetActive(false);
            }
            foreach (SocialSimulator.Data.Character npc in CurrentSimulation.Characters)
            {
                npc.CancelTask();
            }
            UnityDestination newLoc = _atlas.DestinationsBySceneAndName[currentScene]["Stand"];
            UnityLocation loc = new UnityLocation()
            {
                Scene = currentScene,
                First = newLoc,
                LastKnownLocation = new SerializableVector3(newLoc.Position)
            };
            PlayerCharacter.Location = loc;
            NavMeshAgent agent = _navAgents[PlayerCharacter];
            switch (newLoc.Facing)
            {
                case Facing.LEFT:
                case Facing.LEFT_BACK:
                case Facing.LEFT_FRONT:
                    WalkingScript ws = _walkingScripts[PlayerCharacter];
                    break;
            }
            // The agent is enabled before Warp. If no navmesh point lies within 5 units, hit.hit
            // is false and the raw destination is used with the same half-height lift.
            agent.enabled = true;
            NavMesh.SamplePosition(newLoc.Position, out NavMeshHit hit, 5, NavMesh.AllAreas);
            if (hit.hit)
            {
                agent.Warp(hit.position + agent.height / 2 * Vector3.up);
            }
            else
            {
                agent.Warp(newLoc.Position + agent.height / 2 * Vector3.up);
            }
        }
        else if (currentScene == "KS_DressUp")
        {
            // The dress-up scene gets the same setup as character creation, using the dress-up
            // screen, and ends by showing a welcome dialog.
            CutsceneMode = CutsceneMode.DRESS_UP;
            CurrentCutscene = new CurrentCutscene()
            {
                Animation = new Dictionary<SocialSimulator.Data.Character, CutsceneAnimation>(),
                LoopInfo = new Dictionary<SocialSimulator.Data.Character, CutsceneLoopInfo>(),
                ReplaceStrings = new Dictionary<string, string>()
            };
            DressUpScreen.gameObject.SetActive(true);
            foreach (GameObject hudItem in HUD)
            {
                hudItem.SetActive(false);
            }
            foreach (SocialSimulator.Data.Character npc in CurrentSimulation.Characters)
            {
                npc.CancelTask();
            }
            UnityDestination newLoc = _atlas.DestinationsBySceneAndName[currentScene]["Stand"];
            UnityLocation loc = new UnityLocation()
            {
                Scene = currentScene,
                First = newLoc,
                LastKnownLocation = new SerializableVector3(newLoc.Position)
            };
            PlayerCharacter.Location = loc;
            NavMeshAgent agent = _navAgents[PlayerCharacter];
            switch (newLoc.Facing)
            {
                case Facing.LEFT:
                case Facing.LEFT_BACK:
                case Facing.LEFT_FRONT:
                    WalkingScript ws = _walkingScripts[PlayerCharacter];
                    break;
            }
            agent.enabled = true;
            NavMesh.SamplePosition(newLoc.Position, out NavMeshHit hit, 5, NavMesh.AllAreas);
            if (hit.hit)
            {
                agent.Warp(hit.position + agent.height / 2 * Vector3.up);
            }
            else
            {
                agent.Warp(newLoc.Position + agent.height / 2 * Vector3.up);
            }
            OpenAlertDialog("Welcome to Dress Up! Here you can see all the different pieces of clothing and styles a character can have in game but you'll have to find them.", null);
        }
        else if(CutsceneMode == CutsceneMode.TAILOR)
        {
            // TAILOR mode survives the load. TailorShop or NewYou show their screen and stand the
            // player at "Stand"; any other scene ends the mode.
            if(currentScene == "TailorShop" || currentScene == "NewYou")
            {
                (currentScene == "TailorShop" ? TailorScreen.gameObject : NewYouOverlay.gameObject).SetActive(true);
                UnityDestination newLoc = _atlas.DestinationsBySceneAndName[currentScene]["Stand"];
                UnityLocation loc = new UnityLocation()
                {
                    Scene = currentScene,
                    First = newLoc,
                    LastKnownLocation = new SerializableVector3(newLoc.Position)
                };
                PlayerCharacter.Location = loc;
                NavMeshAgent agent = _navAgents[PlayerCharacter];
                switch (newLoc.Facing)
                {
                    case Facing.LEFT:
                    case Facing.LEFT_BACK:
                    case Facing.LEFT_FRONT:
                        WalkingScript ws = _walkingScripts[PlayerCharacter];
                        break;
                }
                agent.enabled = true;
                NavMesh.SamplePosition(newLoc.Position, out NavMeshHit hit, 5, NavMesh.AllAreas);
                if (hit.hit)
                {
                    agent.Warp(hit.position + agent.height / 2 * Vector3.up);
                }
                else
                {
                    agent.Warp(newLoc.Position + agent.height / 2 * Vector3.up);
                }
            }
            else
            {
                // Leaving the tailor screens restores the HUD and returns to the conversation. The
                // previous speaker gets an "Anything Else" bubble, or, with a menu open, the first
                // existing bubble is reworded.
                foreach (GameObject hudItem in HUD)
                {
                    hudItem.SetActive(true);
                }
                CutsceneMode = CutsceneMode.NONE;
                if(BeforeTalkedTo != null)
                {
                    AddSpeechBubble(BeforeTalkedTo, GetLocalizedUIString("Dialogue - Anything Else"));
                    BeforeTalkedTo = null;
                }
                else if(MenuOpen && _speechBubbles.Count > 0)
                {
                    _speechBubbles.First().Value.SetTextWithName(GetLocalizedUIString("Dialogue - Anything Else"));
                }
                // Clearing First releases the player from the "Stand" destination.
                PlayerCharacter.Location.First = null;
            }
        }
        else if (PlayCutscenes && !PlayedCutscenes.Contains(currentScene))
        {
            //See if there's a dialog cutscene on this page
            DialogCutscene[] cutscenes = FindObjectsOfType<DialogCutscene>();
            // Takes the first cutscene not flagged IgnoreGenerally; FindObjectsOfType does not
            // promise any order, so scenes should hold only one such cutscene.
            DialogCutscene chosenCutscene = null;
            foreach (DialogCutscene test in cutscenes)
            {
                if (!test.IgnoreGenerally)
                {
                    chosenCutscene = test;
                    break;
                }
            }
            // In this cave scene, a character carrying the given tag with a relation score at or
            // above the configured threshold switches the choice to the cutscene named "OldMan".
            // If no cutscene has that name, none is chosen.
            if(currentScene == "Section_04_Cave_Interior_Center")
            {
                KeyValuePair<SocialSimulator.Data.Character, List<string>> rick = Tags.FirstOrDefault(kvp => kvp.Value.Contains("Rickett"));
                if(rick.Key != null && RelationsScore.ContainsKey(rick.Key) && RelationsScore[rick.Key] >= ConfigData.RickettsInfo.RelationshipCaveDoor)
                {
                    chosenCutscene = cutscenes.FirstOrDefault(testCutscene => testCutscene.name == "OldMan");
                }
            }
            if (chosenCutscene)
            {
                // Only this branch records the scene in PlayedCutscenes; the event branches below
                // depend on their own CutscenePlayed flags instead.
                PlayedCutscenes.Add(currentScene);
                StartCutscene(chosenCutscene);
            }
            else if (FishingData != null && FishingData.Accepted
            && !FishingData.CutscenePlayed && FishingData.Teleported
            && CurrentSimulation.CurrentTime.GetHour() >= 16 && IsHoliday() == "FishingDay"
             )
            {
                // The fishing-day ending needs the event accepted, not yet played, the player
                // teleported, and the hour at 16 or later.
                cutscenes = FindObjectsOfType<DialogCutscene>();
                if (cutscenes.Length > 0)
                {
                    DialogCutscene testCutscene = cutscenes.FirstOrDefault(
                    testCutscene => testCutscene.name == "FishingDayEnd"
                    );
                    if (testCutscene != null)
                    {
                        StartCutscene(testCutscene);
                    }
                }
            }
            else if (BakeOffData != null && BakeOffData.Accepted
            && !BakeOffData.CutscenePlayed && BakeOffData.Teleported
            && CurrentSimulation.CurrentTime.GetTimeOfDay() >= ConfigData.BakeOffInfo.EndTime && IsHoliday() == "BakeOff"
             )
            {
                // The bake-off ending needs the configured end time reached. The winner's full
                // name is put into ReplaceStrings for the "{BakeOffWinner}" placeholder right
                // after the cutscene starts.
                cutscenes = FindObjectsOfType<DialogCutscene>();
                if (cutscenes.Length > 0)
                {
                    DialogCutscene testCutscene = cutscenes.FirstOrDefault(
                    testCutscene => testCutscene.name == "BakeOff"
                    );
                    if (testCutscene != null)
                    {
                        StartCutscene(testCutscene);
                        CurrentCutscene.ReplaceStrings["{BakeOffWinner}"] = BakeOffData.Winner.FullName;
                    }
                }
            }
            else if (CraftingContestData != null && !CraftingContestData.CutscenePlayed
            && currentScene == "Section_03_TentInterior"
            && CurrentSimulation.CurrentTime.GetHour() == 15 && CurrentSimulation.CurrentTime.GetMinute() <= 10 && IsHoliday() == "CraftingContest"
            )
            {
                // The crafting contest plays only in the tent interior between 15:00 and 15:10
                // inclusive, and uses the first cutscene found.
                cutscenes = FindObjectsOfType<DialogCutscene>();
                if (cutscenes.Length > 0)
                {
                    StartCutscene(cutscenes[0]);
                }
            }
            else if (LanternFestivalData != null && LanternFestivalData.Accepted && !LanternFestivalData.CutscenePlayed)
            {
                cutscenes = FindObjectsOfType<DialogCutscene>();
                if (cutscenes.Length > 0)
                {
                    DialogCutscene testCutscene = cutscenes.FirstOrDefault(
                    testCutscene => testCutscene.name == "LanternFestival"
                    );
                    if (testCutscene != null)
                    {
                        StartCutscene(testCutscene);
                    }
                }
            }
            else if (FollowGhostQuest != null && FollowGhostQuest.Ghost != null
            && FollowGhostQuest.CutscenePlayed && currentScene == "Section_05_Special"
             )
            {
                // The ghost's end cutscene removes the ghost and marks the quest COMPLETED before
                // starting. Later loads then skip both the ghost placement and the quest
                // scheduling check above.
                cutscenes = FindObjectsOfType<DialogCutscene>();
                if (cutscenes.Length > 0)
                {
                    DialogCutscene testCutscene = cutscenes.FirstOrDefault(
                    testCutscene => testCutscene.name == "FollowGhostEnd"
                    );
                    if (testCutscene != null)
                    {
                        RemoveBoatCharacter(FollowGhostQuest.Ghost);
                        FollowGhostQuest.Ghost = null;
                        FollowGhostQuest.Quest.Status = QuestStatus.COMPLETED;
                        StartCutscene(testCutscene);
                    }
                }
            } 
            else if (ShowTutorialScreenOnNewGame)
            {
                // Opens tab 5 of the tabbed menu once; the flag is cleared so the tutorial does
                // not reopen.
                Instance.OpenTabbedMenu(5);
                ShowTutorialScreenOnNewGame = false;
            }
            // Character creation's mode, kept on the way out of the intro's tailor shop (the
            // intro's cutscenes, not held here, would end it), ends in a section where no cutscene
            // plays: the HUD comes back and the player walks. The farm's own cutscene, which the
            // intro would bring, counts played (creation cleared the list).
            if (CutsceneMode == CutsceneMode.CHARACTER)
            {
                foreach (GameObject hudItem in HUD)
                {
                    hudItem.SetActive(true);
                }
                CutsceneMode = CutsceneMode.NONE;
                PlayedCutscenes.Add("Section_02");
            }
        }
        else if (CutsceneMode != CutsceneMode.PLACEMENT && CutsceneMode != CutsceneMode.POST_PLACEMENT)
        {
            // Reached when cutscenes are off or this scene already played one, except in the
            // placement modes. The ghost intro in Section_02 sets CutscenePlayed before starting,
            // so it runs once.
            if (FollowGhostQuest != null && FollowGhostQuest.Ghost != null
            && !FollowGhostQuest.CutscenePlayed && currentScene == "Section_02"
             )
            {
                DialogCutscene[] cutscenes = FindObjectsOfType<DialogCutscene>();
                if (cutscenes.Length > 0)
                {
                    DialogCutscene testCutscene = cutscenes.FirstOrDefault(
                    testCutscene => testCutscene.name == "FollowGhostIntro"
                    );
                    if (testCutscene != null)
                    {
                        FollowGhostQuest.CutscenePlayed = true;
                        StartCutscene(testCutscene);
                    }
                }
            }
            else if (IsHoliday() == "FishingDay")
            {
                if (FishingData.Accepted && !FishingData.CutscenePlayed && FishingData.Teleported
                    && CurrentSimulation.CurrentTime.GetHour() >= 16 && IsHoliday() == "FishingDay")
                {
                    DialogCutscene[] cutscenes = FindObjectsOfType<DialogCutscene>();
                    if (cutscenes.Length > 0)
                    {
                        DialogCutscene testCutscene = cutscenes.FirstOrDefault(
                            cutscene => cutscene.name == "FishingDayEnd"
                        );
                        if (testCutscene != null)
                        {
                            StartCutscene(testCutscene);
                        }
                    }
                }
            }
            else if (IsHoliday() == "BakeOff")
            {
                if (BakeOffData.Accepted && !BakeOffData.CutscenePlayed && BakeOffData.Teleported
                    && CurrentSimulation.CurrentTime.GetTimeOfDay() >= ConfigData.BakeOffInfo.EndTime && IsHoliday() == "BakeOff")
                {
                    DialogCutscene[] cutscenes = FindObjectsOfType<DialogCutscene>();
                    if (cutscenes.Length > 0)
                    {
                        DialogCutscene testCutscene = cutscenes.FirstOrDefault(
                        cutscene => cutscene.name == "BakeOff"
                        );
                        if (testCutscene != null)
                        {
                            StartCutscene(testCutscene);
                            CurrentCutscene.ReplaceStrings["{BakeOffWinner}"] = BakeOffData.Winner.FullName;
                        }
                    }
                }
            }
            else
            {
                // With nothing to play, cutscene mode ends, cutscene volume returns to 1, and a
                // pending tutorial menu is shown.
                CutsceneMode = CutsceneMode.NONE;
                AmbientManager.Instance.ChangeCutsceneVolume(1);
                if (ShowTutorialScreenOnNewGame)
                {
                    Instance.OpenTabbedMenu(5);
                    ShowTutorialScreenOnNewGame = false;
                }
            }
        }
        else if(CutsceneMode == CutsceneMode.PLACEMENT)
        {
            //Turn off player
            foreach (CharacterScale charScale in GameObject.Find("Player").GetComponentsInChildren<CharacterScale>())
            {
                // Placement mode hides every CharacterScale under the player, which hides the
                // player's visible characters.
                charScale.gameObject.SetActive(false);
            }
        }

        if (!NeedScheduleCalculate)
        {
            // The fade-in is skipped while a schedule calculation is pending, on a first load with
            // cutscenes enabled, when a cutscene suppresses it, or when an _onLoad callback is
            // queued.
            if (!firstLoad || !PlayCutscenes)
            {
                if (!skipFadeIn && _onLoad == null)
                {
                    StartCoroutine(FadeIn());
                }
            }
        }
        // With no ghost being followed, or no walking script registered for it in this scene, the
        // ghost ambience is switched off.
        if (FollowGhostQuest == null || FollowGhostQuest.Ghost == null || !_walkingScripts.ContainsKey(FollowGhostQuest.Ghost))
        {
            //At this point, the player is no longer following them or they're not going to scare Chief Oliver.
            //Turn the Ghost ambience off.
            if(SoundEffectManager.Instance && SoundEffectManager.Instance.GhostAmbience)
            {
                SoundEffectManager.Instance.GhostAmbience.gameObject.SetActive(false);
            }
        }

        GameFade.Instance.FadeOut = false;
        // _onLoad is cleared after it runs so the next load does not repeat it; it runs last so it
        // sees the fully set-up scene.
        if(_onLoad != null)
        {
            _onLoad();
            _onLoad = null;
        }
    }
}
