/*
 * Lets the player type a name for a new character or tank and hands the trimmed result to a
 * one-shot callback. Open chooses the prompt and default text depending on whether the id resolves
 * to a tank in the current save, claims MenuPanel's active UI and focuses the input. The Yes
 * button and the joystick A button both go through OnPressYes, which clears the callback before
 * calling it. After a submit the panel stays visible but ignores presses until Open runs again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 取名面板：新主角（标题画面 / 联机建号）、新入队的伙伴、新得到的战车都在这里起名。
/// 子节点：Title(Text) 提示语，InputField(InputField) 名字，Yes(Button) 确定，Tip(Text) 面板内提示。
/// 手柄/键盘 A 与「确定」按钮都是提交；起名不能取消。提交后面板不自己关，由调用方决定（重名时会再次 Open）。
/// </summary>
public class GetnamePanel : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; GetInstance returns null until a panel has awoken, and the last one to awake
	/// wins.
	/// </summary>
	private static GetnamePanel instance;

	private InputField inputField;
	private Text titleText;
	private Text tipText;
	private Color tipColor;

	// 本次打开的回调；提交一次后清空，防止连按重复提交
	private Action<string> onName;

	public static GetnamePanel GetInstance()
	{
		return instance;
	}

	private void Awake()
	{
		instance=this;
		inputField=transform.Find("InputField").GetComponent<InputField>();
		titleText=transform.Find("Title").GetComponent<Text>();
		tipText=transform.Find("Tip").GetComponent<Text>();
		tipColor=tipText.color;
		transform.Find("Yes").GetComponent<Button>().onClick.AddListener(OnPressYes);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// 打开：id 是角色 id（main1 / 同伴）或战车实例 id；onName 收到去掉首尾空白的名字
	/// </summary>
	public void Open(string id,Action<string> onName)
	{
		this.onName=onName;
		SavePlayer sp=SaveManager.GetSavePlayer();
		TankStat tankStat=sp!=null&&!string.IsNullOrEmpty(id)?sp.GetTankStatById(id):null;
		string defaultName;
		if(tankStat!=null)
		{
			titleText.text="请为新战车取个名字";
			// A tank's default name comes from its chassis (dipanId) name entry, not from the
			// instance id.
			defaultName=StringUtil.GetNameById(tankStat.dipanId+"_name");
		}
		else
		{
			titleText.text="请输入名字";
			defaultName=StringUtil.GetNameById(id);
			// When the lookup hands back the id unchanged, it counts as having no table entry, so
			// the field opens empty.
			if(defaultName==id)
			{
				defaultName="";//名字表里没有就留空让玩家自己填
			}
		}
		inputField.text=defaultName;
		ShowTipOnPanel("",false);
		if(MenuPanel.GetInstance()!=null)
		{
			MenuPanel.GetInstance().activeUI=gameObject;
		}
		gameObject.SetActive(true);
		inputField.ActivateInputField();
	}

	public void Close()
	{
		inputField.DeactivateInputField();
		onName=null;
		// Releases the active-UI slot only if this panel still holds it, so it cannot clear a
		// panel opened on top.
		if(MenuPanel.GetInstance()!=null&&MenuPanel.GetInstance().activeUI==gameObject)
		{
			MenuPanel.GetInstance().activeUI=null;
		}
		gameObject.SetActive(false);
	}

	/// <summary>
	/// 在面板自己的 Tip 上提示（isError 用红字）
	/// </summary>
	public void ShowTipOnPanel(string text,bool isError)
	{
		tipText.text=text??"";
		tipText.color=isError?Color.red:tipColor;
		tipText.gameObject.SetActive(!string.IsNullOrEmpty(text));
	}

	private void Update()
	{
		// onName is null after a submit or Close, so this also keeps A from resubmitting while the
		// panel is still shown.
		if(!gameObject.activeInHierarchy||onName==null)
		{
			return;
		}
		if(MenuPanel.GetInstance()!=null&&!MenuPanel.GetInstance().IsUIEnable(gameObject))
		{
			return;
		}
		InputManager input=InputManager.GetInstance();
		if(input!=null&&input.myJoystickController!=null&&input.myJoystickController.aBtn!=null&&input.myJoystickController.aBtn.IsClick())
		{
			OnPressYes();
		}
	}

	private void OnPressYes()
	{
		if(onName==null)
		{
			return;
		}
		string name=(inputField.text??"").Trim();
		if(name.Length==0)
		{
			ShowTipOnPanel("名字不能为空",true);
			return;
		}
		if(AudioSEManager.GetInstance()!=null)
		{
			AudioSEManager.GetInstance().OnCursorOK();
		}
		Action<string> callback=onName;
		// Cleared before the call, so a callback that reopens the panel (for example on a
		// duplicate name) keeps the fresh callback Open installs.
		onName=null;
		callback(name);
	}
}
