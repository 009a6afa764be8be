/*
 * Runs a one-time chest whose state is saved per event id: 0 before opening and 1 after, and the
 * same value picks the sprite. ExcuteEvent marks the chest opened and saves that before granting
 * anything. It then grants gold, nothing, an item for which IsHumanItem is true to the player's
 * bag, or another item to the first tank with free cargo space. Each path that cannot complete the
 * grant writes 0 back, so the chest can be opened again. Item grants go through
 * ItemUtil.GrantEquipment with success and failure callbacks, and each path unpauses the game in
 * an AsidePanel callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Event_Chest : MonoBehaviour,I_Event
{
    public string chestName;
    public string getItemId;
    public int getItemNum;
    public Sprite[] spriteArr;

    /// <summary>
    /// 0 means unopened and 1 opened. The value also indexes spriteArr, so the array needs entries
    /// for both.
    /// </summary>
    private int eventStat;
    string eventId;
    UnityAction onFinish;

    /// <summary>
    /// Restores the saved state when the object starts, so a chest opened earlier shows its opened
    /// sprite.
    /// </summary>
    void Start()
    {
        eventId = GameManager.GetInstance().GetEventId(this.gameObject);
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
        RefreshSprite();
    }

    private void RefreshSprite()
    {
        this.GetComponent<SpriteRenderer>().sprite = spriteArr[eventStat];
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;
        // Only an unopened chest reacts. The state is saved as 1 before any grant, so a second
        // trigger finds 1 and does nothing.
        if (eventStat == 0)
        {
            GameManager.GetInstance().isPause = true;
            this.GetComponent<AudioSource>().Play();
            eventStat = 1;
            SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
            RefreshSprite();

            string itemName = GetItemName();
            string eventDes= "：" + this.chestName;
            eventDes += "\n：找到了" + itemName + "！";
            // With VerifiedIncomeClient enabled, gold is queued under a key made from gameZhoumu
            // and the event id (2 and "c1" give "income-event-2:c1"), and local gold is not
            // changed here. If the queue refuses, the chest reverts to 0 and the text becomes a
            // notice that the gold has not synced yet. Without verification, gold is added to the
            // save directly and reported.
            if (getItemId.Equals("gold"))
            {
                if (VerifiedIncomeClient.Enabled)
                {
                    if (!VerifiedIncomeClient.Queue("event", getItemNum, $"income-event-{SaveManager.GetSavePlayer().gameZhoumu}:{eventId}"))
                    {
                        eventStat = 0;
                        SaveManager.GetSavePlayer().UpdateEventStat(eventId, 0);
                        RefreshSprite();
                        eventDes = "金币奖励暂未同步，请稍后再试。";
                    }
                    else
                    {
                        SaveManager.Save();
                    }
                }
                else
                {
                    SaveManager.GetSavePlayer().gold += getItemNum;
                    IncomeReportClient.Report("event", getItemNum, 0L, "宝箱");
                }
                AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                }, true);
            }
            else if (getItemId.Equals("null"))
            {
                eventDes = "：" + this.chestName;
                eventDes += "\n：什么都没找到！";
                AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                }, true);
            }
            else
            {
                ItemData item = DataUtil.itemDataDic[getItemId];
                // Items passing IsHumanItem go to the player's bag with the full getItemNum.
                if (ItemUtil.IsHumanItem(item.itemType))
                {
                    GrantChestEquipment(item.id, getItemNum, eventDes, null);
                    return;
                }
                else
                {
                    // Other items need someone on a tank. They go to the first actor, in actor
                    // order, whose tank is not full, and only one unit is requested, whatever
                    // getItemNum is.
                    if (SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0)
                    {
                        TankStat targetTS = null;
                        foreach (ActorStat actorStat in SaveManager.GetSavePlayer().actors)
                        {
                            if (!string.IsNullOrEmpty(actorStat.tankId))
                            {
                                TankStat ts = SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId);
                                if (!ts.IsFullItem())
                                {
                                    targetTS = ts;
                                    break;
                                }
                            }
                        }
                        // With no tank that has space, or with nobody on a tank (below), the chest
                        // reverts to 0 only when the message is dismissed.
                        if (targetTS == null)
                        {
                            eventDes += "\n战车货仓已满，无法拿取！";
                            AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                                eventStat = 0;
                                SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                                RefreshSprite();
                                AsidePanel.GetInstance().Close();
                                GameManager.GetInstance().isPause = false;
                            }, true);
                        }
                        else
                        {
                            GrantChestEquipment(item.id, 1, eventDes, targetTS);
                            return;
                        }
                    }
                    else
                    {
                        eventDes += "\n没有战车，无法拿取！";
                        AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                            eventStat = 0;
                            SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                            RefreshSprite();
                            AsidePanel.GetInstance().Close();
                            GameManager.GetInstance().isPause = false;
                        }, true);
                    }
                }
            }
        }
    }

    /// <summary> 请求服务端发放装备后提示。
    /// targetTS == null：装备放进玩家包裹；否则放进战车货仓。 </summary>
    private void GrantChestEquipment(string itemId, int num, string content, TankStat targetTS)
    {
        // On failure the message appends a network error, and the chest reverts to unopened when
        // that message closes.
        var ins = new ItemInstance(itemId, num, false);
        ItemUtil.GrantEquipment("chest", ins,
            granted => GrantChestItems(granted, itemId, num, content, targetTS),
            () =>
            {
                string fail = content + "\n网络异常，未能取得装备，请稍后再试。";
                AsidePanel.GetInstance().Open(fail, () => { }, () =>
                {
                    eventStat = 0;
                    SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                    RefreshSprite();
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                }, true);
            });
    }

    /// <summary>
    /// A null granted list falls back to a single local instance of itemId with num. Without a
    /// target tank, every item goes to the player. Otherwise every item goes into the tank's list,
    /// only the first is passed to OnTujianItem, and the tank move limit is updated when the
    /// message closes.
    /// </summary>
    private void GrantChestItems(List<ItemInstance> granted, string itemId, int num, string content, TankStat targetTS)
    {
        List<ItemInstance> items = granted ?? new List<ItemInstance> { new ItemInstance(itemId, num, false) };
        if (targetTS == null)
        {
            foreach (var it in items) ItemUtil.AddItemInstanceToPlayer(it);
            content += "\n放进了包裹！";
            AsidePanel.GetInstance().Open(content, () => { }, () => {
                AsidePanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }, true);
        }
        else
        {
            ItemInstance first = null;
            foreach (var it in items)
            {
                targetTS.items.Add(it);
                if (first == null) first = it;
            }
            if (first != null) SaveManager.GetSavePlayer().OnTujianItem(first);
            content += $"\n放进了{StringUtil.GetTankName(targetTS.id)}的货仓！";
            AsidePanel.GetInstance().Open(content, () => { }, () => {
                GameManager.GetInstance().UpdateTankMoveLimit();
                AsidePanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }, true);
        }
    }

    /// <summary>
    /// Builds the name for the found text: 150 gold gives "150G" and the "null" id gives an empty
    /// string. An item with count 3 gives its name plus "x3", while a count of 1 adds nothing.
    /// </summary>
    private string GetItemName()
    {
        if (getItemId.Equals("gold"))
        {
            return getItemNum.ToString() + "G";
        }
        else if (getItemId.Equals("null"))
        {
            return "";
        }
        string res = StringUtil.GetNameById(getItemId);
        if (getItemNum > 1)
        {
            res += "x" + getItemNum.ToString();
        }
        return res;
    }
}
