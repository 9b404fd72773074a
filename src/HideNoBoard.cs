using UnityEngine;

/// <summary>
/// Turns ToHide on only while GameData reports a new notice-board entry.
/// </summary>
public class HideNoBoard : MonoBehaviour
{
    public GameObject ToHide;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Does nothing until GameData exists, so ToHide keeps its scene state until then.
        if (GameData.Instance)
        {
            ToHide.SetActive(GameData.Instance.BoardNew);
        }
    }
}
