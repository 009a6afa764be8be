/*
 * Runs a one-off soil-loosening interaction for a plot. Start caches the plot's saved state, and
 * ExcuteEvent pauses the game. If the plot is already loosened it shows a message; otherwise it
 * offers a yes/no choice. Choosing yes needs a "chanzi" item, which has a 50% chance of being used
 * up. It marks the plot done, bumps a shared counter and may award "jiuxianglian". Every path ends
 * in a callback that closes the panel and clears isPause.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

public class Event_Wadi波布山小屋 : MonoBehaviour, I_Event
{
    int eventStat;
    string eventId;
    UnityAction onFinish;

    private void Start()
    {
        eventId = GameManager.GetInstance().GetEventId(gameObject);
        // ExcuteEvent reads only this cached value, so Start must have run before the first
        // interaction.
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        // Pause is set before any panel opens, and each closing callback below clears it again.
        GameManager.GetInstance().isPause = true;
        if (eventStat == 1)
        {
            AsidePanel.GetInstance().Open("这块地已经松过土了。", () =>
            {
                return;
            }, () =>
            {
                AsidePanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
                return;
            },true);
        }
        else
        {
            string desc = "这块地没有松过？\n动手松一下吗？";
            List<ChoiceItem> itemTuples = new List<ChoiceItem>();
            itemTuples.Add(new ChoiceItem("是", () =>
            { 
                YesNoPanel.GetInstance().Close();
                // Any inventory entry with id "chanzi" counts; at least one is required to loosen
                // the soil.
                if (SaveManager.GetSavePlayer().items.Where(b => b.id.Equals("chanzi")).ToList().Count > 0)
                {
                    string text = "嘿哟—\n嘿哟—\n总算松好土了——";
                    List<ItemInstance> chanziList = SaveManager.GetSavePlayer().items.Where(b => b.id.Equals("chanzi")).ToList();
                    // Random.Range(0f, 1f) below 0.5 gives about a 50% chance of using up one
                    // shovel from the first matching entry.
                    if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
                    {
                        chanziList[0].num--;
                        SaveManager.GetSavePlayer().AfterUseItem(chanziList[0]);
                        text = "咔擦—\n铲子坏掉了—\n还好松完土了——";
                    }
                    // The cached field is updated too, so a second interaction in the same session
                    // takes the already-loosened branch without reloading.
                    eventStat = 1;
                    SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                    // This counter uses a fixed key, so every plot with this component adds to the
                    // same total, one per loosening.
                    SaveManager.GetSavePlayer().PlusEventStat("bobushanxiaowuwadi", 1);
                    AsidePanel.GetInstance().Open(text, () =>
                    {
                        return;
                    }, () =>
                    {
                        int x = SaveManager.GetSavePlayer().GetEventStat("bobushanxiaowuwadi");
                        float pc;
                        // The counter is 20 or more only after enough loosenings or a past find,
                        // and that makes the find certain. For example, a counter of 7 gives pc
                        // 0.05, while 20 gives pc 1.
                        if (x >= 20)
                        {
                            pc = 1f;
                        }
                        else
                        {
                            pc = 0.05f;
                        }
                        // While a "jiuxianglian" is held, pc is 0, so a second one can't be found.
                        if (SaveManager.GetSavePlayer().items.Where(b => b.id.Equals("jiuxianglian")).ToList().Count > 0)
                        {
                            pc = 0;
                        }
                        if (UnityEngine.Random.Range(0f, 1f) < pc)
                        {
                            AsidePanel.GetInstance().Open($"找到了{StringUtil.GetNameById("jiuxianglian")}", () =>
                            {
                                return;
                            }, () =>
                            {
                                // Pinning the counter at 20 means the next loosening adds 1 to
                                // reach 21. If the item has left the inventory by then, that
                                // loosening finds it with pc 1.
                                SaveManager.GetSavePlayer().UpdateEventStat("bobushanxiaowuwadi", 20);
                                ItemUtil.AddItem("jiuxianglian");
                                AsidePanel.GetInstance().Close();
                                GameManager.GetInstance().isPause = false;
                                return;
                            }, true);
                        }
                        else
                        {
                            AsidePanel.GetInstance().Close();
                            GameManager.GetInstance().isPause = false;
                        }
                        return;
                    }, true);
                }
                else
                {
                    AsidePanel.GetInstance().Open("没有铲子，无法松土", () =>
                    {
                        return;
                    }, () =>
                    {
                        AsidePanel.GetInstance().Close();
                        GameManager.GetInstance().isPause = false;
                        return;
                    }, true);
                }
                return;
            }));
            itemTuples.Add(new ChoiceItem("不是", () =>
            {
                AsidePanel.GetInstance().Close();
                YesNoPanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
                return;
            }));
            YesNoPanel.GetInstance().Open(itemTuples, 0, -160f);
            // Both callbacks of the prompt do nothing, so only the two choice buttons move the
            // flow on. The "不是" choice closes both panels and unpauses.
            AsidePanel.GetInstance().Open(desc, () =>
            {
                return;
            }, () =>
            {
                return;
            }, false);
        }
    }
}
