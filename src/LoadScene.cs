/*
 * Loads the scene named in scene as soon as this object starts, replacing the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour
{
    public string scene = "01 - Game";

    private void Start()
    {
        SceneManager.LoadScene(scene);
    }
}
