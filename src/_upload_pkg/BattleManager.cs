/*
 * Handles what happens after each action in a battle: reactions to damage that left the target
 * alive, finding dead units and playing their death effects, settling the battle's outcome and
 * rewards, and keeping the turn-window state for team and server-driven play. After an action,
 * CheckDeath hands the dead units to BattlerDeadAnimCoroutine. That coroutine plays the effects,
 * removes the units from battlers, clears their commands and then calls back into
 * AfterHandleDeadAnim. AfterHandleDeadAnim broadcasts the deaths and counts both sides, then
 * either spawns a new wave, settles through TrySettleBattle, or unpauses and continues. The
 * _settleStarted and _endBroadcastToMates flags make settlement and the end broadcast run once per
 * battle. Viewer mode skips local settlement and drives its tips and messages from values supplied
 * by the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Set by PrepareVictoryIncome so BattleParam.exp and gold go through the income adjustment at
    /// most once; once it is true, later calls return at once.
    /// </summary>
    private bool _victoryIncomePrepared;

    /// <summary>
    /// Runs after damage the defender survived. It checks three buff reactions in this order and at
    /// most one fires, each ending in onFinishAction after its message; when none applies,
    /// onFinishAction runs at once. A defender holding both the first and second buff sets only
    /// gets the first message.
    /// </summary>
    private void ApplyDamageCommonTakeDamageNotDead(DamageInput damageInput, Action onFinishAction, bool needRefresh)
    {
        // Both buffs must be present, but only tiedanFlag is removed, so the reaction fires again
        // only if that flag is added back.
        if (damageInput.defer.GetBuffNum(BuffID.tiedanFlag) != null && damageInput.defer.GetBuffNum(BuffID.zhongtiedan) != null)
        {
            damageInput.defer.RemoveBuff(BuffID.tiedanFlag);
            BattleMsgPanel.GetInstance().Open(string.Format("{0}受到剧烈冲击！", damageInput.defer.GetBattlerName()), needRefresh, delegate
            {
                // Waits 0.2 s after the message panel closes before handing control back.
                StartCoroutine(WaitCoroutine(0.2f, delegate
                {
                    onFinishAction();
                }));
            });
            return;
        }
        // The UnderTheGround check keeps a unit that has already burrowed from burrowing again.
        if (damageInput.defer.GetBuffNum(BuffID.shajiao) != null && damageInput.defer.GetBuffNum(BuffID.UnderTheGround) == null)
        {
            // Threshold is 10% of max HP, truncated: with a max of 250 it is 25, so a hit of 25 or
            // more triggers, as does any hit that leaves the HP rate at or below 0.1.
            int num = (int)((float)damageInput.defer.GetEnemyHpMax() * 0.1f);
            if (damageInput.damage >= num || damageInput.defer.GetHpRate() <= 0.1f)
            {
                // Burrowing adds UnderTheGround for 1, atkUp at intensity 1, and switches to
                // sprite index 1.
                damageInput.defer.AddBuffSimple(BuffID.UnderTheGround, 1);
                damageInput.defer.AddBuffWithIntensity(BuffID.atkUp, 1, 1);
                damageInput.defer.UpdateSpriteForIndex(1);
                BattleMsgPanel.GetInstance().Open(string.Format("{0} 潜入地下！", damageInput.defer.GetBattlerName()), needRefresh, delegate
                {
                    StartCoroutine(WaitCoroutine(0.2f, delegate
                    {
                        onFinishAction();
                    }));
                });
                return;
            }
        }
        // Split reaction applies only to enemies, and only for positive damage that isn't of the
        // Fire type.
        if (damageInput.defer.GetBuffNum(BuffID.bianxingchong) != null && damageInput.defer.battlerTeam == BattlerTeam.Enemy && damageInput.type != DamageType.Fire && damageInput.damage > 0)
        {
            List<Battler> list = new List<Battler>();
            // Candidates are EnemyGroup children with enemyHp at or below zero that are inactive,
            // which matches the non-actor units the death coroutine has deactivated.
            foreach (object item in GetInstance().battlerParent.transform.Find("EnemyGroup"))
            {
                Battler component = ((Transform)item).GetComponent<Battler>();
                if (component.enemyHp <= 0 && !((Component)component).gameObject.activeInHierarchy)
                {
                    list.Add(component);
                }
            }
            if (list.Count > 0)
            {
                // Random.Range with ints excludes the upper bound, so every candidate index can be
                // picked.
                Battler toFenlie = list[UnityEngine.Random.Range(0, list.Count)];
                if ((UnityEngine.Object)toFenlie != (UnityEngine.Object)null)
                {
                    string nameById = StringUtil.GetNameById(toFenlie.id);
                    BattleMsgPanel.GetInstance().Open(string.Format("{0}分裂了！", nameById), needRefresh, delegate
                    {
                        // The summon runs inside the message callback, then the flow continues
                        // with no extra delay.
                        GetInstance().HandleSummon(toFenlie);
                        onFinishAction();
                    });
                    return;
                }
            }
        }
        onFinishAction();
    }

    /// <summary>
    /// Starts WaitCoroutine on this component. WaitForSeconds uses scaled time, so a zero time
    /// scale holds the callback back.
    /// </summary>
    public void WaitCommon(float waitTime, UnityAction onfinish)
    {
        StartCoroutine(WaitCoroutine(waitTime, delegate
        {
            onfinish();
        }));
    }

    public IEnumerator WaitCoroutine(float waitTime, UnityAction onfinish)
    {
        yield return new WaitForSeconds(waitTime);
        onfinish();
    }

    /// <summary>每行动一次后，就检查战场上所有的生物（主要是For那些SummonXXX召唤物），如果有了小于hp的单位就去掉（SetActive false）</summary>
    public void CheckDeath(UnityAction onFinish)
    {
        // The hook runs before the HP scan, so any HP it changes is already reflected in deadList.
        TorsaVia.WorldBoss.WorldBossBattle.BeforeCheckDeath(this);
        // A unit is dead when GetHp() is at or below zero. ToList takes a snapshot, because the
        // death coroutine removes units from battlers while it walks this list.
        List<Battler> deadList = battlers.Where((Battler b) => b.GetHp() <= 0).ToList();
        if (deadList.Count == 0)
        {
            // With no deaths, control returns right away, and isPause and the end-of-battle check
            // are left untouched.
            onFinish();
        }
        else
        {
            AfterHandleDeadAnim(deadList, onFinish);
        }
    }

    /// <summary>[2026-08-14]服务端播报：只演死亡动画，不结算、不刷新行动条、不触发战斗终局。</summary>
    public void DeadAnimOnly(List<Battler> deadList, Action onFinish)
    {
        // Unlike CheckDeath, this path tolerates a null callback and an empty or null list.
        if (deadList == null || deadList.Count == 0)
        {
            if (onFinish != null) onFinish();
            return;
        }
        // Only the animation and the removal from battlers happen here: no death broadcast, no
        // side counting and no settlement.
        StartCoroutine(BattlerDeadAnimCoroutine(deadList, onFinish));
    }

    public void AfterHandleDeadAnim(List<Battler> deadList, UnityAction onFinish)
    {
        // [命令顺序致命缺陷 · 2026-09-08（老板实锤"明明还没伤害，NPC 像被怪打死了一模一样"）]
        // 旧代码在派生器 t 还没跑完就把指挥单平推出动画旁路 ⇒ 每帧必达 ⇒ 实况脱轨。
        // 修法：推迟到动画全部演完再广播 dead。
        // [2026-10-05 实测帧] 同一场里 `player_10000 killed enemy_10003(己方命中无因果)` ⇒ 参战端【贴图还在】。
        // 问题在那之前的广播落在【生命扣完那一刻~落在服务端 destructor】⇒ 客户端立刻摘人（标记死亡）
        // ⇒ 远端"子弹还没到怪先没了"。老板拍板修法：动画真正演完才广播（服务端杀手 destructor 在远端不生效）。
        StartCoroutine(BattlerDeadAnimCoroutine(deadList, delegate
        {
            if (deadList != null)
            {
                foreach (Battler _d2 in deadList)
                {
                    // One dead broadcast is sent per unit, in deadList order, after the units have
                    // already left battlers.
                    TeamBattleClient.BroadcastDead(_d2);
                }
                UnityEngine.Debug.Log("[TeamBattle] 死亡动画演完 ⇒ 广播 dead " + deadList.Count + " 个单位（2026-10-05：原来在动画之前就发 ⇒ 参战端\"子弹还没到怪先没了\"）");
            }

            int aliveEnemy;
            int operablePlayer;
            // The counts are taken after the death coroutine has removed the dead units, so the
            // units just killed are not counted.
            CountBattleSides(out aliveEnemy, out operablePlayer);
            // [终局判定 2026-10-05]
            UnityEngine.Debug.Log("[Battle] 终局判定：场上活着的敌人=" + aliveEnemy
                + "，能出手的我方=" + operablePlayer
                + "（本次阵亡 " + (deadList != null ? deadList.Count : 0) + " 个单位）");
            // 怪物【全灭但还能出手】⇒ 召来河马【再来一群】。
            if (aliveEnemy == 0 && operablePlayer > 0 && hippoRageWave.TrySpawn(this))
            {
                // A new wave replaces settlement: the battle unpauses once the message closes and
                // the turn loop goes on.
                BattleMsgPanel.GetInstance().Open("一群狂暴粉河马出现了！", true, delegate
                {
                    isPause = false;
                    onFinish();
                });
                return;
            }
            // True means settlement owns the flow from here (or was already running), so onFinish
            // is not called and the turn loop stops.
            if (TrySettleBattle(aliveEnemy, operablePlayer))
            {
                return;
            }
            // This is the only continuing path that isn't a wave spawn; isPause is cleared before
            // onFinish so the next action can run.
            isPause = false;
            onFinish();
        }));
    }

    /// <summary>
    /// aliveEnemy counts enemies with HP above zero. operablePlayer counts player units whose
    /// actorConfig is people race and can operate. Outside LocalArena their HP isn't checked, so a
    /// dead player unit counts only if it is still in battlers.
    /// </summary>
    private void CountBattleSides(out int aliveEnemy, out int operablePlayer)
    {
        aliveEnemy = 0;
        operablePlayer = 0;
        // With no battlers list, both counts stay zero.
        if (battlers == null) return;
        foreach (Battler b in battlers)
        {
            if (b == null) continue;
            if (b.battlerTeam == BattlerTeam.Enemy)
            {
                if (b.GetHp() > 0) aliveEnemy++;
            }
            else if (b.battlerTeam == BattlerTeam.Player)
            {
                if (BattleRules.LocalArena && b.GetHp() <= 0) continue;
                if (b.actorConfig != null && b.actorConfig.IsPeopleRace() && b.actorConfig.canOperate)
                    operablePlayer++;
            }
        }
        // §t180 方向3 竞技预览：ReqBattleSignal 建房骨架故意只带玩家、不带敌（省鉴权往返），
        // 与信 ⇒ 骨架里没有一个活敌 ⇒ aliveEnemy 恒零 ⇒ TrySettleBattle 恒真 ⇒
        // 参战端一收 ServerBattle 即弹胜利卡、后续回合全被 _settleStarted 卡死（2026-09-15）。
        // 真怪到了之前补 1：PvpOppReady=false）。
        if (BattleRules.PvpMode && !BattleRules.PvpOppReady && aliveEnemy <= 0) aliveEnemy = 1;
    }

    /// <summary>
    /// left is the number of live enemies and right the number of operable players. The method
    /// returns false while both are positive or when a rage wave spawns; otherwise it returns true
    /// and takes over the flow. LocalArena hands the whole decision to HunterArenaPreview.End,
    /// passing right before left.
    /// </summary>
    private bool TrySettleBattle(int left, int right)
    {
        if (BattleRules.LocalArena)
            return HunterArenaPreview.End(this, right, left);
        // Both sides still have units, so the battle goes on.
        if (left > 0 && right > 0) return false;
        // World boss battles settle right away: the flags passed are whether any player can still
        // act and whether no enemy remains, and the message is chosen by the first.
        if (TorsaVia.WorldBoss.WorldBossBattle.Active)
        {
            _settleStarted = true;
            TorsaVia.WorldBoss.WorldBossBattle.Finish(this, right > 0, left == 0, right > 0 ? "BOSS已被击败！" : "本次挑战结束");
            return true;
        }
        // A second wave is tried only before settlement begins and only on a clean win; returning
        // false lets the caller unpause and continue.
        if (!_settleStarted && left == 0 && right > 0 && hippoRageWave.TrySpawn(this)) return false;
        // Re-entry guard: later death checks in the same battle stop here without starting another
        // result chain.
        if (_settleStarted)
        {
            // [回归 2026-10-05] 参战端胜负播报慢 ⇒ 员不硬弹结算演出（会盖住对方视线）；结局由终局播报落最后一帧。
            UnityEngine.Debug.Log("[Battle] 终局判定：本场已在结算中 → 不再推进流转（活敌=" + left + " 可操作我方=" + right + "）");
            return true;
        }
        // The flag is set before any UI opens, so death checks that fire during the message chain
        // return at the guard above.
        _settleStarted = true;

        if (left == 0 && right > 0)
        {
            // Runs before the message chain, so the exp line and GetGoldOnBattleWin read the
            // adjusted values.
            PrepareVictoryIncome();
        }

        UnityEngine.Debug.Log("[Battle] ★终局判定命中：活敌=" + left + " 可操作我方=" + right
            + " ⇒ 进入结算链（不再开新的出招窗）");

        // 胜负已定 ⇒ 把【结束帧】推给参战端。
        // 2026-10-05 故障：参战端在胜负已定后 ~13s 还看见敌人（本机【摧毁结算演出】把收边也拖住了）
        if (!_endBroadcastToMates && string.IsNullOrEmpty(BattleParam.storySoloActorId))
        {
            _endBroadcastToMates = true;
            // isWin is true when no enemy is alive and isAlive is true when an operable player
            // remains; story solo battles, marked by a set storySoloActorId, skip this broadcast.
            TeamBattleClient.BroadcastEnd(left <= 0, right > 0);
            UnityEngine.Debug.Log("[TeamBattle] ★胜负已定 ⇒ 立刻把结束帧发给参战端（不等本机结算演完）"
                + " isWin=" + (left <= 0) + " isAlive=" + (right > 0));
        }

        // Pauses the battle and mutes this object's AudioSource before the result messages start.
        isPause = true;
        GetComponent<AudioSource>().mute = true;
        // Defeat is checked first, so when both sides are at zero the battle counts as lost.
        if (right == 0)
        {
            BattleSEManager.GetInstance().OnBattleEnd(false, BattleParam.isBoss);
            BattleMsgPanel.GetInstance().Open("全体阵亡！", true, delegate
            {
                // Runs after the defeat message closes: dead actors get zhongsuan zeroed,
                // lianzhanLegendBoss is reset, then OnBattleEnd runs with both flags false.
                foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
                {
                    if (actor.hp <= 0) actor.zhongsuan = 0;
                }
                GameManager.GetInstance().lianzhanLegendBoss = 0;
                OnBattleEnd(false, false);
            }, true);
            return true;
        }
        if (left == 0)
        {
            // affix_yiliao2 runs on every unit left in battlers before any reward is handed out.
            foreach (Battler linzhung in battlers)
            {
                BuffUtil.affix_yiliao2(linzhung);
            }
            // The victory settlement is prefetched only outside friendly and PvP battles.
            if (!BattleRules.Friendly && !BattleRules.PvpMode)
                ServerBattleDropClient.PrefetchVictorySettlement();

            BattleSEManager.GetInstance().OnBattleEnd(true, BattleParam.isBoss);
            // Victory chain: each step runs in the previous message's close callback, so the order
            // is fixed as win message, exp, gold, income booking, exp to living actors, level-ups,
            // item drops, then OnBattleEnd.
            BattleMsgPanel.GetInstance().Open("教训了敌人", true, delegate
            {
                BattleMsgPanel.GetInstance().Open(string.Format("获得了{0}分经验值！", BattleParam.exp), false, delegate
                {
                    // Item2 is the gold awarded and Item3 the amount deducted for rented tanks;
                    // the deduction is added to tankRentMoney.
                    var goldGet = GetGoldOnBattleWin();
                    string msg = string.Format("{0}G到手了！", goldGet.Item2);
                    if (goldGet.Item3 > 0)
                    {
                        msg += string.Format(" {0}G已扣除！", goldGet.Item3);
                        SaveManager.GetSavePlayer().tankRentMoney += goldGet.Item3;
                    }
                    BattleMsgPanel.GetInstance().Open(msg, false, delegate
                    {
                        // The two branches exclude each other. On the verified path the gold is
                        // only queued with the server and not added locally, and a false return
                        // just logs a warning. The other path adds the gold to the save and
                        // reports it.
                        if (VerifiedIncomeClient.Enabled && !BattleRules.NoDrop)
                        {
                            if (!VerifiedIncomeClient.QueueNativeBattle(goldGet.Item2, ServerBattleDropClient.GoldSourceId, TeamBattleClient.CurrentRoomId, GoldBattleFacts.Capture(), SaveManager.GetSavePlayer().GetTankRentedCount()))
                            {
                                // 收益应答若丢，失败路径会按 requestId 取回并发奖；绝不补打第二条流水。
                                Debug.LogWarning("[战斗收益] 金币尚未同步，请保留本场记录");
                            }
                        }
                        else
                        {
                            SaveManager.GetSavePlayer().gold += goldGet.Item2;
                            IncomeReportClient.Report("battle", goldGet.Item2, 0L, "战斗结算");
                        }
                        foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
                        {
                            // Only living actors gain exp; fallen ones get zhongsuan zeroed
                            // instead.
                            if (actor.hp > 0) actor.OnAddExp(BattleParam.exp);
                            else actor.zhongsuan = 0;
                        }

                        ActionUtil.HandleLevelUp(delegate
                        {
                            // Win items are stashed before HandleBattleWinGetItem runs its own
                            // callback chain.
                            TeamBattleClient.StashWinItems();
                            ActionUtil.HandleBattleWinGetItem(delegate
                            {
                                // The alive flag passed to OnBattleEnd is false when no
                                // GameManager exists.
                                bool alive = GameManager.GetInstance() != null && GameManager.GetInstance().IsAlive();
                                OnBattleEnd(alive, true);
                            }, 0, true);
                        }, true);
                    }, true);
                }, false);
            }, false);
        }
        return true;
    }

    /// <summary>
    /// Skipped for friendly, PvP and world boss battles. BattleIncome overwrites BattleParam.exp
    /// and gold in place, so without the flag a second call would apply it twice.
    /// </summary>
    private void PrepareVictoryIncome()
    {
        if (_victoryIncomePrepared || BattleRules.Friendly || BattleRules.PvpMode || TorsaVia.WorldBoss.WorldBossBattle.Active)
            return;
        _victoryIncomePrepared = true;
        BattleParam.exp = TorsaVia.WorldBoss.WorldBossFailureEffects.BattleIncome(BattleParam.exp);
        BattleParam.gold = TorsaVia.WorldBoss.WorldBossFailureEffects.BattleIncome(BattleParam.gold);
    }

    /// <summary>
    /// Returns (base gold, awarded, deducted). The rate halves for each rented tank, down to 0.125
    /// at three, and four or more stays at 0.125. For example, 1000 gold with 2 rented gives 250
    /// awarded and 750 deducted, and 101 gold with 3 rented gives 12.625, truncated to 12, with 89
    /// deducted. A negative count falls to the default rate.
    /// </summary>
    private (int, int, int) GetGoldOnBattleWin()
    {
        int rentedCount = SaveManager.GetSavePlayer().GetTankRentedCount();
        int gold = BattleParam.gold;
        float rate = 1f;
        switch (rentedCount)
        {
            case 0:
                rate = 1f;
                break;
            case 1:
                rate = 0.5f;
                break;
            case 2:
                rate = 0.25f;
                break;
            case 3:
                rate = 0.125f;
                break;
            default:
                rate = 0.125f;
                break;
        }
        gold = (int)(gold * rate);
        return (BattleParam.gold, gold, BattleParam.gold - gold);
    }

    /// <summary>
    /// Plays the death effects in phases: a blink for normal enemies, a dissolve for bosses, dead
    /// sprites or deactivation for each unit, then removal from battlers. onFinishAction runs after
    /// a final 0.1 s wait.
    /// </summary>
    private IEnumerator BattlerDeadAnimCoroutine(List<Battler> defer, Action onFinishAction)
    {
        yield return new WaitForSeconds(0.1f);
        // An enemy with a null enemyConfig matches neither this filter nor the boss filter, so it
        // gets no blink or dissolve but is still removed below.
        List<Battler> normalEnemys = defer.Where((Battler b) => b.battlerTeam == BattlerTeam.Enemy && b.enemyConfig?.isBoss == false).ToList();
        if (normalEnemys.Count > 0)
        {
            AudioSEManager.GetInstance().OnEnemyDead();
            // Two blink cycles at half and full alpha, 0.1 s each, take 0.4 s in total.
            for (int j = 0; j < 2; j++)
            {
                foreach (Battler b in normalEnemys)
                {
                    ((Component)((Component)b).transform).GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.5f);
                }
                yield return new WaitForSeconds(0.1f);
                foreach (Battler battler in normalEnemys)
                {
                    ((Component)((Component)battler).transform).GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
                }
                yield return new WaitForSeconds(0.1f);
            }
        }
        List<Battler> bossEnemys = defer.Where((Battler b) => b.battlerTeam == BattlerTeam.Enemy && (b.enemyConfig?.isBoss ?? false)).ToList();
        if (bossEnemys.Count > 0)
        {
            AudioSEManager.GetInstance().OnEnemyDead();
            // deadBossMat is shared, so every boss using it dissolves in step. Bosses with
            // WorldBossAppearance get SetDissolve instead of the material swap, and an exception
            // on one boss only skips that boss.
            if ((bool)(UnityEngine.Object)deadBossMat)
            {
                deadBossMat.SetFloat("_CutoffHeight", 1f);
                foreach (Battler battler2 in bossEnemys)
                {
                    try
                    {
                        TorsaVia.WorldBoss.WorldBossAppearance appearance = battler2.GetComponent<TorsaVia.WorldBoss.WorldBossAppearance>();
                        if (appearance != null) appearance.SetDissolve(1f);
                        else battler2.gameObject.GetComponent<SpriteRenderer>().material = deadBossMat;
                    }
                    catch (Exception ex) { Debug.LogWarning("[Battle] BOSS 死亡材质设置失败（已跳过该只）：" + ex.Message); }
                }
                // d rises by twice the delta time per step, so the cutoff goes from 1 toward 0
                // over roughly half a second of game time.
                for (float d = 0f; d < 1f; d += Time.deltaTime * 2f)
                {
                    deadBossMat.SetFloat("_CutoffHeight", 1f - d);
                    foreach (Battler battler3 in bossEnemys)
                    {
                        if (battler3.GetComponent<TorsaVia.WorldBoss.WorldBossAppearance>() != null)
                            battler3.GetComponent<TorsaVia.WorldBoss.WorldBossAppearance>().SetDissolve(1f - d);
                    }
                    yield return new WaitForFixedUpdate();
                }
                // The end values are set explicitly, because the loop exits before d reaches
                // exactly 1.
                deadBossMat.SetFloat("_CutoffHeight", 0f);
                foreach (Battler battler4 in bossEnemys)
                {
                    if (battler4.GetComponent<TorsaVia.WorldBoss.WorldBossAppearance>() != null)
                        battler4.GetComponent<TorsaVia.WorldBoss.WorldBossAppearance>().SetDissolve(0f);
                }
            }
            else
            {
                Debug.LogWarning("[Battle] deadBossMat 没挂载 → 跳过 BOSS 熔化演出（**不阻断收尾**）");
            }
        }
        // Records whether any player unit died, so the bottom menu is refreshed only then.
        bool anyone = false;
        foreach (var b in defer)
        {
            // Units using actor rules stay active and show their dead battle sprite, or a grey
            // tint when no config is found, and their child objects are destroyed. All other units
            // are deactivated.
            if (b.UsesActorBattleRules)
            {
                anyone |= b.battlerTeam == BattlerTeam.Player;
                SpriteRenderer spriteRenderer = b.gameObject.GetComponent<SpriteRenderer>();
                ActorConfig actorData;
                if (DataUtil.TryGetActorConfig(b.actorStat.id, out actorData))
                {
                    if ((bool)spriteRenderer) spriteRenderer.sprite = actorData.deadSpriteBattle;
                }
                else if ((bool)spriteRenderer) spriteRenderer.color = new Color(0.35f, 0.35f, 0.35f, 1f);
                // The tankId is cleared on the stat before the drop is handled. OnSomeoneDropTank
                // runs only for this client's own units that aren't remote-controlled, and never
                // in LocalArena.
                if (!string.IsNullOrEmpty(b.actorStat.tankId))
                {
                    string tankId = b.actorStat.tankId;
                    b.actorStat.tankId = null;
                    // §方向⑩ 本地场：点【车】一律落【本档】；车不属于参战者 ⇒【服务端也不该去动参战者的档】。
                    if (!BattleRules.LocalArena && TeamBattleClient.IsMyUnit(b) && !TeamBattleClient.IsRemoteControlled(b))
                        GameManager.GetInstance().OnSomeoneDropTank(b.actorStat.id, tankId);
                    else
                        UnityEngine.Debug.Log("[TeamBattle] 阵亡单位 " + b.actorStat.id + "@" + tankId + " 不是本机账号的车 → 不落车不写本档（车主那边自己跑原路）");
                }
                // Destroy is deferred to the end of the frame, so destroying children while
                // walking the transform doesn't disturb the iteration.
                foreach (object child in b.transform)
                {
                    Component component = (Component)child;
                    component.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(component.gameObject);
                }
            }
            else
            {
                b.gameObject.SetActive(false);
            }
            battlers.Remove(b);
            // Clearing the unit's command stops a dead unit from acting later in the round.
            GetInstance().ClearBattlerCommand(b);
        }

        // [审计盲区修虫·2026-10-05]
        // 常规清理漏掉的单位在这里补摘。
        if (defer != null)
        {
            // Because of the Contains check, units the first loop already removed are skipped
            // here, and this pass changes nothing in the normal case.
            foreach (Battler dd1 in defer)
            {
                if (dd1 == null || !battlers.Contains(dd1)) continue;
                try
                {
                    battlers.Remove(dd1);
                    ClearBattlerCommand(dd1);
                    Debug.LogWarning("[Battle] 死亡兜底：单位 " + dd1.battlerName + " 没在常规清理里被摘掉（多半是那条链上抛过异常）→ 这里补摘，保证\"全灭\"判得出来");
                } catch (Exception ex) { Debug.LogWarning("[Battle] 死亡兜底摘除失败（已忽略）：" + ex.Message); }
            }
        }
        if (anyone)
        {
            BattleMenuPanel.GetInstance().RefreshBottom();
        }
        // A final 0.1 s pause comes before the callback.
        yield return new WaitForSeconds(0.1f);
        onFinishAction();
    }

    /// <summary>
    /// Moves to local y of -0.5 when upFlag is set and 0.5 otherwise, keeping x and z. Each 0.01 s
    /// tick covers distance / RemoteJoinGateWaitSec, so the move takes about RemoteJoinGateWaitSec
    /// ticks; with zero distance the loop is skipped.
    /// </summary>
    private IEnumerator GoToPosCouroutine(Transform trans, bool upFlag, Action onFinishAction)
    {
        float num = (upFlag ? (-0.5f) : 0.5f);
        Vector3 target = new Vector3(trans.localPosition.x, num, trans.localPosition.z);
        float distance = Vector3.Distance(trans.localPosition, target);
        while (trans.localPosition != target)
        {
            Vector3 localPosition = Vector3.MoveTowards(trans.localPosition, target, distance / RemoteJoinGateWaitSec);
            trans.localPosition = localPosition;
            yield return new WaitForSeconds(0.01f);
        }
        onFinishAction();
    }

    /// <summary>逐渐移到目标点的动画（协程）。</summary>
    private IEnumerator GoToPosCouroutine(Transform trans, Vector3 target, Action onFinishAction)
    {
        // Same stepping as the other overload. It also stops if the transform is destroyed
        // mid-move, and onFinishAction still runs.
        float distance = Vector3.Distance(trans.localPosition, target);
        while (trans != null && trans.localPosition != target)
        {
            Vector3 localPosition = Vector3.MoveTowards(trans.localPosition, target, distance / RemoteJoinGateWaitSec);
            trans.localPosition = localPosition;
            yield return new WaitForSeconds(0.01f);
        }
        onFinishAction();
    }

    /// <summary>随机找出任意一个与(atker战斗者)不在同一阵营的战斗者。</summary>
    internal Battler GetRandomEnemySingle(Battler atker)
    {
        // Every unit on another team is a candidate whatever its HP.
        List<Battler> list = new List<Battler>();
        foreach (Battler battler in battlers)
        {
            if (atker.battlerTeam != battler.battlerTeam)
            {
                list.Add(battler);
            }
        }
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>设定时长（含保护下限）。</summary>
    private static float IdleWindowSec()
    {
        // When tuning is disabled, the default is used. Otherwise the value is clamped to 5–300 s,
        // so 2 becomes 5 and 600 becomes 300.
        if (!RuntimeTuning.BattleCommandTimeoutSecEnabled) return DefaultIdleTimeoutSec;
        return Mathf.Clamp(RuntimeTuning.BattleCommandTimeoutSec, 5f, 300f);
    }

    private static bool SoloNoTimeout()
    {
        // LocalArena turns the timeout off outright. Elsewhere it is off only when the setting is
        // enabled and no remote teammate is present.
        if (BattleRules.LocalArena)
            return true;
        if (!RuntimeTuning.SoloNoTimeoutEnabled) return false;
        return !TeamBattleClient.HasRemoteMate;
    }

    public bool IsAiTakeover(Battler b) { return _aiTakeover.Contains(b); }

    public void MarkAiTakeover(Battler b)
    {
        if (b == null) return;
        _aiTakeover.Add(b);
    }

    /// <summary>
    /// Walks a copy of the set so entries can be removed during the loop. For units owned by
    /// accountId it drops both the AI takeover mark and the idle streak; ids of zero or below are
    /// ignored.
    /// </summary>
    public void ClearAiTakeoverFor(long accountId)
    {
        if (accountId <= 0) return;
        int n = 0;
        foreach (Battler b in new List<Battler>(_aiTakeover))
        {
            if (b == null) continue;
            if (TeamBattleClient.OwnerOf(b) != accountId) continue;
            _aiTakeover.Remove(b);
            _idleStreak.Remove(b);
            n++;
        }
        if (n > 0)
        {
            UnityEngine.Debug.Log("[TeamBattle] ★队友 " + accountId + " 回来了 → 他那队 " + n + " 个单位已撤掉 AI 接管，出招交还本人");
        }
    }

    public void ForceRemoteOfflineNow()
    {
        // Acts only while a remote player's turn timer is running. Zeroing the remaining time lets
        // the timer logic treat the window as expired.
        if (!_phaseTimerActive || !_phaseRemoteTurn) return;
        UnityEngine.Debug.Log("[TeamBattle] 队友被服务端确认掉线 → 提前结束等待窗口（不等满 20 秒）");
        _phaseRemain = 0f;
    }

    public void ResendPendingYourTurnFor(long accountId)
    {
        if (accountId <= 0) return;
        // In lockstep mode the whole command window is reopened for everyone rather than a single
        // unit's turn.
        if (LockstepWindow) { if (!_phaseTimerActive) return; TeamBattleClient.BroadcastCmdWindow("cmdOpen", ""); UnityEngine.Debug.Log("[TeamBattle] ★t53 队友 " + accountId + " 回来了 → 补发锁步 cmdOpen（他整队重新一起选招）"); return; }

        if (!_phaseTimerActive || !_phaseRemoteTurn) return;
        Battler idle = _idleBattler;
        if (idle == null) return;
        // The resend applies only when the waited-on unit belongs to the returning account and
        // isn't under AI takeover.
        if (TeamBattleClient.OwnerOf(idle) != accountId) return;
        if (IsAiTakeover(idle)) return;
        // 他已经出完了（cmd 已收进来/本机账号仍在等）⇒ 只是广播丢了，补发一次 yourTurn 让助手端刷新。
        foreach ((Battler actor, List<BattleCommand> _) in commandingBattlers)
            if (actor == idle) return;
        UnityEngine.Debug.Log("[TeamBattle] ★队友 " + accountId + " 回来了且本机正在等他出招 → 重发 yourTurn + 重开窗口" + TeamBattleClient.WhoOf(idle));
        TeamBattleClient.BroadcastAct(idle, "yourTurn", "");
        // The wait window restarts at the full idle length.
        _phaseRemain = IdleWindowSec();
        TipBeginWaiting();
    }

    /// <summary>§25.6.5 主机本人掉线·本机顶替传说=被面人本地主导推演（加步替·广播完·TurnPhase 传参）</summary>
    public void TakeOverLocalLoopAsHost()
    {
        UnityEngine.Debug.Log("[TeamBattle] ★主机迁移：本机开始本地推演（从新的大回合起，不重跑半个回合以免双倍结算）");
        // Restarts from the player-operation phase instead of resuming mid-round.
        OnBattleStartPlayerOperation();
    }

    public bool AutoRestOfPhase { get; private set; }

    public bool AutoRestRemotePhase { get; private set; }

    public bool LockstepWindow { get; private set; }

    /// <summary>
    /// Nothing in this code sets LockstepWindow back to false.
    /// </summary>
    public void NoteLockstepWindow() { LockstepWindow = true; }

    internal bool RoundExecuting => _roundExecuting;

    /// <summary>本回合是否仍有【敌方队队】欠出招——只看我明的地侍的信封。</summary>
    private bool AnyEnemyCommandQueued()
    {
        // Null entries, non-enemies and remote-controlled enemies are skipped; the first enemy
        // that remains makes the result true.
        foreach ((Battler actor, List<BattleCommand> _) in commandingBattlers)
        {
            if (actor == null || actor.battlerTeam != BattlerTeam.Enemy || TeamBattleClient.IsRemoteControlled(actor))
                continue;
            return true;
        }
        return false;
    }

    public void SetMineCmdProgress(int done, int total) { _cmdMineDone = done; _cmdMineTotal = total; }

    public void SetMateCmdProgress(int done, int total) { _cmdMateDone = done; _cmdMateTotal = total; }

    /// <summary>§ServerBattleDrop 2026-08-20·消除 S4 链上残余：观战端战斗场景收尾前隐藏本场单位精灵。
    /// 原因：下一场开局 CleanAndReLoadAsync 会清 Battler 父物体，但「正要移除」的上一场单位
    /// 若还在本场 battlers（死亡动画/销毁中）且未 active=false，会以贴图形式混进下一场残留。</summary>
    /// <param name="why">仅用于日志：观战结果 / 服务器断流 / 取场失败 / 本场无可复原…</param>
    internal void CleanupServerDrivenBattleArtifacts(string why)
    {
        // Only used in viewer mode. Units are hidden but stay in battlers, and an exception stops
        // the loop without reaching the caller; the log reports how many were hidden.
        if (!ViewerMode)
            return;
        int hidden = 0;
        try
        {
            if (battlers != null)
            {
                for (int i = 0; i < battlers.Count; i++)
                {
                    Battler b = battlers[i];
                    if (b == null || b.gameObject == null)
                        continue;
                    b.gameObject.SetActive(false);
                    hidden++;
                }
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogWarning("[Battle] 收尾清场失败（已忽略）：" + ex.Message);
        }
        UnityEngine.Debug.Log("[Battle] ★观众端收尾清场：收起本场战斗单位 " + hidden + " 个（" + why + "）—— 避免上一场的贴图混进下一场 ✓");
    }

    /// <summary>§ServerBattleDrop 2026-08-20·S5（观众胜局对齐提示链）：Viewer 观战胜局**不跑本地结算链**，
    /// 但也应出现 经验 / 金币 / 掉落 三条提示（与击杀流程剧情一致），供玩家看门道。
    /// 只演 UI；数值与落地仍以服务端门牌为准。</summary>
    internal void PlayServerSettlementMessages(int exp, int gold, string dropsText, UnityAction onDone = null)
    {
        try
        {
            // The try covers only starting the coroutine, so errors thrown later inside the
            // routine are not caught here.
            StartCoroutine(ServerSettleMsgRoutine(exp, gold, dropsText, onDone));
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogWarning("[Battle] 播服务端结算提示失败（已忽略）：" + ex.Message);
            if (onDone != null) onDone();
        }
    }

    /// <summary>
    /// Paced by fixed waits rather than panel callbacks, which do nothing here. Three messages at
    /// 1.6 s, 1.4 s per drop, and a final 0.6 s: two drops take 8.2 s.
    /// </summary>
    private System.Collections.IEnumerator ServerSettleMsgRoutine(int exp, int gold, string dropsText, UnityAction onDone)
    {
        var mp = BattleMsgPanel.GetInstance();
        if (mp == null)
        {
            if (onDone != null) onDone();
            yield break;
        }
        // 1) 击杀表演
        mp.Open("教训了敌人", true, delegate { return; });
        yield return new WaitForSeconds(1.6f);
        // 2) 经验
        mp.Open("获得了" + exp + "分经验值！", false, delegate { return; });
        yield return new WaitForSeconds(1.6f);
        // 3) 金币
        mp.Open(gold + "G到手了！", false, delegate { return; });
        yield return new WaitForSeconds(1.6f);
        // 4) 掉落（格式 物ID,数量|物ID,数量）
        if (!string.IsNullOrEmpty(dropsText))
        {
            // For example, "A,3|B" shows A×3 and then B alone. A count that fails to parse becomes
            // 0 through TryParse, so the item is shown without a count.
            string[] parts = dropsText.Split('|');
            for (int i = 0; i < parts.Length; i++)
            {
                string[] kv = parts[i].Split(',');
                if (kv.Length < 1 || string.IsNullOrEmpty(kv[0])) continue;
                string itemId = kv[0];
                int qty = 1;
                if (kv.Length >= 2) int.TryParse(kv[1], out qty);
                string show = itemId;
                // If building the item throws, the raw id is shown.
                try { show = new ItemInstance(itemId, qty).GetShowName(); } catch { /* 回退 id */ }
                mp.Open(qty > 1 ? "从残骸中发现了" + show + "×" + qty + "！" : "从残骸中发现了" + show + "！", false,
                    delegate { return; });
                yield return new WaitForSeconds(1.4f);
            }
        }
        yield return new WaitForSeconds(0.6f);
        if (onDone != null) onDone();
    }

    /// <summary>§两级界面 2026-08-20 阶段2：从 Session 转发的 TurnProgress 驱动战斗机 UI。</summary>
    internal void NoteServerTurnProgress(int mineDone, int mineTotal, int mateDone, int mateTotal,
        bool windowOpen, int deadlineMs)
    {
        // Ignored outside viewer mode.
        if (!ViewerMode) return;
        SetMineCmdProgress(mineDone, mineTotal);
        SetMateCmdProgress(mateDone, mateTotal);
        // 阶段2/2026-09-24：tip/倒计时/远端等待/排行 ⇒ 纯服务端；本机不再推断胜负。
        _tipOn = true;
        _phaseTimerActive = windowOpen;
        // Remote turn means this side had commands and finished all of them while the mate hasn't:
        // mine 3/3 with mate 1/2 gives true.
        _phaseRemoteTurn = windowOpen && mineTotal > 0 && mineDone >= mineTotal && mateDone < mateTotal;
        // The relative deadline becomes an absolute realtime timestamp; a deadline of 0 or a
        // closed window leaves it at 0, and the remaining time at 0.
        _serverDeadlineAt = (windowOpen && deadlineMs > 0)
            ? UnityEngine.Time.realtimeSinceStartup + deadlineMs / 1000f : 0f;
        if (_phaseTimerActive) _phaseRemain = UnityEngine.Mathf.Max(0f, _serverDeadlineAt - UnityEngine.Time.realtimeSinceStartup);
        else _phaseRemain = 0f;
        if (_phaseRemoteTurn) ShowWaitMateTip(false);
        else ClearWaitMateTip();
    }

    private void TickServerDrivenTip()
    {
        // Remaining time is recomputed from unscaled realtime, so it counts down even when the
        // time scale changes.
        if (_phaseTimerActive && _serverDeadlineAt > 0f)
            _phaseRemain = UnityEngine.Mathf.Max(0f, _serverDeadlineAt - UnityEngine.Time.realtimeSinceStartup);
        TipShow(false);
        if (_phaseRemoteTurn) ShowWaitMateTip(false);
    }
}
