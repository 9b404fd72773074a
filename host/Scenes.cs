// What the host places in each scene: the game's own components the code needs from that scene,
// with the fields it reads, as Unity would load them from the build's scene files.
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    // The build's first scene: Preroll with its splash screens (blank placeholder images).
    public static Preroll CreatePreroll(int screens)
    {
        GameObject root = new GameObject("Preroll");
        PrerollInfo[] infos = new PrerollInfo[screens];
        for (int i = 0; i < screens; i++)
        {
            GameObject screen = new GameObject("Screen" + i);
            screen.transform.SetParent(root.transform);
            screen.SetActive(false);
            infos[i] = new PrerollInfo
            {
                FadeInTime = 0.5f,
                BetweenFadeTime = 1f,
                FadeOutTime = 0.5f,
                Image = screen.AddComponent<Image>(),
                TurnOn = screen,
                FadeOutColor = new Color(1f, 1f, 1f, 0f),
                FadeInColor = Color.white,
            };
        }
        foreach (PrerollInfo info in infos)
            info.Image.color = info.FadeOutColor;
        // Unity deserializes the scene's fields before Start runs: the component is added to an
        // inactive object, filled in, then activated.
        root.SetActive(false);
        Preroll preroll = root.AddComponent<Preroll>();
        preroll.Infos = infos;
        root.SetActive(true);
        return preroll;
    }
}
