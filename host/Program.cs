// The start: a console program that plays the Unity player's part. It builds the first scene
// (Preroll) as the player would, then runs frames and reports what the game does.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        Application.persistentDataPath = System.IO.Path.Combine(Environment.CurrentDirectory, "player-data");
        int persistantLoads = 0;
        SceneManager.SceneBuilders["Persistant"] = scene => persistantLoads++;

        Preroll preroll = Scenes.CreatePreroll(2);
        Color[] last = new Color[preroll.Infos.Length];
        int frames = 0;
        while (persistantLoads == 0 && frames < 10000)
        {
            EngineLoop.RunFrame();
            frames++;
            for (int i = 0; i < preroll.Infos.Length; i++)
            {
                Color c = preroll.Infos[i].Image.color;
                if (Mathf.Abs(c.a - last[i].a) >= 0.25f || (c.a == 1f) != (last[i].a == 1f))
                {
                    Console.WriteLine($"frame {frames,4}: screen {i} alpha {c.a:0.00}");
                    last[i] = c;
                }
            }
        }
        Console.WriteLine($"frame {frames,4}: loaded scene \"Persistant\" ({persistantLoads} time(s))");
        return persistantLoads == 1 ? 0 : 1;
    }
}
