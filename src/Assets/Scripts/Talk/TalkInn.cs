/*
 * Runs the inn dialogue. It quotes a nightly price and checks it again on confirmation and again
 * when the rest begins. It then charges the player, restores each actor and teleports to the inn's
 * spot. The price is the NPC's gold scaled by the active town rate, rounded, then passed through
 * NpcServicePrice. npcInnGold is a local shared by every lambda, so a requoted price is the one
 * later steps use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TalkInn : TalkBase
{
    Sprite headPlayer;
    string namePlayer;

    string nameNpc = "旅馆老板";

    public override string OnTalkInit()
    {
        base.OnTalkInit();

        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> list = new List<TalkItem>();

        NpcInn npcInn = null;
        foreach (GameObject npc in GameObject.FindGameObjectsWithTag("Npc"))
        {
            if (npc.name.Equals("InnBoss"))
            {
                npcInn = npc.GetComponent<NpcInn>();
                break;
            }
        }
        if (npcInn == null)
        {
            throw new System.Exception("npcInn not found!");
        }
        float _rate1 = GameManager.GetInstance().GetActiveTownConsumeRate();
        // Gold 40 at a rate of 1.5 gives 60. System.Math.Round rounds halves to even, so 62.5
        // becomes 62.
        int baseInnGold = (int)System.Math.Round(npcInn.gold * _rate1);
        int npcInnGold = TorsaVia.WorldBoss.WorldBossFailureEffects.NpcServicePrice(baseInnGold);


        //首次启动加载
        list.Add(new TalkItem("t0001", nameNpc, "欢迎光临！\n住一晚需要" + npcInnGold.ToString() + "G，\n需要住店吗？", null, new List<ChoiceItem>{
            new ChoiceItem("是的！", ()=>{
                ChoicePanel.GetInstance().Close();
                int payablePrice = TorsaVia.WorldBoss.WorldBossFailureEffects.NpcServicePrice(baseInnGold);
                // A changed price replaces npcInnGold and the opening line's text, then the
                // question is asked again so the player sees the amount that will be charged.
                if (payablePrice != npcInnGold)
                {
                    // 价格变动后不允许按旧价成交。
                    npcInnGold = payablePrice;
                    talkDic["t0001"].talkText = "欢迎光临！\n住一晚需要" + npcInnGold.ToString() + "G，\n需要住店吗？";
                    HandleTalk("t0001");
                    return;
                }

                // Gold equal to the price is enough; only a smaller amount leads to "t1000".
                if (SaveManager.GetSavePlayer().gold < npcInnGold)
                {
                    HandleTalk("t1000");
                }
                else
                {
                    HandleTalk("t2000");
                }
            }),
            new ChoiceItem("没事！", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
            }),
        }));

        //金钱不够
        list.Add(new TalkItem("t1000", nameNpc, "贵客你好，\n你的钱不够哦！", null, "t9999"));

        //可以休息
        list.Add(new TalkItem("t2000", nameNpc, "好的！\n祝你做个好梦！", null, () =>
        {
            // The same recheck runs again when the rest starts, so the deduction below always uses
            // the price currently returned by NpcServicePrice.
            int payablePrice = TorsaVia.WorldBoss.WorldBossFailureEffects.NpcServicePrice(baseInnGold);
            if (payablePrice != npcInnGold)
            {
                npcInnGold = payablePrice;
                talkDic["t0001"].talkText = "欢迎光临！\n住一晚需要" + npcInnGold.ToString() + "G，\n需要住店吗？";
                HandleTalk("t0001");
                return;
            }

            // restMoney adds up the gold spent at inns, and restTimes counts rests.
            SaveManager.GetSavePlayer().gold -= npcInnGold;
            SaveManager.GetSavePlayer().restMoney += npcInnGold;
            SaveManager.GetSavePlayer().restTimes++;
            HandleTalk("t9999");

            StoryHelper.OnStart();
            GameManager.GetInstance().GetComponent<AudioSource>().mute = true;
            AudioSEManager.GetInstance().OnInn();
            // Clears penwuId and penwuNum on the savePlayer captured when the talk was set up.
            savePlayer.penwuId = null;
            savePlayer.penwuNum = 0;
            BlackPanel.GetInstance().FadeInFast(() =>
            {
                //改变成员状态
                foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
                {
                    // Actor states change only after the fade to black has finished.
                    actor.OnInn(false);
                }

                StoryHelper.Wait(1, () =>
                {
                    GameManager.GetInstance().GetComponent<AudioSource>().mute = false;
                    StoryHelper.OnEnd();
                    // Music is unmuted and story mode ended one second later, before teleporting
                    // to the inn's locId and tpId.
                    GameManager.GetInstance().OnTP(npcInn.locId, npcInn.tpId, false);
                });
            });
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
