/*
 * Hides and destroys its own GameObject as soon as it awakes, so this talk never stays in the
 * scene.
 */
using UnityEngine;

public class Talk22222 : TalkBase
{
	private void Awake()
	{
		base.gameObject.SetActive(value: false);
		Object.Destroy(base.gameObject);
	}
}
