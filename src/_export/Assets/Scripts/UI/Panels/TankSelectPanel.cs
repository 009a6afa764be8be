/*
 * Lets the player pick one of the party's tanks as the target of an item action chosen by
 * TankSelectPanelOpenType: using an SP item, moving an item between tanks, loading an item from
 * the warehouse, or clearing zhongsuan. Open records the item, mode and source tank, builds the
 * tank list in HandleCommon, draws up to four rows and puts the cursor on the first. On A,
 * OnPressEnter checks the chosen tank, changes the save data and shows the result in AsidePanel.
 * When that message ends, OnFinishAsidePanel either returns to the calling panel or, if nothing
 * was applied, hands control back here. B cancels back to WarehouseLoadPanel or unpauses the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

public class TankSelectPanel : MonoBehaviour
{
    static private TankSelectPanel instance;
    private int cursorIndex;
    /// <summary>
    /// maxCount grows with every tanks.Add in HandleCommon, so it equals tanks.Count and bounds the
    /// cursor.
    /// </summary>
    private int maxCount;
    private List<string> tanks = new List<string>();
    /// <summary>
    /// item, openType and originTankId are kept so that ReOpen can rebuild the panel for the same
    /// request.
    /// </summary>
    private ItemInstance item;
    private TankSelectPanelOpenType openType;
    private string originTankId;

    static public TankSelectPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void ReOpen()
    {
        // Reopening rebuilds the list from the stored request and puts the cursor back on the
        // first tank.
        TankSelectPanel.GetInstance().Open(item,openType,originTankId);
    }

    public void Open(ItemInstance item,TankSelectPanelOpenType openType,string originTankId,int offset = 0)
    {
        this.originTankId = originTankId;
        this.openType = openType;
        this.item = item;
        MenuPanel.GetInstance().activeUI = gameObject;
        // HandleCommon must run before RefreshList, because the rows are drawn from the tanks list
        // it builds.
        HandleCommon();
        RefreshList();
        cursorIndex = 0;
        RefreshCursor();
        gameObject.SetActive(true);
    }

    void RefreshList()
    {
        for (int i = 0; i < 4; i++)
        {
            RenderListItem(i);
        }
    }

    void RenderListItem(int i)
    {
        // Rows are the panel's own children, and row i shows tanks[i].
        Transform childrenTrans = transform;

        SavePlayer save = SaveManager.GetSavePlayer();
        if(i < tanks.Count)
        {
            string tankId = tanks[i];
            TankStat tankStat = save.GetTankStatById(tankId);
            childrenTrans.GetChild(i).gameObject.SetActive(true);

            string dipanId = tankStat.dipanId;
            TankConfig tankConfig = DataUtil.tankConfigDic[dipanId];
            Image image = childrenTrans.GetChild(i).Find("Tank").GetComponent<Image>();
            // The row image is the first frame of spriteArrLeft in the config found by the tank's
            // dipanId.
            Sprite sprite = tankConfig.spriteArrLeft[0];
            image.sprite = sprite;

            childrenTrans.GetChild(i).Find("Name").GetComponent<Text>().text = StringUtil.GetTankName(tankStat.id);

            // UseArmor shows current and max SP in two fields. The other modes hide those fields
            // and write one value into Value10: item count over capacity for GiveItem and
            // WarehouseLoadPanel, or a zhongsuan status text for Shila.
            if (openType == TankSelectPanelOpenType.UseArmor)
            {
                childrenTrans.GetChild(i).Find("Title").gameObject.SetActive(true);
                childrenTrans.GetChild(i).Find("Value1").gameObject.SetActive(true);
                childrenTrans.GetChild(i).Find("Line").gameObject.SetActive(true);
                childrenTrans.GetChild(i).Find("Value2").gameObject.SetActive(true);
                childrenTrans.GetChild(i).Find("Value10").gameObject.SetActive(false);

                childrenTrans.GetChild(i).Find("Value1").GetComponent<Text>().text = tankStat.sp.ToString() ;
                childrenTrans.GetChild(i).Find("Value2").GetComponent<Text>().text = tankStat.GetSpMax().ToString();
                
            }
            else if(openType == TankSelectPanelOpenType.GiveItem)
            {
                childrenTrans.GetChild(i).Find("Title").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Value1").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Line").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Value2").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Value10").gameObject.SetActive(true);
                childrenTrans.GetChild(i).Find("Value10").GetComponent<Text>().text = tankStat.items.Count.ToString()+ "/" + tankStat.itemMax.ToString();
            }
            else if(openType == TankSelectPanelOpenType.WarehouseLoadPanel)
            {
                childrenTrans.GetChild(i).Find("Title").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Value1").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Line").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Value2").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Value10").gameObject.SetActive(true);
                childrenTrans.GetChild(i).Find("Value10").GetComponent<Text>().text = tankStat.items.Count.ToString() + "/" + tankStat.itemMax.ToString();
            }
            else if(openType == TankSelectPanelOpenType.Shila)
            {
                childrenTrans.GetChild(i).Find("Title").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Value1").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Line").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Value2").gameObject.SetActive(false);
                childrenTrans.GetChild(i).Find("Value10").gameObject.SetActive(true);
                childrenTrans.GetChild(i).Find("Value10").GetComponent<Text>().text = tankStat.zhongsuan > 0 ? "酸腐蚀" : "正常";
            }
        }
        else{
            // Rows with no tank behind them are hidden.
            childrenTrans.GetChild(i).gameObject.SetActive(false);
        }
    }

    private void HandleCommon()
    {
        maxCount = 0;
        // The list is rebuilt from scratch on each call, so the repeated call from
        // OnFinishAsidePanel does not duplicate entries.
        tanks = new List<string>();
        SavePlayer save = SaveManager.GetSavePlayer();
        for (int i = 0; i < save.actors.Count; i++)
        {
            string tankId = save.actors[i].tankId;
            if (tankId != null)
            {
                // Actors without a tank are skipped. In GiveItem mode the source tank is left out,
                // so the item cannot be given to the tank already holding it; the other modes list
                // every actor's tank.
                if(openType == TankSelectPanelOpenType.GiveItem){
                    if(tankId.Equals(originTankId))
                    {
                        continue;
                    }
                    else{
                        maxCount++;
                        tanks.Add(tankId);
                    }
                }
                if(openType == TankSelectPanelOpenType.UseArmor){
                    maxCount++;
                    tanks.Add(tankId);
                }
                if(openType == TankSelectPanelOpenType.WarehouseLoadPanel)
                {
                    maxCount++;
                    tanks.Add(tankId);
                }
                if(openType == TankSelectPanelOpenType.Shila)
                {
                    maxCount++;
                    tanks.Add(tankId);
                }
            }
        }
        // The tank in qianyinTankId, when it is set and is not the source tank, is appended after
        // the actors' tanks in every mode.
        if(save.qianyinTankId != null && save.qianyinTankId != "")
        {
            if(!save.qianyinTankId.Equals(originTankId))
            {
                maxCount++;
                tanks.Add(save.qianyinTankId);
            }
        }
        // Shows the question for the current mode in AsidePanel, with empty callbacks.
        if(openType == TankSelectPanelOpenType.UseArmor){
            AsidePanel.GetInstance().Open(string.Format("对哪辆战车使用{0}?",StringUtil.GetNameById(item.id)),()=>{},()=>{},false);
        }
        else if(openType == TankSelectPanelOpenType.GiveItem)
        {
            AsidePanel.GetInstance().Open(string.Format("把{0}放到哪辆战车?",item.GetShowName()),()=>{},()=>{},false);
        }
        else if(openType == TankSelectPanelOpenType.WarehouseLoadPanel)
        {
            AsidePanel.GetInstance().Open(string.Format("把{0}放到哪辆战车?",item.GetShowName()),()=>{},()=>{},false);
        }
        else if(openType == TankSelectPanelOpenType.Shila)
        {
            AsidePanel.GetInstance().Open(string.Format("对哪辆战车使用{0}?",StringUtil.GetNameById(item.id)),()=>{},()=>{},false);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0)
            {
                // The cursor wraps over maxCount entries. On an empty list, moving up sets -1 and
                // moving down resets to 0.
                cursorIndex = maxCount - 1;
            }
            RefreshCursor();
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= maxCount)
            {
                cursorIndex = 0;
            }
            RefreshCursor();
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            // Cancel removes the prompt. WarehouseLoadPanel mode returns to that panel; the other
            // modes close and clear GameManager.isPause.
            AsidePanel.GetInstance().Close();

            if(openType == TankSelectPanelOpenType.WarehouseLoadPanel){
                Close();
                WarehouseLoadPanel.GetInstance().ReOpen();
            }
            else{
                Close();
                GameManager.GetInstance().isPause = false;
            }
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
            
            return;
        }
    }

    void OnPressEnter()
    {
        // The dictionary lookup runs before the bounds check and throws if item.id has no entry;
        // in UseArmor it supplies the SP amount.
        ItemData itemData = DataUtil.itemDataDic[item.id];

        TankStat tankStat = null;
        // An out-of-range cursor, such as -1 on an empty list, does nothing.
        if (cursorIndex < 0 || cursorIndex >= tanks.Count)
        {
            return;
        }
        TankStat tankStatCurrentSelected = SaveManager.GetSavePlayer().GetTankStatById(tanks[cursorIndex]);
        if(openType == TankSelectPanelOpenType.UseArmor){
            tankStat = SaveManager.GetSavePlayer().GetTankStatById(originTankId);
            
            // Each mode takes control away from this panel before showing its result, and
            // RefreshCursor then redraws the highlight for that state.
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            string content = null;
            bool close = false;
            // UseArmor refuses a tank already at full SP or with armorCD of 1 or more. Otherwise
            // the item leaves the source tank, OnAddSp adds itemData.value, and armorCD rises by
            // one, so the same tank is refused while armorCD stays at 1 or more.
            if (tankStatCurrentSelected.IsFullSP())
            {
                content = string.Format("没有把{0}对{1}使用的必要！",StringUtil.GetNameById(item.id),tankStatCurrentSelected.GetTankName());
            }
            else if(tankStatCurrentSelected.armorCD >= 1){
                content = string.Format("暂时不能对{0}使用{1}！",tankStatCurrentSelected.GetTankName(),StringUtil.GetNameById(item.id));
            }
            else
            {
                tankStat.items.Remove(item);
                bool full = tankStatCurrentSelected.OnAddSp(itemData.value);
                RefreshList();
                // OnAddSp's result chooses between the full-restore message and the one that
                // states itemData.value.
                if (full)
                {
                    content = string.Format("{0}的SP完全恢复了！",tankStatCurrentSelected.GetTankName());
                }
                else
                {
                    content = string.Format("{0}的SP恢复了{1}！",tankStatCurrentSelected.GetTankName(),itemData.value);
                }
                close = true;
                tankStatCurrentSelected.armorCD += 1;
            }
            AsidePanel.GetInstance().Open(content,()=>{}, () =>
            {
                // close records whether the action was applied; the coroutine reads it once the
                // message's second callback fires.
                StartCoroutine(OnFinishAsidePanel(close));
            }
            ,true);
        }
        else if(openType == TankSelectPanelOpenType.GiveItem){
            tankStat = SaveManager.GetSavePlayer().GetTankStatById(originTankId);

            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            string content = null;
            bool close = false;
            // GiveItem is refused when the chosen tank IsFullItem. Otherwise the same ItemInstance
            // object moves from the source tank's list to the chosen tank's list, and OnTujianItem
            // is called with it.
            if (tankStatCurrentSelected.IsFullItem())
            {
                content = string.Format("{0}已经装不下更多道具了！",tankStatCurrentSelected.GetTankName());
            }
            else
            {
                ItemInstance itemNewTankGive = item;
                tankStat.items.Remove(item);
                tankStatCurrentSelected.items.Add(itemNewTankGive);
                SaveManager.GetSavePlayer().OnTujianItem(itemNewTankGive);
                content = string.Format("已经把{0}放到了{1}上",itemNewTankGive.GetShowName(),tankStatCurrentSelected.GetTankName());
                close = true;
                RefreshList();
            }
            AsidePanel.GetInstance().Open(content,()=>{}, () =>
            {
                StartCoroutine(OnFinishAsidePanel(close));
            }
            ,true);
        }
        else if (openType == TankSelectPanelOpenType.WarehouseLoadPanel)
        {
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            string content = null;
            bool close = false;
            if (tankStatCurrentSelected.IsFullItem())
            {
                content = string.Format("{0}已经装不下更多道具了！",tankStatCurrentSelected.GetTankName());
            }
            else
            {
                ItemInstance itemNewTankGive = item;
                // This mode takes the item from the save's warehouseList rather than from a tank,
                // so originTankId is not read.
                SaveManager.GetSavePlayer().warehouseList.Remove(item);
                tankStatCurrentSelected.items.Add(itemNewTankGive);
                content = string.Format("已经把{0}放到了{1}上",itemNewTankGive.GetShowName(),tankStatCurrentSelected.GetTankName());
                close = true;
                RefreshList();
            }
            AsidePanel.GetInstance().Open(content,()=>{}, () =>
            {
                StartCoroutine(OnFinishAsidePanel(close));
            }
            ,true);
        }
        else if(openType == TankSelectPanelOpenType.Shila){
            tankStat = SaveManager.GetSavePlayer().GetTankStatById(originTankId);
            
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            string content = null;
            bool close = false;
            // Shila mode refuses a tank whose zhongsuan is 0 or below. Otherwise it consumes the
            // item from the source tank and sets the chosen tank's zhongsuan to 0.
            if (tankStatCurrentSelected.zhongsuan <= 0)
            {
                content = string.Format("{0}没有必要使用{1}！",tankStatCurrentSelected.GetTankName(),item.GetShowName());
            }
            else
            {
                tankStat.items.Remove(item);
                tankStatCurrentSelected.zhongsuan = 0;
                content = string.Format("{0}的酸腐蚀被中和掉了！",tankStatCurrentSelected.GetTankName());
                close = true;
                RefreshList();
            }
            AsidePanel.GetInstance().Open(content,()=>{}, () =>
            {
                StartCoroutine(OnFinishAsidePanel(close));
            }
            ,true);
        }
    }

    IEnumerator OnFinishAsidePanel(bool close)
    {
        // Waits 0.1 seconds before acting on the result.
        yield return new WaitForSeconds(0.1f);
        if (close)
        {
            // After a successful action, WarehouseLoadPanel mode reopens WarehouseLoadPanel. The
            // other modes reactivate MenuPanel and BaoguoPanel and reopen TankItemListPanel.
            if(openType == TankSelectPanelOpenType.WarehouseLoadPanel)
            {
                AsidePanel.GetInstance().Close();
                Close();
                WarehouseLoadPanel.GetInstance().ReOpen();
            }
            else{
                AsidePanel.GetInstance().Close();
                Close();
                MenuPanel.GetInstance().gameObject.SetActive(true);
                BaoguoPanel.GetInstance().gameObject.SetActive(true);
                TankItemListPanel.GetInstance().ReOpen();
            }
            
        }
        else
        {
            // When nothing was applied, this panel takes control again, redraws the highlight, and
            // HandleCommon rebuilds the list and shows the mode's prompt again.
            MenuPanel.GetInstance().activeUI = gameObject;
            RefreshCursor();
            HandleCommon();
        }

    }

    void RefreshCursor()
    {
        // Only the row at cursorIndex shows its highlight child, and only while this panel is the
        // enabled UI; a cursor of -1 lights no row.
        for (int i = 0; i < 4; i++)
        {
            Transform childrenTrans = transform.GetChild(i);
            if (i == cursorIndex)
            {
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    childrenTrans.GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    childrenTrans.GetChild(0).gameObject.SetActive(false);
                }
            }
            else
            {
                childrenTrans.GetChild(0).gameObject.SetActive(false);
            }
        }
    }
}
