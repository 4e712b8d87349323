/*
 * Fades a CanvasGroup's alpha between 0 and 1 over transitionTime, shaped by animateCurve.
 * Interaction is blocked during the fade, and a callback runs when it ends. The instance is found
 * by scene search and then cached.
 */
using UnityEngine;
using System.Collections;

public class UITransitions : MonoBehaviour
{
    private static UITransitions instance;

    [SerializeField]
    AnimationCurve animateCurve;
    [SerializeField]
    float transitionTime = .5f;

    public static UITransitions Instance
    {
        get
        {
            // A destroyed instance compares equal to null under Unity, so it is searched for
            // again.
            if (instance == null) instance = (UITransitions)FindObjectOfType(typeof(UITransitions));
            return instance;
        }
    }

    public void TransitionOn(CanvasGroup screen, System.Action onComplete)
    {
        StartCoroutine(CR_Transition(screen, 0.0f, 1.0f, onComplete));
    }

    public void TransitionOff(CanvasGroup screen, System.Action onComplete)
    {
        StartCoroutine(CR_Transition(screen, 1.0f, 0.0f, onComplete));
    }

    IEnumerator CR_Transition(CanvasGroup screen, float startingValue, float targetValue, System.Action onComplete)
    {
        screen.interactable = false;

        float elapsed = 0;
        while (elapsed < transitionTime)
        {
            // The curve maps the elapsed fraction to the lerp amount; 0.5 s at 60 fps is about 30
            // steps.
            screen.alpha = Mathf.Lerp(startingValue, targetValue, animateCurve.Evaluate(elapsed / transitionTime));

            elapsed += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // The loop exits before a fraction of 1, so the final alpha is set here.
        screen.alpha = targetValue;
        screen.interactable = true;
        onComplete.Invoke();
    }
}
