// Stand-in for Unity's InputSystemUIInputModule: the UI input module of the Input System; holds its settings, and
// sends the UI's submit and cancel (its actions asset's "Submit" and "Cancel" actions) to the EventSystem's selected object,
// and its moves ("Navigate") when the move is made and again while it is held (after a delay, then at a rate);
// each frame it finds the UI object under the mouse and sends pointer exit and enter as that changes, then takes the
// mouse buttons' presses and releases since its last frame: pointer down, up and click to the UI object under the mouse
// or, where there is none, to the world object that a camera's physics raycaster hits.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        private InputActionAsset m_ActionsAsset;

        public float scrollDeltaPerTick { get; set; } = 6f;

        // As the module's actions: each time the action is performed, its event goes to the selected object's
        // own handlers (not its parents'), while the module is enabled.
        public InputActionAsset actionsAsset
        {
            get { return m_ActionsAsset; }
            set
            {
                m_ActionsAsset = value;
                value["Submit"].performed += context => Send(ExecuteEvents.submitHandler);
                value["Cancel"].performed += context => Send(ExecuteEvents.cancelHandler);
                value["Navigate"].performed += context => Navigate(context.ReadValue<Vector2>());
                value["Navigate"].canceled += context => Navigate(Vector2.zero);
            }
        }

        // The engine's defaults: a move held is sent again after half a second, then every tenth.
        private float m_MoveRepeatDelay = 0.5f;
        private float m_MoveRepeatRate = 0.1f;

        // The way of the last move sent (the larger of its axes), how many were sent that way in
        // a row, and when the last was (in unscaled time, which a paused game's menus still have).
        private Vector2 m_LastMoveWay;
        private int m_ConsecutiveMoves;
        private float m_LastMoveTime;

        // As the engine's module does with its move action's value, when the move is made and each
        // frame while it is held: a move a new way goes to the selected object at once, the same
        // way again after the repeat delay and then at the repeat rate; a move let go starts afresh.
        private void Navigate(Vector2 move)
        {
            Vector2 way = Mathf.Abs(move.x) > Mathf.Abs(move.y) ? new Vector2(Mathf.Sign(move.x), 0f) : move.y != 0f ? new Vector2(0f, Mathf.Sign(move.y)) : Vector2.zero;
            if (way != m_LastMoveWay || way == Vector2.zero)
            {
                m_ConsecutiveMoves = 0;
            }
            float wait = m_ConsecutiveMoves > 1 ? m_MoveRepeatRate : m_MoveRepeatDelay;
            EventSystem system = EventSystem.current;
            if (way != Vector2.zero && (m_ConsecutiveMoves == 0 || Time.unscaledTime > m_LastMoveTime + wait)
                && this != null && isActiveAndEnabled && system.currentInputModule == this)
            {
                ExecuteEvents.Execute(system.currentSelectedGameObject, new AxisEventData(system) { moveVector = move }, ExecuteEvents.moveHandler);
                m_ConsecutiveMoves++;
                m_LastMoveTime = Time.unscaledTime;
                m_LastMoveWay = way;
            }
        }

        // The UI object under the mouse when the module last looked.
        private GameObject m_PointerEnter;

        public override bool IsPointerOverGameObject(int pointerId)
        {
            return m_PointerEnter != null;
        }

        // The objects that each mouse button (left, right, middle) pressed and would click.
        private readonly GameObject[] m_PointerPress = new GameObject[3];
        private readonly GameObject[] m_PointerClick = new GameObject[3];

        // The mouse buttons' presses (true) and releases since the module's last frame, in order,
        // each where the mouse was.
        private readonly List<(PointerEventData.InputButton, bool, Vector2)> m_Buttons = new List<(PointerEventData.InputButton, bool, Vector2)>();

        // Stand-in only: a mouse button goes down or up; the module takes it in its next frame.
        internal void MouseButton(PointerEventData.InputButton button, bool down)
        {
            if (isActiveAndEnabled && EventSystem.current.currentInputModule == this)
            {
                m_Buttons.Add((button, down, Mouse.current.position.ReadValue()));
            }
        }

        // As the module does with a button's press or release: a press that is not on the
        // selected object (or in it) clears the selection, and the pointer down goes to the object
        // under the mouse or its nearest parent that takes it (else the one that takes a click);
        // the release sends the pointer up to the one pressed, and a click to it if the object
        // under the mouse (or a parent) that takes a click is still the one pressed.
        private void Press(PointerEventData.InputButton button, bool down, Vector2 position)
        {
            EventSystem system = EventSystem.current;
            GameObject over = Raycast(position);
            foreach (PhysicsRaycaster raycaster in FindObjectsOfType<PhysicsRaycaster>())
            {
                over = over == null && raycaster.isActiveAndEnabled ? raycaster.Raycast(position) : over;
            }
            int i = (int)button;
            PointerEventData eventData = new PointerEventData(system) { button = button, position = position, pressPosition = position, pointerEnter = over };
            eventData.pointerCurrentRaycast = new RaycastResult { gameObject = over };
            if (down)
            {
                GameObject selected = system.currentSelectedGameObject;
                if (selected == null || over == null || !over.transform.IsChildOf(selected.transform))
                {
                    system.SetSelectedGameObject(null);
                }
                m_PointerClick[i] = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                m_PointerPress[i] = ExecuteEvents.ExecuteHierarchy(over, eventData, ExecuteEvents.pointerDownHandler) ?? m_PointerClick[i];
                return;
            }
            eventData.pointerPress = m_PointerPress[i];
            ExecuteEvents.Execute(m_PointerPress[i], eventData, ExecuteEvents.pointerUpHandler);
            if (m_PointerClick[i] != null && m_PointerClick[i] == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
            {
                ExecuteEvents.Execute(m_PointerClick[i], eventData, ExecuteEvents.pointerClickHandler);
            }
            m_PointerPress[i] = m_PointerClick[i] = null;
        }

        // Each frame, a move held; then the pointer's move: the objects it left get their exit
        // (from the one it was over up to the parent shared with the one it is over now), those it
        // came into their enter; then the mouse buttons' presses and releases.
        private void Update()
        {
            EventSystem system = EventSystem.current;
            if (system.currentInputModule != this)
            {
                return;
            }
            Navigate(m_ActionsAsset["Navigate"].ReadValue<Vector2>());
            Vector2 position = Mouse.current.position.ReadValue();
            GameObject over = Raycast(position);
            if (over != m_PointerEnter)
            {
                Move(system, position, over);
            }
            (PointerEventData.InputButton, bool, Vector2)[] buttons = m_Buttons.ToArray();
            m_Buttons.Clear();
            foreach ((PointerEventData.InputButton button, bool down, Vector2 at) in buttons)
            {
                Press(button, down, at);
            }
        }

        private void Move(EventSystem system, Vector2 position, GameObject over)
        {
            Transform shared = over == null || m_PointerEnter == null ? null : over.transform;
            while (shared != null && !m_PointerEnter.transform.IsChildOf(shared))
            {
                shared = shared.parent;
            }
            PointerEventData eventData = new PointerEventData(system) { position = position };
            for (Transform t = m_PointerEnter == null ? null : m_PointerEnter.transform; t != null && t != shared; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, eventData, ExecuteEvents.pointerExitHandler);
            }
            m_PointerEnter = over;
            eventData.pointerEnter = over;
            for (Transform t = over == null ? null : over.transform; t != null && t != shared; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, eventData, ExecuteEvents.pointerEnterHandler);
            }
        }

        // The graphic drawn topmost at this screen point, as the canvas's camera shows the UI that
        // the canvas's root object holds: of the shown graphics that the raycast hits and whose rect
        // holds the point, the one drawn last (later in the hierarchy).
        private static GameObject Raycast(Vector2 position)
        {
            Canvas canvas = FindObjectOfType<Canvas>();
            GameObject top = null;
            if (canvas != null)
            {
                Raycast(canvas.transform.root, position, canvas.worldCamera, ref top);
            }
            return top;
        }

        private static void Raycast(Transform t, Vector2 position, Camera camera, ref GameObject top)
        {
            if (!t.gameObject.activeSelf)
            {
                return;
            }
            Graphic graphic = t.GetComponent<Graphic>();
            if (graphic != null && graphic.enabled && graphic.raycastTarget && graphic.rectTransform != null
                && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, position, camera))
            {
                top = t.gameObject;
            }
            foreach (Transform child in t)
            {
                Raycast(child, position, camera, ref top);
            }
        }

        private void Send<T>(ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
        {
            EventSystem system = EventSystem.current;
            if (this != null && isActiveAndEnabled && system.currentInputModule == this)
            {
                ExecuteEvents.Execute(system.currentSelectedGameObject, new BaseEventData(system), handler);
            }
        }
    }
}
