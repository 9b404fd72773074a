/*
 * Serializable description of one map area: its scene object, name, tags, text, outline polygon,
 * UI image and rect, fast-travel scene and location, and demo text; ToString gives Name.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

[Serializable]
public class MapInfo {
    public GameObject GameObject;
    public string Name;
    public string Tags;
    [TextArea(3,10)]
    public string Description;
    public Vector2[] Polygon;
    public Image Image;
    public RectTransform Rect;

    public bool FastTravel = false;
    public string Scene;
    public string Location;
    public bool AlwaysOn;

    public string DemoName;
    public string DemoTags;
    public string DemoDescription;

    public override string ToString() {
        return Name;
    }
}
