// Stand-in for Unity's UnityEngine.SceneManagement.Scene: a handle into SceneManager's list of loaded scenes.
namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only name and isLoaded are exposed here; Unity's Scene also has path, buildIndex and
    /// IsValid.
    /// </summary>
    public struct Scene
    {
        private readonly int sceneHandle;

        internal Scene(int handle)
        {
            sceneHandle = handle;
        }

        internal int handle
        {
            get { return sceneHandle; }
        }

        public string name
        {
            get { return SceneManager.NameOf(sceneHandle); }
        }

        public bool isLoaded
        {
            get { return SceneManager.IsLoaded(sceneHandle); }
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.sceneHandle == b.sceneHandle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.sceneHandle != b.sceneHandle;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.sceneHandle == sceneHandle;
        }

        public override int GetHashCode()
        {
            return sceneHandle;
        }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }
}
