/*
 * Singleton message panel that types text one character per fixed update. Open stores the callback
 * and either clears the text or appends after a newline. Without needTip, the callback fires as
 * soon as typing ends. With needTip, the Tip object appears and the callback waits for an A, B or
 * down press. Awake registers the instance and hides the panel, so GetInstance returns null before
 * Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TaskRewardMsgPanel : MonoBehaviour {
	
	private static TaskRewardMsgPanel instance;
	public static TaskRewardMsgPanel GetInstance()
	{
		return instance;
	}
	
	// Use this for initialization
	void Awake()
	{
		instance=this;
		gameObject.SetActive(false);
	}
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	//Update is called once per frame
	public void Update()
	{
		if(gameObject.activeSelf)
		{
			if(InputManager.GetInstance().myJoystickController.aBtn.IsClick()
			||InputManager.GetInstance().myJoystickController.bBtn.IsClick()
			||InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick()
			)
			{
				PressEnter();
			}
		}
	}
	
	public void PressEnter()
	{
		// Input is ignored while typing is in progress or when no tip is awaited.
		if(!isAniming && needTip) 
		{
			onfinish();
		}
	}
	
	
	//面板打开关闭
	bool isAniming;
	bool needTip;
	UnityEngine.Events.UnityAction onfinish;
	public void Open(string content,bool clear, UnityEngine.Events.UnityAction onfinish, bool needTip=false)
	{
		this.onfinish=onfinish;
		this.needTip=needTip;
		if(clear)
		{
			transform.GetChild(0).GetComponent<Text>().text="";
		}
		else
		{
			content="\n"+content;
		}
		gameObject.SetActive(true);
		// Each Open starts a new coroutine that appends to the existing text.
		StartCoroutine(HandleTextAnim(transform.GetChild(0).GetComponent<Text>(), content));
	}
	
	IEnumerator HandleTextAnim(Text text,string content)
	{
		isAniming=true;
		EnableTip(false);
		char[] chars=content.ToCharArray();
		int i=0;
		for(;i<chars.Length;++i)
		{
			if(!isAniming)
			{
				break;
			}
			text.text+=chars[i];
			yield return new WaitForFixedUpdate();
		}
		isAniming=false;
		if(!needTip)
		{
			onfinish();
		}
		EnableTip(needTip);
	}

    private void EnableTip(bool v)
    {
		// Tip is shown only when a confirm press is expected and v is true.
		if (needTip)
		{
			transform.Find("Tip").gameObject.SetActive(v);
		}
		else
		{
			transform.Find("Tip").gameObject.SetActive(false);
		}
    }

    public void Close()
	{
		gameObject.SetActive(false);
	}

}
