/*
 * Keeps a UI icon in step with the mute state of one AudioController mixer group, and lets a
 * button flip that state. When the object is enabled it waits a frame, reads the group's state and
 * shows the matching sprite and tint. ToggleMute changes the state through the controller and
 * updates the icon at once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AudioToggleHelper : MonoBehaviour
{
    [SerializeField]
    AudioController.MixerType targetMixer;

    [Header("References")]
    [SerializeField]
    Image targetIcon;

    [Header("Settings")]
    [SerializeField]
    Sprite enabledIcon;
    [SerializeField]
    Sprite disabledIcon;
    [SerializeField]
    Color enabledColor = new Color(1, 1, 1, 1);
    [SerializeField]
    Color disabledColor = new Color(1, 1, 1, 0.5f);

    protected void OnEnable()
    {
        StartCoroutine(CR_OnEnable());
    }

    IEnumerator CR_OnEnable()
    {
        // Defers the mute query by one frame rather than reading the controller inside OnEnable
        // itself.
        yield return null;
        if (AudioController.Instance.IsAudioGroupMuted(targetMixer))
        {
            targetIcon.sprite = disabledIcon;
            targetIcon.color = disabledColor;
        }
        else
        {
            targetIcon.sprite = enabledIcon;
            targetIcon.color = enabledColor;
        }
    }

    /// <summary>
    /// The icon is set from the branch taken before the call, not re-read from the controller
    /// afterwards.
    /// </summary>
    public void ToggleMute()
    {
        if (AudioController.Instance.IsAudioGroupMuted(targetMixer))
        {
            AudioController.Instance.UnmuteAudioGroup(targetMixer, true);
            targetIcon.sprite = enabledIcon;
            targetIcon.color = enabledColor;
        }
        else
        {
            AudioController.Instance.MuteAudioGroup(targetMixer, true);
            targetIcon.sprite = disabledIcon;
            targetIcon.color = disabledColor;
        }
    }
}
