/*
 * Lays out a grid of ButtonsX by ButtonsY buttons as equal squares sized to fit this
 * RectTransform, placing each row and each button within its row. It runs every frame in the
 * editor, and otherwise only once the screen size differs from the size last recorded.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

[ExecuteInEditMode]
public class FitItemsToScreen : MonoBehaviour
{
    public RectTransform Seperator;
    public int ButtonsX = 9;
    public int ButtonsY = 5;
    public float HotbarMargin;
    public float MiddleMargin;
    public float SeperatorOffset;

    public Vector2 Margin = new Vector2(1, 1);

    public float ButtonOriginalSize = 120;

    public RectTransform[] Rows;

    RectTransform _rectTransform;
    RectTransform[] _allButtons;
    Vector2 _lastScreenSize;

    void Start()
    {
        _rectTransform = GetComponent<RectTransform>();

        // Buttons are indexed row by row in the order GetComponentsInChildren returns them, so
        // there must be at least ButtonsX * ButtonsY buttons and at least ButtonsY Rows.
        _allButtons = GetComponentsInChildren<Button>().Select(button => button.GetComponent<RectTransform>()).ToArray();
        _lastScreenSize = new Vector2(Screen.width, Screen.height);
    }

    void Update()
    {
        if (Application.isEditor || (_lastScreenSize.x != Screen.width || _lastScreenSize.y != Screen.height))
        {
            _lastScreenSize = new Vector2(Screen.width, Screen.height);
            float width = (_rectTransform.rect.width - ((ButtonsX + 1) * Margin.x)) / ButtonsX;
            float height = (_rectTransform.rect.height - (ButtonsY * Margin.y)) / ButtonsY;

            // The square size is the smaller fit: a 1000-wide rect with 9 buttons and a margin of
            // 1 gives (1000 - 10) / 9 = 110, and each button is scaled by 110 /
            // ButtonOriginalSize.
            float minSize = Mathf.Min(width, height);

            float middle = _rectTransform.rect.width / 2;

            for (int i = 0; i < ButtonsY; i++)
            {
                if (i == 0)
                {
                    Rows[i].localPosition = new Vector3(0, ((minSize + Margin.y) * ButtonsY - Margin.y) / 2 - minSize / 2, 0);
                }
                else
                {
                    // Rows after the first are pushed down by one extra Margin.y and raised by
                    // HotbarMargin, setting the first row apart from the rest.
                    Rows[i].localPosition = new Vector3(0, -(((i) * (minSize + Margin.y)) + Margin.y) + ((minSize + Margin.y) * ButtonsY - Margin.y) / 2 - minSize / 2 + HotbarMargin, 0);
                }
                for (int j = 0; j < ButtonsX; j++)
                {
                    RectTransform button = _allButtons[i * ButtonsX + j];

                    button.localScale = new Vector3(minSize / ButtonOriginalSize, minSize / ButtonOriginalSize, 1);
                    // Buttons from index ButtonsX / 2 onward (4 with the default 9, by integer
                    // division) are shifted right by MiddleMargin.
                    button.localPosition = new Vector3((j * (minSize + Margin.x)) - ((minSize + Margin.x) * ButtonsX - Margin.x + MiddleMargin) / 2 + minSize / 2 + (j >= ButtonsX / 2 ? MiddleMargin : 0), 0, 0);
                }
            }

        }
    }
}
