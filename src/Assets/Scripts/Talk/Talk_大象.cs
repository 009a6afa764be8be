/*
 * Plays a one-line encounter that closes the talk and starts an escape-banned boss battle against
 * the enemyGroup field, with the win callback assigned before the battle begins.
 */
using System.Collections.Generic;
using UnityEngine;

public class Talk_大象 : TalkBase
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

        PlayerContorlNew playerContorlNew = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();

        var lst = new List<TalkItem>();
        lst.Add(new TalkItem("t0001"
            , "大象"
            , "啪！"
            , null
            , () => {
                HandleTalk("t9999");
                GameManager.GetInstance().isPause = true;
                BattleParam.isBoss = true;
                BattleParam.banEscape = true;
                BattleParam.onWinBattleAction = () =>
                {
                    // Hiding this object is the callback's only effect; unlike the other battle
                    // talks in this set, no event stat is written to the save.
                    this.gameObject.SetActive(false);
                };
                GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroup);
            }));

        foreach (TalkItem item in lst)
        {
            this.talkDic.Add(item.talkId, item);
        }

        return "t0001";
    }
}
