using UnityEngine;

/// <summary>
/// Small helpers for building the scene's object trees in code, as the scene file would hold them.
/// </summary>
public static class SceneUtil
{
    /// <summary>A new root object of the scene, inactive until the start activates it.</summary>
    public static GameObject Root(string name)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>A new child object under parent.</summary>
    public static GameObject Child(Transform parent, string name)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent, false);
        return gameObject;
    }

    /// <summary>A new child object under parent, holding a component of type T.</summary>
    public static T Child<T>(Transform parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }
}
