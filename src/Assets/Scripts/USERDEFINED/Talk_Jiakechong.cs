/*
 * An encounter at an ambulance: the single narration line ends the talk and starts a boss battle
 * against enemyGroup with escape banned. Winning pauses the game, resets the player's enemy
 * stepping and records killedJiakechong. After the scene change, the ambulance tank is placed in
 * slot 2 of the save's tanks at this object's position facing left. The player is then taken out
 * of a tank there, and this object is hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_Jiakechong : TalkBase {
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

        talkItems.Add(new TalkItem("t0001", "（旁白）", "当你靠近这台救护车时，\n不知道从哪里钻出一台,\n气势汹汹的甲壳虫", null, delegate () {
            HandleTalk("t9999");
            // The battle flags and both win callbacks must be set before OnBattleForEnemyGroup
            // starts the fight.
            GameManager.GetInstance().isPause = true;
            BattleParam.isBoss = true;
            BattleParam.banEscape = true;
            BattleParam.onWinBattleAction = delegate () {
                GameManager.GetInstance().isPause = true;
                playerContorlNew.InitStepForEnemy();
                SaveManager.GetSavePlayer().UpdateEventStat("killedJiakechong", 1);
            };
            BattleParam.onWinBattleActionAfterChangeScene = delegate () {
                // This object's formatted position becomes the tank's saved location.
                Vector3 v3 = MathUtil.FormatPos(gameObject.transform.position);
                Vector3 v32 = MathUtil.FormatPos(GameManager.GetInstance().player.transform.position);
                TankStat tankStat = null;
                // Index 2 must already exist in tanks; when no tank_jiuhuche entry is found, a new
                // one is stored there.
                foreach (TankStat ts in savePlayer.tanks) {
                    if (ts.id.Equals("tank_jiuhuche")) {
                        tankStat = ts;
                    }
                }
                if (tankStat == null) {
                    savePlayer.tanks[2] = (new TankStat("tank_jiuhuche", false));
                }
                savePlayer.tanks[2].locId = "大地图";
                savePlayer.tanks[2].locX = v3.x;
                savePlayer.tanks[2].locY = v3.y;
                savePlayer.tanks[2].directionRecord = "Left";
                TankStat ts2 = savePlayer.tanks[2];
                GameManager.GetInstance().OnDownFromTank(new Vector3(ts2.locX, ts2.locY, 0), ts2.id, ts2.dipanId, ts2.directionRecord);
                gameObject.SetActive(false);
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
