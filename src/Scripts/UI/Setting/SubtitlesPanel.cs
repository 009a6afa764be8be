/*
 * A modal panel that pauses the game and reassigns the weapon type of each chassis slot, using up
 * to five slots. Open copies the saved slot types into a working array, spawns a preview and draws
 * a left list of eight cursor rows. Row 0 confirms, rows 1 to 6 show slot entries and row 7
 * closes. Pressing A on an enabled slot opens a chooser on the right whose rows 1 to 4 set Main,
 * Second, Special or None, gated by the config's per-slot limits. Each choice updates the fee, the
 * per-slot weight deltas and the preview. Confirming checks gold, that something changed and that
 * cargo has room for items that no longer fit. It then writes the types, weight and gold and moves
 * those items into cargo.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DipanXuePanel : MonoBehaviour
{
	/// <summary>
	/// Also caches the chooser object once, because the rest of the panel toggles it often.
	/// </summary>
	private void Awake()
	{
		DipanXuePanel.instance = this;
		base.gameObject.SetActive(false);
		this.rightPanel = base.transform.Find("Main").Find("RightPanel").gameObject;
	}

	public static DipanXuePanel GetInstance()
	{
		return DipanXuePanel.instance;
	}

	public void Open(string tankId)
	{
		this.tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
		this.tankConfig = DataUtil.tankConfigDic[StringUtil.GetDipanIdByTankId(this.tankStat.id)];
		// Runs on the save before any slot array is read.
		ItemInstanceIdNormalizer.RepairSlotArrays(SaveManager.GetSavePlayer());
		// Fresh working arrays are made on each Open, so weight deltas from a cancelled session
		// don't carry over. The copy is bounded by both lengths, so a shorter saved array leaves
		// the remaining entries at the enum's default.
		this.holeTypes = new TankWeaponType[5];
		this.weightArr = new float[5];
		for (int i = 0; i < this.tankStat.holeTypes.Length && i < this.holeTypes.Length; i++)
		{
			this.holeTypes[i] = this.tankStat.holeTypes[i];
		}
		this.leftIndex = 0;
		this.rightIndex = 0;
		this.fee = 0;
		this.isOpenRight = false;
		GameManager.GetInstance().isPause = true;
		MenuPanel.GetInstance().activeUI = base.gameObject;
		base.gameObject.SetActive(true);
		// Replaces the previous preview at child index 1. SetActive hides it at once because
		// Destroy takes effect later.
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
		this.rightPanel.gameObject.SetActive(false);
		this.RefreshLeftList();
	}

	private void RefreshLeftList()
	{
		this.RefreshCursor();
		this.RefreshFee();
		this.RefreshWeight();
		Transform leftListTrans = base.transform.Find("Main").Find("LeftList");
		// Child 0 is the confirm row and gets no item drawing, so children 1..6 map to item
		// indices 0..5.
		for (int i = 1; i < 7; i++)
		{
			this.RefreshLeftItem(leftListTrans.GetChild(i), i - 1);
		}
	}

	/// <summary>
	/// Only one side shows a cursor. While the chooser is open every left marker is hidden, and
	/// chooser rows start at child 1 because child 0 is its title.
	/// </summary>
	private void RefreshCursor()
	{
		Transform leftListTrans = base.transform.Find("Main").Find("LeftList");
		for (int i = 0; i < 8; i++)
		{
			if (this.isOpenRight)
			{
				leftListTrans.GetChild(i).GetChild(0).gameObject.SetActive(false);
			}
			else
			{
				leftListTrans.GetChild(i).GetChild(0).gameObject.SetActive(i == this.leftIndex);
			}
		}
		for (int j = 0; j < 5; j++)
		{
			if (this.isOpenRight)
			{
				this.rightPanel.transform.GetChild(j + 1).GetChild(0).gameObject.SetActive(j == this.rightIndex);
			}
			else
			{
				this.rightPanel.transform.GetChild(j + 1).GetChild(0).gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Enabled slots show their type name and weight delta in white: +0.6 shows as "+0.60t", -1.2
	/// as "-1.20t" and 0 as blank. Slots at or past tankHoleMax show a fixed placeholder at half
	/// alpha, and index 5 is dimmed without changing its type text.
	/// </summary>
	private void RefreshLeftItem(Transform parentTrans, int index)
	{
		if (index < 5)
		{
			if (index < this.tankConfig.tankHoleMax)
			{
				TankWeaponType holeType = this.holeTypes[index];
				parentTrans.GetChild(2).GetComponent<Text>().text = StringUtil.GetHoleText(holeType);
				parentTrans.GetChild(1).GetComponent<Text>().color = Color.white;
				parentTrans.GetChild(2).GetComponent<Text>().color = Color.white;
				this.RefreshWeightArr(index);
				string weight3 = "";
				if (this.weightArr[index] == 0f)
				{
					weight3 = "";
				}
				else
				{
					weight3 = ((this.weightArr[index] > 0f) ? "+" : "");
					weight3 = weight3 + this.weightArr[index].ToString("0.00") + "t";
				}
				parentTrans.GetChild(3).GetComponent<Text>().text = weight3;
				return;
			}
			parentTrans.GetChild(3).GetComponent<Text>().text = "";
			parentTrans.GetChild(2).GetComponent<Text>().text = "无";
			parentTrans.GetChild(1).GetComponent<Text>().color = new Color(1f, 1f, 1f, 0.5f);
			parentTrans.GetChild(2).GetComponent<Text>().color = new Color(1f, 1f, 1f, 0.5f);
			return;
		}
		else
		{
			parentTrans.GetChild(3).GetComponent<Text>().text = "";
			parentTrans.GetChild(1).GetComponent<Text>().color = new Color(1f, 1f, 1f, 0.5f);
			parentTrans.GetChild(2).GetComponent<Text>().color = new Color(1f, 1f, 1f, 0.5f);
			return;
		}
	}

	/// <summary>
	/// The delta is the weight of the working type minus the saved type, with Main 1.2, Second 0.6,
	/// Special 1 and other types 0. Second to Main gives +0.6 and Main to None gives -1.2.
	/// </summary>
	private void RefreshWeightArr(int i)
	{
		float afterWeight = 0f;
		float beforeWeight = 0f;
		if (this.holeTypes[i] == TankWeaponType.Main)
		{
			afterWeight += 1.2f;
		}
		else if (this.holeTypes[i] == TankWeaponType.Second)
		{
			afterWeight += 0.6f;
		}
		else if (this.holeTypes[i] == TankWeaponType.Special)
		{
			afterWeight += 1f;
		}
		if (this.tankStat.holeTypes[i] == TankWeaponType.Main)
		{
			beforeWeight += 1.2f;
		}
		else if (this.tankStat.holeTypes[i] == TankWeaponType.Second)
		{
			beforeWeight += 0.6f;
		}
		else if (this.tankStat.holeTypes[i] == TankWeaponType.Special)
		{
			beforeWeight += 1f;
		}
		this.weightArr[i] = afterWeight - beforeWeight;
	}

	/// <summary>
	/// Each slot whose working type differs from the saved one adds the price of its new type: None
	/// 500, Main 2700, Second 800, Special 1500. Two slots changed to Main and None cost 3200, and
	/// a slot set back to its saved type costs nothing.
	/// </summary>
	private void RefreshFee()
	{
		this.fee = 0;
		for (int i = 0; i < 5 && i < this.tankStat.holeTypes.Length; i++)
		{
			if (this.holeTypes[i] != this.tankStat.holeTypes[i])
			{
				if (this.holeTypes[i] == TankWeaponType.None)
				{
					this.fee += 500;
				}
				else if (this.holeTypes[i] == TankWeaponType.Main)
				{
					this.fee += 2700;
				}
				else if (this.holeTypes[i] == TankWeaponType.Second)
				{
					this.fee += 800;
				}
				else if (this.holeTypes[i] == TankWeaponType.Special)
				{
					this.fee += 1500;
				}
			}
		}
		base.transform.Find("Main").Find("Fee").GetChild(1).GetComponent<Text>().text = this.fee.ToString() + "G";
	}

	/// <summary>
	/// Has no body, because weight deltas appear per row through RefreshLeftItem.
	/// </summary>
	private void RefreshWeight()
	{
	}

	public void Close()
	{
		GameManager.GetInstance().isPause = false;
		base.gameObject.SetActive(false);
	}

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
			this.OnClickA();
			return;
		}
		// B first closes the chooser without a sound, and only closes the panel when the chooser
		// is already shut.
		if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
		{
			if (this.isOpenRight)
			{
				this.isOpenRight = false;
				this.rightPanel.SetActive(this.isOpenRight);
				this.RefreshCursor();
			}
			else
			{
				AudioSEManager.GetInstance().OnCursorCancel();
				this.Close();
			}
			return;
		}
		if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorMove();
			// Up and down move whichever list has focus, wrapping within 0..4 on the right or 0..7
			// on the left.
			if (this.isOpenRight)
			{
				this.rightIndex--;
				if (this.rightIndex < 0)
				{
					this.rightIndex = 4;
				}
			}
			else
			{
				this.leftIndex--;
				if (this.leftIndex < 0)
				{
					this.leftIndex = 7;
				}
			}
			this.RefreshCursor();
			return;
		}
		if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
		{
			AudioSEManager.GetInstance().OnCursorMove();
			if (this.isOpenRight)
			{
				this.rightIndex++;
				if (this.rightIndex >= 5)
				{
					this.rightIndex = 0;
				}
			}
			else
			{
				this.leftIndex++;
				if (this.leftIndex >= 8)
				{
					this.leftIndex = 0;
				}
			}
			this.RefreshCursor();
		}
	}

	/// <summary>
	/// From the left, row 0 confirms, row 7 closes and disabled slots only log. Any other row
	/// resets the chooser cursor and falls through to open it. From the right, a type the slot's
	/// limit forbids returns with the chooser still open. Rows 0 and 4 have no limit check.
	/// </summary>
	private void OnClickA()
	{
		if (!this.isOpenRight)
		{
			if (this.leftIndex == 0)
			{
				this.OnClickYes();
				return;
			}
			if (this.leftIndex == 7)
			{
				this.Close();
				return;
			}
			int tankHoleIndex = this.leftIndex - 1;
			if (tankHoleIndex == 6)
			{
				Debug.Log("点击特性");
				return;
			}
			if (tankHoleIndex >= this.tankConfig.tankHoleMax)
			{
				Debug.Log("被禁用的穴");
				return;
			}
			this.rightIndex = 0;
		}
		else
		{
			int tankHoleIndex2 = this.leftIndex - 1;
			TankHoleLimit limit = this.tankConfig.tankHoleLimits[tankHoleIndex2];
			if (this.rightIndex == 1)
			{
				if (!limit.main)
				{
					return;
				}
			}
			else if (this.rightIndex == 2)
			{
				if (!limit.second)
				{
					return;
				}
			}
			else if (this.rightIndex == 3 && !limit.special)
			{
				return;
			}
		}
		// This shared toggle opens the chooser when coming from the left, and closes it and
		// applies the choice when coming from the right.
		this.isOpenRight = !this.isOpenRight;
		this.rightPanel.SetActive(this.isOpenRight);
		if (this.isOpenRight)
		{
			int tankHoleIndex3 = this.leftIndex - 1;
			if (tankHoleIndex3 < this.tankConfig.tankHoleMax)
			{
				// The title shows the slot and its working type, and options the slot can't take
				// are drawn at half alpha.
				this.rightPanel.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = StringUtil.GetHoleTitle(tankHoleIndex3) + "：" + StringUtil.GetHoleText(this.holeTypes[tankHoleIndex3]);
				TankHoleLimit limit2 = this.tankConfig.tankHoleLimits[tankHoleIndex3];
				this.rightPanel.transform.GetChild(2).GetChild(1).GetComponent<Text>().color = (limit2.main ? Color.white : new Color(1f, 1f, 1f, 0.5f));
				this.rightPanel.transform.GetChild(3).GetChild(1).GetComponent<Text>().color = (limit2.second ? Color.white : new Color(1f, 1f, 1f, 0.5f));
				this.rightPanel.transform.GetChild(4).GetChild(1).GetComponent<Text>().color = (limit2.special ? Color.white : new Color(1f, 1f, 1f, 0.5f));
			}
			this.RefreshCursor();
			return;
		}
		// The chooser's row 0 leaves the slot's type unchanged.
		int tankHoleIndex4 = this.leftIndex - 1;
		if (this.rightIndex == 1)
		{
			this.holeTypes[tankHoleIndex4] = TankWeaponType.Main;
		}
		else if (this.rightIndex == 2)
		{
			this.holeTypes[tankHoleIndex4] = TankWeaponType.Second;
		}
		else if (this.rightIndex == 3)
		{
			this.holeTypes[tankHoleIndex4] = TankWeaponType.Special;
		}
		else if (this.rightIndex == 4)
		{
			this.holeTypes[tankHoleIndex4] = TankWeaponType.None;
		}
		this.isOpenRight = false;
		this.rightPanel.SetActive(this.isOpenRight);
		this.RefreshCursor();
		this.RefreshLeftList();
		this.RefreshFee();
		this.RefreshWeight();
		// The preview is redrawn from the working types, so the change is visible before paying.
		TransformUtil.SetTankInstance(this.tanklook, this.holeTypes);
	}

	private void OnClickYes()
	{
		// Checks run in order: enough gold, at least one slot changed, then room in cargo. Each
		// failure shows a message with input blocked until it is dismissed.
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
		bool weightChangeBool = false;
		for (int i = 0; i < 5 && i < this.tankStat.holeTypes.Length; i++)
		{
			if (this.holeTypes[i] != this.tankStat.holeTypes[i])
			{
				weightChangeBool = true;
				break;
			}
		}
		if (!weightChangeBool)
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
		// Counts equipped items whose type won't match their slot's new type, since they will be
		// moved to cargo. With itemMax 10, 8 items and 3 mismatches the result is -1, so the
		// change is refused.
		int itemChangeNum = 0;
		for (int j = 0; j < 5 && j < this.tankStat.holes.Length; j++)
		{
			if (this.tankStat.holes[j] != null && !DataUtil.IsMatchItemTypeAndHoleType(this.tankStat.holes[j].itemType, this.holeTypes[j]))
			{
				itemChangeNum++;
			}
		}
		if (this.tankStat.itemMax - this.tankStat.items.Count - itemChangeNum < 0)
		{
			MenuPanel.GetInstance().activeUI = null;
			this.RefreshCursor();
			AsidePanel.GetInstance().Open("自动卸下装备时，剩余货仓不足！\n无法改造！", delegate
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
		for (int k = 0; k < 5 && k < this.tankStat.holeTypes.Length; k++)
		{
			this.tankStat.holeTypes[k] = this.holeTypes[k];
		}
		float weightBeforeChange = 0f;
		// Slots at or past tankHoleMax never get a delta, so they add the zero they got in Open.
		foreach (float weight in this.weightArr)
		{
			weightBeforeChange += weight;
		}
		this.tankStat.dipanWeightChange += weightBeforeChange;
		SaveManager.GetSavePlayer().gold -= this.fee;
		AudioSEManager.GetInstance().OnRepair();
		// Runs after the types are written, so it finds the same mismatches that were counted, and
		// the space check has already covered them.
		for (int l = 0; l < 5 && l < this.tankStat.holes.Length; l++)
		{
			if (this.tankStat.holes[l] != null && !DataUtil.IsMatchItemTypeAndHoleType(this.tankStat.holes[l].itemType, this.holeTypes[l]))
			{
				ItemInstance item = this.tankStat.holes[l];
				this.tankStat.holes[l] = null;
				this.tankStat.items.Add(item);
			}
		}
		GameManager.GetInstance().UpdateTankMoveLimit();
		this.Close();
	}

	private static DipanXuePanel instance;

	private GameObject rightPanel;

	public Transform TankLookRoot;

	private TankStat tankStat;

	private TankConfig tankConfig;

	/// <summary>
	/// The working slot types, compared against the tank stat's saved types.
	/// </summary>
	private TankWeaponType[] holeTypes = new TankWeaponType[5];

	/// <summary>
	/// Per-slot weight deltas. Only enabled slots are filled, by RefreshWeightArr.
	/// </summary>
	private float[] weightArr = new float[5];

	/// <summary>
	/// The left cursor, 0..7, where rows 1..5 map to slots 0..4.
	/// </summary>
	private int leftIndex;

	/// <summary>
	/// The chooser cursor, 0..4, reset to 0 each time the chooser opens.
	/// </summary>
	private int rightIndex;

	private int fee;

	/// <summary>
	/// Decides which list receives up, down and A presses, and which list shows a cursor.
	/// </summary>
	private bool isOpenRight;

	private GameObject tanklook;
}
