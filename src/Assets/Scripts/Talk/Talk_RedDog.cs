/*
 * Builds a one-line encounter whose yes/no choice either starts a boss battle against the assigned
 * enemyGroup or just ends the talk. The win callback is stored in BattleParam before the battle
 * begins. After a victory it removes two names from the save, resets the player's step counter,
 * hides this NPC, records the win and hands off to the SC_HonglangGiveCar story.
 */
using System.Collections.Generic;
using UnityEngine;

public class Talk_RedDog : TalkBase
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

        // Fetched while the talk is built and captured by the win callback, so the callback uses
        // the player component that existed at that moment.
        PlayerContorlNew playerContorlNew = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();

        var lst = new List<TalkItem>();
        lst.Add(new TalkItem("t0001"
            , "战狗"
            , "呜...，\n汪——汪——"
            , null
            , new List<ChoiceItem> {
                    new ChoiceItem("是", () => {
                        ChoicePanel.GetInstance().Close();
                        HandleTalk("t9999");
                        GameManager.GetInstance().isPause = true;
                        BattleParam.isBoss = true;
                        BattleParam.banEscape = true;
                        // Assigned before OnBattleForEnemyGroup so the battle already has its
                        // callback when it starts.
                        BattleParam.onWinBattleAction = () =>
                        {
                            // Each removal is guarded by ContainsKey, so a save that lacks either
                            // name passes through unchanged.
                            if (SaveManager.GetSavePlayer().nameDic.ContainsKey("honglang"))
                            {
                                SaveManager.GetSavePlayer().nameDic.Remove("honglang");
                            }

                            if (SaveManager.GetSavePlayer().nameDic.ContainsKey("tank_meikawa"))
                            {
                                SaveManager.GetSavePlayer().nameDic.Remove("tank_meikawa");
                            }

                            playerContorlNew.InitStepForEnemy();

                            this.gameObject.SetActive(false);
                            SaveManager.GetSavePlayer().UpdateEventStat("battleWinRedDog", 1);

                            // Runs last, after the NPC is hidden and the event stat is written.
                            SC_HonglangGiveCar.GetInstance().StartStory();
                        };
                        GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroup);
                    }),
                    new ChoiceItem("否", () => {
                         ChoicePanel.GetInstance().Close();
                         HandleTalk("t9999");
                    })
                }));

        foreach (TalkItem item in lst)
        {
            this.talkDic.Add(item.talkId, item);
        }

        return "t0001";
    }
}
