/*
 * Runs the Mingqi scientist conversation, whose single choice branches on task MQ004. While that
 * task has a code and is not finished, it plays a scripted revival of "main3", ending with that
 * character joining and the task advancing. Otherwise it revives fallen party members one at a
 * time with the NpcMingqi shock coroutine, then fades, rebuilds the player and followers from the
 * team order and ends the talk. The task state and the dead list are read once when the talk
 * opens.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Talk44444 : TalkBase {
    private Sprite headPlayer;
    private string namePlayer;

    private string nameMingqi;
    private NpcMingqi npcMingqi;

    //紫色明奇
    public override string OnTalkInit() {
        base.OnTalkInit();
        this.headPlayer = SpriteUtil.GetHeadSprite("main1");
        var save = SaveManager.instance.savePlayer;
        this.namePlayer = save.nameDic["main1"];


        this.nameMingqi = "明奇";

        // Built from the saved actors at talk start and used only to decide whether there is
        // anything to revive; HandleDianji builds its own list from the team order.
        var deadlist = new List<ActorStat>();
        foreach (var actorStat in SaveManager.GetSavePlayer().actors) {
            if (actorStat.hp <= 0)
            {
                deadlist.Add(actorStat);
            }
        }

        // Both values are captured by the choice lambda; taskCode is also passed back to
        // TaskHelper.OnTask when main3 joins.
        var taskCode = TaskHelper.GetTaskStatCode(TaskID.MQ004);
        var taskStat = TaskHelper.GetTaskStat(TaskID.MQ004);

        List<TalkItem> talkItemList = new List<TalkItem>();

        {
            List<ChoiceItem> welColmeChoice = new List<ChoiceItem>();

            welColmeChoice.Add(new ChoiceItem("看尸体！", () => {
                ChoicePanel.GetInstance().Close();
                // The story branch wins even when party members are dead, so they are not revived
                // during this talk.
                if (!string.IsNullOrEmpty(taskCode) && taskStat != TaskStat.Finished) {
                    HandleTalk("t2000");
                } else {
                    if (deadlist.Count == 0)
                    {
                        HandleTalk("t0010");
                        return;
                    }
                    HandleTalk("t1000");
                }
            }));

            welColmeChoice.Add(new ChoiceItem("没事...", () => {
                ChoicePanel.GetInstance().Close();
                this.HandleTalk("t9999");
            }));

            talkItemList.Add(new TalkItem("t0001", this.nameMingqi, "我是天才科学家明奇博士，\n有事吗？", null,
                welColmeChoice));
            talkItemList.Add(new TalkItem("t0010", this.nameMingqi, "哪有尸体？\n我怎么没有看到！", null, "t9999"));

            // "t1000" and "t2000" share their text but run different actions: the first revives
            // party members, the second plays the main3 scene.
            talkItemList.Add(new TalkItem("t1000", this.nameMingqi, "多好的实验材料啊！\n这次一定要成功！", null, () => {
                HandleDianji();
            }));

            talkItemList.Add(new TalkItem("t2000", this.nameMingqi, "多好的实验材料啊！\n这次一定要成功！", null, () => {
                HandleDianjiTemp();
            }));

            string npc3Name = StringUtil.GetNameById("main3");
            var npc3Sprite = DataUtil.actorConfigDic["main3"].GetHeadSprite();

            talkItemList.Add(new TalkItem("t3000", npc3Name, "怎么回事？这是哪里？", npc3Sprite, "t3001"));
            talkItemList.Add(new TalkItem("t3001", this.namePlayer, "这里是明奇博士的研究室,\n是我把你从沙鲛肚子里，\n带过来的!", this.headPlayer,
                "t3002"));
            talkItemList.Add(new TalkItem("t3002", npc3Name, "沙鲛....\n唉、失手了....\n我引以为傲的白刃战...", npc3Sprite, "t3003"));
            talkItemList.Add(new TalkItem("t3003", this.namePlayer, "什么！\n你没有乘坐战车\n就去挑战赏金首!", this.headPlayer, "t3004"));
            talkItemList.Add(new TalkItem("t3004", npc3Name, "是的，这对于我们来说很常见,不行，咽不下这口气,我还得去挑战他！", npc3Sprite, "t3005"));
            talkItemList.Add(new TalkItem("t3005", this.namePlayer, "沙鲛已经被我击败了,\n所以才从他的肚子里，\n找到你的啊", this.headPlayer, "t3006"));
            talkItemList.Add(new TalkItem("t3006", npc3Name, "既如此，我还得报答你的恩情,\n你能战胜沙鲛，\n想必也是身经百战的", npc3Sprite, "t3007"));
            talkItemList.Add(new TalkItem("t3007", npc3Name, "这样吧，我与你同行，正好还你恩情,也能锻炼我的意志，你还会挑战更多的赏金首吧？", npc3Sprite, "t3008"));
            // npcMingqi is only assigned in HandleDianjiTemp, which runs earlier through "t2000",
            // so this node depends on that order.
            talkItemList.Add(new TalkItem("t3008", this.namePlayer, "当然！欢迎加入！", this.headPlayer, () => {
                npcMingqi.deadBody.SetActive(false);
                this.HandleTalk("t9999");
                // The join callback advances MQ004 with the task code read when the talk opened.
                GameManager.GetInstance().HandleNewHumanJoin("main3", null, () => {
                    TaskHelper.OnTask(TaskID.MQ004, taskCode);
                });
            }));


        }


        foreach (var talkItem in talkItemList) {
            this.talkDic.Add(talkItem.talkId, talkItem);
        }
        return "t0001";
    }

    /// <summary>
    /// Finds the object tagged "Npc" and named "Mingqi" and throws if it is absent. It then pairs
    /// each dead member in team order with its follower object and hands the list to
    /// HandleDianjiItem.
    /// </summary>
    private void HandleDianji() {
        GameObject npcObj = null;
        foreach (var obj in GameObject.FindGameObjectsWithTag("Npc")) {
            if ("Mingqi".Equals(obj.gameObject.name)) {
                npcObj = obj;
                break;
            }
        }

        if (npcObj == null) {
            throw new Exception("未找到明奇GameObject");
        }

        var npcMingqiLocal = npcObj.gameObject.GetComponent<NpcMingqi>();

        var teamOrderList = SaveManager.GetSavePlayer().GetTeamOrderList();
        var teamFollowerList = GameManager.GetInstance().teamFollower;
        // 预先取出已死亡角色与其对应的跟随对象，电击转场完成后逐个复活
        var deadlist = new List<(ActorStat, GameObject)>();
        // Team slot i walks as teamFollower[i - 1], because slot 0 is the player character and has
        // no follower: with three members and slot 2 dead, follower index 1 is used.
        for (var i = 0; i < teamOrderList.Count; i++) {
            if (teamOrderList[i].hp <= 0) {
                if (i < 1 || i - 1 >= teamFollowerList.Count) {
                    // 队伍顺序与跟随链不同步：跳过该成员，避免越界
                    Debug.LogWarning("[明奇] 成员 " + teamOrderList[i].id + " 阵亡但没有对应的跟随对象（队伍与跟随链不同步），本次跳过它的电击演出");
                    continue;
                }
                deadlist.Add((teamOrderList[i], teamFollowerList[i - 1]));
            }
        }

        // Counts only the members that will actually be shown reviving; skipped members add
        // nothing.
        SaveManager.GetSavePlayer().mingqiTimes += deadlist.Count;
        HandleDianjiItem(deadlist, npcMingqiLocal);
    }


    private void HandleDianjiTemp() {
        GameObject npcObj = null;
        foreach (var obj in GameObject.FindGameObjectsWithTag("Npc")) {
            if ("Mingqi".Equals(obj.gameObject.name)) {
                npcObj = obj;
                break;
            }
        }

        if (npcObj == null) {
            throw new Exception("未找到明奇GameObject");
        }

        // Stored in the field so that node "t3008" can hide the body once the scene is over.
        this.npcMingqi = npcObj.gameObject.GetComponent<NpcMingqi>();

        HandleDianjiItemTemp(npcMingqi);
    }

    /// <summary>
    /// Puts main3's dead sprite on the body prop and runs the shock coroutine. It then swaps in the
    /// first sprite of spriteArrDown and starts the dialogue from "t3000" through "t3008".
    /// </summary>
    private void HandleDianjiItemTemp(NpcMingqi npcMingqi) {
        var actorConfig = DataUtil.actorConfigDic["main3"];
        npcMingqi.deadBody.GetComponent<SpriteRenderer>().sprite = actorConfig.deadSpriteWalk;
        npcMingqi.deadBody.SetActive(true);

        StartCoroutine(npcMingqi.DianjiCoroutine(() => {
            npcMingqi.deadBody.GetComponent<SpriteRenderer>().sprite = actorConfig.spriteArrDown[0];
            this.HandleTalk("t3000");
        }));
    }

    /// <summary>
    /// Revives one member per call and recurses from the coroutine callback, so the shocks play
    /// strictly one after another with the list consumed from the front. An empty list, including
    /// one where every dead member was skipped, goes straight to the rebuild.
    /// </summary>
    private void HandleDianjiItem(List<(ActorStat, GameObject)> deadlist, NpcMingqi npcMingqi) {
        if (deadlist.Count > 0) {
            var followerObj = deadlist[0].Item2;
            var actorStat = deadlist[0].Item1;
            deadlist.RemoveAt(0);
            // The follower is hidden while its sprite, taken from child 0, is shown on the body
            // prop, so the member appears only once on screen.
            followerObj.SetActive(false);

            npcMingqi.deadBody.GetComponent<SpriteRenderer>().sprite =
                followerObj.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
            npcMingqi.deadBody.SetActive(true);
            StartCoroutine(npcMingqi.DianjiCoroutine(() => {
                npcMingqi.deadBody.SetActive(false);
                // HP is restored to GetHpMax only after the animation finishes.
                actorStat.hp = actorStat.GetHpMax();
                followerObj.GetComponent<TeamFollowerControl>().UpdateWalkImage();
                followerObj.SetActive(true);
                HandleDianjiItem(deadlist, npcMingqi);
            }));
        } else {
            // Under the black fade every follower object is destroyed and the list cleared. The
            // player is then re-initialised from the first member in team order and OnPlayerCreate
            // is called.
            BlackPanel.GetInstance().FadeInFast(() => {
                foreach (var teamFollower in GameManager.GetInstance().teamFollower) {
                    if (teamFollower != null) {
                        teamFollower.gameObject.SetActive(false);
                        GameObject.Destroy(teamFollower);
                    }
                }

                GameManager.GetInstance().teamFollower.Clear();

                var teamOrderList = SaveManager.GetSavePlayer().GetTeamOrderList();
                var actorStat = teamOrderList[0];
                GameManager.GetInstance().player.GetComponent<PlayerContorlNew>().Init(actorStat);
                GameManager.GetInstance().OnPlayerCreate();
                BlackPanel.GetInstance().FadeOutFast(() => {
                    // "t9999" is not in talkDic, so this ends the talk; the pause, story flag and
                    // movement are then set explicitly.
                    this.HandleTalk("t9999");
                    GameManager.GetInstance().isPause = false;
                    StoryHelper.GetInstance().isStorying = false;
                    GameManager.GetInstance().player.GetComponent<PlayerContorlNew>().SwitchMoveable(true);
                });
            });
        }
    }

    public override void OnTalkEnd() {
        base.OnTalkEnd();
    }
}
