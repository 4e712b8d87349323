using UnityEngine;

/// <summary>
/// The point of this script is to ensure the GameObject will not be destroyed
/// during scene loading.
/// </summary>
public class DoNotDestroy : MonoBehaviour
{
    void Awake()
    {
        // Unity only honours this for root GameObjects.
        DontDestroyOnLoad(gameObject);
    }
}
