/*
 * Shows a one-line alert that immediately starts a boss battle against enemyGroup; unlike the
 * other boss talks here, it does not set banEscape. The win callback is set before the battle
 * begins. It pauses the game again, resets the player's step counter, hides this object and
 * records killedShajiao as 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class Talk_Shajiao : TalkBase
{
    public GameObject enemyGroup;
    private Sprite headPlayer;
    private string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        var obj = GameManager.GetInstance().player;
        // Looked up when the talk is built and captured by the win callback below.
        PlayerContorlNew playerContorlNew = obj.GetComponent<PlayerContorlNew>();

        var lst = new List<TalkItem>();
        lst.Add(new TalkItem("t0001"
            , "（旁白）"
            , "沙鲛 发现你了！"
            , null
            , () => {
                HandleTalk("t9999");
                GameManager.GetInstance().isPause = true;
                BattleParam.isBoss = true;
                BattleParam.onWinBattleAction = () =>
                {
                    GameManager.GetInstance().isPause = true;

                    playerContorlNew.InitStepForEnemy();

                    this.gameObject.SetActive(false);
                    SaveManager.GetSavePlayer().UpdateEventStat("killedShajiao", 1);
                };
                GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroup);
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
