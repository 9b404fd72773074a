using Steamworks;
using System.IO;
using UnityEngine;

/// <summary>
/// Checks at startup that the game runs through Steam. Every failure path, including any exception,
/// ends in Application.Quit; only the editor skips the subscription check.
/// </summary>
public class SteamScript : MonoBehaviour
{


    private AppId_t appId = new AppId_t(0U);
    private bool _initialized = false;
    private string steamText = "steam_appid.txt";

    private void Start()
    {
        try
        {
            //if steam_appid.txt exist then delete
            if (File.Exists(steamText))
            {
                // Removes the local app id file so the game does not run from it. If the file is
                // still there after deleting, the game quits.
                File.Delete(steamText);

                //check if steam_appid.txt still exists
                if (File.Exists(steamText))
                {
                    Application.Quit();
                }
            }
            SteamAPI.RestartAppIfNecessary(appId);

            // Looks for installed Steam application then inits Steamworks
            _initialized = SteamAPI.Init();

            // What follows "Steam authentication."
            if (_initialized)
            {
                // The following lines tells the program if the game is not installed or if the program 
                // is "ran" via Steam run.
                SteamApps.BIsSubscribedApp(appId);

                // In testing, the game runs from the Unity IDE and not Steam.
                if (Application.isEditor)
                {
                    return;
                }

                // On Live, if the game does not have its app Id (not from Steam, or running from *.exe) then quit.
                // Note that the code won't work unless SteamAPI.Init returns "initialized = true".
                if (!(SteamApps.BIsSubscribedApp(appId)))
                {
                    Application.Quit();
                }
            }
            else
            {
                Application.Quit();
            }
        }
        catch
        {
            // If something goes really wrong before the game inits...
            Application.Quit();
        }
    }

    private void OnDestroy()
    {
        // Shutdown only pairs with a successful SteamAPI.Init, so nothing is shut down when Init
        // failed or never ran.
        if (!_initialized)
        {
            return;
        }

        SteamAPI.Shutdown();
    }
}
