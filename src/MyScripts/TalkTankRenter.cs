/*
 * Runs the tank rental counter. The menu offers rent, return, an explanation chain and leave.
 * Renting lists rentTankIds, refuses at 3 rented tanks, and builds a new TankStat. Online, that
 * tank's equipment is granted first and the callback places it; offline, the callback runs at
 * once. Three fields guard the callback: at most one rental per talk, no new request while one is
 * pending, and callbacks from an ended or reopened talk are dropped. Returning lists the tanks
 * rented at init and deletes one when CanHuanTank allows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TalkTankRenter : TalkBase
{
    /// <summary>
    /// Once a tank is placed in this talk, any later rent pick just ends the talk.
    /// </summary>
    private bool rentalCreatedThisTalk;
    /// <summary>
    /// True from sending the grant request until its callback runs. A pick during that time closes
    /// the panel and does nothing else.
    /// </summary>
    private bool rentalPending;
    /// <summary>
    /// Bumped on every init and end. A callback holding generation 4 after the talk ended (now 5)
    /// returns without touching any state.
    /// </summary>
    private int talkGeneration;

    private Sprite headPlayer;

    private string namePlayer;

    public List<string> rentTankIds = new List<string>();

    private string nameNpc = "战车出租屋";

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        rentalCreatedThisTalk = false;
        rentalPending = false;
        talkGeneration++;
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        List<TalkItem> list = new List<TalkItem>();
        List<ChoiceItem> rentChoiceItemList = new List<ChoiceItem>();
        foreach (string rentTankId in rentTankIds)
        {
            // The label comes from the id with "_name" appended.
            rentChoiceItemList.Add(new ChoiceItem(StringUtil.GetNameById(rentTankId + "_name"), delegate
            {
                ChoicePanel.GetInstance().Close();
                if (rentalCreatedThisTalk)
                {
                    HandleTalk("t9999");
                }
                else if (rentalPending)
                {
                    return;
                }
                else
                {
                    GameManager gm = GameManager.GetInstance();
                    SavePlayer save = SaveManager.GetSavePlayer();
                    // Checked at click time and again in the callback, since the count can change
                    // while the grant is pending.
                    if (save.GetTankRentedCount() >= 3)
                    {
                        HandleTalk("t1000");
                    }
                    else
                    {
                        // Player, facing direction, scene, generation, save, manager and session
                        // identity are snapshotted before the request so the callback can detect
                        // any change.
                        GameObject player = gm.player;
                        string direction = player.GetComponent<PlayerContorlNew>().directionRecord;
                        string scene = gm.activeGameSceneId;
                        int generation = talkGeneration;
                        long account = TorsaVia.NetSession.AccountId; int zone = TorsaVia.NetSession.ServerId; string resume = TorsaVia.NetSession.ResumeToken; bool online = SaveManager.OnlineMode;
                        // The same TankStat is passed to the grant and later placed, so granted
                        // equipment belongs to the placed tank.
                        var tank = new TankStat(rentTankId, true);
                        // Set before the request so a second pick while waiting is ignored.
                        rentalPending = true;
                        System.Action<bool> onGranted = delegate(bool signed)
                        {
                            // Returns without clearing rentalPending, which init and OnTalkEnd
                            // reset anyway.
                            if (this == null || generation != talkGeneration) return;
                            rentalPending = false;
                            // Any change in save, manager, scene, player object or online mode
                            // drops the result silently. Online, a change of account, server or
                            // resume token does too. No tank is placed, and because rentalPending
                            // is already cleared, the player can pick again.
                            if (SaveManager.GetSavePlayer() != save || GameManager.GetInstance() != gm || gm.activeGameSceneId != scene || gm.player != player || SaveManager.OnlineMode != online || online && (TorsaVia.NetSession.AccountId != account || TorsaVia.NetSession.ServerId != zone || TorsaVia.NetSession.ResumeToken != resume)) return;
                            // A refused grant shows the "cannot register" line, which returns to
                            // the menu through "t0002".
                            if (!signed) { HandleTalk("t1001"); return; }
                            if (save.GetTankRentedCount() >= 3) { HandleTalk("t1000"); return; }
                            rentalCreatedThisTalk = true;
                            // Position is read when the callback runs, while direction was taken
                            // at click time.
                            Vector3 position = player.transform.position;
                            save.OnNewRentTank(position, tank, direction);
                            gm.OnDownFromTank(position, tank.id, tank.dipanId, direction);
                            // Only online play queues a cloud save push for the new rental.
                            if (online) TorsaVia.CloudSaveManager.MarkDirtyAndPushSoon();
                            HandleTalk("t3000");
                        };
                        if (online)
                        {
                            EquipmentGrantClient.GrantTankEquipment(tank, onGranted, true);
                        }
                        else
                        {
                            // Offline, the callback runs synchronously, so the generation always
                            // matches and rentalPending is set and cleared within the same click.
                            onGranted(true);
                        }
                    }
                }
            }));
        }

        rentChoiceItemList.Add(new ChoiceItem("算了", delegate
        {
            ChoicePanel.GetInstance().Close();
            HandleTalk("t9999");
        }));
        // Snapshot at init: a tank rented during this talk does not appear in the return list
        // until the talk is opened again.
        List<TankStat> tankRentedList = SaveManager.GetSavePlayer().GetTankRentedList();
        List<ChoiceItem> huanChoiceItemList = new List<ChoiceItem>();
        foreach (TankStat huanTankStat in tankRentedList)
        {
            huanChoiceItemList.Add(new ChoiceItem(StringUtil.GetTankName(huanTankStat.id), delegate
            {
                ChoicePanel.GetInstance().Close();
                // Tanks that CanHuanTank rejects get the "get off or detach first" explanation and
                // stay rented.
                if (SaveManager.GetSavePlayer().CanHuanTank(huanTankStat))
                {
                    HandleTalk("t4000");
                    SaveManager.GetSavePlayer().OnDeleteRentTank(huanTankStat, true);
                }
                else
                {
                    HandleTalk("t4001");
                }
            }));
        }

        huanChoiceItemList.Add(new ChoiceItem("算了", delegate
        {
            ChoicePanel.GetInstance().Close();
            HandleTalk("t9999");
        }));
        List<ChoiceItem> item = new List<ChoiceItem>(new ChoiceItem[4]
        {
            new ChoiceItem("借车", delegate
            {
                // The 3-tank limit is checked live when the menu entry is chosen.
                if (SaveManager.GetSavePlayer().GetTankRentedList().Count >= 3)
                {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t1000");
                }
                else
                {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t2000");
                }
            }),
            new ChoiceItem("还车", delegate
            {
                if (SaveManager.GetSavePlayer().GetTankRentedList().Count == 0)
                {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t5000");
                }
                else
                {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("t6000");
                }
            }),
            new ChoiceItem("听说明", delegate
            {
                ChoicePanel.GetInstance().Close();
                HandleTalk("t7000");
            }),
            new ChoiceItem("没事", delegate
            {
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
            })
        });
        list.Add(new TalkItem("t0001", nameNpc, "这里是战车出租屋，\n有事吗？", null, item));
        // Shares the main menu's choice list, so follow-up lines loop back to the same options.
        list.Add(new TalkItem("t0002", nameNpc, "还需要办理其他业务吗？", null, item));
        list.Add(new TalkItem("t1000", nameNpc, "你已经租了3辆车，\n最多只能租3辆车哦", null, "t0002"));
        list.Add(new TalkItem("t1001", nameNpc, "战车装备暂时无法登记，请稍后再试。", null, "t0002"));
        list.Add(new TalkItem("t2000", nameNpc, "我只有这些车，你要租哪辆？", null, rentChoiceItemList));
        list.Add(new TalkItem("t3000", nameNpc, "租车办理成功！请注意脚下！", null, "t9999"));
        list.Add(new TalkItem("t4000", nameNpc, "还车办理成功！", null, "t9999"));
        list.Add(new TalkItem("t4001", nameNpc, "乘坐和牵引中的战车无法归还，\n麻烦先从车上下来，\n或卸下牵引中的出租车！", null, "t0002"));
        list.Add(new TalkItem("t5000", nameNpc, "你还没有租车哦", null, "t0002"));
        list.Add(new TalkItem("t6000", nameNpc, "归还哪辆车？\n归还前，请先下车哦！", null, huanChoiceItemList));
        list.Add(new TalkItem("t7000", nameNpc, "出租战车，\n没钱，\n也可以租用", null, "t7001"));
        list.Add(new TalkItem("t7001", nameNpc, "但会缴纳一部分，\n战斗获得的，\n金币", null, "t7002"));
        list.Add(new TalkItem("t7002", nameNpc, "出租战车的，\n装备不能更换", null, "t7003"));
        list.Add(new TalkItem("t7003", nameNpc, "出租战车的，\n装备受损时，\n会自动归还战车", null, "t9999"));
        foreach (TalkItem item2 in list)
        {
            talkDic.Add(item2.talkId, item2);
        }

        return "t0001";
    }

    /// <summary>
    /// Gathers actor tank ids, then qianyinTankId if non-empty, keeping duplicates.
    /// </summary>
    private List<string> GetTankIds()
    {
        List<string> list = new List<string>();
        foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
        {
            if (!string.IsNullOrEmpty(actor.tankId))
            {
                list.Add(actor.tankId);
            }
        }

        if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId))
        {
            list.Add(SaveManager.GetSavePlayer().qianyinTankId);
        }

        return list;
    }

    public override void OnTalkEnd()
    {
        // Bumping the generation makes any outstanding grant callback return early, and clearing
        // rentalPending lets the next talk rent normally.
        talkGeneration++;
        rentalPending = false;
        base.OnTalkEnd();
    }
}
