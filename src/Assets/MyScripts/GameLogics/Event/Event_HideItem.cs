/*
 * Handles a one-time find with no sprite or sound handling. The found state is loaded from the
 * save at start, and an unfound spot (state 0) is marked found and saved before any reward is
 * given. The reward paths: gold is queued with VerifiedIncomeClient or added locally; the literal
 * id "null" gives nothing; items passing IsHumanItem go to the bag through GrantEquipment with
 * source "hide"; other items go into the first tank with cargo space. A grant that fails, or that
 * has nowhere to go, writes state 0 back so the spot can be searched again.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class Event_HideItem : MonoBehaviour,I_Event
{
    public string chestName;
    public string getItemId;
    public int getItemNum;

    /// <summary>
    /// 0 means not yet found and 1 found. The value is saved under the id from
    /// GameManager.GetEventId.
    /// </summary>
    private int eventStat;
    string eventId;
    UnityAction onFinish;

    void Start()
    {
        eventId = GameManager.GetInstance().GetEventId(this.gameObject);
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;
        // The state is saved as 1 before any grant, so a repeat trigger while a grant is pending
        // sees 1 and does nothing. Each failure branch restores 0.
        if (eventStat == 0)
        {
            GameManager.GetInstance().isPause = true;
            eventStat = 1;
            SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);

            string itemName = GetItemName();
            string eventDes = "：" + this.chestName;
            eventDes += "\n：找到了" + itemName + "！";
            if (getItemId.Equals("gold"))
            {
                // Queued gold is keyed by gameZhoumu and event id: 1 and "e7" give
                // "income-event-1:e7". If Queue refuses, the find reverts and the text becomes a
                // notice that the gold has not synced yet. If it accepts, the save is written
                // immediately.
                if (VerifiedIncomeClient.Enabled)
                {
                    if (!VerifiedIncomeClient.Queue("event", getItemNum, $"income-event-{SaveManager.GetSavePlayer().gameZhoumu}:{eventId}"))
                    {
                        eventStat = 0;
                        SaveManager.GetSavePlayer().UpdateEventStat(eventId, 0);
                        eventDes = "金币奖励暂未同步，请稍后再试。";
                    }
                    else
                    {
                        SaveManager.Save();
                    }
                }
                else
                {
                    // Without verification, gold goes straight into the save and is reported with
                    // the amount, 0 and a label.
                    SaveManager.GetSavePlayer().gold += getItemNum;
                    IncomeReportClient.Report("event", getItemNum, 0L, "隐藏物品");
                }
                AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                }, true);
            }
            else if (getItemId.Equals("null"))
            {
                // The text is rebuilt because GetItemName returns an empty string for "null". The
                // state stays 1, so the spot is used up.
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
                if (ItemUtil.IsHumanItem(item.itemType))
                {
                    // The full getItemNum is requested. On success every granted instance is added
                    // to the bag.
                    ItemUtil.GrantEquipment("hide", new ItemInstance(item.id, getItemNum, false),
                        granted =>
                        {
                            foreach (var it in granted) ItemUtil.AddItemInstanceToPlayer(it);
                            eventDes += "\n放进了包裹！";
                            AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                                AsidePanel.GetInstance().Close();
                                GameManager.GetInstance().isPause = false;
                            }, true);
                        },
                        () =>
                        {
                            // The failure path reverts the state to 0 only when its message
                            // closes.
                            string fail = eventDes + "\n网络异常，未能取得物品，请稍后再试。";
                            AsidePanel.GetInstance().Open(fail, () => { }, () =>
                            {
                                eventStat = 0;
                                SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                                AsidePanel.GetInstance().Close();
                                GameManager.GetInstance().isPause = false;
                            }, true);
                        });
                }
                else
                {
                    // Non-bag items need someone on a tank. The first actor, in actor order, whose
                    // tank has space receives them.
                    if(SaveManager.GetSavePlayer().GetOnTankHumanNum()>0)
                    {
                        TankStat targetTS = null;
                        foreach (ActorStat actorStat in SaveManager.GetSavePlayer().actors)
                        {
                            if (!string.IsNullOrEmpty(actorStat.tankId))
                            {
                                TankStat ts = SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId);
                                if(!ts.IsFullItem())
                                {
                                    targetTS = ts;
                                    break;
                                }
                            }
                        }
                        // With no free cargo space, the state reverts when the message closes, so
                        // the item can be taken later.
                        if(targetTS==null)
                        {
                            eventDes += "\n战车货仓已满，无法拿取！";
                            AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                                eventStat = 0;
                                SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                                AsidePanel.GetInstance().Close();
                                GameManager.GetInstance().isPause = false;
                            }, true);
                        }
                        else
                        {
                            // Only one unit is requested for a tank, whatever getItemNum is. Every
                            // granted instance goes into the tank's item list, and only the first
                            // is passed to OnTujianItem. The tank move limit is recomputed when
                            // the message closes.
                            ItemUtil.GrantEquipment("hide", new ItemInstance(item.id, 1, false),
                                granted =>
                                {
                                    ItemInstance first = null;
                                    foreach (var it in granted)
                                    {
                                        targetTS.items.Add(it);
                                        if (first == null) first = it;
                                    }
                                    if (first != null) SaveManager.GetSavePlayer().OnTujianItem(first);
                                    eventDes += $"\n放进了{StringUtil.GetTankName(targetTS.id)}的货仓！";
                                    AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                                        GameManager.GetInstance().UpdateTankMoveLimit();
                                        AsidePanel.GetInstance().Close();
                                        GameManager.GetInstance().isPause = false;
                                    }, true);
                                },
                                () =>
                                {
                                    string fail = eventDes + "\n网络异常，未能取得物品，请稍后再试。";
                                    AsidePanel.GetInstance().Open(fail, () => { }, () =>
                                    {
                                        eventStat = 0;
                                        SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                                        AsidePanel.GetInstance().Close();
                                        GameManager.GetInstance().isPause = false;
                                    }, true);
                                });
                        }
                    }
                    else
                    {
                        // With nobody on a tank, the state reverts the same way as with full
                        // cargo.
                        eventDes += "\n没有战车，无法拿取！";
                        AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                            eventStat = 0;
                            SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                            AsidePanel.GetInstance().Close();
                            GameManager.GetInstance().isPause = false;
                        }, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 200 gold gives "200G", "null" gives an empty string, and a count above 1 appends "x" and the
    /// count to the item name.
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
