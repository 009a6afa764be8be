/*
 * Runs a one-time tavern scene with main3 as a chain of talk items, where each item either names
 * the next id or runs a callback that moves actors, starts a battle or waits before calling
 * HandleTalk with the next id. Party size decides whether the invitation can be accepted. A
 * temporary actor "main3Story" is put into the saved party only for the rogue fight.
 * CleanupStoryCopy removes it before the fight and again on either outcome. Player control is
 * locked from the battle win until main3 joins the party.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 剧情女战士 - main3 故事对话
///
/// 1.  女战士邀请主角喝酒（队伍只有主角一人时只能拒绝）
/// 2.  女战士挑衅酒馆里的流氓，流氓要动手
/// 3.  加入临时角色 main3Story 后和流氓战斗（禁止逃跑），战斗结束后清理临时角色
/// 4.  胜利后红狼出手打倒女战士并离开
/// 5.  女战士邀请主角一起报仇，最终加入队伍
/// </summary>
public class Talk女战士剧情 : TalkBase
{
    /// <summary>
    /// Portrait of "main1", used for the player's lines in the closing exchange.
    /// </summary>
    private Sprite headPlayer;
    /// <summary>
    /// Saved display name of "main1", read once at init.
    /// </summary>
    private string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        Sprite headFemale = DataUtil.actorConfigDic["main3"].GetHeadSprite();
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        var nickMain3 = StringUtil.GetNameById("main3");
        // Captured here so the win callback and the join callback can lock and then unlock player
        // input.
        PlayerContorlNew playerControl = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
        // Needs the first child of the scene root to carry SC_奥多女战士; the rogue and honglang
        // callbacks all go through it.
        SC_奥多女战士 storyControl = GameManager.GetInstance().gameSceneRoot.transform.GetChild(0).GetComponent<SC_奥多女战士>();

        List<TalkItem> itemList = new List<TalkItem>();

        List<ChoiceItem> drinkChoiceList = new List<ChoiceItem> {
            new ChoiceItem("是", () => { ChoicePanel.GetInstance().Close(); HandleTalk("t1000"); }),
            new ChoiceItem("否", () => { ChoicePanel.GetInstance().Close(); HandleTalk("t9999"); })
        };
        // 队伍里只有主角一人时去掉「是」
        if (savePlayer.actors.Count == 1)
        {
            // Index 0 is "是", so a party of exactly one is left only with "否", which jumps to
            // t9999.
            drinkChoiceList.RemoveAt(0);
        }

        // ========== Step 0：嘴贱 → 流氓要动手 ==========
        itemList.Add(new TalkItem("t0001", nickMain3, "喝酒吗？小孩儿？", headFemale, drinkChoiceList));

        // t1000：女战士走到柜台前
        itemList.Add(new TalkItem("t1000", nickMain3, "太好啦！", headFemale, () =>
        {
            // The camera follows main3 while she walks to the counter and stays on her until the
            // join callback hands it back to the player.
            GameManager.GetInstance().SetCameraFollow(gameObject);
            GameObject actor = this.gameObject;
            List<MovementType> movementTypeList = new List<MovementType>()
            { MovementType.MoveDown, MovementType.MoveDown, MovementType.FaceLeft };
            // Steps down twice, then faces left; the callback continues the dialog only once the
            // whole movement list has played.
            StoryHelper.HandleMovement(actor, movementTypeList, () =>
            {
                HandleTalk("t1001");
            });
        }));

        itemList.Add(new TalkItem("t1001", nickMain3, "柜台上喝酒的\n家伙们听着！", headFemale, "t1002"));
        itemList.Add(new TalkItem("t1002", nickMain3, "这个小家伙叫你们\n傻瓜！\n笨蛋！", headFemale, "t1003"));
        itemList.Add(new TalkItem("t1003", nickMain3, "我告诉他，不对！", headFemale, "t1004"));
        itemList.Add(new TalkItem("t1004", nickMain3, "应该说你们是白痴！", headFemale, () =>
        {
            // The rogue is turned before his reply at t2000.
            storyControl.SetTroubleDirectionRight();
            HandleTalk("t2000");
        }));

        // t2000：流氓吼出来（纯演出）
        itemList.Add(new TalkItem("t2000", "流氓", "说什么！想打架吗？", null, "t2001"));
        itemList.Add(new TalkItem("t2001", nickMain3, "终于明白了？\n像你们这样的家伙，\n真给我们军人丢脸！", headFemale, "t2002"));
        itemList.Add(new TalkItem("t2002", nickMain3, "来，咱们到外边较量一下！", headFemale, "t2003"));

        // t2003：和流氓战斗
        itemList.Add(new TalkItem("t2003", "流氓", "混蛋！", null, () =>
        {
            // Clears any leftover copy first, so one run leaves exactly one "main3Story" in the
            // party.
            CleanupStoryCopy();

            // 临时副本：战斗结束后删除
            ActorStat haoHuoren = new ActorStat("main3Story", 20);
            // Reuses main3's display name so the temporary fighter shows under her name.
            SaveManager.GetSavePlayer().nameDic["main3Story"] = StringUtil.GetNameById("main3");
            SaveManager.GetSavePlayer().actors.Add(haoHuoren);

            // Fleeing is disabled, so the fight can only end as a win or a loss.
            BattleParam.banEscape = true;

            // A loss only removes the temporary actor; the scene itself is not advanced.
            BattleParam.onLoseBattleAction = () =>
            {
                CleanupStoryCopy();
            };

            // A win removes the copy, disables the rogue, bumps the event stat and then sets up
            // the honglang sequence.
            BattleParam.onWinBattleAction = () =>
            {
                CleanupStoryCopy();

                storyControl.SetTroubleEnable(false);

                SaveManager.GetSavePlayer().PlusEventStat("nvzhanshiruduidajia", 1);
                foreach (var tempActor in SaveManager.GetSavePlayer().actors)
                {
                    // Only negative hp is raised to 1: -5 becomes 1, while 0 and positive values
                    // are left as they are.
                    if (tempActor.hp < 0)
                    {
                        tempActor.hp = 1;
                    }
                }
                GetComponent<NpcControl>().SetDirection(Direction.Right);
                // Input stays locked until the join callback at t4006 turns it back on.
                playerControl.canOperate = false;
                // The NpcStep on honglang is switched off so its own stepping does not run during
                // the scripted walk.
                storyControl.honglang.GetComponent<NpcStep>().enabled = false;
                // After a 0.5 s delay the dialog resumes at t3000.
                StoryHelper.Wait(0.5f, () =>
                {
                    HandleTalk("t3000");
                });
            };

            BattleParam.onWinBattleActionAfterChangeScene = () =>
            {
                GameManager.GetInstance().isPause = true;
            };

            // All battle callbacks are assigned before this call, which starts the fight against
            // group EG_10003.
            GameObject enemyGroupPrefabObj = PrefabUtil.GetEnemyGroupObj("EG_10003");
            GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroupPrefabObj);
        }));

        // ========== Step 2：红狼教训女战士 ==========

        itemList.Add(new TalkItem("t3000", nickMain3, "怎么，\n统统都是废物！", headFemale, "t3001"));
        itemList.Add(new TalkItem("t3001", nickMain3, "我以为能痛快的打一架呢。", headFemale, () =>
        {
            // Honglang steps left once and faces left toward main3 before he speaks.
            GameObject actor = storyControl.honglang;
            List<MovementType> movementTypeList = new List<MovementType>()
            { MovementType.MoveLeft, MovementType.FaceLeft };
            StoryHelper.HandleMovement(actor, movementTypeList, () =>
            {
                HandleTalk("t3002");
            });
        }));
        itemList.Add(new TalkItem("t3002", "红狼", "我讨厌乱叫的狗。", null, "t3003"));
        itemList.Add(new TalkItem("t3003", "红狼", "你吵到我思考了。", null, "t3004"));
        itemList.Add(new TalkItem("t3004", "红狼", "这是给你的惩罚！", null, "t3005"));
        // t3005 纯演出：红狼打倒女战士后离开
        itemList.Add(new TalkItem("t3005", "（旁白）", "红狼狠狠的给了" + nickMain3 + "一拳，\n" + nickMain3 + "应声倒地。", null, () =>
        {
            transform.GetChild(0).GetComponent<SpriteRenderer>().flipY = true;
            GameObject actor = storyControl.honglang;
            List<MovementType> movementTypeList = new List<MovementType>()
            {
                MovementType.MoveRight, MovementType.MoveRight, MovementType.MoveRight, MovementType.MoveRight,
                MovementType.MoveRight, MovementType.MoveRight, MovementType.MoveUp, MovementType.MoveUp,
                MovementType.MoveUp, MovementType.MoveUp
            };
            // Honglang walks six tiles right and four up, is then deactivated, and main3 is set
            // upright again.
            StoryHelper.HandleMovement(actor, movementTypeList, () =>
            {
                storyControl.honglang.gameObject.SetActive(false);
                transform.GetChild(0).GetComponent<SpriteRenderer>().flipY = false;
                HandleTalk("t4000");
            });
        }));

        // ========== Step 3：女战士起身，邀请主角后加入队伍 ==========

        itemList.Add(new TalkItem("t4000", nickMain3, "我靠！痛死我了。\n我还以为我差点死了。", headFemale, () =>
        {
            // Main3 looks left, right, left, right and then up; after that the player turns down,
            // and only then does t4001 start.
            GameObject actor = this.gameObject;
            List<MovementType> movementTypeList = new List<MovementType>()
            {
                MovementType.FaceLeft, MovementType.FaceRight, MovementType.FaceLeft, MovementType.FaceRight,
                MovementType.FaceUp
            };
            StoryHelper.HandleMovement(actor, movementTypeList, () =>
            {
                GameObject player = GameManager.GetInstance().player;
                List<MovementType> movementTypeList1 = new List<MovementType>() { MovementType.FaceDown };
                StoryHelper.HandleMovement(player, movementTypeList1, () =>
                {
                    HandleTalk("t4001");
                });
            });
        }));
        itemList.Add(new TalkItem("t4001", nickMain3, "你挺能打的！\n和我一起找他\n报仇怎么样？", headFemale, "t4002"));
        itemList.Add(new TalkItem("t4002", namePlayer, "找红狼报仇？\n几条命都不够用啊！", headPlayer, "t4003"));
        itemList.Add(new TalkItem("t4003", nickMain3, "放心吧，你和我一起修炼\n再把他骗下车\n那不是手到擒来吗？", headFemale, "t4004"));
        itemList.Add(new TalkItem("t4004", namePlayer, "打住！\n可以一起修炼，\n我也正好缺一名战士。", headPlayer, "t4005"));
        itemList.Add(new TalkItem("t4005", namePlayer, "但是报仇就免了。", headPlayer, "t4006"));
        itemList.Add(new TalkItem("t4006", nickMain3, "......\n也行，那让我加入吧。", headFemale, () =>
        {
            // Once main3 has joined, the callback restores the camera and input, ends the story
            // mode, hides this NPC and jumps to t9999.
            GameManager.GetInstance().HandleNewHumanJoin("main3", null, () =>
            {
                GameManager.GetInstance().SetCameraFollow(GameManager.GetInstance().player);
                playerControl.canOperate = true;
                StoryHelper.OnEnd();
                gameObject.SetActive(false);
                HandleTalk("t9999");
            });
        }));

        foreach (var item in itemList)
        {
            // Registers every item by id, and the HandleTalk calls above look them up by these
            // ids.
            talkDic.Add(item.talkId, item);
        }
        // The scene always starts at t0001.
        return "t0001";
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
    }

    /// <summary>
    /// 清掉剧情战斗用的临时角色 id="main3Story" 及其名字。
    /// 上一轮流程被打断时可能留下多份，这里全部删除。
    /// </summary>
    private static void CleanupStoryCopy()
    {
        // With no save loaded there is nothing to clean up.
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        if (savePlayer == null)
        {
            return;
        }
        int removed = 0;
        if (savePlayer.actors != null)
        {
            // Goes backward so that RemoveAt never shifts an index that has not been checked yet;
            // copies at 2 and 4 are removed as 4 first, then 2.
            for (int i = savePlayer.actors.Count - 1; i >= 0; i--)
            {
                // Calling Equals on the literal keeps a null id from throwing, and null entries
                // are skipped.
                if (savePlayer.actors[i] != null && "main3Story".Equals(savePlayer.actors[i].id))
                {
                    savePlayer.actors.RemoveAt(i);
                    removed++;
                }
            }
        }
        if (savePlayer.nameDic != null)
        {
            // The name entry is removed even when no actor matched.
            savePlayer.nameDic.Remove("main3Story");
        }
        if (removed > 1)
        {
            UnityEngine.Debug.LogWarning("[女战士剧情] 队伍里竟有 " + removed
                + " 份剧情临时副本 main3Story（上次流程被打断留下的），已一次性清理");
        }
        else if (removed == 1)
        {
            // This branch only runs when an actor was removed, so actors is known to be non-null
            // here.
            UnityEngine.Debug.Log("[女战士剧情] 已清理剧情临时副本 main3Story（剩余队伍 "
                + savePlayer.actors.Count + " 人）");
        }
    }
}
