/*
 * Fades a full-screen black overlay in and out for transitions, reached through a static instance
 * that Awake sets. Fade-ins activate the panel and raise its alpha to opaque. Fade-outs lower the
 * alpha to zero and then deactivate the panel. Each fade then runs its callback, and SetColor
 * keeps the child text at half the panel's alpha.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class BlackPanel : MonoBehaviour
{
    /// <summary>
    /// Set by the latest Awake; GetInstance returns null before any panel has woken.
    /// </summary>
    private static BlackPanel instance;

    Image image;
    Text text;
    public bool isBlack;

    public static BlackPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        // Starts visible only when isBlack is set; the lookups below need an Image on this object
        // and a Text on its first child.
        gameObject.SetActive(isBlack);
        image = GetComponent<Image>();
        text = transform.GetChild(0).GetComponent<Text>();
        image.color = Color.black;
    }

    public void SetColor(Color color)
    {
        image.color = color;
        text.color = new Color(255, 255, 255, color.a / 2);
    }

    public void FadeOut(Action onFadeOutFinish)
    {
        // An inactive panel first becomes opaque black so the fade starts from full cover; an
        // already active panel fades from its current alpha.
        if (!gameObject.activeSelf)
        {
            SetColor(Color.black);
            gameObject.SetActive(true);
        }
        StartCoroutine(FadeOutCoroutine(onFadeOutFinish));
    }

    public void FadeOutFast(Action onFadeOutFinish)
    {
        if (!gameObject.activeSelf)
        {
            SetColor(Color.black);
            gameObject.SetActive(true);
        }
        StartCoroutine(FadeOutFastCoroutine(onFadeOutFinish));
    }

    IEnumerator FadeOutFastCoroutine(Action onFadeOutFinish)
    {
        float deltaAlpha = 4f;
        while (image.color.a > 0)
        {
            // Alpha drops by 4 per second of frame time, so from 1 it reaches zero in about 0.25 s
            // (1.5 per second takes about 0.67 s in FadeOutCoroutine); RGB is reset to black on
            // each step.
            var color = new Color(0, 0, 0, image.color.a - deltaAlpha * Time.deltaTime);
            SetColor(color);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        // Alpha can step below zero, so it is pinned to clear before the panel is hidden and the
        // callback runs.
        SetColor(Color.clear);
        this.gameObject.SetActive(false);
        onFadeOutFinish?.Invoke();
    }

    IEnumerator FadeOutCoroutine(Action onFadeOutFinish)
    {
        float deltaAlpha = 1.5f;
        while (image.color.a > 0)
        {
            var color = new Color(0, 0, 0, image.color.a - deltaAlpha * Time.deltaTime);
            SetColor(color);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        SetColor(Color.clear);
        this.gameObject.SetActive(false);
        onFadeOutFinish?.Invoke();
    }


    public void FadeIn(UnityAction onFadeInFinish)
    {
        gameObject.SetActive(true);
        StartCoroutine(FadeInCoroutine(onFadeInFinish));
    }

    IEnumerator FadeInCoroutine(UnityAction onFadeInFinish)
    {
        float deltaAlpha = 1.5f;
        SetColor(Color.clear);
        while (image.color.a < 1)
        {
            var color = new Color(0, 0, 0, image.color.a + deltaAlpha * Time.deltaTime);
            SetColor(color);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        SetColor(Color.black);
        // Unlike the fade-outs, this callback is called without a null check, so FadeIn needs a
        // non-null action.
        onFadeInFinish();
    }

    public void FadeInFast(UnityAction onFadeInFinish)
    {
        gameObject.SetActive(true);
        StartCoroutine(FadeInFastCoroutine(onFadeInFinish));
    }

    IEnumerator FadeInFastCoroutine(UnityAction onFadeInFinish)
    {
        float deltaAlpha = 4f;
        SetColor(Color.clear);
        while (image.color.a < 1)
        {
            var color = new Color(0, 0, 0, image.color.a + deltaAlpha * Time.deltaTime);
            SetColor(color);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        SetColor(Color.black);
        onFadeInFinish();
    }

}
