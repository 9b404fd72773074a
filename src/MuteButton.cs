/*
 * Toggles music between silence and a remembered volume, and shows MuteSymbol every frame while
 * the music manager reports the music off.
 */
using UnityEngine;

public class MuteButton : MonoBehaviour
{
    public GameObject MuteSymbol;
    private float _previousVolume = 0.1f;

    void Start()
    {
        
    }

    void Update()
    {
        if (MusicManager.Instance._on)
            MuteSymbol.SetActive(false);
        else
            MuteSymbol.SetActive(true);
    }

    public void OnClick()
    {
        if (!MusicManager.Instance._on)
        {
            MusicManager.Instance.ChangeVolume(_previousVolume);
        }
        else
        {
            // Remembers the current level so the next click restores it.
            _previousVolume = MusicManager.Instance.GlobalVolume;
            MusicManager.Instance.ChangeVolume(0);
        }
    }
}
