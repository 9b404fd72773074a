/*
 * Runs a multi-level radial selection wheel. Each frame, Update maps the mouse or left stick to a
 * slice index in CurrentHover and turns MaskImage to highlight that slice. OnClick acts on the
 * slice; it is fired by the backplate button or by gamepad interact. Infos holds one entry per
 * wheel, and Initialize switches CurrentMenu between them. Wheel 0 opens wheel Id+1, wheels 1 and
 * 2 set or remove FaceState and WalkState, and wheel 3 starts a task.
 */
using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[Serializable]
public class RadialMenuPiece
{
    public Sprite Sprite;
    /// <summary>
    /// The meaning of Id depends on the wheel. On wheel 0 it opens wheel Id+1, and on wheels 1 and
    /// 2 it is the stat value to store, with a value below 1 removing the stat. On wheel 3 it is a
    /// key into BaseTask.AllTasksById.
    /// </summary>
    public int Id;
}
[Serializable]
public class RadialMenuInfo
{
    public string Name;
    public GameObject Menu;
    /// <summary>
    /// The array index is the slice index computed in Update, so entry 0 is centred straight up and
    /// later entries follow clockwise.
    /// </summary>
    public RadialMenuPiece[] Pieces;
    public Image[] Bars;
    public Image[] Icons;
}
public class RadialMenu : MonoBehaviour
{
    public RadialMenuInfo[] Infos;
    public Action<int> Callback;
    public Button[] CloseButtons;
    /// <summary>
    /// A value of -1 means no slice is hovered, and OnClick ignores clicks while it holds that
    /// value.
    /// </summary>
    public int CurrentHover = -1;
    private void Start()
    {
        foreach (var closeButton in CloseButtons)
        {
            closeButton.onClick.AddListener(OnCloseClicked);
        }

        BackplateButton.onClick.AddListener(OnClick);
    }

    private void OnCloseClicked()
    {
        GameData.Instance.CloseRadialMenu();
    }

