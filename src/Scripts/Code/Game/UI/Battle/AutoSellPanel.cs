/*
 * Runs a modal shop panel where buying an item also starts a slot-machine draw. Open fills the 2x2
 * top grid from itemSellList, shows the prize, pauses the game and shows the panel. Update polls
 * the joystick each frame: the arrows wrap the cursor, B closes the panel and unpauses, and A
 * calls OnEnter to buy. OnEnter takes gold before the async GrantEquipment call and returns it in
 * the failure callback; on success it starts a draw, either through TryRequestLotteryDraw or with
 * the local HandleChoujiangCoroutine. canOperate is the shared input lock: tips and spins clear
 * it, and the delayed callbacks or coroutines set it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AutoSellPanel : MonoBehaviour {
	/// <summary>
	/// Each entry's id keys DataUtil.itemDataDic and its value is the quantity; list index i maps
	/// to TopList child i and to the cursor index.
	/// </summary>
	internal List<IdValue> itemSellList = new List<IdValue>();
	/// <summary>
	/// Number of center cells; centerIndex wraps to 0 when it reaches this value.
	/// </summary>
	int centerMax = 16;
	private Vector2Int cursorPos = new Vector2Int(0,0);
	/// <summary>
	/// With a 2x2 grid, GetCursorIndex spans 0 to 3, so only the first four list entries can be
	/// picked.
	/// </summary>
	private Vector2Int mapSize = new Vector2Int(2,2);
	private bool canOperate = true;
	/// <summary>
	/// Set in Awake, so the most recent panel to wake is the one GetInstance returns.
	/// </summary>
	static AutoSellPanel instance;
	//The prize item id for this slot machine, which can be new humans only
	internal string awardItemId;

	public static AutoSellPanel GetInstance(){
		return instance;
	}
	
	private void Awake(){
		instance=this;
		// Hidden right after registering; only Open shows it again.
		gameObject.SetActive(false);
	}
	
	public void Open(List<IdValue> itemSellList, string awardItemId){
		this.itemSellList = itemSellList;
		this.awardItemId = awardItemId;
		canOperate=true;
		RefreshTopList();
		RefreshMoney();
		RefreshTip(null);
		// With -1, RefreshCenter hides every center cell, and both spin methods choose their own
		// starting cell.
		centerIndex=-1;
		RefreshCenter();
		GameManager.GetInstance().isPause=true;
		MenuPanel.GetInstance().activeUI=gameObject;
		gameObject.SetActive(true);
	}

	private void Update() {
		// Input is ignored unless MenuPanel reports this panel as enabled, the panel is active and
		// no tip or spin holds the lock.
		if(MenuPanel.GetInstance().IsUIEnable(gameObject)==false)
			return;
		if(gameObject.activeInHierarchy==false)
			return;
		if(canOperate==false)
			return;
		if(InputManager.GetInstance().myJoystickController.bBtn.IsClick()){
			AudioSEManager.GetInstance().OnCursorCancel();
			Close();
		}else if(InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick()){
			var newpos = new Vector2Int(cursorPos.x,cursorPos.y);
			newpos.y-=1;
			// Example: pressing up at y=0 moves the cursor to y=1.
			if(newpos.y<0){//超出界限，跳到最尾端
				newpos.y=mapSize.y-1;
			}
			OnMoveCursor(newpos);
		}else if(InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick()){
			var newpos = new Vector2Int(cursorPos.x,cursorPos.y);
			newpos.y+=1;
			if(newpos.y>=mapSize.y){//超出界限，跳到最头端
				newpos.y=0;
			}
			OnMoveCursor(newpos);
		}else if(InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick()){
			var newpos = new Vector2Int(cursorPos.x,cursorPos.y);
			newpos.x-=1;
			if(newpos.x<0){//超出界限，跳到最尾端
				newpos.x=mapSize.x-1;
			}
			OnMoveCursor(newpos);
		}else if(InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick()){
			var newpos = new Vector2Int(cursorPos.x,cursorPos.y);
			newpos.x+=1;
			if(newpos.x>=mapSize.x){//超出界限，跳到最头端
				newpos.x=0;
			}
			OnMoveCursor(newpos);
		}else if(InputManager.GetInstance().myJoystickController.aBtn.IsClick()){
			OnEnter();
		}
	}
	
	private void Close(){
		gameObject.SetActive(false);
		GameManager.GetInstance().isPause=false;
	}

	/// <summary>Whether the sale UI is currently shown.</summary>
	public bool IsOpenNow { get { return gameObject.activeInHierarchy; } }

	/// <summary>This panel's rect transform.</summary>
	public RectTransform OverlayAnchor { get { return transform as RectTransform; } }

	/// <summary>
	/// Plays the slot-machine spin until it lands on the supplied center cell.
	/// </summary>
	public void PlayServerSpin(int targetCell, string prizeText, UnityEngine.Events.UnityAction onDone = null) {
		// Has no effect while the panel is hidden.
		if (!gameObject.activeInHierarchy) return;
		StopCoroutine("HandleChoujiangCoroutine");
		StartCoroutine(ServerSpinCoroutine(targetCell, prizeText, onDone));
	}

	IEnumerator ServerSpinCoroutine(int targetCell, string prizeText, UnityEngine.Events.UnityAction onDone) {
		canOperate = false;
		HideCursor();
		// A negative cell means there is no result: the tip shows for 1.2 s, then the lock is
		// released and onDone runs without a spin.
		if (targetCell < 0) {
			RefreshTip(string.IsNullOrEmpty(prizeText) ? "抽奖未能完成" : prizeText);
			yield return new WaitForSeconds(1.2f);
			canOperate = true;
			RefreshCursor();
			RefreshTip(null);
			if (onDone != null) onDone();
			yield break;
		}
		RefreshTip("抽奖进行中...");
		if (centerIndex < 0) centerIndex = 0;
		// Brings any int into the range 0..15, for example -3 becomes 13.
		targetCell = ((targetCell % centerMax) + centerMax) % centerMax;
		int timers = UnityEngine.Random.Range(centerMax, centerMax * 2);
		// diff is the number of extra steps needed so the spin stops on the target. Example:
		// centerIndex 2 and timers 20 give (2+20)%16 = 6; target 13 gives diff 7, so timers
		// becomes 27 and the spin ends at (2+27)%16 = 13.
		int diff = ((targetCell - ((centerIndex + timers) % centerMax)) + centerMax) % centerMax;
		timers += diff;
		// After step slowTimers, each step waits 0.05 s longer than the last; for example, 4 steps
		// past it the wait is 0.3 s.
		int slowTimers = UnityEngine.Random.Range((int)(timers * 0.5f), (int)(timers * 0.75f));
		for (int i = 0; i < timers; i++) {
			centerIndex++;
			if (centerIndex >= centerMax) centerIndex = 0;
			AudioSEManager.GetInstance().OnChoujiang();
			RefreshCenter();
			float delay = 0.1f;
			if (i > slowTimers) delay += (i - slowTimers) * 0.05f;
			yield return new WaitForSeconds(delay);
		}
		Transform centerList = transform.Find("Main").Find("CenterList");
		// The landed cell briefly grows to 1.15 times its size for 0.25 s, and only when it has a
		// matching child under CenterList.
		if (centerList != null && centerIndex >= 0 && centerIndex < centerList.childCount) {
			Transform cell = centerList.GetChild(centerIndex);
			cell.localScale = Vector3.one * 1.15f;
			yield return new WaitForSeconds(0.25f);
			cell.localScale = Vector3.one;
		}
		RefreshTip(string.IsNullOrEmpty(prizeText) ? "抽奖完成" : prizeText);
		yield return new WaitForSeconds(1.1f);
		canOperate = true;
		RefreshCursor();
		RefreshTip(null);
		if (onDone != null) onDone();
	}
	private void OnEnter(){
		int cursorIndex = GetCursorIndex();
		// A cursor index past the end of the list points to an empty slot, so nothing happens.
		if(cursorIndex>=itemSellList.Count)
			return;
		//购买
		string id = itemSellList[cursorIndex].id;
		int num = itemSellList[cursorIndex].value;
		ItemData itemData = DataUtil.itemDataDic[id];
		// The total price is the unit gold times the quantity; for example, 50 gold × 3 needs 150.
		int needGold = itemData.gold*num;
		if(needGold>SaveManager.GetSavePlayer().gold) {
			canOperate=false;
			RefreshTip("所持金币不足");
			HideCursor();
			StoryHelper.Wait(0.5f,()=>{canOperate=true;RefreshTip(null);RefreshCursor();});
			return;
		}
		if(ItemUtil.IsHumanItem(itemData.itemType)) {
			// Gold is taken before the async grant, and the failure callback below returns the
			// same needGold.
			SaveManager.GetSavePlayer().gold-=needGold;
			RefreshMoney();
			ItemUtil.GrantEquipment("autosell", new ItemInstance(itemData.id,num), granted => {
				foreach(var ins in granted) ItemUtil.AddItemInstanceToPlayer(ins);
				canOperate=false;
				RefreshTip($"{StringUtil.GetNameById(id)}x{num} 放进了包裹");
				HideCursor();
				StoryHelper.Wait(0.5f,()=>{
					// When the request is accepted, no local spin starts and canOperate stays
					// false here; the ServerSpinCoroutine path is one way it is set true again.
					if (TorsaVia.HotfixBridge.TryRequestLotteryDraw(1)) {
						RefreshTip("抽奖进行中...");
					} else {
						RefreshTip("抽奖进行中...");
						StartCoroutine(HandleChoujiangCoroutine());
					}
				});
			}, () => {
				SaveManager.GetSavePlayer().gold+=needGold;
				RefreshMoney();
				TorsaVia.HotfixBridge.Tip("网络异常，未能取得物品，请稍后再试");
			});
		} else {
			// A non-human item goes into a tank's cargo, so at least one human must be on a tank.
			int onTankNum = SaveManager.GetSavePlayer().GetOnTankHumanNum();
			if(onTankNum>0){
				TankStat targetTS = null;
				// Picks the first actor with a tankId whose tank cargo is not full.
				foreach(var ts in SaveManager.GetSavePlayer().actors){
					if(!string.IsNullOrEmpty(ts.tankId)){
						var otherTs = SaveManager.GetSavePlayer().GetTankStatById(ts.tankId);//当前战车的剩余道具
						if(!otherTs.IsFullItem()){
							targetTS = otherTs;
							break;
						}
					}
				}
				if(targetTS==null){
					canOperate=false;
					RefreshTip("战车货仓已满，无法购买战车道具！");
					HideCursor();
					StoryHelper.Wait(0.5f,()=>{canOperate=true;RefreshTip(null);RefreshCursor();});
					return;
				}
				// Only one unit is granted on this path, so only the unit price is charged, and
				// the same amount is refunded on failure.
				SaveManager.GetSavePlayer().gold-=itemData.gold;//战车道具单价
				RefreshMoney();
				ItemUtil.GrantEquipment("autosell", new ItemInstance(itemData.id,1), granted => {
					foreach(var ins in granted) {
						targetTS.items.Add(ins);
						SaveManager.GetSavePlayer().OnTujianItem(ins);
					}
					canOperate=false;
					RefreshTip($"放进了{StringUtil.GetTankName(targetTS.id)}的货仓！");
					HideCursor();
					StoryHelper.Wait(0.5f,()=>{
						if (TorsaVia.HotfixBridge.TryRequestLotteryDraw(1)) {
							RefreshTip("抽奖进行中...");
						} else {
							RefreshTip("抽奖进行中...");
							StartCoroutine(HandleChoujiangCoroutine());
						}
					});
				}, () => {
					SaveManager.GetSavePlayer().gold+=itemData.gold;//战车道具单价
					RefreshMoney();
					TorsaVia.HotfixBridge.Tip("网络异常，未能取得装备，请稍后再试");
				});
			}
			else{
				canOperate=false;
				RefreshTip("没有战车，无法购买战车道具！");
				HideCursor();
				StoryHelper.Wait(0.5f,()=>{canOperate=true;RefreshTip(null);RefreshCursor();});
			}
		}
	}
	
	int centerIndex=0;
	/// <summary>
	/// Spins a random number of steps, between 16 and 31 with centerMax 16, and the prize depends
	/// on the cell where it lands.
	/// </summary>
	private IEnumerator HandleChoujiangCoroutine(){
		//抽奖
		if(centerIndex<0) {
			// Starts from a random cell when Open has reset centerIndex to -1.
			centerIndex = Random.Range(0, centerMax);
		}
		int timers = Random.Range(centerMax, centerMax*2);
		int slowTimers = Random.Range((int)(timers*.5f), (int)(timers*.75f));
		for(int i=0;i<timers;i++) {
			centerIndex+=1;
			if(centerIndex>=centerMax) {
				centerIndex = 0;
			}
			AudioSEManager.GetInstance().OnChoujiang();
			RefreshCenter();
			float t = 0.1f;
			if(i>slowTimers) {
				t+=(i-slowTimers)*0.05f;
			}
			yield return new WaitForSeconds(t);
		}

		bool isNewHuman = false;
		// Only cells 7 and 15 win, and only when the prize item is a human item.
		if(centerIndex==7 || centerIndex==15) {
			if(!string.IsNullOrEmpty(awardItemId)) {
				var itemData = DataUtil.itemDataDic[awardItemId];
				if(DataUtil.IsHumanItem(itemData.itemType)) {
					isNewHuman = true;
				}
			}
		}

		if(isNewHuman) {
			ItemUtil.GrantEquipment("autosell", new ItemInstance(awardItemId,1), granted => {
				foreach(var ins in granted) ItemUtil.AddItemInstanceToPlayer(ins);
				RefreshTip($"恭喜中奖了！\n{StringUtil.GetNameById(awardItemId)}放进了包裹");
				StoryHelper.Wait(1f,()=>{canOperate=true;RefreshCursor();RefreshTip(null);});
			}, () => {
				// On failure the lock is released at once, without the 1 s delay used on success.
				TorsaVia.HotfixBridge.Tip("网络异常，未能取得奖品，请稍后再试");
				canOperate=true;RefreshCursor();RefreshTip(null);
			});
		} else {
			RefreshTip("哎呀！就差一点！");
			StoryHelper.Wait(1f,()=>{canOperate=true;RefreshCursor();RefreshTip(null);});
		}
	}
	private int GetCursorIndex(){
		// Row-major index: for example, cursor (1,1) gives 1 + 1×2 = 3.
		return cursorPos.x + cursorPos.y*mapSize.x;
	}
	private void OnMoveCursor(Vector2Int newpos){
		AudioSEManager.GetInstance().OnCursorMove();

		cursorPos=newpos;
		RefreshCursor();
	}
	
	public void RefreshCursor(){
		var topList = transform.Find("Main").Find("TopList");
		foreach(Transform child in topList){
			//name matches the cursorPos string
			if(child.name.Equals(cursorPos.x.ToString()+cursorPos.y.ToString())){
				child.GetChild(0).gameObject.SetActive(true);
			}
			else{
				child.GetChild(0).gameObject.SetActive(false);
			}
		}
	}
	
	public void HideCursor(){
		var topList = transform.Find("Main").Find("TopList");
		foreach(Transform child in topList){
			child.GetChild(0).gameObject.SetActive(false);
		}
	}
	
	//高亮中间要抽奖的里面，根据centerIndex
	private void RefreshCenter(){
		// Only the child whose order matches centerIndex is active, so -1 or any index out of
		// range hides them all.
		var centerList = transform.Find("Main").Find("CenterList");
		int i=0;
		foreach(Transform child in centerList){
			child.gameObject.SetActive(i==centerIndex);
			i++;
		}
	}

	private void RefreshTip(string text){
		if(string.IsNullOrEmpty(text)) {
			// A null or empty text restores the default purchase prompt.
			text="按A确定购买，并开始抽奖";
		}
		var tipObj = transform.Find("Main").Find("TipText");
		tipObj.GetComponent<Text>().text=text;		
	}

	private void RefreshMoney(){
		var moneyObj = transform.Find("Money");
		var moneyText=moneyObj.GetChild(0);
		// Shows the gold value read from the save each time, so it also reflects the refunds made
		// in the failure callbacks.
		moneyText.GetComponent<Text>().text=SaveManager.GetSavePlayer().gold.ToString();
	}

	private void RefreshTopList(){
		var topList = transform.Find("Main").Find("TopList");
		//先关闭全部
		for(int i=0;i<topList.childCount;i++){
			var child = topList.GetChild(i);

			//关闭焦点选中
			child.GetChild(0).gameObject.SetActive(false);
			
			//重置顶部出售商品列表
			if(i<itemSellList.Count){
				child.GetChild(1).gameObject.SetActive(true);
				child.GetChild(2).gameObject.SetActive(true);
				child.GetChild(3).gameObject.SetActive(true);

				string id = itemSellList[i].id;
				int num = itemSellList[i].value;
				
				ItemData itemData = DataUtil.itemDataDic[id];
				child.GetChild(1).GetComponent<Image>().sprite=SpriteUtil.GetBattleIcon(StringUtil.GetIconIdByItemType(itemData.itemType));
				child.GetChild(2).GetComponent<Text>().text=$"{StringUtil.GetNameById(itemData.id)}x{num}";
				// Shows the total price, for example a 50 gold item ×3 shows "150G".
				child.GetChild(3).GetComponent<Text>().text = $"{itemData.gold*num}G";
			} else {
				child.GetChild(1).gameObject.SetActive(false);
				child.GetChild(2).gameObject.SetActive(false);
				child.GetChild(3).gameObject.SetActive(false);
			}
		}

		//重置奖品显示
		if(!string.IsNullOrEmpty(awardItemId)) {
			ItemData itemData = DataUtil.itemDataDic[awardItemId];
			if(DataUtil.IsHumanItem(itemData.itemType)) {
				transform.Find("Main").Find("AwradText").GetComponent<Text>().text=$"奖品：{StringUtil.GetNameById(itemData.id)}";
			} else {
				transform.Find("Main").Find("AwradText").GetComponent<Text>().text=$"奖品：无";
			}
		} else {
			transform.Find("Main").Find("AwradText").GetComponent<Text>().text=$"奖品：无";
		}
		// Puts the highlight back on the current cursor cell after the loop cleared them all.
		RefreshCursor();
	}
}
