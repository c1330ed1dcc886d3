using UnityEngine;

/// <summary>
/// Gives the single instance of a manager component, created on first use on its own game object
/// that survives scene loads.
/// </summary>
public static class Manager<T> where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Object.FindObjectOfType<T>();
                if (instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// True when the instance has been created and not destroyed.
    /// </summary>
    public static bool Exists
    {
        get { return instance != null; }
    }
}
