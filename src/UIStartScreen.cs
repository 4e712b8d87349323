/*
 * On Awake, activates only the main menu among the listed screens and deactivates the rest.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIStartScreen : MonoBehaviour
{
    public List<GameObject> allscreens;
    public MainMenuScreen mainMenu;

    protected void Awake()
    {
        for (int i = 0; i < allscreens.Count; i++) {
            allscreens[i].SetActive(allscreens[i] == mainMenu.gameObject);
        }
    }
}
