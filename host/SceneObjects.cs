// How the host places a scene's objects as Unity loads them from a scene file: each component is
// added to an inactive object, its serialized fields get Unity's defaults and the values the host
// sets, and only then is the object activated (so Awake/OnEnable see the filled fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public static class SceneObjects
{
    // A new object (child of parent if given) holding one component of type T, set up by setup.
    public static T Make<T>(string name, Transform parent = null, Action<T> setup = null) where T : Component
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        if (parent != null)
        {
            gameObject.transform.SetParent(parent);
        }
        // UI objects are laid out by a RectTransform.
        if (typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(typeof(T)))
        {
            gameObject.AddComponent<RectTransform>();
        }
        T component = gameObject.AddComponent<T>();
        FillDefaults(component);
        setup?.Invoke(component);
        gameObject.SetActive(true);
        return component;
    }

    // Adds a component to an existing (inactive) object, with Unity's defaults filled in.
    public static T Add<T>(GameObject gameObject, Action<T> setup = null) where T : Component
    {
        T component = gameObject.AddComponent<T>();
        FillDefaults(component);
        setup?.Invoke(component);
        return component;
    }

    // Loads a data asset as Unity would find it referenced by a scene: through Addressables, with
    // the serialized fields that the file leaves out at Unity's defaults.
    public static T Asset<T>(string key) where T : ScriptableObject
    {
        T asset = Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
        FillDefaults(asset);
        return asset;
    }

    // Unity never leaves a serialized field of a plain type null: strings are empty, arrays and
    // lists empty, [Serializable] classes and events constructed (nested up to a depth limit).
    // References to Unity objects stay null unless the scene sets them; assets that a data file
    // holds inline (nested ScriptableObjects) get the same defaults.
    public static void FillDefaults(object target, int depth = 0)
    {
        if (target == null || depth > 7)
        {
            return;
        }
        for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsNotSerialized || field.IsInitOnly)
                {
                    continue;
                }
                object value = field.GetValue(target);
                if (value == null)
                {
                    value = DefaultFor(field.FieldType);
                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
                if (value != null && (IsPlainSerializable(value.GetType()) || value is ScriptableObject))
                {
                    FillDefaults(value, depth + 1);
                }
                else if (value is IList list && !(value is string))
                {
                    foreach (object item in list)
                    {
                        if (item != null && (IsPlainSerializable(item.GetType()) || item is ScriptableObject))
                        {
                            FillDefaults(item, depth + 1);
                        }
                    }
                }
            }
        }
    }

    private static object DefaultFor(Type type)
    {
        if (type == typeof(string))
        {
            return "";
        }
        if (type.IsArray && Serializable(type.GetElementType()))
        {
            return Array.CreateInstance(type.GetElementType(), 0);
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && Serializable(type.GetGenericArguments()[0]))
        {
            return Activator.CreateInstance(type);
        }
        if (IsPlainSerializable(type) || typeof(UnityEventBase).IsAssignableFrom(type))
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : null;
        }
        return null;
    }

    private static bool Serializable(Type type)
    {
        return type.IsValueType || type == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(type) || IsPlainSerializable(type);
    }

    private static bool IsPlainSerializable(Type type)
    {
        return !type.IsValueType && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
            && !type.IsGenericType && !type.IsAbstract && !type.IsArray;
    }
}
