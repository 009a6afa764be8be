/*
 * A doctor who picks a fight: his single line ends the talk and starts a boss battle against
 * enemyGroup, and escape is not banned here. Winning pauses the game, resets the player's enemy
 * stepping, hides this object and records killedMaxieer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_Maxieer : TalkBase {
    Sprite headPlayer;
    string namePlayer;

    public GameObject enemyGroup;
    public override string OnTalkInit() {

        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        GameObject t = GameManager.GetInstance().player;
        PlayerContorlNew playerContorlNew = t.GetComponent<PlayerContorlNew>();

        List<TalkItem> talkItems = new List<TalkItem>();

        talkItems.Add(new TalkItem("t0001", "马歇尔", "今天不接诊,\n但来都来了,\n就好好接受治疗吧！", null, delegate () {
            // The talk is ended before the battle starts; the boss flag and the win callback are
            // set before OnBattleForEnemyGroup is called, so they are in place when the fight
            // begins.
            HandleTalk("t9999");
            GameManager.GetInstance().isPause = true;
            BattleParam.isBoss = true;
            BattleParam.onWinBattleAction = delegate () {
                GameManager.GetInstance().isPause = true;
                playerContorlNew.InitStepForEnemy();
                gameObject.SetActive(false);
                SaveManager.GetSavePlayer().UpdateEventStat("killedMaxieer", 1);
            };

            GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroup);
        }));

        foreach (TalkItem ti in talkItems) {
            talkDic.Add(ti.talkId, ti);
        }

        return "t0001";
    }


    public override void OnTalkEnd() {
        base.OnTalkEnd();
    }


}
