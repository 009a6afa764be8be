/*
 * A modal panel that pauses the game and lets the player upgrade a tank chassis in three rows:
 * ammo capacity, item capacity and defence level. Open loads the tank's saved stats and config and
 * fills three parallel arrays for each row: the saved upgrade count, the working count and the
 * cap. It then spawns a preview model and draws the panel. Update reads one joystick press per
 * frame. Up and down move the row cursor, left and right change the working count within zero and
 * the cap and redraw the fee and weight, A tries to commit and B closes. OnClickYes checks gold
 * and that something changed, then writes the values back, charges the fee and closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DipanBasePanel : MonoBehaviour
{
	/// <summary>
	/// Registers this object as the shared instance and hides the panel until Open is called.
	/// </summary>
	private void Awake()
	{
		DipanBasePanel.instance = this;
		base.gameObject.SetActive(false);
	}

	public static DipanBasePanel GetInstance()
	{
		return DipanBasePanel.instance;
	}

	public void Open(string tankId)
	{
		this.tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
		this.tankConfig = DataUtil.tankConfigDic[StringUtil.GetDipanIdByTankId(this.tankStat.id)];
		this.index = 0;
		this.fee = 0;
		this.weightChange = 0f;
		// Rows 0 and 1 store upgrade steps above the config's base rather than totals, so ammoMax
		// 20 with initAmmoMax 16 gives 4; row 2 stores the defence level as is.
		this.valueInitArr = new int[]
		{
			this.tankStat.ammoMax - this.tankConfig.initAmmoMax,
			this.tankStat.itemMax - this.tankConfig.initItemMax,
			this.tankStat.dipanDefLevel
		};
		// The working counts start from the saved state, so the fee and weight deltas begin at
		// zero.
		for (int i = 0; i < this.valueInitArr.Length; i++)
		{
			this.valueNowArr[i] = this.valueInitArr[i];
		}
		// A config with no positive ammo cap falls back to a total of 32. Mathf.Max keeps the step
		// cap from going negative, so a total of 32 with a base of 40 gives 0, not -8.
		int ammoUpgradeMax = (this.tankConfig.ammoUpgradeTotalMax > 0) ? this.tankConfig.ammoUpgradeTotalMax : 32;
		this.valueMaxArr[0] = Mathf.Max(0, ammoUpgradeMax - this.tankConfig.initAmmoMax);
		// Item totals are capped at 21, so a base of 15 allows 6 steps.
		this.valueMaxArr[1] = 21 - this.tankConfig.initItemMax;
		this.valueMaxArr[2] = this.tankConfig.defUpgradeMaxLevel;
		// Captured before any edits, so RefreshWeight can show the old weight beside the old
		// weight plus the delta.
		this.oldWeight = this.tankStat.GetDipanWeight();
		// Pausing and marking this panel as the active UI is what lets Update pass its IsUIEnable
		// check.
		GameManager.GetInstance().isPause = true;
		MenuPanel.GetInstance().activeUI = base.gameObject;
		base.gameObject.SetActive(true);
		// Replaces the previous preview, expected at child index 1, so repeated opens don't stack
		// models. SetActive hides it at once because Destroy only takes effect later in the frame.
		if (this.TankLookRoot.GetChild(1) != null)
		{
			this.TankLookRoot.GetChild(1).gameObject.SetActive(false);
			UnityEngine.Object.Destroy(this.TankLookRoot.GetChild(1).gameObject);
		}
		this.tanklook = UnityEngine.Object.Instantiate<GameObject>(this.tankConfig.gameObject);
		this.tanklook.transform.SetParent(this.TankLookRoot);
		this.tanklook.transform.localPosition = Vector3.zero;
		TransformUtil.SetTankInstance(this.tanklook, this.tankStat);
		DiamondTankPresentation.FitPreview(this.tanklook, this.TankLookRoot);
		base.transform.Find("Main").Find("Top").Find("TankName").GetComponent<Text>().text = StringUtil.GetTankName(this.tankStat.id);
		base.transform.Find("Main").Find("Top").Find("Money").GetChild(1).GetComponent<Text>().text = SaveManager.GetSavePlayer().gold.ToString();
		this.RefreshList();
	}

	/// <summary>
	/// Open calls this only after all three arrays are filled, because every refresh reads them.
	/// </summary>
	private void RefreshList()
	{
		this.RefreshCursor();
		this.RefreshFee();
		this.RefreshWeight();
		Transform listTrans = base.transform.Find("Main").Find("List");
		for (int i = 0; i < 3; i++)
		{
			this.RefreshListItem(listTrans.GetChild(i), i);
		}
	}

	/// <summary>
	/// Each row's first child is its cursor marker, and only the row at index shows it.
	/// </summary>
	private void RefreshCursor()
	{
		Transform listTrans = base.transform.Find("Main").Find("List");
		for (int i = 0; i < 3; i++)
		{
			listTrans.GetChild(i).GetChild(0).gameObject.SetActive(i == this.index);
		}
	}

	/// <summary>
	/// Value1 shows the saved total, Value2 the working total, and the slider shows working steps
	/// over the cap. With initAmmoMax 16, saved 4, working 6 and cap 16, row 0 shows 20, 22 and
	/// 0.375.
	/// </summary>
	private void RefreshListItem(Transform parentTrans, int index)
	{
		if (index == 0)
		{
			parentTrans.Find("Value1").GetComponent<Text>().text = (this.tankConfig.initAmmoMax + this.valueInitArr[index]).ToString();
			parentTrans.Find("Value2").GetComponent<Text>().text = (this.tankConfig.initAmmoMax + this.valueNowArr[index]).ToString();
			parentTrans.Find("Slider").GetComponent<Slider>().value = (float)this.valueNowArr[index] / (float)this.valueMaxArr[index];
			return;
		}
		if (index == 1)
		{
			parentTrans.Find("Value1").GetComponent<Text>().text = (this.tankConfig.initItemMax + this.valueInitArr[index]).ToString();
			parentTrans.Find("Value2").GetComponent<Text>().text = (this.tankConfig.initItemMax + this.valueNowArr[index]).ToString();
			parentTrans.Find("Slider").GetComponent<Slider>().value = (float)this.valueNowArr[index] / (float)this.valueMaxArr[index];
			return;
		}
		if (index == 2)
		{
			// For dipanId "no4" the new defence is asked from the tank stat at the working level.
			// Otherwise each level changed adds 5% of the config defence, truncated toward zero:
			// def 100 and two levels up gives +10, and levels down give a negative change.
			int dipanDef1 = this.tankStat.GetDipanDef();
			int dipanDef2 = (this.tankStat.dipanId == "no4") ? this.tankStat.GetDipanDef(this.valueNowArr[index]) : (dipanDef1 + (int)((float)this.tankConfig.def * (0.05f * (float)(this.valueNowArr[index] - this.valueInitArr[index]))));
			parentTrans.Find("Value1").GetComponent<Text>().text = dipanDef1.ToString();
			parentTrans.Find("Value2").GetComponent<Text>().text = dipanDef2.ToString();
			parentTrans.Find("Slider").GetComponent<Slider>().value = (float)this.valueNowArr[index] / (float)this.valueMaxArr[index];
		}
	}

	/// <summary>
	/// The fee is the sum, over the rows, of the absolute gap in cumulative upgrade cost between
	/// saved and working steps, so lowering a value is charged the same way as raising it.
	/// </summary>
	private void RefreshFee()
	{
		this.fee = 0;
		int ammoBeforeMoney = MathUtil.GetUpgradeAmmoMoney(this.valueInitArr[0]);
		int ammoAfterMoney = MathUtil.GetUpgradeAmmoMoney(this.valueNowArr[0]);
		int ammoFeeChange = Math.Abs(ammoBeforeMoney - ammoAfterMoney);
		this.fee += ammoFeeChange;
		int itemBeforeMoney = MathUtil.GetUpgradeTankItemMoney(this.valueInitArr[1]);
		int itemAfterMoney = MathUtil.GetUpgradeTankItemMoney(this.valueNowArr[1]);
		int itemFeeChange = Math.Abs(itemBeforeMoney - itemAfterMoney);
		this.fee += itemFeeChange;
		int defBeforeMoney = MathUtil.GetUpgradeDipanDefMoney(this.valueInitArr[2]);
		int defAfterMoney = MathUtil.GetUpgradeDipanDefMoney(this.valueNowArr[2]);
		int defFeeChange = Math.Abs(defBeforeMoney - defAfterMoney);
		this.fee += defFeeChange;
		base.transform.Find("Main").Find("Fee").GetChild(1).GetComponent<Text>().text = this.fee.ToString() + "G";
	}

	/// <summary>
	/// Every row scales the same base weight, so each row's delta reduces to weight × rate × (now −
	/// init), with rates of 1%, 2% and 3% per step. Weight 30 with two item steps added gives
	/// +1.2t.
	/// </summary>
	private void RefreshWeight()
	{
		this.weightChange = 0f;
		float ammoBeforeWeight = (float)this.tankConfig.weight * (1f + (float)this.valueInitArr[0] * 0.01f);
		float ammoAfterWeight = (float)this.tankConfig.weight * (1f + (float)this.valueNowArr[0] * 0.01f);
		this.weightChange += ammoAfterWeight - ammoBeforeWeight;
		float itemBeforeWeight = (float)this.tankConfig.weight * (1f + (float)this.valueInitArr[1] * 0.02f);
		float itemAfterWeight = (float)this.tankConfig.weight * (1f + (float)this.valueNowArr[1] * 0.02f);
		this.weightChange += itemAfterWeight - itemBeforeWeight;
		float defBeforeWeight = (float)this.tankConfig.weight * (1f + (float)this.valueInitArr[2] * 0.03f);
		float defAfterWeight = (float)this.tankConfig.weight * (1f + (float)this.valueNowArr[2] * 0.03f);
		this.weightChange += defAfterWeight - defBeforeWeight;
		base.transform.Find("Main").Find("Weight").GetChild(1).GetComponent<Text>().text = this.oldWeight.ToString("0.00") + "t";
		base.transform.Find("Main").Find("Weight").GetChild(3).GetComponent<Text>().text = (this.oldWeight + this.weightChange).ToString("0.00") + "t";
	}

	public void Close()
	{
		GameManager.GetInstance().isPause = false;
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// Only one press is handled per frame, checked in the order A, B, up, down, left, right.
	/// </summary>
	private void Update()
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (!MenuPanel.GetInstance().IsUIEnable(base.gameObject))
		{
			return;
		}
		if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorOK();
			this.OnClickYes();
			return;
		}
		if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorCancel();
			this.Close();
			return;
		}
		if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorMove();
			// The row cursor wraps around within 0..2.
			this.index--;
			if (this.index < 0)
			{
				this.index = 2;
			}
			this.RefreshCursor();
			return;
		}
		if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorMove();
			this.index++;
			if (this.index >= 3)
			{
				this.index = 0;
			}
			this.RefreshCursor();
			return;
		}
		if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorMove();
			// Plays the arrow animation for the selected row. Then only that row is redrawn, with
			// the fee and weight.
			if (this.index == 0)
			{
				this.pageleft0.Active();
			}
			else if (this.index == 1)
			{
				this.pageleft1.Active();
			}
			else if (this.index == 2)
			{
				this.pageleft2.Active();
			}
			// Clamped at zero, so steps can't go below the config base.
			this.valueNowArr[this.index]--;
			if (this.valueNowArr[this.index] < 0)
			{
				this.valueNowArr[this.index] = 0;
			}
			this.RefreshCursor();
			this.RefreshListItem(base.transform.Find("Main").Find("List").GetChild(this.index), this.index);
			this.RefreshFee();
			this.RefreshWeight();
			return;
		}
		if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorMove();
			if (this.index == 0)
			{
				this.pageright0.Active();
			}
			else if (this.index == 1)
			{
				this.pageright1.Active();
			}
			else if (this.index == 2)
			{
				this.pageright2.Active();
			}
			// Clamped at this row's cap from Open.
			this.valueNowArr[this.index]++;
			int max = this.valueMaxArr[this.index];
			if (this.valueNowArr[this.index] > max)
			{
				this.valueNowArr[this.index] = max;
			}
			this.RefreshCursor();
			this.RefreshListItem(base.transform.Find("Main").Find("List").GetChild(this.index), this.index);
			this.RefreshFee();
			this.RefreshWeight();
		}
	}

	/// <summary>
	/// Gold is checked first, then whether any row changed. While a message shows, activeUI is null
	/// so Update ignores input, and the message's close callback gives input back.
	/// </summary>
	private void OnClickYes()
	{
		if (SaveManager.GetSavePlayer().gold < this.fee)
		{
			MenuPanel.GetInstance().activeUI = null;
			this.RefreshCursor();
			AsidePanel.GetInstance().Open("钱不够！无法改造！", delegate
			{
				return;
			}, delegate
			{
				AsidePanel.GetInstance().Close();
				MenuPanel.GetInstance().activeUI = base.gameObject;
				this.RefreshCursor();
			}, true);
			return;
		}
		// True when any row differs, not only the weight.
		bool weightChange = false;
		for (int i = 0; i < 3; i++)
		{
			if (this.valueInitArr[i] != this.valueNowArr[i])
			{
				weightChange = true;
				break;
			}
		}
		if (!weightChange)
		{
			MenuPanel.GetInstance().activeUI = null;
			this.RefreshCursor();
			AsidePanel.GetInstance().Open("请选择改造项目！", delegate
			{
				return;
			}, delegate
			{
				AsidePanel.GetInstance().Close();
				MenuPanel.GetInstance().activeUI = base.gameObject;
				this.RefreshCursor();
			}, true);
			return;
		}
		// The weight delta adds to any earlier change, while the totals are rebuilt from base plus
		// steps. The move limit is then updated so the new values are used.
		this.tankStat.dipanWeightChange += this.weightChange;
		this.tankStat.ammoMax = this.tankConfig.initAmmoMax + this.valueNowArr[0];
		this.tankStat.itemMax = this.tankConfig.initItemMax + this.valueNowArr[1];
		this.tankStat.dipanDefLevel = this.valueNowArr[2];
		SaveManager.GetSavePlayer().gold -= this.fee;
		AudioSEManager.GetInstance().OnRepair();
		GameManager.GetInstance().UpdateTankMoveLimit();
		this.Close();
	}

	private static DipanBasePanel instance;

	public Transform TankLookRoot;

	public BtnAnim pageleft0;

	public BtnAnim pageright0;

	public BtnAnim pageleft1;

	public BtnAnim pageright1;

	public BtnAnim pageleft2;

	public BtnAnim pageright2;

	private TankStat tankStat;

	private TankConfig tankConfig;

	/// <summary>
	/// Index 0 is ammo, 1 is items and 2 is defence, in all three arrays.
	/// </summary>
	private int[] valueInitArr = new int[3];

	private int[] valueNowArr = new int[3];

	private int[] valueMaxArr = new int[3];

	/// <summary>
	/// The selected row, 0..2.
	/// </summary>
	private int index;

	/// <summary>
	/// Recomputed by RefreshFee on every change and charged by OnClickYes.
	/// </summary>
	private int fee;

	private float weightChange;

	private GameObject tanklook;

	private float oldWeight;
}
