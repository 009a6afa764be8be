/*
 * Plays a two-line encounter in which t0001 moves to t0002 by id, and t0002 closes the talk and
 * starts an escape-banned boss battle. The enemy group is loaded by id through PrefabUtil rather
 * than taken from a field. No win callback is assigned, so nothing in this file hides the object
 * or records the result.
 */
using System.Collections.Generic;
using UnityEngine;

public class Talk_Wanbahua : TalkBase
{
    private Sprite headPlayer;
    private string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");

        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        var lst = new List<TalkItem>();
        lst.Add(new TalkItem("t0001"
            , namePlayer
            , "这是...\n一朵小花花？",
            headPlayer
            , "t0002"));
        lst.Add(new TalkItem("t0002"
            , "旁白"
            , "突然，地面开始震动起来！\n面前的小花花\n居然变成了豌霸花！！！"
            , null
            , () =>
            {
                HandleTalk("t9999");
                GameManager.GetInstance().isPause = true;
                BattleParam.isBoss = true;
                BattleParam.banEscape = true;
                var enemyGroupObj = PrefabUtil.GetEnemyGroupObj("EG_00029");
                GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroupObj);
            }));
        foreach (TalkItem item in lst)
        {
            this.talkDic.Add(item.talkId, item);
        }

        return "t0001";
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();

    }
}
