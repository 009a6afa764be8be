/*
 * Plays the title intro once on Start. Title1 fades in at y 0, slides back up to its authored
 * height, and then Title2 fades in, with 0.5 s pauses between stages. After that it waits on the
 * hotfix startup gate before showing the login panel and the qunhao object. Start caches and hides
 * these objects first, because the coroutine assumes they start hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TitleAnim : MonoBehaviour
{
	Image title1;
	Image title2;
    GameObject loginPanel;
    GameObject ServerSelect;
    Text crText;
    GameObject qunhao;

    float targetY;

    // Start is called before the first frame update
    void Start()
    {
		title1=transform.Find("Panel").Find("Title1").GetComponent<Image>();
		// The authored height is read before the coroutine moves Title1 to y 0, so the slide has a
		// target.
		targetY=title1.transform.localPosition.y;
		title1.gameObject.SetActive(false);

		title2=transform.Find("Panel").Find("Title2").GetComponent<Image>();
		title2.gameObject.SetActive(false);

        qunhao = transform.Find("Panel").Find("qunhao").gameObject;

        loginPanel = transform.Find("Panel").Find("loginPanel").gameObject;
        qunhao.gameObject.SetActive(false);
        loginPanel.gameObject.SetActive(false);

		StartCoroutine(TitleAnimCoroutine());

    }

	IEnumerator TitleAnimCoroutine()
	{
		yield return new WaitForSeconds(0.5f);
		//第一阶段
		title1.transform.localPosition=new Vector3(title1.transform.localPosition.x,0);
		title1.color=new Color(1,1,1,0);
		title1.gameObject.SetActive(true);
		// Time is stepped by Time.deltaTime while yielding per fixed update. The alpha is then set
		// to exactly 1 afterwards, because the loop can stop short of it.
		for(float timer=0f;timer<1f;timer+=Time.deltaTime)
		{
			float alpha=1f*timer;
			title1.color=new Color(1,1,1,alpha);
			yield return new WaitForFixedUpdate();
		}
		title1.color=new Color(1,1,1,1);

		//第二阶段
		yield return new WaitForSeconds(0.5f);
		for(float timer=0f;timer<1f;timer+=Time.deltaTime)
		{
			// Linear interpolation from 0 to targetY. For example, with targetY 200 and timer 0.5,
			// y is 100.
			float y=1f*targetY*timer;
			title1.transform.localPosition=new Vector3(title1.transform.localPosition.x,y);
			yield return new WaitForFixedUpdate();
		}
		title1.transform.localPosition=new Vector3(title1.transform.localPosition.x,targetY);

		//第三阶段
		yield return new WaitForSeconds(0.5f);
		title2.color=new Color(1,1,1,0);
		title2.gameObject.SetActive(true);
		for(float timer=0f;timer<1f;timer+=Time.deltaTime)
		{
			float alpha=1f*timer;
			title2.color=new Color(1,1,1,alpha);
			yield return new WaitForFixedUpdate();
		}
		title2.color=new Color(1,1,1,1);

		//最终阶段
		yield return new WaitForSeconds(0.5f);
        // Login stays hidden until WaitGate, called with 15f, completes.
        yield return StartCoroutine(TorsaVia.HotfixStartupGate.WaitGate(15f));
        loginPanel.gameObject.SetActive(true);
        qunhao.gameObject.SetActive(true);
        TitleManager.GetInstance().canPressKey=false;
    }

}
