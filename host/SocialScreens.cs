// The screens of social life and family as their prefabs hold them: the date planner, the
// wedding day's move-in dialog with its portraits, the baby, birth and death dialogs, and the
// family tab's members and status bars.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // Portraits of the move-in dialog: six rows for the player's house, four for the spouse's.
    private const int MoveInLeft = 6;
    private const int MoveInRight = 4;

    // The date planner's cancel button is its one cancel button.
    private static void BuildDateOverlay(DateOverlay overlay)
    {
        overlay.CancelButtons = new[] { overlay.CancelButton };
    }

    // The player's side lies in the scroll view's content.
    private static void BuildMoveInOverlay(MoveInOverlay dialog)
    {
        dialog.ScrollRect.viewport = View<RectTransform>("Viewport", dialog.ScrollRect.transform);
        dialog.ScrollRect.content = View<RectTransform>("Content", dialog.ScrollRect.viewport);
        dialog.LeftPortraits = Enumerable.Range(0, MoveInLeft).Select(i => MoveInPortrait("Left" + i, dialog.ScrollRect.content)).ToArray();
        dialog.LeftBlankPortraits = Enumerable.Range(0, MoveInLeft).Select(i => View<RectTransform>("Blank" + i, dialog.ScrollRect.content).gameObject).ToArray();
        dialog.RightPortraits = Enumerable.Range(0, MoveInRight).Select(i => MoveInPortrait("Right" + i, dialog.transform)).ToArray();
    }

    // A move-in slot: the villager's portrait, the married or locked icon, and the button that
    // moves the villager to the other side.
    private static MoveInPortrait MoveInPortrait(string name, Transform parent)
    {
        Transform slot = View<RectTransform>(name, parent);
        Button button = View<Button>("Button", slot);
        return new MoveInPortrait
        {
            Portrait = View<VillagerPortrait>("Portrait", button.transform),
            Icon = View<Image>("Icon", button.transform),
            Button = button,
            Selectable = button
        };
    }
}
