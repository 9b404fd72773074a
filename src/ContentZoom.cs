/*
 * Shows a zoomable, scrollable map with head markers and hoverable regions, and fast-travels to
 * the region under the pointer when the map's button is clicked. Each OnEnable gathers the player,
 * household members still tracked, active quest targets and, optionally, every character, then
 * turns each one's world XZ position into map coordinates by barycentric interpolation inside a
 * configured triangle mesh, and scrolls the view to centre on the player. Update runs every frame:
 * in gamepad mode it moves a cursor and can snap it to a fast-travel region, otherwise it reads
 * the mouse and zooms about the pointer. In both modes it hit-tests region polygons to fill
 * MapInfoHover and set _currentInfo, which OnClick reads. Head markers are pooled across enables
 * through CharacterToHeads and UnusedHeads, and ZoomAmount ties the zoom level to the player
 * marker's counter-scale.
 */
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public class ContentZoom : MonoBehaviour
{
    /// <summary>
    /// Bounds for ZoomAmount, the uniform local scale of this transform; mouse zoom clamps into
    /// this range.
    /// </summary>
    public float MinZoom = 0.26f;
    public float MaxZoom = 1.6f;
    /// <summary>
    /// Zoom per unit of scroll input, applied multiplicatively: with input 1 and 0.1, zoom grows by
    /// a factor of 1.1.
    /// </summary>
    public float StepScalar = 0.1f;
    /// <summary>
    /// Gamepad cursor speed in local units per second, multiplied by left stick deflection.
    /// </summary>
    public float GamepadSpeed = 150.0f;
    public ScrollRect ScrollRect;
    public RectTransform ParentRect;
    public RectTransform ImageRect;
    public MapInfoHover MapInfoHover;
    public MapInfo[] MapInfos;
    public Button ThisButton;
    public CharacterSpriteReferencesFlat HeadPrefab;
    public Transform HeadsParent;
    /// <summary>
    /// Markers placed beforehand; the first one's scale becomes the base marker scale, so the list
    /// must not be empty, and on the first enable all of them go into the unused pool.
    /// </summary>
    public List<CharacterSpriteReferencesFlat> Heads;
    public TabbedMenu Parent;
    public Selectable Selectable;
    public Image Cursor;

    /// <summary>
    /// Unscaled ImageRect size, captured on the first enable and used as the base content size when
    /// working out scroll after a zoom.
    /// </summary>
    private Vector2 _originalDimensions;
    /// <summary>
    /// Region currently under the cursor or pointer, set and cleared by Update and read by OnClick.
    /// </summary>
    private MapInfo _currentInfo;

    void Start()
    {
        ThisButton.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        // Nothing happens unless the hovered region allows fast travel; _currentInfo is null
        // whenever no region is hovered.
        if (_currentInfo != null && _currentInfo.FastTravel)
        {
            // Travel is blocked only while bake-off data exists and reports Running.
            if (GameData.Instance.BakeOffData == null || GameData.Instance.BakeOffData.Running == false)
            {
                GameData.Instance.FastTravel(_currentInfo.Scene, _currentInfo.Location);
            }
        }
    }

    /// <summary>
    /// Characters mapped to the markers now in use, plus a pool of hidden markers that are reused
    /// before a new one is instantiated; markers are never destroyed.
    /// </summary>
    Dictionary<Character, CharacterSpriteReferencesFlat> CharacterToHeads = new Dictionary<Character, CharacterSpriteReferencesFlat>();
    List<CharacterSpriteReferencesFlat> UnusedHeads = new List<CharacterSpriteReferencesFlat>();
    /// <summary>
    /// Current zoom, kept equal to transform.localScale.x after every change.
    /// </summary>
    float ZoomAmount = 1.0f;
    void OnEnable()
    {
        // Registers the map with the parent menu; OnDisable removes it again, so each enable and
        // disable pair leaves Menu balanced.
        Parent.Menu.Add(Selectable);
        Parent.SetDownSelectable(Selectable);
        // The first enable records the baseline scale, content size and marker scale; every later
        // enable resets zoom to that baseline, so the map always reopens at its original zoom.
        if (ZoomSet)
        {
            ZoomAmount = OriginalZoom;
            transform.localScale = new Vector3(ZoomAmount, ZoomAmount, ZoomAmount);
        }
        else
        {
            ZoomAmount = transform.localScale.x;
            _originalDimensions = new Vector2(ImageRect.rect.width, ImageRect.rect.height);
            CharacterZoom = Heads[0].transform.localScale.x;
            OriginalZoom = ZoomAmount;
            ZoomSet = true;
            // Filling the pool only on the first enable keeps markers from being added to it
            // twice.
            UnusedHeads.AddRange(Heads);
        }

        string scene = GameData.Instance._atlas.CurrentScene;
        // The player is always the first entry, so the player's head is placed before any other.
        List<Character> characters = new List<Character>()
        {
            GameData.Instance.PlayerCharacter
        };
        List<Character> toRemove = new List<Character>();
        // This prunes GameData.Tracking itself, not a local copy, so a character with no house, or
        // a house other than the player's, stays untracked after the map closes.
        foreach (var character in GameData.Instance.Tracking) //Remove tracking from residents outside the house
        {
            if (!GameData.Instance.CharacterToHouses.ContainsKey(character) || GameData.Instance.CharacterToHouses[character] != GameData.Instance.PlayerHouse)
            {
                toRemove.Add(character);
            }
        }
        foreach (var rem in toRemove)
        {
            GameData.Instance.Tracking.Remove(rem);
        }

        characters.AddRange(GameData.Instance.Tracking);

        // These additions are not de-duplicated, so a character listed more than once just has the
        // same marker positioned again.
        if (GameData.Instance.ShowAllHeads)
        {
            characters.AddRange(GameData.Instance.Professions.Keys);
            characters.AddRange(GameData.Instance.CurrentSimulation.AllCharacters);
        }

        //Tutorials for visiting predefined characters
        for (int i = 0; i < GameData.Instance.Quests.Count; i++)
        {
            // For each active quest that passes CheckQuestComplete(0, true), the first character
            // of a TURN_IN first requirement is marked; if there is none, the quest giver is
            // marked, in both cases only when not already listed.
            if (GameData.Instance.Quests[i].Status == QuestStatus.ACTIVE && GameData.Instance.Quests[i].CheckQuestComplete(0, true))
            {
                if (GameData.Instance.Quests[i].Requirements != null && GameData.Instance.Quests[i].Requirements.Count > 0 && GameData.Instance.Quests[i].Requirements[0].Type == QuestRequirementType.TURN_IN && GameData.Instance.Quests[i].Requirements[0].Characters != null && GameData.Instance.Quests[i].Requirements[0].Characters.Count > 0)
                {
                    Character visit = GameData.Instance.Quests[i].Requirements[0].Characters[0];
                    if (!characters.Contains(visit))
                    {
                        characters.Add(visit);
                    }
                }
                else if (!characters.Contains(GameData.Instance.Quests[i].QuestGiver))
                {
                    characters.Add(GameData.Instance.Quests[i].QuestGiver);
                }
            }
        }
        //Remove old, unused heads
        List<Character> removeHeads = new List<Character>();
        // Markers whose characters dropped out of the list are hidden and pooled; the keys are
        // gathered first and removed afterwards because a Dictionary can't be changed while it is
        // being enumerated.
        foreach (var head in CharacterToHeads)
        {
            if (!characters.Contains(head.Key))
            {
                removeHeads.Add(head.Key);
                UnusedHeads.Add(head.Value);
                head.Value.gameObject.SetActive(false);
            }
        }
        for (int i = 0; i < removeHeads.Count; i++)
        {
            CharacterToHeads.Remove(removeHeads[i]);
        }

        // Config entry for the current scene, or null if none exists, in which case even the
        // player's marker ends up hidden.
        CharacterToMapScene characterMap = null;
        for (int i = 0; i < GameData.Instance.ConfigData.CharacterToMap.Scenes.Length; i++)
        {
            if (GameData.Instance.ConfigData.CharacterToMap.Scenes[i].Scene == scene)
            {
                characterMap = GameData.Instance.ConfigData.CharacterToMap.Scenes[i];
                break;
            }
        }

        for (int i = 0; i < characters.Count; i++)
        {
            Character character = characters[i];
            // The player always counts as being in the current scene; anyone else uses
            // Location.Scene, or null when Location is null.
            string characterScene = (character == GameData.Instance.PlayerCharacter) ? scene : character.Location == null ? null : character.Location.Scene;

            Vector2 position = default;
            bool found = false;

            CharacterToMapScene currentMap = null;
            // In the current scene, live positions are used: the Player object's transform, or
            // FindCharacter for others; a character FindCharacter can't locate is skipped before
            // any marker is assigned to it.
            if (characterScene == scene)
            {
                currentMap = characterMap;
                if (character == GameData.Instance.PlayerCharacter)
                {
                    GameObject player = GameObject.Find("Player");
                    position = new Vector2(player.transform.position.x, player.transform.position.z);
                }
                else
                {
                    var pos = GameData.Instance.FindCharacter(character);
                    if (pos == null)
                    {
                        continue;
                    }
                    position = pos.Value;
                }
            }
            else
            {
                // Another scene maps to the first entry whose Scene matches, or to an entry that
                // lists this scene and first location name in ExtraLocations; that second case
                // sets found, so the marker goes to the entry's first point instead of being
                // interpolated. The inner break leaves only the ExtraLocations loop, so a later
                // entry whose Scene matches still replaces currentMap.
                for (int j = 0; j < GameData.Instance.ConfigData.CharacterToMap.Scenes.Length; j++)
                {
                    if (GameData.Instance.ConfigData.CharacterToMap.Scenes[j].Scene == characterScene)
                    {
                        currentMap = GameData.Instance.ConfigData.CharacterToMap.Scenes[j];
                        break;
                    }
                    else
                    {
                        for (int k = 0; k < GameData.Instance.ConfigData.CharacterToMap.Scenes[j].ExtraLocations.Length; k++)
                        {
                            var extra = GameData.Instance.ConfigData.CharacterToMap.Scenes[j].ExtraLocations[k];
                            if (extra.Scene == characterScene && extra.Location == character.Location.First.Name)
                            {
                                currentMap = GameData.Instance.ConfigData.CharacterToMap.Scenes[j];
                                found = true;
                                break;
                            }
                        }
                    }
                }
                if (currentMap != null)
                {
                    // Between two path points, the position is weighted by distance: with First
                    // x=0, Second x=4, DistanceFromFirst 3 and DistanceToNextPoint 1, x = (0*1 +
                    // 4*3) / 4 = 3; within 0.1 of First, First is used as is.
                    if (character.Location.DistanceFromFirst > 0.1f && character.Location.Second != null)
                    {
                        position = (new Vector2(character.Location.First.Position.x, character.Location.First.Position.z) * (character.Location.DistanceToNextPoint) + new Vector2(character.Location.Second.Position.x, character.Location.Second.Position.z) * (character.Location.DistanceFromFirst)) / (character.Location.DistanceFromFirst + character.Location.DistanceToNextPoint);
                    }
                    else
                    {
                        position = new Vector2(character.Location.First.Position.x, character.Location.First.Position.z);
                    }
                }
            }

            // Marker lookup order: the one already assigned, then the first pooled one, then a new
            // instance under HeadsParent.
            CharacterSpriteReferencesFlat head = null;
            if (CharacterToHeads.ContainsKey(character))
            {
                head = CharacterToHeads[character];
            }
            else if (UnusedHeads.Count > 0)
            {
                head = UnusedHeads[0];
                UnusedHeads[0].Character = character;
                UnusedHeads.RemoveAt(0);
                CharacterToHeads[character] = head;
            }
            else
            {
                head = Instantiate(HeadPrefab, HeadsParent);
                head.Character = character;
                CharacterToHeads[character] = head;
            }

            // A character with no map entry keeps its marker in CharacterToHeads, but the marker
            // is hidden.
            if (currentMap == null)
            {
                head.gameObject.SetActive(false);
            }
            else
            {
                head.gameObject.SetActive(true);
                // Triangle mapping applies only when the mesh has triangles and the character did
                // not match through ExtraLocations; otherwise the marker sits on the entry's first
                // MapPoint.
                if (!found && currentMap.Triangles != null && currentMap.Triangles.Length > 0)
                {
                    GameObject player = GameObject.Find("Player");

                    int currentIndex = -1;
                    for (int index = 0; index < currentMap.Triangles.Length; index++)
                    {
                        // Uses the first triangle whose world-space XZ corners contain the
                        // position.
                        if (PlayerScript.PointInPolygon(position, new[] { new Vector2(currentMap.Points[currentMap.Triangles[index].First].WorldPoint.x, currentMap.Points[currentMap.Triangles[index].First].WorldPoint.z), new Vector2(currentMap.Points[currentMap.Triangles[index].Second].WorldPoint.x, currentMap.Points[currentMap.Triangles[index].Second].WorldPoint.z), new Vector2(currentMap.Points[currentMap.Triangles[index].Third].WorldPoint.x, currentMap.Points[currentMap.Triangles[index].Third].WorldPoint.z) }))
                        {
                            currentIndex = index;
                            break;
                        }
                    }
                    // When the position lies outside every triangle, the triangle with the nearest
                    // edge is chosen, and the barycentric weights below may then be negative,
                    // placing the marker outside that triangle's map image in proportion.
                    if (currentIndex == -1)
                    {
                        float min = float.MaxValue;

                        for (int triangle = 0; triangle < currentMap.Triangles.Length; triangle++)
                        {
                            var worldPoints = new[] { new Vector2(currentMap.Points[currentMap.Triangles[triangle].First].WorldPoint.x, currentMap.Points[currentMap.Triangles[triangle].First].WorldPoint.z), new Vector2(currentMap.Points[currentMap.Triangles[triangle].Second].WorldPoint.x, currentMap.Points[currentMap.Triangles[triangle].Second].WorldPoint.z), new Vector2(currentMap.Points[currentMap.Triangles[triangle].Third].WorldPoint.x, currentMap.Points[currentMap.Triangles[triangle].Third].WorldPoint.z) };
                            for (int point = 0; point < worldPoints.Length; point++)
                            {
                                Vector2 v = worldPoints[point];
                                Vector2 w = worldPoints[(point + 1) % worldPoints.Length];

                                // Return minimum distance between line segment vw and point p
                                float l2 = Vector2.Distance(v, w);
                                bool zero = l2 < float.Epsilon;
                                if (zero)    // v == w case
                                    continue;    // Area for line is 0

                                // Consider the line extending the segment, parameterized as v + t (w - v).
                                // We find projection of point p onto the line. 
                                // It falls where t = [(p-v) . (w-v)] / |w-v|^2
                                // We clamp t from [0,1] to handle points outside the segment.
                                float t = Mathf.Max(0, Math.Min(1, Vector2.Dot(position - v, w - v) / (l2 * l2)));
                                Vector2 projection = v + t * (w - v);  // Projection falls on the segment
                                float distance = Vector2.Distance(projection, position);
                                if (distance < min)
                                {
                                    min = distance;
                                    currentIndex = triangle;
                                }
                            }
                        }
                    }

                    // Weights a, b and c belong to the First, Second and Third corners and sum to
                    // 1. For corners (0,0), (1,0), (0,1) and position (0.25,0.25): denominator 1,
                    // a = 0.5, b = 0.25, c = 0.25. The same weights then blend the corners'
                    // MapPoints into the marker's anchored position.
                    var triPoints = new[] { new Vector2(currentMap.Points[currentMap.Triangles[currentIndex].First].WorldPoint.x, currentMap.Points[currentMap.Triangles[currentIndex].First].WorldPoint.z), new Vector2(currentMap.Points[currentMap.Triangles[currentIndex].Second].WorldPoint.x, currentMap.Points[currentMap.Triangles[currentIndex].Second].WorldPoint.z), new Vector2(currentMap.Points[currentMap.Triangles[currentIndex].Third].WorldPoint.x, currentMap.Points[currentMap.Triangles[currentIndex].Third].WorldPoint.z) };

                    // Find the barycentric coordinate of the point.
                    float denominator = ((triPoints[1].y - triPoints[2].y) * (triPoints[0].x - triPoints[2].x) + (triPoints[2].x - triPoints[1].x) * (triPoints[0].y - triPoints[2].y));
                    float a = ((triPoints[1].y - triPoints[2].y) * (position.x - triPoints[2].x) + (triPoints[2].x - triPoints[1].x) * (position.y - triPoints[2].y)) / denominator;
                    float b = ((triPoints[2].y - triPoints[0].y) * (position.x - triPoints[2].x) + (triPoints[0].x - triPoints[2].x) * (position.y - triPoints[2].y)) / denominator;
                    float c = 1 - a - b;
                    head.GetComponent<RectTransform>().anchoredPosition = (Vector2)(currentMap.Points[currentMap.Triangles[currentIndex].First].MapPoint * a + currentMap.Points[currentMap.Triangles[currentIndex].Second].MapPoint * b + currentMap.Points[currentMap.Triangles[currentIndex].Third].MapPoint * c);
                }
                else
                {
                    // Without a usable mesh, the entry's first point serves as one fixed spot on
                    // the map for everyone mapped there.
                    head.GetComponent<RectTransform>().anchoredPosition = new Vector2(currentMap.Points[0].MapPoint.x, currentMap.Points[0].MapPoint.y);
                }

                head.enabled = true;

                if (character == GameData.Instance.PlayerCharacter)
                {
                    // Centres the scroll on the player marker: normalizedX is the marker's
                    // fraction across the content and width is the fraction visible at this zoom.
                    // With normalizedX 0.5 and width 0.25, the scroll is (0.5 - 0.125) / 0.75 =
                    // 0.5; with normalizedX 0.1 it goes negative and is clamped to 0.
                    float x = head.GetComponent<RectTransform>().anchoredPosition.x;
                    float cameraX = x - ScrollRect.content.rect.x;
                    float normalizedX = cameraX / ScrollRect.content.rect.width;
                    float y = head.GetComponent<RectTransform>().anchoredPosition.y;
                    float cameraY = y - ScrollRect.content.rect.y;
                    float normalizedY = cameraY / ScrollRect.content.rect.height;
                    float width = ParentRect.rect.width / (ScrollRect.content.rect.width * ZoomAmount);
                    float height = ParentRect.rect.height / (ScrollRect.content.rect.height * ZoomAmount);
                    ScrollRect.horizontalNormalizedPosition = (normalizedX - width / 2) / (1 - width);
                    ScrollRect.verticalNormalizedPosition = (normalizedY - height / 2) / (1 - height);
                    ScrollRect.horizontalNormalizedPosition = Mathf.Clamp(ScrollRect.horizontalNormalizedPosition, 0, 1); //Don't go off the edge
                    ScrollRect.verticalNormalizedPosition = Mathf.Clamp(ScrollRect.verticalNormalizedPosition, 0, 1); //Don't go off the edge
                    // Only the player's marker is counter-scaled. At this point ZoomAmount always
                    // equals OriginalZoom, so the scale comes out as CharacterZoom.
                    head.transform.localScale = Vector3.one * (CharacterZoom * OriginalZoom / ZoomAmount);
                }
            }
        }
        // In gamepad mode the cursor starts at the viewport's centre, the average of its four
        // world corners, and the map is selected so Update drives the cursor.
        if (GameInputManager.GamepadActive)
        {
            RectTransform viewport = ScrollRect.viewport;
            Vector3[] worldCorners = new Vector3[4];
            viewport.GetWorldCorners(worldCorners);
            Cursor.gameObject.SetActive(true);
            Cursor.transform.position = (worldCorners[0] + worldCorners[1] + worldCorners[2] + worldCorners[3]) / 4;
            EventSystem.current.SetSelectedGameObject(Selectable.gameObject);
        }
    }
    void OnDisable()
    {
        Parent.Menu.Remove(Selectable);
    }


    /// <summary>
    /// Base marker scale and baseline map scale, recorded on the first enable once ZoomSet is still
    /// false.
    /// </summary>
    float CharacterZoom;
    float OriginalZoom;
    Vector3 diff;
    bool ZoomSet = false;
    /// <summary>
    /// Edge flags for the right stick, so one push past the threshold snaps the cursor once, not
    /// every frame.
    /// </summary>
    bool _leftDown;
    bool _rightDown;
    void Update()
    {
        bool found = false;
        if (GameInputManager.GamepadActive)
        {
            // When selection leaves the map, the cursor and hover panel are hidden, but
            // _currentInfo keeps its last value.
            if (EventSystem.current.currentSelectedGameObject != Selectable.gameObject)
            {
                Cursor.gameObject.SetActive(false);
                MapInfoHover.gameObject.SetActive(false);
                return;
            }
            RectTransform viewport = ScrollRect.viewport;
            Vector3[] worldCorners = new Vector3[4];
            viewport.GetWorldCorners(worldCorners);
            Vector3[] scrollCorners = new Vector3[4];
            ScrollRect.content.GetWorldCorners(scrollCorners);
            // Brings the cursor back to the viewport centre when selection returns to the map.
            if (EventSystem.current.currentSelectedGameObject == Selectable.gameObject && !Cursor.isActiveAndEnabled)
            {
                Cursor.gameObject.SetActive(true);
                Cursor.transform.position = (worldCorners[0] + worldCorners[1] + worldCorners[2] + worldCorners[3]) / 4;
            }
            Vector2 left = GameInputManager.LeftStick;
            // Unscaled delta time keeps the cursor moving while timeScale is zero; the clamp uses
            // GetWorldCorners order, where 0 is bottom-left, 1 is top-left and 2 is top-right.
            Cursor.transform.localPosition += new Vector3(left.x, left.y) * GamepadSpeed * Time.unscaledDeltaTime;
            Cursor.transform.position = new Vector3(Mathf.Clamp(Cursor.transform.position.x, worldCorners[0].x, worldCorners[2].x), Mathf.Clamp(Cursor.transform.position.y, worldCorners[0].y, worldCorners[1].y), Cursor.transform.position.z);
            if (EventSystem.current.currentSelectedGameObject == Selectable.gameObject)
            {
                // Snaps to the fast-travel region nearest along X strictly to the left, skipping
                // the current one: with the cursor at x 100 and images at 40 and 80, the one at 80
                // wins.
                if (GameInputManager.RightStick.x < -0.5)
                {
                    if (!_leftDown)
                    {
                        MapInfo next = null;
                        float closest = float.MaxValue;
                        foreach (var map in MapInfos)
                        {
                            if (map.FastTravel && _currentInfo != map && map.Image.transform.position.x < Cursor.transform.position.x)
                            {
                                if (Cursor.transform.position.x - map.Image.transform.position.x < closest)
                                {
                                    closest = Cursor.transform.position.x - map.Image.transform.position.x;
                                    next = map;
                                }
                            }
                        }
                        if (next != null)
                        {
                            Cursor.transform.position = next.Image.transform.position;
                            // Adds the image's rect centre, scaled, so the cursor lands on the
                            // image's visual centre even when its pivot isn't centred.
                            var radius = next.Image.rectTransform.rect.center;
                            Cursor.rectTransform.localPosition = Cursor.rectTransform.localPosition + new Vector3(radius.x * next.Image.rectTransform.localScale.x, radius.y * next.Image.rectTransform.localScale.y);
                        }
                    }
                    _rightDown = false;
                    _leftDown = true;
                }
                else if (GameInputManager.RightStick.x > 0.5)
                {
                    if (!_rightDown)
                    {
                        MapInfo next = null;
                        float closest = float.MaxValue;
                        foreach (var map in MapInfos)
                        {
                            if (map.FastTravel && _currentInfo != map && map.Image.transform.position.x > Cursor.transform.position.x)
                            {
                                if (map.Image.transform.position.x - Cursor.transform.position.x < closest)
                                {
                                    closest = map.Image.transform.position.x - Cursor.transform.position.x;
                                    next = map;
                                }
                            }
                        }
                        if (next != null)
                        {
                            Cursor.transform.position = next.Image.transform.position;
                            var radius = next.Image.rectTransform.rect.center;
                            Cursor.rectTransform.localPosition = Cursor.rectTransform.localPosition + new Vector3(radius.x * next.Image.rectTransform.localScale.x, radius.y * next.Image.rectTransform.localScale.y);
                        }
                    }
                    _leftDown = false;
                    _rightDown = true;
                }
                else
                {
                    _leftDown = false;
                    _rightDown = false;
                }
            }
            // The scroll follows the cursor: for content spanning 0 to 2000, a viewport 500 wide
            // and the cursor at 1000, x = (1000 - 250) / 1500 = 0.5.
            float width = worldCorners[2].x - worldCorners[0].x;
            float height = worldCorners[1].y - worldCorners[0].y;
            float totalWidth = scrollCorners[2].x - scrollCorners[0].x;
            float totalHeight = scrollCorners[1].y - scrollCorners[0].y;
            float x = (Cursor.transform.position.x - scrollCorners[0].x  - (width / 2)) / (totalWidth - width);
            float y = (Cursor.transform.position.y - scrollCorners[0].y - (height / 2)) / (totalHeight - height);
            ScrollRect.horizontalNormalizedPosition = Mathf.Clamp(x, 0, 1);
            ScrollRect.verticalNormalizedPosition = Mathf.Clamp(y, 0, 1);
            // The cursor's world point is moved into each region's space by subtracting the
            // region's world position and dividing by lossyScale, then tested against its polygon.
            // The loop doesn't stop at a match, so the last matching region sets the texts and
            // _currentInfo, and index is the region's position in MapInfos.
            if (EventSystem.current.currentSelectedGameObject == Selectable.gameObject)
            {
                int index = 0;
                foreach (var map in MapInfos)
                {
                    if (PlayerScript.PointInPolygon(new Vector2((Cursor.transform.position.x - map.Rect.position.x) / map.Rect.lossyScale.x, (Cursor.transform.position.y - map.Rect.position.y) / map.Rect.lossyScale.y), map.Polygon))
                    {
                        MapInfoHover.SetPosition(Cursor.transform.position);
                        map.Image.enabled = true;
                        found = true;
                        // In demo mode a non-empty DemoDescription is shown as it is, DemoName
                        // goes through GetLocalizedMapString, and DemoTags are picked whenever
                        // DemoName is non-empty.
                        MapInfoHover.Description.text = FarmSceneManager.Singleton.DemoMode && !string.IsNullOrEmpty(map.DemoDescription) ? map.DemoDescription : GameData.GetLocalizedMapString(map.Description); //FARM SIM
                        MapInfoHover.Title.text = FarmSceneManager.Singleton.DemoMode && !string.IsNullOrEmpty(map.DemoName) ? GameData.GetLocalizedMapString(map.DemoName) : GameData.GetLocalizedMapString(map.Name); //FARM SIM
                        MapInfoHover.Tags.text = GameData.Instance.GetMapHoursString(FarmSceneManager.Singleton.DemoMode && !string.IsNullOrEmpty(map.DemoName) ? map.DemoTags : GameData.GetLocalizedMapString(map.Tags), index); //FARM SIM
                        MapInfoHover.Update();
                        MapInfoHover.gameObject.SetActive(true);
                        _currentInfo = map;
                    }
                    else
                    {
                        // Regions not under the cursor keep their image only when AlwaysOn is set.
                        map.Image.enabled = map.AlwaysOn;
                    }
                    index++;
                }
            }
            if (!found)
            {
                MapInfoHover.gameObject.SetActive(false);
                _currentInfo = null;
            }
            if (EventSystem.current.currentSelectedGameObject != Selectable.gameObject)
            {
                Cursor.gameObject.SetActive(false);
                MapInfoHover.gameObject.SetActive(false);
            }
            // Returning here keeps the mouse handling below from running in gamepad mode.
            return;
        }

        Cursor.gameObject.SetActive(false);
        bool found2 = false;
        Vector2 pos = Vector2.zero;
        if (Mouse.current != null && Mouse.current.position != null)
        {
            // The mouse counts only when it converts into ParentRect's local space and lies
            // strictly inside that rect; found2 records this for hovering and zooming.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(ParentRect, Mouse.current.position.ReadValue(), GameData.Instance.UICamera, out pos)) //Intentionally using Instance.UICamera can remove if it causes issues
            {
                if (pos.x > ParentRect.rect.x && pos.y > ParentRect.rect.y && pos.x < ParentRect.rect.x + ParentRect.rect.width && pos.y < ParentRect.rect.y + ParentRect.rect.height)
                {
                    found2 = true;
                }
            }
            if (found2)
            {
                Vector3 world;
                // The same region hit test as in gamepad mode, using the pointer's world point on
                // ParentRect.
                RectTransformUtility.ScreenPointToWorldPointInRectangle(ParentRect, Mouse.current.position.ReadValue(), GameData.Instance.UICamera, out world); //Background is the parent, true position
                int index = 0;
                foreach (var map in MapInfos)
                {
                    if (PlayerScript.PointInPolygon(new Vector2((world.x - map.Rect.position.x) / map.Rect.lossyScale.x, (world.y - map.Rect.position.y) / map.Rect.lossyScale.y), map.Polygon))
                    {
                        map.Image.enabled = true;
                        found = true;
                        MapInfoHover.Description.text = FarmSceneManager.Singleton.DemoMode && !string.IsNullOrEmpty(map.DemoDescription) ? map.DemoDescription : GameData.GetLocalizedMapString(map.Description); //FARM SIM
                        MapInfoHover.Title.text = FarmSceneManager.Singleton.DemoMode && !string.IsNullOrEmpty(map.DemoName) ? GameData.GetLocalizedMapString(map.DemoName) : GameData.GetLocalizedMapString(map.Name); //FARM SIM
                        MapInfoHover.Tags.text = GameData.Instance.GetMapHoursString(FarmSceneManager.Singleton.DemoMode && !string.IsNullOrEmpty(map.DemoName) ? map.DemoTags : GameData.GetLocalizedMapString(map.Tags), index); //FARM SIM
                        MapInfoHover.Update();
                        MapInfoHover.gameObject.SetActive(true);
                        _currentInfo = map;
                    }
                    else
                    {
                        map.Image.enabled = map.AlwaysOn;
                    }
                    index++;
                }
            }
        }
        // Clears the hover panel and _currentInfo when no region is under the pointer, or the
        // pointer is outside the map.
        if (!found)
        {
            MapInfoHover.gameObject.SetActive(false);
            _currentInfo = null;
        }

        // Zooms about the pointer using the right stick's y as scroll input. With ZoomAmount 1,
        // input 1 and StepScalar 0.1, the zoom becomes 1.1, then is clamped to MinZoom and
        // MaxZoom.
        if (found2 && !GameInputManager.GamepadActive && Mathf.Abs(GameInputManager.RightStick.y) > 0.01f)
        {
            Vector2 localpos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ScrollRect.content, Mouse.current.position.ReadValue(), GameData.Instance.UICamera, out localpos);
            // The pointer's fraction across the content, recorded before scaling, so the same
            // content point can be kept under the pointer afterwards.
            float clickX = (localpos.x - ScrollRect.content.rect.x) / ScrollRect.content.rect.width;
            float clickY = (localpos.y - ScrollRect.content.rect.y) / ScrollRect.content.rect.height;
            float direction = ZoomAmount;
            ZoomAmount *= 1.0f + (GameInputManager.RightStick.y * StepScalar);
            ZoomAmount = Mathf.Clamp(ZoomAmount, MinZoom, MaxZoom);
            transform.localScale = new Vector3(ZoomAmount, ZoomAmount, ZoomAmount);
            // When clamping leaves the zoom unchanged, the scroll is not recomputed.
            if (direction != ZoomAmount)
            {
                // clickX times the new content width is the pointer's offset from the content's
                // left edge; subtracting the pointer's offset inside the panel, pos.x minus the
                // rect's x, gives the content offset needed, which is then divided by the
                // scrollable range.
                ScrollRect.horizontalNormalizedPosition = ((clickX * _originalDimensions.x * ZoomAmount) - pos.x + ParentRect.rect.x) / (_originalDimensions.x * ZoomAmount - ParentRect.rect.width);
                ScrollRect.verticalNormalizedPosition = ((clickY * _originalDimensions.y * ZoomAmount) - pos.y + ParentRect.rect.y) / (_originalDimensions.y * ZoomAmount - ParentRect.rect.height);
            }
            ScrollRect.horizontalNormalizedPosition = Mathf.Clamp(ScrollRect.horizontalNormalizedPosition, 0, 1);
            ScrollRect.verticalNormalizedPosition = Mathf.Clamp(ScrollRect.verticalNormalizedPosition, 0, 1);
        }

        // Inertial scrolling that is still pushing past a bound is stopped and pinned exactly to
        // that bound; each axis and direction is checked on its own.
        if (ScrollRect.velocity.x < 0 && Mathf.Abs(ScrollRect.horizontalNormalizedPosition - 1.0f) < 0.001f) //Ok, technically this sets our normalized position to 0.9999713, but that's really close to 1 and now no jarring flick
        {
            ScrollRect.velocity = new Vector2(0, ScrollRect.velocity.y);
            ScrollRect.horizontalNormalizedPosition = 1;
        }
        if (ScrollRect.velocity.x > 0 && Mathf.Abs(ScrollRect.horizontalNormalizedPosition) < 0.001f)
        {
            ScrollRect.velocity = new Vector2(0, ScrollRect.velocity.y);
            ScrollRect.horizontalNormalizedPosition = 0;
        }
        if (ScrollRect.velocity.y < 0 && Mathf.Abs(ScrollRect.verticalNormalizedPosition - 1.0f) < 0.001f) //Ok, technically this sets our normalized position to 0.9999713, but that's really close to 1 and now no jarring flick
        {
            ScrollRect.velocity = new Vector2(ScrollRect.velocity.x, 0);
            ScrollRect.verticalNormalizedPosition = 1;
        }
        if (ScrollRect.velocity.y > 0 && Mathf.Abs(ScrollRect.verticalNormalizedPosition) < 0.001f)
        {
            ScrollRect.velocity = new Vector2(ScrollRect.velocity.x, 0);
            ScrollRect.verticalNormalizedPosition = 0;
        }
    }
}
