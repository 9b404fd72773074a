// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: a list of loaded scenes by name; loading runs the builder the host registered.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private sealed class Record
        {
            public int handle;
            public string name;
            public bool loaded;
        }

        private sealed class Request
        {
            public string name;
            public LoadSceneMode mode;
            public bool unload;
            public AsyncOperation operation;
        }

        // Stand-in only: the host registers here what each scene holds; loading a scene runs its builder.
        public static readonly Dictionary<string, Action<Scene>> SceneBuilders = new Dictionary<string, Action<Scene>>();

        private static readonly List<Record> scenes = new List<Record>();
        private static readonly List<Request> queue = new List<Request>();
        private static readonly Stack<int> building = new Stack<int>();
        private static int activeHandle;
        private static int nextHandle = 1;

        public static int sceneCount
        {
            get { return scenes.Count; }
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(scenes[index].handle);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (Record r in scenes)
            {
                if (r.name == name)
                {
                    return new Scene(r.handle);
                }
            }
            return new Scene(0);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(activeHandle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!IsLoaded(scene.handle))
            {
                return false;
            }
            activeHandle = scene.handle;
            return true;
        }

        /// <summary>
        /// Loading here always queues the request and returns an operation that finishes at the
        /// next RunQueued call. A name with no registered builder still loads, as an empty scene,
        /// whereas Unity logs an error and returns null for a scene missing from the build.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Request request = new Request { name = sceneName, mode = mode, operation = new AsyncOperation() };
            queue.Add(request);
            return request.operation;
        }

        /// <summary>
        /// Unloading the only loaded scene goes ahead here and leaves no active scene (handle 0),
        /// whereas Unity refuses to unload the last loaded scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Request request = new Request { name = sceneName, unload = true, operation = new AsyncOperation() };
            queue.Add(request);
            return request.operation;
        }

        internal static string NameOf(int handle)
        {
            Record r = Find(handle);
            return r != null ? r.name : null;
        }

        internal static bool IsLoaded(int handle)
        {
            Record r = Find(handle);
            return r != null && r.loaded;
        }

        private static Record Find(int handle)
        {
            foreach (Record r in scenes)
            {
                if (r.handle == handle)
                {
                    return r;
                }
            }
            return null;
        }

        internal static int HandleForNewObjects()
        {
            return building.Count > 0 ? building.Peek() : activeHandle;
        }

        internal static void RunQueued()
        {
            while (queue.Count > 0)
            {
                Request request = queue[0];
                queue.RemoveAt(0);
                if (request.unload)
                {
                    Unload(request.name);
                }
                else
                {
                    Load(request.name, request.mode);
                }
                request.operation.isDone = true;
            }
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (Record r in scenes.ToArray())
                {
                    Unload(r);
                }
            }
            Record record = new Record { handle = nextHandle++, name = sceneName };
            scenes.Add(record);
            if (mode == LoadSceneMode.Single || activeHandle == 0)
            {
                activeHandle = record.handle;
            }
            if (SceneBuilders.TryGetValue(sceneName, out Action<Scene> builder))
            {
                building.Push(record.handle);
                Lifecycle.suspended++;
                try
                {
                    builder(new Scene(record.handle));
                }
                catch (Exception e)
                {
                    EngineLoop.Report(e);
                }
                finally
                {
                    building.Pop();
                    record.loaded = true;
                    Lifecycle.Resume();
                }
            }
            record.loaded = true;
        }

        private static void Unload(string sceneName)
        {
            foreach (Record r in scenes)
            {
                if (r.name == sceneName)
                {
                    Unload(r);
                    return;
                }
            }
        }

        private static void Unload(Record record)
        {
            foreach (GameObject go in Lifecycle.gameObjects.ToArray())
            {
                if (!go.destroyed && go.sceneHandle == record.handle && ReferenceEquals(go.transform.parent, null))
                {
                    Lifecycle.DestroyNow(go);
                }
            }
            record.loaded = false;
            scenes.Remove(record);
            if (activeHandle == record.handle)
            {
                activeHandle = scenes.Count > 0 ? scenes[0].handle : 0;
            }
        }

        internal static void ResetAll()
        {
            scenes.Clear();
            queue.Clear();
            building.Clear();
            SceneBuilders.Clear();
            activeHandle = 0;
        }
    }
}
