/*
 * Offers two legend battles: one random legend fight, or a chain of legend boss fights. Start
 * hides the NPC until the player's wanted record count reaches the number of configured wanted
 * entries, unless a setting forces it visible. Both choices pass a team check and then a daily
 * quota check before jumping to their battle line. The chain calls HandleLianzhanBattle again
 * after every win and pays legend points once no boss group is returned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TalkGarvimex : TalkBase
{
    Sprite headPlayer;
    string namePlayer;

    const string StatLegendChallenge = "legendChallenge";
    const string StatLianzhan = "lianzhan";
    const string QuotaUsedUpTalk = "t9000";
    const string TeamBanTalk = "t9001";

    private void Start()
    {
        int wantedCountPlyer = SaveManager.GetSavePlayer().wantedRecords.Count;
        int wantedCountAll = DataUtil.wantedConfigDic.Count;

        // Active when, for example, 30 records meet 30 configs, or whenever
        // GameSetting.WANTED_LIMIT_TALK_GARVIMEX is true.
        gameObject.SetActive(wantedCountPlyer >= wantedCountAll || GameSetting.WANTED_LIMIT_TALK_GARVIMEX);
    }

    public override string OnTalkInit()
    {
        base.OnTalkInit();

        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        List<TalkItem> list = new List<TalkItem>();

        //首次启动加载
        list.Add(new TalkItem("t0001", "GARVIMEX", "找我有什么事情？", headPlayer, new List<ChoiceItem>{
            new ChoiceItem("随机传说挑战", ()=>{
                ChoicePanel.GetInstance().Close();
                // The team check runs before the quota check, so an attempt refused inside a team
                // does not use up a daily count.
                if (!TrySoloOnly())
                {
                    return;
                }

                if (!TryUseDailyQuota(StatLegendChallenge, RuntimeTuning.LegendChallengeDailyLimit))
                {
                    return;
                }

                HandleTalk("t1000");
            }),
            new ChoiceItem("传说BOSS连战", ()=>{
                ChoicePanel.GetInstance().Close();
                if (!TrySoloOnly())
                {
                    return;
                }

                if (!TryUseDailyQuota(StatLianzhan, RuntimeTuning.LianzhanDailyLimit))
                {
                    return;
                }

                HandleTalk("t2000");
            }),
            new ChoiceItem("没事", ()=>{
                ChoicePanel.GetInstance().Close();
                HandleTalk("t9999");
            }),
        }));

        //随机传说
        list.Add(new TalkItem("t1000", "GARVIMEX", "当心了！", headPlayer, () =>
        {
            //推送剧情
            HandleTalk("t9999");

            //打传说
            GameObject egGo = DataUtil.GetRandomEnemyGroup();
            EnemyGroupConfig egc = egGo.GetComponent<EnemyGroupConfig>();

            // The talk is ended first, then the game is paused and the BattleParam flags are taken
            // from the random group before the battle is started.
            GameManager.GetInstance().isPause = true;
            BattleParam.isBoss = egc.isBoss;
            BattleParam.isAllLegend = true;
            GameManager.GetInstance().OnBattleForEnemyGroup(egGo);
        }));

        //传说连战BOSS战
        list.Add(new TalkItem("t2000", "GARVIMEX", "当心了！", headPlayer, () =>
        {
            //推送剧情
            HandleTalk("t9999");

            HandleLianzhanBattle();
        }));

        list.Add(new TalkItem(QuotaUsedUpTalk, "GARVIMEX", "今天的次数用完啦，明天再来吧！", headPlayer, "t9999"));
        list.Add(new TalkItem(TeamBanTalk, "GARVIMEX", "这两个挑战只能自己上，还在队伍里打不了哦～\n先退出队伍再来。", headPlayer, "t9999"));

        foreach (TalkItem item in list)
        {
            talkDic.Add(item.talkId, item);
        }
        return "t0001";
    }

    bool TrySoloOnly()
    {
        // Returns true when the team ban is off or the player is not in a team. Otherwise it shows
        // TeamBanTalk and returns false.
        if (!RuntimeTuning.GarvimexBanTeam || !RuntimeTuning.InTeamNow)
        {
            return true;
        }

        HandleTalk(TeamBanTalk);
        return false;
    }

    bool TryUseDailyQuota(string statKey, int limit)
    {
        // A limit of zero or less means no daily cap, and nothing is counted.
        if (limit <= 0)
        {
            return true;
        }

        SavePlayer sp = SaveManager.GetSavePlayer();
        // The count is checked before it is raised. With a limit of 3 and a stored count of 2, the
        // attempt passes and the count becomes 3; the next attempt is refused with
        // QuotaUsedUpTalk.
        if (sp.GetDailyStat(statKey) >= limit)
        {
            HandleTalk(QuotaUsedUpTalk);
            return false;
        }

        sp.AddDailyStat(statKey);
        return true;
    }

    void HandleLianzhanBattle()
    {
        // Pauses, then waits 0.2 seconds before fetching the next group. Each win raises
        // lianzhanLegendBoss and re-enters this method through onWinBattleActionAfterChangeScene.
        GameManager.GetInstance().isPause = true;
        StoryHelper.Wait(0.2f, () =>
        {
            GameObject egGo = DataUtil.GetLianzhanBossGroup();

            // A null group ends the chain and opens the reward panel instead of another battle,
            // with escape banned in every chain battle.
            if (egGo != null)
            {
                EnemyGroupConfig egc = egGo.GetComponent<EnemyGroupConfig>();

                BattleParam.isBoss = egc.isBoss;
                BattleParam.banEscape = true;
                BattleParam.isAllLegend = true;
                BattleParam.onWinBattleActionAfterChangeScene = () =>
                {
                    GameManager.GetInstance().lianzhanLegendBoss++;
                    HandleLianzhanBattle();
                };

                GameManager.GetInstance().OnBattleForEnemyGroup(egGo);
            }
            else
            {
                // The save object, account id and server id are captured when the panel opens, so
                // the payout can be compared against them later.
                int reward = RuntimeTuning.LianzhanRewardLegend;
                bool acknowledged = false;
                SavePlayer recipient = SaveManager.GetSavePlayer();
                long rewardAccount = TorsaVia.NetSession.AccountId;
                int rewardZone = TorsaVia.NetSession.ServerId;

                TalkPanel.GetInstance().Open(null, "GARVIMEX", "恭喜你！通关连战！\n奖励你" + reward.ToString() + "传说因子！",
                () =>
                {
                },
                () =>
                {
                    // 通关：奖励+重置
                    if (acknowledged)
                    {
                        return;
                    }

                    // The acknowledged flag lets this callback's body run once, so repeated
                    // confirms cannot pay twice.
                    acknowledged = true;
                    TalkPanel.GetInstance().Close();
                    // The chain counter is reset and the game unpaused whether or not the reward
                    // is paid.
                    GameManager.GetInstance().lianzhanLegendBoss = 0;
                    GameManager.GetInstance().isPause = false;

                    bool rewardStillValid = ReferenceEquals(recipient, SaveManager.GetSavePlayer())
                        && rewardAccount == TorsaVia.NetSession.AccountId
                        && rewardZone == TorsaVia.NetSession.ServerId;
                    // Legend points are added and reported only if the same save object, account
                    // and server are still active. Otherwise the chain ends without payment.
                    if (rewardStillValid)
                    {
                        recipient.legend += reward;
                        IncomeReportClient.Report("garvimex", 0, reward, "尝试奖励 LianzhanRewardLegend=" + reward.ToString());
                    }
                });
            }
        });
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
        // Adds 1 to the TalkWithGarvimex event stat each time the talk ends.
        SaveManager.GetSavePlayer().UpdateEventStat("TalkWithGarvimex", 1);
    }
}
