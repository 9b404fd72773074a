/*
 * Drives scene loading. On start it picks a scene from the save or a default, ensures Persistant
 * is loaded, unloads the other scenes, loads the target additively and reports it to
 * GameData.SceneLoaded. The string overload swaps scenes during play: it resolves the house and
 * random-scene names and renders the UI through a backup camera while the old scene unloads. A
 * scene string may carry a colon suffix; only the part before the first colon names the Unity
 * scene, and SceneLoaded gets the full string.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;
using SocialSimulator.Data;
using System;
using System.Linq;

using Steamworks;

public class Game : MonoBehaviour
{
    public string InitialSceneName;

    /// <summary>
    /// Scenes the start-up load keeps loaded, besides the target scene.
    /// </summary>
    string[] otherScenes = new string[]
    {
        "Game",
        "Persistant"
    };
    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, which sets the default
    /// starting section.
    /// </summary>
    void Reset()
    {
        InitialSceneName = "Section_00";
    }

    // Start is called before the first frame update
    void Start()
    {
        this.StartCoroutine(LoadScene());
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    IEnumerator LoadScene()
    {
        // Keeps InitialSceneName when there is no singleton or save, or when the save is new and
        // not a dress-up one.
        string sceneToLoad = InitialSceneName;

        //Farm Loading
        if (FarmSceneManager.Singleton && FarmSceneManager.Singleton.SaveDescription != null && !FarmSceneManager.Singleton.SaveDescription.IsNew)
        {
            sceneToLoad = FarmSceneManager.Singleton.SaveDescription.SaveData.PlayerLocation.Scene;
            // The farmhouse interior is replaced by the house scene stored in the save.
            if (sceneToLoad == "Section_02_Interior_Farmhouse")
            {
                sceneToLoad = FarmSceneManager.Singleton.SaveDescription.SaveData.HouseScene;
            }
        }
        else if(FarmSceneManager.Singleton && FarmSceneManager.Singleton.SaveDescription != null && FarmSceneManager.Singleton.SaveDescription.IsDressUp)
        {
            sceneToLoad = "KS_DressUp";
        }

        //Load only the scene we need, so we'll unload all the other scenes first
        List<Scene> scenesToUnload = new List<Scene>();
        for(int i=0;i<SceneManager.sceneCount;i++)
        {
            Scene s = SceneManager.GetSceneAt(i);
            // Compares against the scene part only, so a target such as "A:B" keeps a loaded scene
            // named A.
            bool keep = s.name == sceneToLoad.Split(':')[0];
            if (!keep)
            {
                for(int j=0;j<otherScenes.Length;j++)
                {
                    if(otherScenes[j] == s.name)
                    {
                        keep = true;
                        break;
                    }
                }
            }
            if (!keep)
            {
                scenesToUnload.Add(s);
            }
        }

        // Persistant is loaded before anything is unloaded; if it is already loaded, one frame is
        // still yielded.
        Scene persistantScene = SceneManager.GetSceneByName("Persistant");

        if (persistantScene.isLoaded)
        {
            yield return null;
        }
        else
        {
            yield return FarmSceneManager.Singleton.LoadSceneAsync("Persistant", LoadSceneMode.Additive);
        }

        if(GameData.Instance)
        {
            GameData.Instance.UnloadingScene = true;
        }

        foreach(Scene unloadScene in scenesToUnload)
        {
            if (GameData.Instance)
            {
                for (int i = 0; i < GameData.Instance.CurrentGates.Count; i++)
                {
                    // Drops gates whose object lives in a scene being unloaded; i-- re-checks the
                    // index that RemoveAt just shifted the next entry into.
                    if (GameData.Instance.CurrentGates[i].Item1.gameObject.scene == unloadScene)
                    {
                        GameData.Instance.CurrentGates.RemoveAt(i);
                        i--;
                    }
                }
            }

            // Not yielded on, so these unloads run alongside the load below.
            FarmSceneManager.Singleton.UnloadSceneAsync(unloadScene.name);
        }

        Scene sectionScene = SceneManager.GetSceneByName(sceneToLoad.Split(':')[0]);
        if (sectionScene.isLoaded)
        {
            yield return null;
        }
        else
        {
            string sceneName = sceneToLoad;
            if(sceneToLoad.Contains(":"))
            {
                sceneName = sceneToLoad.Split(':')[0];
            }
            yield return FarmSceneManager.Singleton.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            // After an additive load the newest scene sits at the last index, so that scene is
            // taken as the one just loaded.
            sectionScene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
        }

        SceneManager.SetActiveScene(sectionScene);

        // true marks the start-up load; the in-play overload passes false.
        this.GetComponent<GameData>().SceneLoaded(sceneToLoad, true);
    }

    internal IEnumerator LoadScene(string sceneToLoad)
    {
        if (sceneToLoad == "Section_02_Interior_Farmhouse")
        {
            // The farmhouse interior resolves to the current house scene held by GameData.
            sceneToLoad = GameData.Instance.HouseScene;
        }

        // A random-scene entry picks its real scene by cumulative probability. With probabilities
        // 0.5, 0.3 and 0.2 and a draw of 0.65, the running sum first exceeds the draw at 0.8, so
        // the second scene is chosen. If the sum never exceeds the draw, the name stays unchanged.
        // Only the first matching entry is used.
        foreach (var sceneInfo in GameData.Instance.ConfigData.RandomScenes.All)
        {
            if (sceneInfo.RandomScene == sceneToLoad)
            {
                double randomValue = new System.Random().NextDouble();
                float increment = 0;
                for (int i = 0; i < sceneInfo.Probabilities.Length; i++)
                {
                    increment += sceneInfo.Probabilities[i].Probability;
                    if (increment > randomValue)
                    {
                        sceneToLoad = sceneInfo.Probabilities[i].Scene;
                        break;
                    }
                }
                break;
            }
        }

        if (GameData.Instance)
        {
            // The UI camera is stacked on the backup camera so the UI keeps rendering while the
            // active scene is unloaded.
            GameData.Instance.BackupCamera.gameObject.SetActive(true);
            GameData.Instance.BackupCamera.GetUniversalAdditionalCameraData().cameraStack.Add(GameData.Instance.UICamera);
        }

        // Unlike the start-up path, this unload is awaited before the next scene loads.
        yield return FarmSceneManager.Singleton.UnloadSceneAsync(SceneManager.GetActiveScene().name);

        if (GameData.Instance)
        {
            GameData.Instance.CurrentGates.Clear();
        }

        //Load Section next scene

        string foundSceneName = sceneToLoad;
        if (sceneToLoad.Contains(":"))
        {
            foundSceneName = sceneToLoad.Split(':')[0];
        }

        Scene sectionScene = SceneManager.GetSceneByName(foundSceneName);
        if(sectionScene.isLoaded)
        {
            yield return null;
        }
        else
        {
            yield return FarmSceneManager.Singleton.LoadSceneAsync(foundSceneName, LoadSceneMode.Additive);
            sectionScene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
        }

        if (GameData.Instance)
        {
            // Undoes the camera setup from before the unload, taking the UI camera off the stack
            // before the backup camera is switched off.
            GameData.Instance.BackupCamera.GetUniversalAdditionalCameraData().cameraStack.Remove(GameData.Instance.UICamera);
            GameData.Instance.BackupCamera.gameObject.SetActive(false);
        }

        SceneManager.SetActiveScene(sectionScene);

        MusicManager.Instance.MusicOffUntilSceneChange = false;
        // Ambient volume and letterbox are reset only when no cutscene is running; otherwise they
        // are left as they are.
        if (GameData.Instance.CutsceneMode == CutsceneMode.NONE)
        {
            AmbientManager.Instance.ChangeCutsceneVolume(1.0f);
            GameData.Instance.Letterbox.SetScalar(0);
        }
        this.GetComponent<GameData>().SceneLoaded(sceneToLoad, false);
    }

    public void DemoQuitToMainMenu()
    {
        // Ignores repeat presses while a fade-out is under way; QuitToMainMenu is given to the
        // fade as its OnFadeOut callback.
        if (!GameFade.Instance.FadeOut)
        {
            GameFade.Instance.FadeOut = true;
            GameFade.Instance.OnFadeOut = FarmSceneManager.Singleton.QuitToMainMenu;
            FarmSceneManager.Singleton.IsMainMenu = true;
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        }
    }

    public void QuitToMainMenu()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        FarmSceneManager.Singleton.QuitToMainMenu();
    }

    public void Quit()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Application.Quit();
    }

    public void OpenSteam()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        // When the Steam client API is initialized, the store opens through the steam protocol;
        // otherwise the store's web page opens in the browser.
        if (SteamManager.Initialized)
            Application.OpenURL("steam://store/STEAM_APP_ID");
        else
            Application.OpenURL("https://store.steampowered.com/app/STEAM_APP_ID/Echoes_of_the_Plum_Grove/");
    }

    public void OpenDiscord()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Application.OpenURL("https://discord.gg/DISCORD_INVITE_CODE");
    }

    public void OpenInstagram()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Application.OpenURL("https://www.instagram.com/examplestudio/");
    }

    public void OpenTwitter()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Application.OpenURL("https://twitter.com/examplestudio");
    }

    public void OpenFacebook()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Application.OpenURL("https://www.facebook.com/examplestudio/");
    }
}
