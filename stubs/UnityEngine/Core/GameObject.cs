// Stand-in for Unity's UnityEngine.GameObject: components, activation, scene membership, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal int sceneHandle;
        internal bool isAssetRoot;
        private bool activeFlag = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transformComponent = new Transform();
            Attach(transformComponent);
            sceneHandle = SceneManager.HandleForNewObjects();
            Lifecycle.Register(this);
        }

        internal GameObject(string name, bool register, Transform transform)
        {
            this.name = name;
            transformComponent = transform;
            Attach(transform);
            if (register)
            {
                sceneHandle = SceneManager.HandleForNewObjects();
                Lifecycle.Register(this);
            }
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a tag that is not defined in its
        /// Tag Manager is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return activeFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!activeFlag)
                {
                    return false;
                }
                Transform parent = transformComponent.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        internal bool IsAsset
        {
            get { return transformComponent.root.gameObject.isAssetRoot; }
        }

        public Scene scene
        {
            get { return new Scene(transformComponent.root.gameObject.sceneHandle); }
        }

        public void SetActive(bool value)
        {
            if (activeFlag != value)
            {
                activeFlag = value;
                Lifecycle.RefreshTree(this);
            }
        }

        public bool CompareTag(string tagName)
        {
            return tag == tagName;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        internal Component GetComponentOfType(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        internal void SetActiveSilently(bool value)
        {
            activeFlag = value;
        }

        // The object it is called on is always searched, active or not; its children only while
        // active (or when includeInactive).
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in transformComponent.children)
            {
                if (!includeInactive && !child.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    result.Add(found);
                }
            }
            foreach (Transform child in transformComponent.children)
            {
                child.gameObject.CollectInChildren(result, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)Lifecycle.AddComponent(this, typeof(T));
        }

        /// <summary>
        /// Only whole names are matched here; Unity also takes a name containing '/' as a path and
        /// walks the hierarchy with it.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Lifecycle.FindGameObject(name);
        }
    }
}
