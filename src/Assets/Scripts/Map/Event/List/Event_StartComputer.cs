/*
 * Shows a confirmation dialog for one of six preset starting checkpoints chosen by flag. If the
 * player confirms, it rewrites the current save so play continues as if that checkpoint had been
 * reached. ExcuteEvent pauses the game and opens a yes/no choice list next to an aside text that
 * describes the checkpoint, and both buttons close the two panels and unpause. The yes button goes
 * through OnStartGame, which faces the player down and then, depending on flag, places tanks,
 * rebuilds the party at a fixed level, records bounty kills and visited towns. SetActorExact keeps
 * each party member id unique, and HandleWantedMoney pays out every bounty record that has not
 * been paid yet, either through the verified income queue or straight into gold.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Event_StartComputer : MonoBehaviour, I_Event
{
    /// <summary>
    /// Values 3 to 5 are also handled. The same value picks the dialog text in ExcuteEvent and the
    /// save preset in OnStartGame, so the text and the preset must stay in step for each value.
    /// </summary>
    public int flag;//flag=0 初始点 flag=1 沙怪节点 flag=2 豌霸花节点
    private UnityAction onFinish;
    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;

        // The pause stays set while the dialog is open, and only the two choice buttons clear it.
        GameManager.GetInstance().isPause = true;
        if (flag == 0)
        {

            List<ChoiceItem> choiceList = new List<ChoiceItem>();
            // The yes button goes through OnStartGame, which closes the panels and unpauses before
            // it edits the save.
            choiceList.Add(new ChoiceItem("是", () =>
            {
                OnStartGame();


            }));
            choiceList.Add(new ChoiceItem("不是", () =>
            {
                AsidePanel.GetInstance().Close();
                YesNoPanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }));
            YesNoPanel.GetInstance().Open(choiceList, 1, -160);
            // The aside panel's callbacks are empty here, so it only shows the description, and
            // the choice buttons are the ones that close it.
            AsidePanel.GetInstance().Open("初始节点,模拟你刚开始玩的游戏数据,确认要从此节点开始吗？", () =>
            {


            }, () =>
            {

            }, false);
        }
        else if (flag == 1)
        {

            List<ChoiceItem> choiceList = new List<ChoiceItem>();
            choiceList.Add(new ChoiceItem("是", () =>
            {
                OnStartGame();


            }));
            choiceList.Add(new ChoiceItem("不是", () =>
            {
                AsidePanel.GetInstance().Close();
                YesNoPanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }));
            YesNoPanel.GetInstance().Open(choiceList, 1, -160);
            // Same dialog as the first checkpoint with different text. The quoted counts (tanks 1,
            // bounties 1, teleports 1, level 5, members 2) match what the flag 1 branch of
            // OnStartGame writes: one tank, level 5, main1 plus one more member, one kill and one
            // town.
            AsidePanel.GetInstance().Open("沙怪节点,车库战车：1，赏金首：1，传送点：1，等级：5，队友：2，确认要从此节点开始吗？", () =>
            {


            }, () =>
            {

            }, false);
        }
        else if (flag == 2)
        {

            List<ChoiceItem> choiceList = new List<ChoiceItem>();
            choiceList.Add(new ChoiceItem("是", () =>
            {
                OnStartGame();


            }));
            choiceList.Add(new ChoiceItem("不是", () =>
            {
                AsidePanel.GetInstance().Close();
                YesNoPanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }));
            YesNoPanel.GetInstance().Open(choiceList, 1, -160);
            // Counts quoted here (bounties 2, teleports 2, level 8) match the flag 2 preset: two
            // kills and two towns at level 8.
            AsidePanel.GetInstance().Open("豌霸花节点,车库战车：1，赏金首：2，传送点：2，等级：8，队友：2，确认要从此节点开始吗？", () =>
            {


            }, () =>
            {

            }, false);
        }
        else if (flag == 3)
        {

            List<ChoiceItem> choiceList = new List<ChoiceItem>();
            choiceList.Add(new ChoiceItem("是", () =>
            {
                OnStartGame();


            }));
            choiceList.Add(new ChoiceItem("不是", () =>
            {
                AsidePanel.GetInstance().Close();
                YesNoPanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }));
            YesNoPanel.GetInstance().Open(choiceList, 1, -160);
            // This preset adds a second tank and a third member, giving bounties 3, teleports 3
            // and level 10, which agrees with the flag 3 branch below.
            AsidePanel.GetInstance().Open("水鬼节点,车库战车：2，赏金首：3，传送点：3，等级：10，队友：3，确认要从此节点开始吗？", () =>
            {


            }, () =>
            {

            }, false);
        }
        else if (flag == 4)
        {

            List<ChoiceItem> choiceList = new List<ChoiceItem>();
            choiceList.Add(new ChoiceItem("是", () =>
            {
                OnStartGame();


            }));
            choiceList.Add(new ChoiceItem("不是", () =>
            {
                AsidePanel.GetInstance().Close();
                YesNoPanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }));
            YesNoPanel.GetInstance().Open(choiceList, 1, -160);
            AsidePanel.GetInstance().Open("沙鲛节点,车库战车：2，赏金首：4，传送点：4，等级：12，队友：4，确认要从此节点开始吗？", () =>
            {


            }, () =>
            {

            }, false);
        }
        else if (flag == 5)
        {

            List<ChoiceItem> choiceList = new List<ChoiceItem>();
            choiceList.Add(new ChoiceItem("是", () =>
            {
                OnStartGame();


            }));
            choiceList.Add(new ChoiceItem("不是", () =>
            {
                AsidePanel.GetInstance().Close();
                YesNoPanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }));
            YesNoPanel.GetInstance().Open(choiceList, 1, -160);
            AsidePanel.GetInstance().Open("甲壳虫节点,车库战车：3，赏金首：5，传送点：4，等级：15，队友：4，确认要从此节点开始吗？", () =>
            {


            }, () =>
            {

            }, false);
        }

    }
    /// <summary>
    /// Closes both panels and unpauses before it touches the save, so the dialog is gone whatever
    /// the preset does. Flag 0 leaves the save as it is, and flags 1 to 5 build on each other, each
    /// step adding one more bounty kill and most steps adding a town, a tank or a party member.
    /// </summary>
    private void OnStartGame()
    {
        AsidePanel.GetInstance().Close();
        YesNoPanel.GetInstance().Close();
        GameManager.GetInstance().isPause = false;
        // The player's facing is reset to Down for every flag, including flag 0.
        var playerControler= GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
        playerControler.directionRecord = "Down";
        // Edits go to the object returned by GetSavePlayer. Nothing here calls SaveManager.Save
        // except HandleWantedMoney on its verified path.
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        if (flag == 0)
        {
        }
        else if (flag == 1)
        {
            //存档数据
            savePlayer.tanks[0].locId = "BaduoPark";
            // The first tank is parked in BaduoPark at (-3.5, 2.5) facing Right. tanks must
            // already hold as many entries as the preset writes (one to three), because nothing
            // here adds tanks.
            savePlayer.tanks[0].locX = -3.5f;
            savePlayer.tanks[0].locY = 2.5f;
            savePlayer.tanks[0].directionRecord = "Right";
            int level = 5;
            // Slot 0 is replaced outright with a new main1 stat at the preset level. The other
            // members go through SetActorExact, which appends after removing any existing copy.
            savePlayer.actors[0] = new ActorStat("main1", level);
            SetActorExact(savePlayer, "maindog1", level, "波奇");
            savePlayer.OnKillWanted("Wanted_0001");
            // Runs after all OnKillWanted calls, so it pays every unpaid record in wantedRecords
            // at that point, not only the records marked in this preset.
            HandleWantedMoney();
            // The number of towns reached here equals the teleport count quoted in the matching
            // dialog text, which is 1 for this preset.
            savePlayer.OnArriveTown("baduo");

        }
        else if (flag == 2)
        {
            //存档数据
            savePlayer.tanks[0].locId = "BaduoPark";
            savePlayer.tanks[0].locX = -3.5f;
            savePlayer.tanks[0].locY = 2.5f;
            savePlayer.tanks[0].directionRecord = "Right";
            int level = 8;
            savePlayer.actors[0] = new ActorStat("main1", level);
            SetActorExact(savePlayer, "maindog1", level, "波奇");
            savePlayer.OnKillWanted("Wanted_0001");
            savePlayer.OnKillWanted("Wanted_0003");
            HandleWantedMoney();
            savePlayer.OnArriveTown("baduo");
            savePlayer.OnArriveTown("maiji");
        }
        else if (flag == 3)
        {
            //存档数据
            savePlayer.tanks[0].locId = "BaduoPark";
            savePlayer.tanks[0].locX = -3.5f;
            savePlayer.tanks[0].locY = 2.5f;
            savePlayer.tanks[0].directionRecord = "Right";
            // From flag 3 on, a second tank sits at (0.5, 2.5) facing Left, four units to the
            // right of the first tank, so the two face each other.
            savePlayer.tanks[1].locId = "BaduoPark";
            savePlayer.tanks[1].locX = 0.5f;
            savePlayer.tanks[1].locY = 2.5f;
            savePlayer.tanks[1].directionRecord = "Left";
            int level = 10;
            savePlayer.actors[0] = new ActorStat("main1", level);
            SetActorExact(savePlayer, "main2", level, "克里夫");
            SetActorExact(savePlayer, "maindog1", level, "波奇");
            savePlayer.OnKillWanted("Wanted_0001");
            savePlayer.OnKillWanted("Wanted_0003");
            savePlayer.OnKillWanted("Wanted_0002");
            HandleWantedMoney();
            savePlayer.OnArriveTown("baduo");
            savePlayer.OnArriveTown("maiji");
            savePlayer.OnArriveTown("bobu");
        }
        else if (flag == 4)
        {
            //存档数据
            savePlayer.tanks[0].locId = "BaduoPark";
            savePlayer.tanks[0].locX = -3.5f;
            savePlayer.tanks[0].locY = 2.5f;
            savePlayer.tanks[0].directionRecord = "Right";
            savePlayer.tanks[1].locId = "BaduoPark";
            savePlayer.tanks[1].locX = 0.5f;
            savePlayer.tanks[1].locY = 2.5f;
            savePlayer.tanks[1].directionRecord = "Left";
            int level = 12;
            savePlayer.actors[0] = new ActorStat("main1", level);
            SetActorExact(savePlayer, "main2", level, "克里夫");
            SetActorExact(savePlayer, "main3", level, "英格丽特");
            SetActorExact(savePlayer, "maindog1", level, "波奇");
            savePlayer.OnKillWanted("Wanted_0001");
            savePlayer.OnKillWanted("Wanted_0003");
            savePlayer.OnKillWanted("Wanted_0002");
            savePlayer.OnKillWanted("Wanted_0004");
            HandleWantedMoney();
            // Besides the bounty kill, the killedShajiao event stat is set to 1.
            SaveManager.GetSavePlayer().UpdateEventStat("killedShajiao", 1);
            savePlayer.OnArriveTown("baduo");
            savePlayer.OnArriveTown("maiji");
            savePlayer.OnArriveTown("bobu");
            savePlayer.OnArriveTown("jiezhen");
        }
        else if (flag == 5)
        {
            //存档数据
            savePlayer.tanks[0].locId = "BaduoPark";
            savePlayer.tanks[0].locX = -3.5f;
            savePlayer.tanks[0].locY = 2.5f;
            savePlayer.tanks[0].directionRecord = "Right";
            savePlayer.tanks[1].locId = "BaduoPark";
            savePlayer.tanks[1].locX = 0.5f;
            savePlayer.tanks[1].locY = 2.5f;
            savePlayer.tanks[1].directionRecord = "Left";
            // The third tank sits at (-3.5, 0.5), two units below the first tank, and also faces
            // Right.
            savePlayer.tanks[2].locId = "BaduoPark";
            savePlayer.tanks[2].locX = -3.5f;
            savePlayer.tanks[2].locY = 0.5f;
            savePlayer.tanks[2].directionRecord = "Right";
            int level = 15;
            savePlayer.actors[0] = new ActorStat("main1", level);
            SetActorExact(savePlayer, "main2", level, "克里夫");
            SetActorExact(savePlayer, "main3", level, "英格丽特");
            SetActorExact(savePlayer, "maindog1", level, "波奇");
            savePlayer.OnKillWanted("Wanted_0001");
            savePlayer.OnKillWanted("Wanted_0003");
            savePlayer.OnKillWanted("Wanted_0002");
            savePlayer.OnKillWanted("Wanted_0004");
            savePlayer.OnKillWanted("Wanted_0005");
            HandleWantedMoney();
            SaveManager.GetSavePlayer().UpdateEventStat("killedShajiao", 1);
            // Flag 5 also sets the killedJiakechong event stat to 1.
            SaveManager.GetSavePlayer().UpdateEventStat("killedJiakechong", 1);
            savePlayer.OnArriveTown("baduo");
            savePlayer.OnArriveTown("maiji");
            savePlayer.OnArriveTown("bobu");
            // Flag 5 reaches the same four towns as flag 4, which matches the teleport count of 4
            // in its dialog text.
            savePlayer.OnArriveTown("jiezhen");
        }
    }

    // 节点数据层：同一个位置只允许有一个这个同伴，避免「两个一样的同伴」同屏同存。
    private static void SetActorExact(SavePlayer savePlayer, string actorId, int level, string name)
    {
        // A null save or actor list makes the call do nothing. A null nameDic only skips the
        // naming step, and by then the actor has already been added.
        if (savePlayer == null || savePlayer.actors == null) return;
        // The loop walks backwards so that RemoveAt does not shift indexes that are still to be
        // checked. For example, with maindog1 at indexes 1 and 3, index 3 is removed first and
        // index 1 is still valid.
        for (int i = savePlayer.actors.Count - 1; i >= 0; i--)
        {
            if (savePlayer.actors[i] != null && actorId.Equals(savePlayer.actors[i].id))
            {
                Debug.LogWarning("[初始节点] 队伍里已经有 " + actorId + "（" + savePlayer.actors.Count + " 人），按节点数据替换，避免出现两份同 id 同伴");
                savePlayer.actors.RemoveAt(i);
            }
        }
        // Afterwards exactly one entry with actorId remains, appended at the end at the preset
        // level, so any earlier stats for that member are dropped.
        savePlayer.actors.Add(new ActorStat(actorId, level));
        if (savePlayer.nameDic == null) return;
        // The display name for the id is set even when an entry already exists, replacing the
        // stored name.
        if (savePlayer.nameDic.ContainsKey(actorId)) savePlayer.nameDic[actorId] = name;
        else savePlayer.nameDic.Add(actorId, name);
    }

    /// <summary>
    /// Walks every wanted record and skips the ones already marked receiveGold. For each other
    /// record it looks up the reward amount in wantedConfigDic by wantedId, so every record's id
    /// needs an entry there.
    /// </summary>
    private void HandleWantedMoney()
    {
        foreach (var wantedRecord in SaveManager.GetSavePlayer().wantedRecords)
        {
            if (wantedRecord.receiveGold) continue;

            // The record is marked paid before payout. On the verified path the mark is undone
            // below if queuing fails.
            wantedRecord.receiveGold = true;

            var config = DataUtil.wantedConfigDic[wantedRecord.wantedId];

            SavePlayer sp = SaveManager.GetSavePlayer();
            // With verified income enabled, gold is not added locally and the amount is queued
            // instead. The tag combines the playthrough counter and the wanted id, for example
            // income-bounty-2:Wanted_0001 when gameZhoumu is 2.
            if (VerifiedIncomeClient.Enabled)
            {
                var tag = "income-bounty-" + sp.gameZhoumu + ":" + wantedRecord.wantedId;
                if (!VerifiedIncomeClient.Queue("bounty", config.gold, new[] { tag }))
                {
                    // A failed queue clears the paid flag again, so a later call tries this record
                    // again.
                    wantedRecord.receiveGold = false;
                    Debug.LogWarning("[赏金收益] 赏金尚未同步，请保留存档后重试");
                }
                // Save and cloud push run for each record on this path, whether or not the queue
                // accepted the record.
                SaveManager.Save();
                TorsaVia.CloudSaveManager.PushCheckpointNow();
            }
            else
            {
                // Without verification, the amount goes straight into gold and is reported with
                // the wanted id in the description.
                sp.gold += config.gold;
                IncomeReportClient.Report("bounty", config.gold, 0, "事件节点赏金 " + wantedRecord.wantedId);
            }
        }
    }
}
