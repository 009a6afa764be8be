/*
 * Offers a free rest at home. Accepting counts a rest without charging gold, clears the penwu
 * fields, restores each actor after a fade to black, and then teleports to the fixed "Sleep" point
 * of the home location. Declining just ends the talk.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TalkJiejie : TalkBase
{
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();

        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        string nameNpc = "姐姐";
        List<TalkItem> list = new List<TalkItem>();

        //首次启动加载
        list.Add(new TalkItem("t0001", nameNpc, namePlayer + "回来啦！\n累了吗？\n休息一下吧。", null, new List<ChoiceItem>{
            new ChoiceItem("好的！", ()=>{
                ChoicePanel.GetInstance().Close();
                // Unlike the inn, no gold is deducted and restMoney is left unchanged.
                SaveManager.GetSavePlayer().restTimes++;
                HandleTalk("t9999");

                StoryHelper.OnStart();
                // Music stays muted while the inn sound plays through the fade, and is unmuted one
                // second after the actors are restored.
                GameManager.GetInstance().GetComponent<AudioSource>().mute = true;
                AudioSEManager.GetInstance().OnInn();
                savePlayer.penwuId = null;
                savePlayer.penwuNum = 0;
                BlackPanel.GetInstance().FadeInFast(() =>
                {
                    //改变成员状态
                    foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
                    {
                        actor.OnInn(false);
                    }

                    StoryHelper.Wait(1, () =>
                    {
                        GameManager.GetInstance().GetComponent<AudioSource>().mute = false;
                        StoryHelper.OnEnd();
                        // The destination is fixed here rather than read from an NPC component.
                        GameManager.GetInstance().OnTP("主角家", "Sleep", false);
                    });
                });
            }),
            new ChoiceItem("不用！", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
            }),
        }));

        foreach (TalkItem item in list)
        {
            talkDic.Add(item.talkId, item);
        }
        return "t0001";
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
    }
}
