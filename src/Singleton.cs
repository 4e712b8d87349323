using UnityEngine;

/// <summary>
/// Base of the scene-wide managers. Instance finds the scene's T on first use and keeps it while it
/// lives.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if ( _instance == null )
                _instance = FindObjectOfType<T>();
            return _instance;
        }
    }
}
