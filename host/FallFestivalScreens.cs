// The Fall Festival's screens as their prefabs hold them: the grange stall's screen (the bag's
// boxes made from the item box prefab, the stall's nine boxes), the animal
// chooser with its animal panel prefab, and the witch's prize wheel with its prizes.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static void BuildGrangeScreen(GrangeScreen screen)
    {
        screen.ItemButtonPrefab = PrefabView<ItemBox>("ItemBox", box => Hovering(box)).gameObject;
        screen.BuyableButtons = Views<ItemBox>("StallBox", screen.transform, 9).Select(Hovering).ToList();
        // The bag's boxes four to a row on the left (its rows closer, so that all fit on the
        // screen), the stall's boxes three to a row on the right.
        Lays(screen.SellableItems.transform, -850f, 480f, 4);
        screen.SellableItems.GetComponent<GridLayoutGroup>().cellSize = new Vector2(BoxSize, 80f);
        Grid(300f, 300f, 3, screen.BuyableButtons.ToArray());
        Backdrop(screen);
    }

    // The chooser lists each animal in a panel with a box for its product.
    private static void BuildAnimalChooserOverlay(AnimalChooserOverlay overlay)
    {
        Object.Destroy(overlay.AnimalPanel);
        overlay.AnimalPanel = AnimalPanelPrefab(overlay.Scroll);
    }

    // The wheel turns three times in three seconds, rests a second on its prize and closes: a
    // third of it wins fifty coins, a third ten, and the last third nothing.
    private static void BuildSpinWheelDialog(SpinWheelDialog wheel)
    {
        wheel.SpinTime = 3f;
        wheel.SpinAmount = 3f;
        wheel.SpinCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        wheel.WaitAfterStop = 1f;
        wheel.Sections = new[]
        {
            new SpinWheelSection { Min = 0f, Max = 120f, ItemId = 1, ItemNum = 50 },
            new SpinWheelSection { Min = 120f, Max = 240f, ItemId = 1, ItemNum = 10 },
        };
    }
}
