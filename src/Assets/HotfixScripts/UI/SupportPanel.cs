/*
 * Singleton overlay that fades its child Text in, holds it for one second, fades it out, runs a
 * callback and then hides itself. Fade must be called only after Awake has set the instance and
 * cached the Text.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SupportPanel : MonoBehaviour
{

	private static SupportPanel instance;

	private Text text;

	public static SupportPanel GetInstance()
	{
		return instance;
	}

	private void Awake()
	{
		instance = this;
		// The Text is taken from the first child, so the panel relies on that child order.
		text = base.transform.GetChild(0).GetComponent<Text>();
	}

	public void SetColor(Color color)
	{
		text.color = color;
	}

	public void Fade(Action onFadeOutFinish)
	{
		// The colour is reset to transparent white before activation so each Fade starts from zero
		// alpha, even when the previous fade was cut short.
		SetColor(new Color(1f, 1f, 1f, 0f));
		base.gameObject.SetActive(value: true);
		StartCoroutine(FadeCoroutine(onFadeOutFinish));
	}

	private IEnumerator FadeCoroutine(Action onFadeOutFinish)
	{
		// Alpha changes by 5 per second. At 60 fps each step adds about 0.083, so a fade in or out
		// takes roughly 0.2 seconds.
		float fadeSpeed = 5f;
		while (text.color.a < 1f)
		{
			Color color = new Color(1f, 1f, 1f, text.color.a + fadeSpeed * Time.deltaTime);
			SetColor(color);
			yield return new WaitForSeconds(Time.deltaTime);
		}
		SetColor(Color.white);
		yield return new WaitForSeconds(1f);
		while (text.color.a > 0f)
		{
			Color color = new Color(1f, 1f, 1f, text.color.a - fadeSpeed * Time.deltaTime);
			SetColor(color);
			yield return new WaitForSeconds(Time.deltaTime);
		}
		SetColor(new Color(1f, 1f, 1f, 0f));
		// The callback runs while the object is still active. The panel is deactivated one frame
		// later.
		onFadeOutFinish();
		yield return new WaitForSeconds(Time.deltaTime);
		base.gameObject.SetActive(value: false);
	}
}
