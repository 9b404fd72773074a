// Stand-in for Unity's Addressables: loads assets by key from data files under DataRoot (JSON into ScriptableObjects, text into TextAsset/string), hands back blank placeholders for missing art, and loads scenes through SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<(string, Type), object> loaded = new Dictionary<(string, Type), object>();

        private static string dataRoot = Path.Combine(AppContext.BaseDirectory, "data");

        // Stand-in only: the folder that holds the data files (the host and tests may set it; assets loaded before are forgotten).
        public static string DataRoot
        {
            get { return dataRoot; }
            set
            {
                dataRoot = value;
                loaded.Clear();
            }
        }

        /// <summary>
        /// The handle's constructor runs the load at once, so the asset is ready when this returns.
        /// In Unity the load may finish in a later frame.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string name = key is AssetReference reference ? (string)reference.RuntimeKey : key as string;
            return new AsyncOperationHandle<TObject>(new Operation<TObject>
            {
                debugName = "Load " + name,
                finish = () => (TObject)Load(name, typeof(TObject))
            });
        }

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            string sceneName = Path.GetFileNameWithoutExtension((string)key);
            AsyncOperation load = SceneManager.LoadSceneAsync(sceneName, loadMode);
            return new AsyncOperationHandle<SceneInstance>(new Operation<SceneInstance>
            {
                debugName = "Scene " + sceneName,
                pending = () => !load.isDone,
                finish = () => new SceneInstance(SceneManager.GetSceneByName(sceneName))
            });
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle)
        {
            SceneInstance instance = handle.Result;
            AsyncOperation unload = SceneManager.UnloadSceneAsync(instance.Scene.name);
            return new AsyncOperationHandle<SceneInstance>(new Operation<SceneInstance>
            {
                debugName = "Unload " + instance.Scene.name,
                pending = () => unload != null && !unload.isDone,
                finish = () => instance
            });
        }

        /// <summary>
        /// Release does nothing in this stub. Unity's Addressables lowers the reference count of
        /// the handle or asset and unloads it when the count reaches zero.
        /// </summary>
        public static void Release<TObject>(TObject handleOrAsset)
        {
        }

        // "path[sub]" names sub-asset "sub" of the file at path; for JSON, its property "sub".
        private static object Load(string key, Type type)
        {
            if (key == null)
            {
                throw new ArgumentException("Addressables key must be a string", nameof(key));
            }
            if (loaded.TryGetValue((key, type), out object cached) && !(cached is Object o && o == null))
            {
                return cached;
            }
            string path = key;
            string sub = null;
            int open = key.IndexOf('[');
            if (open > 0 && key.EndsWith("]"))
            {
                path = key.Substring(0, open);
                sub = key.Substring(open + 1, key.Length - open - 2);
            }
            string text = ReadDataFile(path);
            if (text != null && sub != null)
            {
                JToken token = JObject.Parse(text)[sub];
                text = token == null ? null : token.Type == JTokenType.String ? (string)token : token.ToString();
            }
            object asset = Create(type, text, sub ?? Path.GetFileNameWithoutExtension(path));
            loaded[(key, type)] = asset;
            return asset;
        }

        private static string ReadDataFile(string path)
        {
            string file = Path.Combine(DataRoot, path);
            if (File.Exists(file))
            {
                return File.ReadAllText(file);
            }
            if (File.Exists(file + ".json"))
            {
                return File.ReadAllText(file + ".json");
            }
            return null;
        }

        private static object Create(Type type, string text, string name)
        {
            if (type == typeof(string))
            {
                if (text == null)
                {
                    throw new FileNotFoundException("No data file for " + name);
                }
                return text;
            }
            if (type == typeof(TextAsset))
            {
                if (text == null)
                {
                    throw new FileNotFoundException("No data file for " + name);
                }
                return new TextAsset(text) { name = name };
            }
            Object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = ScriptableObject.CreateInstance(type);
                if (text != null)
                {
                    JsonConvert.PopulateObject(text, asset);
                }
            }
            else if (type == typeof(GameObject))
            {
                GameObject prefab = new GameObject(name);
                EngineLoop.MakeAsset(prefab);
                asset = prefab;
            }
            else if (typeof(Object).IsAssignableFrom(type))
            {
                // A missing prefab or art asset still loads here, as a blank object named after
                // the key. Unity's Addressables fails the handle with an InvalidKeyException for a
                // key it does not know.
                asset = Placeholder(type);
            }
            else
            {
                throw new InvalidOperationException("Addressables cannot load a " + type.Name);
            }
            asset.name = name;
            return asset;
        }

        // A blank art asset: the parameterless constructor if there is one, else the shortest one with default arguments.
        private static Object Placeholder(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return (Object)Activator.CreateInstance(type, true);
            }
            ConstructorInfo shortest = null;
            foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (shortest == null || c.GetParameters().Length < shortest.GetParameters().Length)
                {
                    shortest = c;
                }
            }
            ParameterInfo[] parameters = shortest.GetParameters();
            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                arguments[i] = parameters[i].ParameterType.IsValueType ? Activator.CreateInstance(parameters[i].ParameterType) : null;
            }
            return (Object)shortest.Invoke(arguments);
        }
    }
}
