/*
 * Runs one battle command from its checks to its finish, and drives the round loop around it.
 * HandleActionPlayer rejects commands that cannot run, broadcasts the act and any use-count cost
 * to team clients, and adds temporary affix buffs for weapon and ammo commands. It then passes the
 * action object to ExecActionOrFinish with a callback that removes those buffs and starts
 * OnFinishOneCommand. HandleBattlerCommand dispatches the next queued command, or, once the queue
 * is empty, starts the round tail a single time: per-battler buff checks, deaths, legend mutation,
 * the big-turn-end hook, then the next command window. The flags _settleStarted, _roundTailPending
 * and _matePlaybackWaiting gate these steps, so settlement or mate playback stops a new round from
 * opening.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using TorsaVia.WorldBoss;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Executes one command. Each early rejection still reaches OnFinishOneCommand, either directly
    /// or from the message panel's close callback, because the command loop only moves on from that
    /// coroutine.
    /// </summary>
    public void HandleActionPlayer(BattleCommand battleCommand)
    {
        // With no command or no user there is nothing to execute, so the command is finished here
        // instead of returning with nothing started.
        if (battleCommand == null || battleCommand.user == null)
        {
            Debug.LogWarning("[Battle] HandleActionPlayer 收到空指令/空使用者 → 直接收尾这条指令（不让流转停在这里）" +
                (battleCommand == null ? " (bc=null)" : " (user=null, id=" + battleCommand.originId + ")"));
            StartCoroutine(OnFinishOneCommand());
            return;
        }
        if (WorldBossBattle.IsWeaponDisabled(battleCommand))
        {
            BattleMsgPanel.GetInstance().Open("武器槽失效，本次行动跳过", true, () =>
            {
                StartCoroutine(OnFinishOneCommand());
            });
            return;
        }
        // In the local arena a battler without tank stats cannot run tank weapon or tank ammo
        // commands, or a human skill whose skill instance is of Tank type. A null skillInstance
        // does not match the last case, so that command falls through to normal execution.
        if (BattleRules.LocalArena && battleCommand.user.tankStat == null &&
            (battleCommand.originType == BattleCommanType.TankWeapon ||
            battleCommand.originType == BattleCommanType.TankAmmo ||
            (battleCommand.originType == BattleCommanType.HumanSkill && battleCommand.skillInstance?.type == SkillType.Tank)))
        {
            BattleMsgPanel.GetInstance().Open("战车无法行动，请在下回合选择步战指令。", true, () =>
            {
                StartCoroutine(OnFinishOneCommand());
            });
            return;
        }
        // Rejects a tank weapon special whose remaining uses are zero or below. This is the check
        // behind the unconditional decrement in the tank weapon branch.
        if (battleCommand.originType == BattleCommanType.TankWeapon && battleCommand.skillInstance != null && battleCommand.skillInstance.useTimesLeft <= 0)
        {
            BattleMsgPanel.GetInstance().Open("特技次数耗尽，无法使用", false, () =>
            {
                StartCoroutine(OnFinishOneCommand());
            });
            return;
        }
        // This item is finished with no message when Action_Shenbao.CanUse refuses it, so the act
        // is never broadcast.
        if (battleCommand.originType == BattleCommanType.HumanItem && battleCommand.itemInstance != null && battleCommand.itemInstance.id == "shenbao" && !Action_Shenbao.CanUse(battleCommand))
        {
            StartCoroutine(OnFinishOneCommand());
            return;
        }

        if (battleCommand != null)
        {
            var kind = battleCommand.originType.ToString();
            // Any range other than Self means the act needs targets. When no targets are known
            // yet, the broadcast is deferred instead of sent now.
            bool defer = battleCommand.originRange != AttackRange.Self;
            string acoName = "";
            // The item instance id takes priority over originId, so item-backed commands are
            // broadcast under the item's id.
            string actId = battleCommand.itemInstance != null ? battleCommand.itemInstance.id : battleCommand.originId;
            GameObject actGo = null;
            // The action object is looked up in item data first, then in the skill configs by the
            // skill instance id. If neither has it, acoName stays empty.
            if (!string.IsNullOrEmpty(actId) && DataUtil.itemDataDic.ContainsKey(actId)) actGo = DataUtil.itemDataDic[actId].gameObject;
            if (actGo == null && battleCommand.skillInstance != null && DataUtil.skillConfigDic.ContainsKey(battleCommand.skillInstance.id))
                actGo = DataUtil.skillConfigDic[battleCommand.skillInstance.id].gameObject;
            if (actGo != null)
            {
                I_Action ia = actGo.GetComponent<I_Action>();
                // The broadcast name is the class name of the I_Action component when one exists,
                // otherwise the GameObject's name.
                acoName = ia != null ? ia.GetType().Name : actGo.name;
                if (string.IsNullOrEmpty(acoName))
                    Debug.LogWarning("[TeamBattle] 主机广播 act：类名与对象名都取不到（actId=" + actId + " go=" + actGo.name + "）→ 参战端只能按 id 解析特效");
            }
            // Runs before originTimes is read, so the broadcast count already reflects the ammo
            // adjustment.
            ActionUtil.FixOriginTimesByAmmoNum(battleCommand);
            Debug.Log("[TeamBattle] 主机广播 act 动作对象 id=" + actId + " obj=" + acoName + " kind=" + battleCommand.originType.ToString() + " 目标数=" + (battleCommand.targets != null ? battleCommand.targets.Count : 0));
            // There are three broadcast paths. If targets are known, the act is sent now. If
            // targets are missing and the range is not Self, BeginDeferredPlayerAct receives the
            // command itself. If the range is Self, the act is sent at once with null targets.
            if (battleCommand.targets != null && battleCommand.targets.Count > 0)
                TeamBattleClient.BroadcastAct(battleCommand.user, kind, actId ?? "", battleCommand.targets, battleCommand.originTimes, battleCommand.holeIndex, acoName);
            else if (defer)
                TeamBattleClient.BeginDeferredPlayerAct(battleCommand.user, kind, actId ?? "", battleCommand.originTimes, battleCommand.holeIndex, acoName, battleCommand);
            else
            {
                Debug.Log("[TeamBattle] act 直接广播（**天生无目标**，不进延后队列）：who=" + TeamBattleClient.WhoOf(battleCommand.user) +
                    " kind=" + kind + " originRange=" + battleCommand.originRange.ToString() + "（2026-10-05 修：防御这类原来每次白等 1.5 秒才补发）");
                TeamBattleClient.BroadcastAct(battleCommand.user, kind, actId ?? "", null, battleCommand.originTimes, battleCommand.holeIndex, acoName);  // 防御/掩护(Self): 客户端不管目标直接播
            }
        }
        // The use count is consumed here, before the type branches, for any command that carries
        // originSkillForUseTime. The new remaining count is then broadcast so clients show the
        // same number.
        if (battleCommand.originSkillForUseTime != null)
        {
            battleCommand.originSkillForUseTime.useTimesLeft--;
            TeamBattleClient.BroadcastCost(battleCommand.user, "Skill", battleCommand.originSkillForUseTime.id, battleCommand.originSkillForUseTime.useTimesLeft, 0);
        }
        // Called for every command that gets past the guards, whatever its type.
        BuffUtil.affix_xietong(battleCommand);

        // Human weapon: item-instance and weapon affixes are added as buffs only for this action,
        // and the finish callback removes them.
        if (battleCommand.originType == BattleCommanType.HumanWeapon)
        {
            ItemData item;
            DataUtil.TryGetItemData(battleCommand.originId, out item);
            // Without item data, the empty-hand action object is run instead. If that is also
            // null, ExecActionOrFinish receives null together with the plain finish callback.
            if (item == null)
            {
                var skipEmpty = new UnityAction(() =>
                {
                    StartCoroutine(OnFinishOneCommand());
                });
                // 空手（playerEmptyAction）播放与物品攻击相同的流程
                ExecActionOrFinish(playerEmptyAction != null ? playerEmptyAction.gameObject : null,
                    battleCommand, skipEmpty, "空手/缺配置 originId=" + battleCommand.originId);
                return;
            }
            // The instance affix uses the item's affixStar as its intensity. The weapon affix from
            // item data below always uses intensity 1.
            var affixId = battleCommand.itemInstance.affixId;
            if (!string.IsNullOrEmpty(affixId))
            {
                battleCommand.user.AddBuffWithIntensity(affixId, 1, battleCommand.itemInstance.affixStar);
            }
            string weaponAffix = item.weaponAffixId;
            if (!string.IsNullOrEmpty(weaponAffix))
            {
                battleCommand.user.AddBuffWithIntensity(weaponAffix, 1, 1);
            }
            // The buffs are removed before OnFinishOneCommand starts, so they do not carry over
            // into the next command.
            var finishItem = new UnityAction(() =>
            {
                if (!string.IsNullOrEmpty(affixId)) battleCommand.user.RemoveBuff(affixId);
                if (!string.IsNullOrEmpty(weaponAffix)) battleCommand.user.RemoveBuff(weaponAffix);
                StartCoroutine(OnFinishOneCommand());
            });
            ExecActionOrFinish(item.gameObject, battleCommand, finishItem, "人类武器");
        }
        else if (battleCommand.originType == BattleCommanType.TankWeapon)
        {
            // A tank weapon command from a battler without tank stats is finished with no message.
            if (battleCommand.user.tankStat != null)
            {
                if (battleCommand.itemInstance.tankSituation == TankEquipSituation.Broken)
                {
                    BattleMsgPanel.GetInstance().Open(
                            string.Format("{0}被破坏，无法使用！",
                            StringUtil.GetNameById(battleCommand.itemInstance.id))
                            , true, () =>
                            {
                                StartCoroutine(OnFinishOneCommand());
                            });
                    return;
                }
                // Only a count of exactly zero is rejected here.
                if (battleCommand.itemInstance.ammoNum == 0)
                {
                    BattleMsgPanel.GetInstance().Open(
                        string.Format("{0}没有弹药，无法使用！",
                        StringUtil.GetNameById(battleCommand.itemInstance.id))
                        , true, () =>
                        {
                            StartCoroutine(OnFinishOneCommand());
                        });
                    return;
                }
                // The affix is added before the item lookup, so the missing-config callback below
                // must also remove it.
                var affixId = battleCommand.itemInstance.affixId;
                if (!string.IsNullOrEmpty(affixId))
                {
                    battleCommand.user.AddBuffWithIntensity(affixId, 1, battleCommand.itemInstance.affixStar);
                }
                ItemData item;
                if (!DataUtil.TryGetItemData(battleCommand.originId, out item))
                {
                    ExecActionOrFinish(null, battleCommand, () =>
                    {
                        if (!string.IsNullOrEmpty(affixId)) battleCommand.user.RemoveBuff(affixId);
                        StartCoroutine(OnFinishOneCommand());
                    }, "战车武器(缺配置 originId=" + battleCommand.originId + ")");
                    return;
                }
                // The use count was checked above zero by the earlier guard. The hunter_0002
                // handler runs before the decrement, and the new count is broadcast after it.
                if (battleCommand.skillInstance != null)
                {
                    BuffUtil.hunter_0002(battleCommand);
                    battleCommand.skillInstance.useTimesLeft--;
                    TeamBattleClient.BroadcastCost(battleCommand.user, "Skill", battleCommand.skillInstance.id, battleCommand.skillInstance.useTimesLeft, 0);
                }
                string weaponAffix = item.weaponAffixId;
                if (!string.IsNullOrEmpty(weaponAffix))
                {
                    battleCommand.user.AddBuffWithIntensity(weaponAffix, 1, 1);
                }
                var finishTankWeapon = new UnityAction(() =>
                {
                    if (!string.IsNullOrEmpty(affixId)) battleCommand.user.RemoveBuff(affixId);
                    if (!string.IsNullOrEmpty(weaponAffix)) battleCommand.user.RemoveBuff(weaponAffix);
                    StartCoroutine(OnFinishOneCommand());
                });
                ExecActionOrFinish(item.gameObject, battleCommand, finishTankWeapon, "战车武器");
            }
            else
            {
                StartCoroutine(OnFinishOneCommand());
            }
        }
        else if (battleCommand.originType == BattleCommanType.TankAmmo)//弹药攻击
        {
            if (battleCommand.user.tankStat != null)
            {
                // The main gun is hole 0. A null or empty holes array gives null, which is
                // rejected the same way as a broken gun.
                var mainGun = battleCommand.user.tankStat.holes != null && battleCommand.user.tankStat.holes.Length > 0 ? battleCommand.user.tankStat.holes[0] : null;
                if (mainGun == null || mainGun.tankSituation == TankEquipSituation.Broken)
                {
                    BattleMsgPanel.GetInstance().Open("主炮破坏，不能使用炮弹！", true, () =>
                    {
                        StartCoroutine(OnFinishOneCommand());
                    });
                    return;
                }
                else
                {
                    // Poying ammo gets a world-boss scope bound to this command and the main gun.
                    // The main gun's affix buff is not applied for it, because affixId is forced
                    // to null.
                    bool poying = BattleTuning.IsPoyingAmmoId(battleCommand.originId);
                    if (poying)
                    {
                        battleCommand.wbPoyingScope = new WorldBossPoyingScope(battleCommand, mainGun);
                    }
                    var affixId = poying ? null : mainGun.affixId;
                    if (!string.IsNullOrEmpty(affixId))
                    {
                        battleCommand.user.AddBuffWithIntensity(affixId, 1, mainGun.affixStar);
                    }
                    ItemData item;
                    if (!DataUtil.TryGetItemData(battleCommand.originId, out item))
                    {
                        ExecActionOrFinish(null, battleCommand, () =>
                        {
                            if (!string.IsNullOrEmpty(affixId)) battleCommand.user.RemoveBuff(affixId);
                            StartCoroutine(OnFinishOneCommand());
                        }, "战车弹药(缺配置 originId=" + battleCommand.originId + ")");
                        return;
                    }
                    string weaponAffix = item.weaponAffixId;
                    if (!string.IsNullOrEmpty(weaponAffix))
                    {
                        battleCommand.user.AddBuffWithIntensity(weaponAffix, 1, 1);
                    }
                    var finishAmmo = new UnityAction(() =>
                    {
                        if (!string.IsNullOrEmpty(affixId)) battleCommand.user.RemoveBuff(affixId);
                        if (!string.IsNullOrEmpty(weaponAffix)) battleCommand.user.RemoveBuff(weaponAffix);
                        StartCoroutine(OnFinishOneCommand());
                    });
                    ExecActionOrFinish(item.gameObject, battleCommand, finishAmmo, "战车弹药");
                }
            }
            else
            {
                StartCoroutine(OnFinishOneCommand());
            }
        }
        else if (battleCommand.originType == BattleCommanType.HumanSkill)
        {
            // A missing skill config is passed as null, and ExecActionOrFinish decides how to
            // finish.
            SkillConfig skillConfig;
            DataUtil.TryGetSkillConfig(battleCommand.originId, out skillConfig);
            ExecActionOrFinish(skillConfig != null ? skillConfig.gameObject : null, battleCommand,
                () => StartCoroutine(OnFinishOneCommand()), "人类技能 originId=" + battleCommand.originId);
        }
        else if (battleCommand.originType == BattleCommanType.Fangyu)
        {
            // Defend and cover only show a message. The act for them was already broadcast
            // directly, since their range is Self.
            string text = string.Format("{0}在防御", battleCommand.user.battlerName);
            BattleMsgPanel.GetInstance().Open(text, true, () =>
            {
                StartCoroutine(OnFinishOneCommand());
            });
        }
        else if (battleCommand.originType == BattleCommanType.Yanhu)
        {
            string text = string.Format("{0}在掩护", battleCommand.user.battlerName);
            BattleMsgPanel.GetInstance().Open(text, true, () =>
            {
                StartCoroutine(OnFinishOneCommand());
            });
        }
        else if (battleCommand.originType == BattleCommanType.HumanItem)
        {
            ItemData item;
            DataUtil.TryGetItemData(battleCommand.originId, out item);
            ExecActionOrFinish(item != null ? item.gameObject : null, battleCommand,
                () => StartCoroutine(OnFinishOneCommand()), "人类道具 originId=" + battleCommand.originId);
        }
        else if (battleCommand.originType == BattleCommanType.Idel)
        {
            // The message is the battler name followed by the command's own bcText.
            string text = string.Format("{0} {1}", battleCommand.user.battlerName, battleCommand.bcText);
            BattleMsgPanel.GetInstance().Open(text, true, () =>
            {
                StartCoroutine(OnFinishOneCommand());
            });
        }
        else if (battleCommand.originType == BattleCommanType.Escape)
        {
            // The roll happens only after the message closes. Escape succeeds when it is not
            // banned and a uniform roll in 0 to 1 is below GetRunawayRate. On success the battle
            // ends after 0.1 seconds without finishing the command. On failure EscapeFail is
            // broadcast and the command finishes after a second message.
            string text = string.Format("{0}逃跑了...", battleCommand.user.battlerName);
            AudioSEManager.GetInstance().OnEscape();
            BattleMsgPanel.GetInstance().Open(text, true, () =>
            {
                float runawayRate = GetRunawayRate();
                if (!BattleParam.banEscape && UnityEngine.Random.Range(0f, 1f) < runawayRate)
                {
                    WaitCommon(0.1f, () =>
                    {
                        OnBattleEnd(true, false);
                    });
                }
                else
                {
                    TeamBattleClient.BroadcastAct(battleCommand.user, "EscapeFail", "", null, 1, 0, null);
                    BattleMsgPanel.GetInstance().Open(string.Format("但{0}被怪物包围了！", battleCommand.user.battlerName), false, () =>
                {
                    StartCoroutine(OnFinishOneCommand());
                }
            );
                }
            });
        }
        else
        {
            // 收尾是唯一合法路径，无论指令走到哪个分支都必须走完。
            Debug.LogWarning("[Battle] 没有对应执行分支的指令类型 originType=" + battleCommand.originType.ToString() + " id=" + battleCommand.originId + " user=" + battleCommand.user.battlerName + " → 跳过演出直接收尾（否则整回合永不结算）");
            // Any unhandled type still finishes here, so the round can settle.
            StartCoroutine(OnFinishOneCommand());
        }
    }
    /// <summary>
    /// Starts at 1.0 and subtracts 0.1 for each enemy entry still in commandingBattlers whose
    /// beituxi buff lookup returns null. For example, three such enemies give 0.7. With ten or more
    /// the rate reaches zero or below, and every escape roll fails.
    /// </summary>
    private float GetRunawayRate()
    {
        var baseRate = 1.0f;
        foreach (var entry in commandingBattlers)
        {
            if (entry.Item1.battlerTeam == BattlerTeam.Enemy && entry.Item1.GetBuffNum(BuffID.beituxi) == null)
            {
                baseRate -= 0.1f;
            }
        }
        return baseRate;
    }
    /// <summary>
    /// Once settlement has started, leftover commands are dropped and nothing is dispatched. A
    /// world boss extra action takes precedence over the queue. An empty queue starts the round
    /// tail; otherwise the next command runs in a coroutine.
    /// </summary>
    void HandleBattlerCommand()
    {
        if (_settleStarted)
        {
            if (commandingBattlers.Count > 0)
            {
                Debug.Log("[Battle] 本场已在结算 → 丢掉本回合剩余 " + commandingBattlers.Count + " 条指令（不再派发、也不开新的出招窗）");
                commandingBattlers.Clear();
            }
            return;
        }

        if (WbAdvanceExtraAction())
        {
            return;
        }

        if (commandingBattlers.Count == 0)
        {
            BeginRoundTail();
        }
        else
        {
            StartCoroutine(HandleBattlerCommandCoroutine());
        }
    }
    /// <summary>
    /// Read-and-reset: returns true once after the round tail sets the flag, then false until the
    /// flag is set again.
    /// </summary>
    internal static bool GetClearFlag()
    {
        bool flag = BigTurnEndClearFlag;
        BigTurnEndClearFlag = false;
        return flag;
    }

    /// <summary>
    /// _roundTailPending stays true until OpenRoundCommandWindow clears it, so repeat calls during
    /// one tail are ignored. Mate playback or settlement also blocks the tail.
    /// </summary>
    void BeginRoundTail()
    {
        if (_roundTailPending || _matePlaybackWaiting || _settleStarted)
            return;
        _roundTailPending = true;
        StartCoroutine(HandleBattlerCommandLastCoroutine());
    }
    /// <summary>
    /// The tail chain runs in a fixed order: buff checks for each battler, CheckDeath, legend
    /// mutation, onBigTurnEnd, and finally the next command window, with world boss handling when
    /// active.
    /// </summary>
    IEnumerator HandleBattlerCommandLastCoroutine()
    {
        // 本轮尾阶段只能由第一次确认执行，不能把 Buff/承载/战斗结束尾段再次排队。
        int endingRound = turnNum;
        // Guards against onBigTurnEnd calling back more than once: only the first call goes on to
        // open a window.
        bool completed = false;
        yield return new WaitForSeconds(0.2f);
        BigTurnEndClearFlag = true;
        List<Battler> battlers = new List<Battler>();
        // A copy is passed because HandleCheckBuff consumes its list by removing entries.
        battlers.AddRange(this.battlers);
        HandleCheckBuff(battlers, () =>
        {
            GetInstance().CheckDeath(() =>
            {
                CheckLegendLevelUp(() =>
                {
                    onBigTurnEnd(endingRound, () =>
                    {
                        // 同一轮只释放一次新出招窗。
                        if (completed || _settleStarted || turnNum != endingRound)
                            return;
                        completed = true;
                        // The turn and settlement are checked again here, because the world boss
                        // round end may call this callback later, after either has changed.
                        UnityAction nextCommandWindow = () =>
                        {
                            if (!_settleStarted && turnNum == endingRound)
                                OnBattleStartPlayerOperation();
                        };
                        if (WorldBossBattle.Active)
                        {
                            WorldBossBattle.RoundEnd(this, endingRound, nextCommandWindow);
                        }
                        else
                        {
                            nextCommandWindow();
                        }
                    });
                });
            });
        });
    }
    /// <summary>
    /// Restores a pending snapshot only outside world boss battles. PendingTurn is read before the
    /// apply call, and turnNum is set only when it is positive. For example, a pending turn of 3
    /// makes turnNum 3, and the increment in OnBattleStartPlayerOperation then makes it 4.
    /// </summary>
    void ApplyRestoreAtBattleStart()
    {
        if (WorldBossBattle.Active)
            return;
        if (!BattleSnapshotFeature.HasPending)
            return;
        int pendingTurn = BattleSnapshotFeature.PendingTurn;
        if (BattleSnapshotFeature.TryApplyPending(this))
        {
            if (pendingTurn > 0)
                turnNum = pendingTurn;
            BattleMsgPanel.GetInstance().Open("战斗继续！", true, delegate () { });
            Debug.Log("[战斗快照] 续战：现场已在第一回合出招前贴回（回合=" + pendingTurn + "）");
        }
    }

    void RecordSnapshotAtBattleStart()
    {
        BattleSnapshotFeature.NoteTurnStart(this);
    }

    /// <summary>
    /// Opens the next big turn. While mate playback runs, nothing advances. After the first turn, a
    /// side count with no players left may settle the battle instead.
    /// </summary>
    void OnBattleStartPlayerOperation()
    {
        // 队友行动表演期间不得推进新回合。
        if (_matePlaybackWaiting)
            return;
        ApplyRestoreAtBattleStart();
        if (turnNum > 0 && !_settleStarted)
        {
            CountBattleSides(out var playerCount, out var enemyCount);
            if (playerCount <= 0 && TrySettleBattle(playerCount, enemyCount))
                return;
        }
        // The turn counter advances even in viewer mode, before that mode returns, so the local
        // turn number stays current.
        turnNum++;
        if (ViewerMode)
        {
            Debug.Log("[Battle] 观众模式：本机不走大回合出招流程（点名/开窗/读秒都归服务端）turn=" + turnNum);
            return;
        }
        if (WaitMatePlaybackBeforeNextRound())
            return;
        OpenRoundCommandWindow();
    }

    /// <summary>
    /// Clearing _roundTailPending here is what lets the next round tail start. The turn start is
    /// broadcast before any menu opens.
    /// </summary>
    void OpenRoundCommandWindow()
    {
        _roundTailPending = false;
        TeamBattleClient.BroadcastTurnStart(turnNum);
        BeginCommandPhase();

        if (BattleRules.LocalArena)
        {
            OpenArenaCommandWindow();
            return;
        }

        // The arena path returned earlier, so only non-arena turns record a snapshot here.
        BattleSnapshotFeature.NoteTurnStart(this);
        if (TeamBattleClient.ConsumeAbortAtTurn())
            return;
        Battler battler = NextCommandBattler();
        if (battler == null)
            return;
        // For a battler controlled by a mate, the order is: an offline mate gets auto-confirmed, a
        // timed-out phase gets auto-confirmed, and otherwise the mate is told it is their turn
        // unless the lockstep window is shared.
        if (TeamBattleClient.IsRemoteControlled(battler))
        {
            // 队友已掉线 ⇒ 大回合入口直接托管
            if (TeamBattleClient.IsMateOffline(TeamBattleClient.OwnerOf(battler)))
            {
                Debug.Log("[TeamBattle] 队友已确认掉线 → 大回合入口直接托管" + TeamBattleClient.WhoOf(battler));
                AutoConfirm(battler);
                return;
            }
            // 队友已超时 ⇒ 替队友自动出招
            if (AutoRestRemotePhase)
            {
                Debug.Log("[TeamBattle] 队友已超时 → 替队友自动出招（整队）" + TeamBattleClient.WhoOf(battler));
                AutoConfirm(battler);
                return;
            }
            if (!LockstepWindow)
                TeamBattleClient.BroadcastAct(battler, "yourTurn", "", null, 1, 0);
            // 锁步共享窗：这一趟轮到队友单位时，本机若还有待指挥单位，继续给本机开出招菜单。
            if (LockstepWindow)
            {
                // In the shared lockstep window, the local player gets a menu for their own
                // pending, active battler while the mate chooses. Only when there is none does the
                // timer run on the mate's battler.
                var mine = GetPlayerBattlerThatNoCommand();
                if (mine != null && mine.gameObject != null && mine.gameObject.activeInHierarchy)
                {
                    Debug.Log("[TeamBattle] ★锁步共享窗：这一趟轮到的是**队友单位** " + TeamBattleClient.WhoOf(battler) +
                        " ⇒ 不就此收手，继续给**本机**开出招菜单：下一位=" + TeamBattleClient.WhoOf(mine) +
                        "（2026-10-05 修：原来在这里直接 return ⇒ 主机菜单永远不开、只能等倒计时）");
                    BattleMsgPanel.GetInstance().Close();
                    BattleMenuPanel.GetInstance().Active(mine);
                    StartIdleTimer(mine);
                    return;
                }
                Debug.Log("[TeamBattle] ★锁步共享窗：这一趟轮到队友单位 " + TeamBattleClient.WhoOf(battler) +
                    "，而**本机已没有待指挥单位**（都交完/都阵亡）⇒ 保留读秒，等队友出招");
            }
            StartIdleTimer(battler);
            return;
        }
        // Battlers under AI takeover get their command confirmed automatically, with no menu
        // shown.
        if (IsAiTakeover(battler))
        {
            BattleMsgPanel.GetInstance().Close();
            AutoConfirm(battler);
            return;
        }
        BattleMenuPanel.GetInstance().Active(battler);
        BattleMsgPanel.GetInstance().Close();
        StartIdleTimer(battler);
    }
    /// <summary>
    /// For each battler whose chassis id is tank_ltcj, the TankInstance child's x is set to -0.28
    /// for enemies and 0.28 otherwise, keeping y and z. It is then kept in frame when it has a
    /// ThunderBattleFrame component.
    /// </summary>
    internal void AlignArenaThunderTanks()
    {
        foreach (Battler b in battlers)
        {
            if (b.tankStat?.dipanId != "tank_ltcj") continue;
            var inst = b.transform.Find("TankInstance");
            if (inst == null) continue;
            Vector3 intoView = inst.localPosition; intoView.x = b.battlerTeam == BattlerTeam.Enemy ? -0.28f : 0.28f;
            inst.localPosition = intoView;
            inst.GetComponent<ThunderBattleFrame>()?.KeepInFrame(battleCamera, 0.005f);
        }
    }

    /// <summary>
    /// Ends the arena preview with zeros if the opponent is not ready. It can settle the battle, or
    /// hand control to the engine probe, the online match or the automated check, before opening a
    /// local menu.
    /// </summary>
    void OpenArenaCommandWindow()
    {
        if (!BattleRules.PvpOppReady)
        {
            HunterArenaPreview.End(this, 0, 0);
            return;
        }
        CountBattleSides(out var playerCount, out var enemyCount);
        if (TrySettleBattle(playerCount, enemyCount))
            return;
        if (HunterArenaPreview.UsesEngineProbe)
            return;
        if (HunterArenaPreview.InOnlineMatch)
        {
            HunterArenaPreview.OpenOnlineFirstRound(this);
            return;
        }
        if (HunterArenaPreview.AutomateCommandsForCheck)
        {
            OnPlayerOkAllCommand();
            return;
        }
        BattleMsgPanel.GetInstance().Close();
        BattleMenuPanel.GetInstance().Active(NextCommandBattler());
    }

    /// <summary>
    /// Clears the queue before starting the command phase, so earlier choices are not kept. The
    /// menu opens only if a battler still needs a command.
    /// </summary>
    internal void OpenOnlineCommandMenu()
    {
        commandingBattlers.Clear();
        BeginCommandPhase();
        BattleMsgPanel.GetInstance().Close();
        Battler battler = NextCommandBattler();
        if (battler != null)
            BattleMenuPanel.GetInstance().Active(battler);
    }

    /// <summary>
    /// Sums the requested counts of player commands that hold this same item instance, by
    /// reference, and subtracts that from item.num, with a floor of zero. For example, with num 3
    /// and requests of 1 and 2 the result is 0, and with requests totalling 4 it is still 0.
    /// </summary>
    internal int AvailableArenaItemCount(ItemInstance item)
    {
        int selected = commandingBattlers
            .Where(entry => entry.Item1.battlerTeam == BattlerTeam.Player)
            .SelectMany(entry => entry.Item2)
            .Where(command => command?.itemInstance == item)
            .Sum(HunterArenaControls.RequestedItemCount);
        return Mathf.Max(0, item.num - selected);
    }

    /// <summary>
    /// True only in replay-only mode, and only for the command currently being executed.
    /// EndArenaReplayAction clears both.
    /// </summary>
    internal bool IsCurrentArenaReplay(BattleCommand command)
    {
        return _replayOnly && _executingCommand == command;
    }

    internal void EndArenaReplayAction()
    {
        _replayOnly = false;
        _executingCommand = null;
    }

    /// <summary>
    /// Queues a command for each living actor-rule battler: enemies only, or every team during the
    /// automated check. Each takes the first usable command from attack page 0, or defends when
    /// none is usable. The target callback may run at once, so the wait happens only if it has not.
    /// Once all are queued, they are executed.
    /// </summary>
    IEnumerator QueueArenaCommands()
    {
        bool autoCheck = HunterArenaPreview.AutomateCommandsForCheck;
        foreach (Battler actor in battlers.Where(battler =>
            battler != null && battler.UsesActorBattleRules && battler.GetHp() > 0 &&
            (autoCheck || battler.battlerTeam == BattlerTeam.Enemy)))
        {
            BattleCommand command = BattleCommand.PickFirstUsableCommand(
                actor.GetBattleCommandPageAtk(0, 99).Item1);
            if (command == null)
                OnNewBattleCommand(actor, BattleCommand.NewForFangyu(actor));
            else
            {
                bool ready = false;
                HunterArenaPreview.ResolveTargets(
                    this, command, targets => { command.targets = targets; ready = true; }, null);
                if (!ready)
                    yield return new WaitUntil(() => ready);
                OnNewBattleCommand(actor, command);
            }
        }
        ExecuteQueuedCommands();
    }
    /// <summary>
    /// Mutates a legend enemy whose HP rate is below the threshold. When battle mutation is turned
    /// off it returns false, logging only if the threshold would have triggered.
    /// </summary>
    private bool HandleLegendLevelUp(Battler legendOne)
    {
        if (!BattleTuning.EnemyBattleMutate)
        {
            if (legendOne != null && legendOne.GetHpRate() < BattleTuning.MutateHpThresholdRatio)
                Debug.Log("[突变] 战斗中突变已关闭（BattleTuning.EnemyBattleMutate=false）→ 跳过本次突变：" + legendOne.battlerName);
            return false;
        }
        if (legendOne.GetHpRate() < BattleTuning.MutateHpThresholdRatio)
        {
            legendOne.isLegendLevelUp = true;
            // Roll bands: below MutateDoubleChance adds 2, below the sum of both chances adds 1,
            // and otherwise adds 0. Even with 0, the enemy is marked mutated and its affix is
            // rerolled. For example, with chances 0.1 and 0.3, a roll of 0.25 adds 1.
            int v = 0;
            var vv = UnityEngine.Random.Range(0f, 1f);
            if (vv < BattleTuning.MutateDoubleChance)
            {
                v = 2;
            }
            else if (vv < BattleTuning.MutateDoubleChance + BattleTuning.MutateSingleChance)
            {
                v = 1;
            }
            legendOne.legendLevel += v;
            if (legendOne.legendLevel > StarConfig.LegendMaxLevel)
                legendOne.legendLevel = StarConfig.LegendMaxLevel;
            // A positive GameSetting.LEGEND_LEVEL overrides the rolled and clamped level.
            if (GameSetting.LEGEND_LEVEL > 0)
                legendOne.legendLevel = GameSetting.LEGEND_LEVEL;
            if (!string.IsNullOrEmpty(legendOne.legendAffixId))
            {
                legendOne.RemoveBuff(legendOne.legendAffixId);
            }
            legendOne.legendAffixId = DataUtil.GetRandomLegendAffixId();
            legendOne.AddBuffWithIntensity(legendOne.legendAffixId, 1, 1);
            // The bumie affix leaves the enemy unmarked, so it stays eligible to mutate again in a
            // later round tail.
            if (BuffID.legend_bumie.Equals(legendOne.legendAffixId))
            {
                legendOne.isLegendLevelUp = false;
            }
            // HP is refilled to the max computed after the level change.
            legendOne.enemyHp = legendOne.GetEnemyHpMax();
            return true;
        }
        return false;
    }
    void CheckLegendLevelUp(UnityAction onfinish)
    {
        // Skipped for world boss and Solu encounters. Only enemies with a legend level that have
        // not mutated yet are considered.
        if (WorldBossBattle.Active || SoluChapterContent.IsSoluEncounter(BattleParam.locId, BattleParam.enemyGroupPrefab?.name))
        {
            onfinish();
            return;
        }
        bool haveMutate = false;
        List<Battler> mutated = null;
        foreach (var battler in this.battlers)
        {
            if (battler.battlerTeam == BattlerTeam.Enemy && battler.legendLevel > 0 && !battler.isLegendLevelUp)
            {
                if (HandleLegendLevelUp(battler))
                {
                    haveMutate = true;
                    (mutated ??= new List<Battler>()).Add(battler);
                }
            }
        }
        if (haveMutate)
        {
            // Each mutated enemy is broadcast as level@hpMax@affixId, so clients apply the same
            // result. The chain continues 0.5 seconds after the message closes.
            if (mutated != null)
                foreach (var battler in mutated)
                    TeamBattleClient.BroadcastAct(battler, "legend", battler.legendLevel + "@" + battler.enemyHpMax + "@" + battler.legendAffixId, null, 1, 0, null);
            BattleMsgPanel.GetInstance().Open("传说级敌人变异了", true, () =>
            {
                WaitCommon(0.5f, () =>
                {
                    onfinish();
                });
            });
        }
        else
        {
            onfinish();
        }
    }
    /// <summary>
    /// Handles the front battler and then recurses from the zhongsuan callback. Battlers are
    /// processed one after another, in list order, and onfinish runs once the list is empty,
    /// including at once for an empty list.
    /// </summary>
    void HandleCheckBuff(List<Battler> checkBuffList, UnityAction onfinish)
    {
        if (checkBuffList.Count > 0)
        {
            var checkone = checkBuffList[0];
            checkBuffList.RemoveAt(0);
            CheckBuffRemove(BuffRemoveType.BigTurnEnd, checkone);
            BuffUtil.zhongsuan(checkone, () =>
            {
                HandleCheckBuff(checkBuffList, onfinish);
            });
        }
        else
        {
            onfinish();
        }
    }
}
