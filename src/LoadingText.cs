/*
 * Animates a loading label by appending one dot every stepSpeed seconds, up to three dots, then
 * resetting to the base string.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingText : MonoBehaviour
{
    [SerializeField]
    Text textElement;

    [SerializeField]
    string loadingString = "Loading";
    [SerializeField]
    float stepSpeed = 0.5f;

    float elapsed = 0f;

    int step = 0;
    const int maxSteps = 3;

    protected void OnEnable()
    {
        textElement.text = loadingString;
    }

    protected void Update()
    {
        elapsed += Time.deltaTime;

        // At 0.5 s the cycle "Loading", "Loading.", "Loading..", "Loading..." takes 2 s; resetting
        // elapsed to 0 discards any overshoot.
        if (elapsed > stepSpeed)
        {
            if (step < maxSteps)
            {
                textElement.text += ".";
                step++;
            }
            else
            {
                textElement.text = loadingString;
                step = 0;
            }

            elapsed = 0;
        }
    }
}
