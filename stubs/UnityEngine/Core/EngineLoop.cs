// Stand-in for the Unity player loop (not a Unity API): the host and the tests run frames with it.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Raised for every exception thrown by a message or a coroutine (which is then logged, as Unity does).
        public static event Action<Exception> ExceptionThrown;

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            SceneManager.RunQueued();
            Lifecycle.RunStarts();
            Lifecycle.RunUpdates(false);
            Coroutines.RunFrame();
            Animator.RunFrame();
            Lifecycle.RunUpdates(true);
            Lifecycle.DestroyPending();
        }

        // Makes a GameObject (and its children) a prefab-like asset: outside every scene, no messages, not found by Find.
        public static void MakeAsset(GameObject gameObject)
        {
            gameObject.transform.DetachFromParent();
            gameObject.isAssetRoot = true;
            gameObject.sceneHandle = 0;
        }

        public static void Reset()
        {
            Lifecycle.ResetAll();
            Coroutines.ResetAll();
            Animator.ResetAll();
            SceneManager.ResetAll();
            Time.ResetAll();
            Application.ResetAll();
        }

        internal static void Report(Exception e)
        {
            Debug.LogException(e);
            ExceptionThrown?.Invoke(e);
        }
    }
}
