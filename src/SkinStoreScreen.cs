/*
 * Skin store screen. Show activates the screen, initialises each store item with this screen,
 * shows the scorekeeper's token count and fades in through UITransitions. BackToMain fades out,
 * deactivates the screen and shows the main menu. FlashTokenValue scales and tints the token label
 * toward the targets, then back, over effectTime, with one flash running at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0414
public class SkinStoreScreen : MonoBehaviour
{
    CanvasGroup screen;

    [SerializeField]
    List<SkinStoreItem> storeItems;

    [Header("Elements")]
    [SerializeField]
    GameObject layoutContainer;
    [SerializeField]
    Text tokenValue;

    [Header("Token Flash")]
    [SerializeField]
    float effectTime = 0.5f;
    [SerializeField]
    float targetScale = 1.5f;
    [SerializeField]
    Color targetColour = Color.red;
    Coroutine flashCR = null;

    public void Show()
    {
        // The CanvasGroup is fetched only here, and BackToMain uses that cached value, so Show
        // must run first.
        screen = GetComponent<CanvasGroup>();
        gameObject.SetActive(true);

        this.InitStoreItems();
        tokenValue.text = Game.instance.scorekeeper.Tokens.ToString();

        UITransitions.Instance.TransitionOn(screen, () => { });
    }

    public void BackToMain()
    {
        UITransitions.Instance.TransitionOff(screen, () => {
            gameObject.SetActive(false);
            UIManager.Instance.MainMenuScreen.Show();
        });
    }

    public void UpdateTokenText()
    {
        tokenValue.text = Game.instance.scorekeeper.Tokens.ToString();
    }

    public void FlashTokenValue()
    {
        if (flashCR != null)
        {
            StopCoroutine(flashCR);
        }

        // Stopping the old flash keeps two coroutines from writing scale and colour at once; the
        // new flash starts from wherever the old one stopped.
        flashCR = StartCoroutine(CR_FlashToken());
    }

    IEnumerator CR_FlashToken()
    {
        float elapsed = 0;
        // Each half lasts half of effectTime, e.g. 0.25 s up and 0.25 s down for 0.5.
        float halfEffectTime = effectTime / 2.0f;

        float _startScale = tokenValue.transform.localScale.x;
        float _targetScale = targetScale;

        Color _startColour = tokenValue.color;
        Color _targetColour = targetColour;

        while (elapsed <= halfEffectTime)
        {
            float scale = Mathf.Lerp(_startScale, _targetScale, (elapsed / halfEffectTime));
            tokenValue.transform.localScale = new Vector3(scale, scale, scale);
            tokenValue.color = Color.Lerp(_startColour, _targetColour, (elapsed / halfEffectTime));

            elapsed += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // The second half starts from the values actually reached, since the first loop can stop
        // short of its target.
        elapsed = 0;
        _targetScale = 1f;
        _startScale = tokenValue.transform.localScale.x;

        _targetColour = Color.white;
        _startColour = tokenValue.color;

        while (elapsed <= halfEffectTime)
        {
            float scale = Mathf.Lerp(_startScale, _targetScale, (elapsed / halfEffectTime));
            tokenValue.transform.localScale = new Vector3(scale, scale, scale);
            tokenValue.color = Color.Lerp(_startColour, _targetColour, (elapsed / halfEffectTime));

            elapsed += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Snaps to scale 1 and white, whatever the label's starting colour was.
        tokenValue.transform.localScale = Vector3.one;
        tokenValue.color = Color.white;

        // Clearing the handle tells FlashTokenValue that no flash is running.
        flashCR = null;
    }

    public void InitStoreItems()
    {
        foreach (SkinStoreItem item in storeItems)
        {
            item.Init(this);
        }
    }
}
