// The game's screens, dialogs and HUD parts as their prefabs hold them. A screen's references are
// filled the way the prefab holds them, recursively: each view is a child object named after its
// field, with the asked component (a game view is filled in turn); a reference back to a screen
// that holds this one, or to one of the scene's screens, points at that object; a field named
// "...Prefab" is a prefab (outside the scene). Each button the game's code leaves unwired calls its
// handler, found by the button's name (CloseButton -> CloseClick, CloseClicked, OnCloseClick, ...),
// as the prefab wires it; its close and cancel buttons and each scroll view's viewport and content
// are made for every view. What a prefab holds beyond that (its arrays at the sizes the code
// indexes, its list rows) is set by the Build method named after the view's type
// (BuildTabbedMenu(TabbedMenu), ...), in this file and the other parts of Scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // The scene's screens that other views refer to, by type (a type GameData holds more than
    // once is found by the field's name).
    private static readonly Dictionary<Type, List<Component>> sceneScreens = new Dictionary<Type, List<Component>>();
    private static readonly Dictionary<string, Component> sceneScreensByName = new Dictionary<string, Component>();
    // The scene's GameData, which some buttons call.
    private static GameData sceneGame;
    // The views being built, outermost first.
    private static readonly List<Component> viewPath = new List<Component>();

    // GameData's screens: each one whole, and known to the others.
    private static void BuildScreens(GameData data)
    {
        sceneGame = data;
        sceneScreens.Clear();
        sceneScreensByName.Clear();
        List<Component> screens = new List<Component>();
        foreach (FieldInfo field in typeof(GameData).GetFields())
        {
            if (field.GetValue(data) is Component screen && IsGameView(screen.GetType()) && !(screen is GameData))
            {
                if (!sceneScreens.ContainsKey(screen.GetType()))
                {
                    sceneScreens[screen.GetType()] = new List<Component>();
                }
                sceneScreens[screen.GetType()].Add(screen);
                sceneScreensByName[field.Name] = screen;
                screens.Add(screen);
            }
        }
        foreach (Component screen in screens.Distinct())
        {
            Whole(screen);
        }
        // A hover lies under the pointer, which passes through it to what it tells of.
        foreach (Graphic graphic in screens.Where(screen => screen.GetType().Name.EndsWith("Hover")).SelectMany(hover => hover.GetComponentsInChildren<Graphic>(true)))
        {
            graphic.raycastTarget = false;
        }
    }

    private static bool IsGameView(Type type)
    {
        return typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly == typeof(GameData).Assembly;
    }

    // A view whole: its references filled, its buttons wired, then its own Build method.
    public static T Whole<T>(T view) where T : Component
    {
        viewPath.Add(view);
        FillFields(view, view);
        FillParts(view);
        MethodInfo build = typeof(Scenes).GetMethod("Build" + view.GetType().Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { view.GetType() }, null);
        build?.Invoke(null, new object[] { view });
        viewPath.RemoveAt(viewPath.Count - 1);
        return view;
    }

    // The fields of a view, or of a [Serializable] group inside it (its children go under the view).
    private static void FillFields(object target, Component view)
    {
        for (Type t = target.GetType(); t != null && t.Assembly == typeof(GameData).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(InstanceFields))
            {
                if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsNotSerialized || field.IsInitOnly)
                {
                    continue;
                }
                Type type = field.FieldType;
                object value = field.GetValue(target);
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    if (value as UnityEngine.Object == null)
                    {
                        value = Reference(field.Name, type, view);
                        field.SetValue(target, value);
                    }
                    if (value is Button button && button.transform.IsChildOf(view.transform))
                    {
                        Wire(button, field.Name, view);
                    }
                }
                else if (typeof(ScriptableObject).IsAssignableFrom(type) && value as UnityEngine.Object == null && !type.IsAbstract)
                {
                    ScriptableObject asset = ScriptableObject.CreateInstance(type);
                    SceneObjects.FillDefaults(asset);
                    field.SetValue(target, asset);
                }
                else if (value != null && !(value is UnityEngine.Object) && !type.IsArray && !type.IsGenericType && type.IsClass
                    && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly == typeof(GameData).Assembly)
                {
                    FillFields(value, view);
                }
            }
        }
    }

    // What the prefab holds besides its references: its close and cancel buttons (the button of
    // that name where it has one), which the screen's code wires itself; and each scroll view's
    // viewport and the content scrolled in it (the view's own Content, the list its code fills,
    // where it has one scroll view).
    private static void FillParts(Component view)
    {
        foreach (FieldInfo field in view.GetType().GetFields().Where(f => f.FieldType.IsArray && (f.Name == "CloseButtons" || f.Name == "CancelButtons")))
        {
            Type element = field.FieldType.GetElementType();
            if (field.GetValue(view) is Array existing && existing.Length > 0)
            {
                continue;
            }
            string name = field.Name.Substring(0, field.Name.Length - 1);
            Button button = view.GetType().GetField(name)?.GetValue(view) as Button ?? View<Button>(name, view.transform);
            Array buttons = Array.CreateInstance(element, 1);
            buttons.SetValue(element == typeof(GameObject) ? (object)button.gameObject : button, 0);
            field.SetValue(view, buttons);
        }
        // Its close and cancel buttons lie side by side in its top right corner, clear of its other parts.
        Component[] closes = view.GetType().GetFields().Where(f => f.Name.StartsWith("Close") || f.Name.StartsWith("Cancel"))
            .SelectMany(f => f.GetValue(view) is Array array ? array.Cast<object>() : new[] { f.GetValue(view) })
            .Select(close => close is GameObject gameObject ? gameObject.transform : (close as Button)?.transform)
            .Where(close => close != null && close.IsChildOf(view.transform)).Distinct().ToArray();
        Grid(Screen.width * 0.5f - BoxSize * closes.Length, Screen.height * 0.5f - BoxSize, closes.Length, closes);
        FieldInfo[] scrolls = view.GetType().GetFields().Where(f => f.FieldType == typeof(ScrollRect)).ToArray();
        Transform content = view.GetType().GetField("Content")?.GetValue(view) as Transform;
        foreach (FieldInfo field in scrolls)
        {
            ScrollRect scroll = field.GetValue(view) as ScrollRect;
            if (scroll != null && scroll.viewport == null)
            {
                scroll.viewport = View<RectTransform>("Viewport", scroll.transform);
                scroll.content = scrolls.Length == 1 && content is RectTransform list ? list : View<RectTransform>("Content", scroll.viewport);
            }
        }
    }

    // What a reference of a view points at: a screen it lies in, one of the scene's screens or
    // singletons, or a new child (or prefab) holding the asked component.
    private static object Reference(string name, Type type, Component view)
    {
        if (type.IsAbstract)
        {
            type = type == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : null;
            if (type == null)
            {
                return null;
            }
        }
        // A world object's behaviours (a character walking, an entity's object) are never part of
        // a screen: a screen refers to them only once the game hands them over.
        if (type == typeof(WalkingScript) || type == typeof(InteractableData) || type == typeof(Interactable))
        {
            return null;
        }
        if (IsGameView(type))
        {
            for (int i = viewPath.Count - 1; i >= 0; i--)
            {
                if (type.IsInstanceOfType(viewPath[i]))
                {
                    return viewPath[i];
                }
            }
            if (sceneScreensByName.TryGetValue(name, out Component named) && type.IsInstanceOfType(named))
            {
                return named;
            }
            // A screen the scene holds more than once, not named by the field, is left for the
            // view's Build method; a singleton is the scene's own, never a copy.
            if (sceneScreens.TryGetValue(type, out List<Component> screens))
            {
                return screens.Count == 1 ? screens[0] : null;
            }
            if (type.GetField("Instance", BindingFlags.Static | BindingFlags.Public) != null || type.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public) != null
                || type == typeof(PlayerScript) || type == typeof(Game) || type == typeof(ConfigData))
            {
                UnityEngine.Object found = (UnityEngine.Object)typeof(UnityEngine.Object).GetMethod(nameof(UnityEngine.Object.FindObjectOfType)).MakeGenericMethod(type).Invoke(null, null);
                return found != null ? found : null;
            }
        }
        // An item box of the bag, a chest, a list, a wardrobe or the repair screen is its own
        // button, as its prefab holds it, and passes a cancel up to the screen that holds it: the
        // selected box takes submit and cancel.
        if (name == nameof(AbstractItemBox.ThisButton) && (view is ItemBox || view is GenericItemBox && viewPath[0] is RepairScreen || view is CosmeticItemBox))
        {
            SceneObjects.Add<PropogateCancelUp>(view.gameObject);
            return SceneObjects.Add<Button>(view.gameObject);
        }
        // A shop's, a chooser's or a looks screen's box (the dress-up screen, the tailor's and the
        // makeover, screens with no cancel of their own) is its own button too (the selected box
        // takes submit), and leaves a cancel to the game's close of its screen.
        if (name == nameof(AbstractItemBox.ThisButton) && (view is TradeItemBox || view is ItemChooserBox || view is GenericItemBox))
        {
            return SceneObjects.Add<Button>(view.gameObject);
        }
        bool prefab = name.EndsWith("Prefab");
        Component made = View(name, type, prefab ? null : view.transform, prefab);
        return type == typeof(GameObject) ? (object)made.gameObject : made;
    }

    // A new child view of the asked type, whole and active (what the game hides, it hides
    // itself). A prefab is an asset.
    public static Component View(string name, Type type, Transform parent, bool prefab = false)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        gameObject.AddComponent<RectTransform>();
        if (parent != null)
        {
            gameObject.transform.SetParent(parent);
        }
        Component made = gameObject.transform;
        if (type != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(type))
        {
            made = AddComponent(gameObject, type);
            SceneObjects.FillDefaults(made);
            if (made is Selectable selectable && !(made is Scrollbar) && gameObject.GetComponent<Image>() == null)
            {
                // A button draws its backplate and its label.
                selectable.image = SceneObjects.Add<Image>(gameObject);
                if (made is Button)
                {
                    SceneObjects.Make<TextMeshProUGUI>("Text", gameObject.transform, text => text.text = name);
                }
            }
            if (IsGameView(type))
            {
                Whole(made);
            }
        }
        if (prefab)
        {
            EngineLoop.MakeAsset(gameObject);
        }
        gameObject.SetActive(true);
        return made;
    }

    public static T View<T>(string name, Transform parent) where T : Component
    {
        return (T)View(name, typeof(T), parent);
    }

    // Views of one kind, as an array field of the prefab holds them.
    public static T[] Views<T>(string name, Transform parent, int count) where T : Component
    {
        return Enumerable.Range(0, count).Select(i => View<T>(name + i, parent)).ToArray();
    }

    // An item box that shows its item's hover while the pointer rests on it or the pad selects it,
    // as the prefabs of the lists a player reads set it.
    public static T Hovering<T>(T box) where T : AbstractItemBox
    {
        box.HoverInfo = true;
        return box;
    }

    // A list that the game's code fills, at its place on its screen, laid out by the layout group
    // its prefab holds: a column, or a grid of the given columns.
    public static void Lays(Component list, float x, float y, int columns = 0)
    {
        list.transform.localPosition = new Vector3(x, y, 0f);
        if (columns > 0)
        {
            SceneObjects.Add<GridLayoutGroup>(list.gameObject, grid => grid.constraintCount = columns);
        }
        else
        {
            SceneObjects.Add<VerticalLayoutGroup>(list.gameObject);
        }
    }

    // Parts that a screen's prefab lays side by side, each at a place of its own on the screen:
    // from this place, in rows of the given length, a box apart, so that the engine's automatic
    // navigation moves along the rows and columns.
    public static void Grid(float x, float y, int columns, params Component[] parts)
    {
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].transform.position = new Vector3(x + i % columns * BoxSize, y - i / columns * BoxSize, 0f);
        }
    }

    // A prefab (outside the scene, active when instantiated) holding a whole view.
    public static T PrefabView<T>(string name, Action<T> setup = null) where T : Component
    {
        T view = (T)View(name, typeof(T), null, true);
        setup?.Invoke(view);
        return view;
    }

    // The button's handler on the view that holds it, as the prefab wires it: the view's public
    // method named after the button.
    private static void Wire(Button button, string field, Component view)
    {
        string name = field.EndsWith("Button") && field.Length > "Button".Length ? field.Substring(0, field.Length - "Button".Length) : field;
        foreach (string handler in new[] { name + "Click", name + "Clicked", "On" + name + "Click", "On" + name + "Clicked", name + "Pressed", "On" + name, name })
        {
            MethodInfo method = view.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (method != null)
            {
                button.onClick.AddPersistentListener(view, method);
                return;
            }
        }
    }
}