    private void OnClick()
    {
        if (CurrentHover != -1)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            
            if (CurrentMenu == 0)
            {
                Initialize(Infos[0].Pieces[CurrentHover].Id + 1);
            }
            else if (CurrentMenu == 1)
            {
                if (Infos[CurrentMenu].Pieces[CurrentHover].Id < 1)
                {
                    GameData.Instance.PlayerCharacter.RemoveStat("FaceState");
                }
                else
                {
                    GameData.Instance.PlayerCharacter.SetStat("FaceState", Infos[CurrentMenu].Pieces[CurrentHover].Id);
                }
                GameData.Instance.CloseRadialMenuFull();
            }
            else if (CurrentMenu == 2)
            {
                if (Infos[CurrentMenu].Pieces[CurrentHover].Id < 1)
                {
                    GameData.Instance.PlayerCharacter.RemoveStat("WalkState");
                }
                else
                {
                    GameData.Instance.PlayerCharacter.SetStat("WalkState", Infos[CurrentMenu].Pieces[CurrentHover].Id);
                }
                GameData.Instance.CloseRadialMenuFull();
            }
            else if (CurrentMenu == 3)
            {
                // The wheel closes before the priority check, so a blocked choice still dismisses
                // it. A current task with priority below 2 is kept and nothing new starts.
                GameData.Instance.CloseRadialMenuFull();
                if (GameData.Instance.PlayerCharacter.CurrentTask != null 
                    && GameData.Instance.PlayerCharacter.CurrentTask.BaseTask.Priority < 2)
                {
                    CurrentHover = -1;
                    return;
                }
                GameData.Instance.PlayerCharacter.CancelTask();
                GameData.Instance.PlayerCharacter.CurrentTask = new CurrentTask
                {
                    BaseTask = BaseTask.AllTasksById[Infos[CurrentMenu].Pieces[CurrentHover].Id],
                    Status = new Dictionary<string, string>(),
                    TargetEntity = null,
                    Targets = new Dictionary<int, Item>()
                };
                GameData.Instance.PlayerCharacter.TaskTime = GameData.Instance.PlayerCharacter.CurrentTask.BaseTask.Length ?? 0;
            }
            // Clearing the hover means a second click does nothing until Update finds a slice
            // again.
            CurrentHover = -1;
        }
    }

    private void Update()
    {
        if (!GameData.Instance)
        {
            return;
        }

        if (GameInputManager.GamepadActive)
        {
            Vector2 direction = GameInputManager.LeftStick;
            
            // A stick deflection under 0.1 keeps the previous hover, so interact still picks the
            // last slice after the stick is released.
            if (direction.sqrMagnitude < 0.01f)
            {
                if (GameInputManager.InteractPressed)
                {
                    OnClick();
                }
                return;
            }
            
            MaskImage.gameObject.SetActive(true);
        
            // Vector2.Angle is unsigned, and the cross product's z is minus the direction's x.
            // Mirroring right-hand directions gives an angle of 0 to 360 measured
            // counter-clockwise from up, so right is 270 and left is 90.
            float angle = Vector2.Angle(Vector2.up, direction);

            var val = Vector3.Cross(Vector2.up, direction).z;
            if (val < 0f)
            {
                angle = 360 - angle;
            }

            float chunkSize = 360f / Infos[CurrentMenu].Pieces.Length;
            // Adding half a slice centres each slice on its direction, and the negative divisor
            // turns the index clockwise. With 4 pieces, up gives 45, floor(-0.5) = -1, and
            // (-1+1+4)%4 = 0. Right gives 315, floor(-3.5) = -4, and index 1.
            angle += chunkSize / 2f;
        
            CurrentHover = (Mathf.FloorToInt(angle / -chunkSize) + 1 + Infos[CurrentMenu].Pieces.Length) % Infos[CurrentMenu].Pieces.Length;
        
            // Turns the one-slice mask wedge onto the hovered slice; with 4 pieces and hover 0 the
            // rotation is 135 degrees.
            MaskImage.rectTransform.rotation = Quaternion.Euler(0, 0, (CurrentHover - 0.5f) * -chunkSize + 90);
            MaskImage.fillAmount = 1f/(Infos[CurrentMenu].Pieces.Length);
            
            if (GameInputManager.InteractPressed)
            {
                OnClick();
            }
        }
        else
        {
            Vector2 localPoint;
            // A mouse point counts only if it lies inside Backplate's rect and closer to its
            // centre than Radius, so the rect's corners select nothing. Leaving that area clears
            // the hover.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Backplate, Mouse.current.position.ReadValue(), GameData.Instance.UICamera, out localPoint);
            bool inside = false;
            if (Backplate.rect.Contains(localPoint))
            {
                inside = (Backplate.rect.center - localPoint).magnitude < Radius;
            }

            if (inside)
            {
                MaskImage.gameObject.SetActive(true);
        
                float angle = Vector2.Angle(Vector2.up, localPoint - Backplate.rect.center);

                var val = Vector3.Cross(Vector2.up, localPoint - Backplate.rect.center).z;
                if (val < 0f)
                {
                    angle = 360 - angle;
                }

                float chunkSize = 360f / Infos[CurrentMenu].Pieces.Length;
                angle += chunkSize / 2f;
        
                CurrentHover = (Mathf.FloorToInt(angle / -chunkSize) + 1 + Infos[CurrentMenu].Pieces.Length) % Infos[CurrentMenu].Pieces.Length;
        
                MaskImage.rectTransform.rotation = Quaternion.Euler(0,0,(CurrentHover - 0.5f) * -chunkSize + 90);
                MaskImage.fillAmount = 1f/(Infos[CurrentMenu].Pieces.Length);
                return;
            }
            
            CurrentHover = -1;
            MaskImage.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Clears the hover and highlight so no slice from the previous wheel stays selected, then
    /// leaves only Infos[menu].Menu active.
    /// </summary>
    internal void Initialize(int menu)
    {
        CurrentHover = -1;
        MaskImage.gameObject.SetActive(false);
        CurrentMenu = menu;
        for (int i = 0; i < Infos.Length; i++)
        {
            Infos[i].Menu.SetActive(i == menu);
        }
    }

    public Image MaskImage;
    public RectTransform Backplate;
    public float Radius;
    public Button BackplateButton;
    public int CurrentMenu = 0;
}
