/*
 * Runs the hunter office dialogue for wanted information and bounty claims. OnTalkInit finds the
 * HunterService NPC, then builds one info choice per wanted id on that NPC and one per distinct
 * wanted notice in the surrounding town layout. Two items are shared and rewritten just before
 * they are shown: "t1001" for info text and "t3000" for bounty text. A claim pays the first unpaid
 * wanted record, and each time "t3000" finishes it pays the next one until none remain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TalkHunterService : TalkBase
{
    Sprite headPlayer;
    string namePlayer;

    string nameNpc = "猎人事务所";

    public override string OnTalkInit()
    {
        base.OnTalkInit();

        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> list = new List<TalkItem>();

        NpcHunterService npcHunterService = null;
        foreach (GameObject npc in GameObject.FindGameObjectsWithTag("Npc"))
        {
            if (npc.name.Equals("HunterService"))
            {
                npcHunterService = npc.GetComponent<NpcHunterService>();
                break;
            }
        }
        // Throws when no object tagged Npc is named HunterService, or when that object lacks
        // NpcHunterService.
        if (npcHunterService == null)
        {
            throw new System.Exception("NpcHunterService not found!");
        }

        // One item serves every info choice: each choice overwrites its talkText and jumps here,
        // and its next id "t1000" returns to the info list.
        TalkItem talkItemDescription = new TalkItem("t1001", nameNpc, "情报文本", null, "t1000");

        TalkItem talkItemReceiveGold = new TalkItem("t3000", nameNpc, "111", null, () => { });
        // The action is assigned after construction because the lambda refers to
        // talkItemReceiveGold itself, and a local cannot be used in its own initializer.
        talkItemReceiveGold.handleAction = () =>
        {
            List<WantedRecord> wrList = GetWantedRecordNotReceiveGold();
            if (wrList.Count == 0)
            {
                // Once every record is paid, this goes to the closing line "t4000" rather than the
                // "nothing to claim" line "t2000".
                HandleTalk("t4000");
            }
            else
            {
                WantedRecord wr = wrList[0];
                HandleWantedGold(wr, talkItemReceiveGold);

                HandleTalk("t3000");
            }
        };

        List<ChoiceItem> choiceItemListWanted = new List<ChoiceItem>();
        foreach (string wantedId in npcHunterService.wantedList)
        {
            choiceItemListWanted.Add(new ChoiceItem(StringUtil.GetNameById(wantedId), () =>
            {
                ChoicePanel.GetInstance().Close();
                
                WantedRecord wantedRecord = SaveManager.GetSavePlayer().GetWantedRecord(wantedId);
                // Without a record, the configured description is shown. With one, the text names
                // the main character as the hunter who defeated the target.
                if (wantedRecord == null)
                {
                    WantedConfig wantedConfig = DataUtil.wantedConfigDic[wantedId];
                    talkItemDescription.talkText = wantedConfig.description;
                }
                else
                {
                    talkItemDescription.talkText = string.Format(
                        "你说{0}啊，\n已经被一个叫{1}\n的猎人消灭了！",
                        StringUtil.GetNameById(wantedId),
                        SaveManager.GetSavePlayer().nameDic["main1"]);
                }

                HandleTalk("t1001");

            }));
        }

        YierTownMap localYierTown = npcHunterService.GetComponentInParent<YierTownMap>();
        if (localYierTown != null && localYierTown.Layout != null && localYierTown.Layout.objects != null)
        {
            HashSet<string> addedNoticeTitles = new HashSet<string>();
            foreach (YierRoomObject notice in localYierTown.Layout.objects)
            {
                // Lists only notices of kind "wanted" that have no wantedId and a non-empty title.
                // HashSet.Add returns false for a title already seen, so two notices with one
                // title give a single choice.
                if (notice.kind != "wanted"
                    || !string.IsNullOrEmpty(notice.wantedId)
                    || string.IsNullOrEmpty(notice.noticeTitle)
                    || !addedNoticeTitles.Add(notice.noticeTitle))
                {
                    continue;
                }

                choiceItemListWanted.Add(new ChoiceItem(notice.noticeTitle, () =>
                {
                    ChoicePanel.GetInstance().Close();
                    // Shows the notice's title, gold reward and description. notice is the foreach
                    // variable, so each choice keeps its own notice.
                    talkItemDescription.talkText = notice.noticeTitle + "\n赏金：" + notice.noticeGold.ToString() + "G\n\n" + notice.noticeDescription;
                    HandleTalk("t1001");
                }));
            }
        }

        // The last choice returns to the opening menu.
        choiceItemListWanted.Add(new ChoiceItem("不听了！", () =>
        {
            ChoicePanel.GetInstance().Close();
            HandleTalk("t0001");
        }));

        //首次启动加载
        list.Add(new TalkItem("t0001", nameNpc, "这里是猎人事务所，\n有什么事吗？", null, new List<ChoiceItem>{
            new ChoiceItem("听情报！", ()=>{
                ChoicePanel.GetInstance().Close();

                HandleTalk("t1000");

            }),
            new ChoiceItem("领赏金！", ()=>{
                ChoicePanel.GetInstance().Close();

                List<WantedRecord> wrList = GetWantedRecordNotReceiveGold();
                if (wrList.Count == 0)
                {
                    HandleTalk("t2000");
                }
                else
                {
                    // Only the first unpaid record is paid here; the rest are paid one at a time
                    // from talkItemReceiveGold's action.
                    WantedRecord wr = wrList[0];
                    HandleWantedGold(wr, talkItemReceiveGold);

                    HandleTalk("t3000");
                }
            }),
            new ChoiceItem("没事！", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
            }),
        }));

        //听通缉情报
        list.Add(new TalkItem("t1000", nameNpc, "要听哪一个情报？", null, choiceItemListWanted));

        //领赏金 没领到
        list.Add(new TalkItem("t2000", nameNpc, "这位猎人，\n你还没有可以领取的赏金哦", null, "t9999"));

        //领赏金 领完了
        list.Add(new TalkItem("t4000", nameNpc, "你的英勇事迹,\n会在镇子传开的！", null, "t9999"));

        list.Add(talkItemDescription);
        list.Add(talkItemReceiveGold);

        foreach (TalkItem item in list)
        {
            talkDic.Add(item.talkId, item);
        }
        return "t0001";
    }

    void HandleWantedGold(WantedRecord wr, TalkItem talkItemReceiveGold)
    {
        // The record is marked paid before payment is attempted. With verified income, a failed
        // Queue call clears the flag so the bounty can be claimed again. The save is written and a
        // checkpoint pushed either way.
        wr.receiveGold = true;
        WantedConfig wc = DataUtil.wantedConfigDic[wr.wantedId];
        SavePlayer owner = SaveManager.GetSavePlayer();
        if (VerifiedIncomeClient.Enabled)
        {
            // The key joins gameZhoumu and the wanted id; a gameZhoumu of 2 gives
            // "income-bounty-2:" followed by the id.
            if (!VerifiedIncomeClient.Queue("bounty", wc.gold, new string[] { "income-bounty-" + owner.gameZhoumu.ToString() + ":" + wr.wantedId }))
            {
                wr.receiveGold = false;
                Debug.LogWarning("[赏金收益] 赏金尚未同步，请保留存档后重试");
            }
            SaveManager.Save();
            TorsaVia.CloudSaveManager.PushCheckpointNow();
        }
        else
        {
            // Without verified income, the gold is added to the save at once and reported.
            owner.gold += wc.gold;
            IncomeReportClient.Report("bounty", wc.gold, 0, "赏金 " + wr.wantedId);
        }

        string text = string.Format("打败{0}啦！恭喜恭喜！\n赏金{1}收好了！", StringUtil.GetNameById(wr.wantedId), wc.gold);
        // The renown line is appended only when OnAddRenown returns a non-empty string.
        string renownGain = SaveManager.GetSavePlayer().OnAddRenown(wc.renownRewards);
        if (!string.IsNullOrEmpty(renownGain))
        {
            text += "\n" + renownGain + " 声望增加了！";
        }

        talkItemReceiveGold.talkText = text;
    }

    List<WantedRecord> GetWantedRecordNotReceiveGold()
    {
        List<WantedRecord> wrList = new List<WantedRecord>();
        // Unpaid records keep their order in wantedRecords, so the earliest one is paid first.
        foreach (WantedRecord wr in SaveManager.GetSavePlayer().wantedRecords)
        {
            if (!wr.receiveGold)
            {
                wrList.Add(wr);
            }
        }
        return wrList;
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
    }
}
