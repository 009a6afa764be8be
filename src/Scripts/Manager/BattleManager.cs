/*
 * This part of the battle manager runs the turn's command queue. commandingBattlers is a list of
 * (battler, command list) pairs that HandleBattlerCommandCoroutine consumes from the front. It
 * skips frozen, paralyzed, sleeping and dead actors, expands enemy extra actions into new front
 * entries, and dispatches one command at a time. Each dispatch raises _flowCmdSeq, and
 * OnFinishOneCommand copies it into _flowCmdClosedSeq and continues through CheckDeath, so a
 * command is closed only once; on the host, TickTokenGuard forces that close when it stalls. The
 * other members enqueue or clear commands, summon enemies, bring in a player unit, apply server HP
 * events and resolve network commands by kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;



public partial class BattleManager : MonoBehaviour
{
    // 回合结束时按移除类型递减 Buff 剩余回合，到 0 的移除
    private void CheckBuffRemove(BuffRemoveType buffRemoveType, Battler batter)
    {
        // Keys are collected first and removed in a second loop, so battleBuffDic is not changed
        // while the foreach is enumerating it.
        var removeKeys = new List<string>();
        foreach (var kv in batter.battleBuffDic)
        {
            if (buffRemoveType == kv.Value.buffRemoveType)
            {
                // Only buffs whose remove type matches count down. For example, turnLeft 1 drops
                // to 0 and is removed, while turnLeft 3 drops to 2 and stays.
                kv.Value.turnLeft--;
                if (kv.Value.turnLeft <= 0)
                {
                    removeKeys.Add(kv.Key);
                }
            }
        }
        foreach (var key in removeKeys)
        {
            batter.RemoveBuff(key);
        }
    }

    /// <summary>
    /// Loads the fallback enemy action prefab once into the static cache. A failed load leaves an
    /// empty cached list, which is not null, so later calls do not try again and keep returning
    /// null.
    /// </summary>
    private static List<GameObject> DefaultEnemyActions()
    {
        if (_defaultEnemyActions == null)
        {
            _defaultEnemyActions = new List<GameObject>();
            try
            {
                var prefab = HotRes.LoadPrefab("Prefab/Action", "Action_EnemyNormalAtk", true);
                if (prefab != null)
                {
                    _defaultEnemyActions.Add(prefab);
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[Battle] 兜底敌方动作加载失败：" + ex.Message);
            }
        }
        // Returns null instead of an empty list, so callers can treat "no fallback" with the same
        // null-or-empty test they use for config lists.
        return _defaultEnemyActions.Count > 0 ? _defaultEnemyActions : null;
    }
    // 战斗指令分配轮循
    private IEnumerator HandleBattlerCommandCoroutine()
    {
        // 指令表为空时立刻收尾回合
        if (commandingBattlers == null || commandingBattlers.Count == 0)
        {
            Debug.LogWarning("[Battle] 派发协程启动时指令表已空（上一帧被清 / 被看门狗重入）→ 直接走回合结束，不再索引 [0]");
            BeginRoundTail();
            yield break;
        }
        // 如果下一个人已经死亡，那么可以直接跳过
        var battler = commandingBattlers[0].Item1;
        // 被冻结的 Battler ⇒ 吃掉这条指令
        if (WorldBossBattle.IsActorFrozen(battler))
        {
            // The whole front entry is dropped, with every command it holds. HandleBattlerCommand
            // is the message's close callback, so the flow only resumes after the message is
            // dismissed.
            WorldBossBreakBenefits.NoteFrozenSkip(battler, commandingBattlers[0].Item2);
            commandingBattlers.RemoveAt(0);
            BattleMsgPanel.GetInstance().Open(battler.GetBattlerName() + "被冻结，无法行动。", false, HandleBattlerCommand, false);
            yield break;
        }
        // 麻痹：当回合不能行动
        if (battler.actorStat != null && battler.actorStat.paralyzed && battler.GetHp() > 0)
        {
            // Paralysis only skips living actors. A dead paralyzed actor falls through to the dead
            // branch at the end, which drops the entry without a message.
            commandingBattlers.RemoveAt(0);
            BattleMsgPanel.GetInstance().Open(battler.actorStat.GetActorName() + "麻痹了，无法行动。", false, HandleBattlerCommand, false);
            yield break;
        }
        if (battler.GetHp() > 0)
        {
            // Only locally driven enemies take this branch. Remotely controlled enemies go to the
            // player branch and run the commands uploaded for them.
            if (battler.battlerTeam == BattlerTeam.Enemy && !TeamBattleClient.IsRemoteControlled(battler))
            {
                var buffNumIE    = battler.GetBuffNum(BuffID.beituxi);
                var buffNumSleep = battler.GetBuffNum(BuffID.sleep);
                // A non-null count means the buff is present. Either buff drops the entry and
                // advances at once, with no message.
                if (buffNumIE != null || buffNumSleep != null)
                {
                    commandingBattlers.RemoveAt(0);
                    HandleBattlerCommand();
                    yield break;
                }
                yield return new WaitForFixedUpdate();
                // 出手时再追加若干次行动
                if (battler.actionTimersLeft > 0)
                {
                    // The current entry is replaced by one single-command entry per extra action.
                    // actionTimersLeft is zeroed before the loop, so the re-entry through
                    // HandleBattlerCommand runs these commands instead of expanding again.
                    commandingBattlers.RemoveAt(0);
                    int timers = battler.actionTimersLeft;
                    battler.actionTimersLeft = 0;
                    for (int k = 0; k < timers; k++)
                    {
                        var objs = battler.enemyConfig != null ? battler.enemyConfig.enemyActionObj : null;
                        // Falls back to the shared default action when the enemy config has none.
                        // If that fails too, the iteration is skipped, so the entry still goes
                        // away and the turn continues.
                        if (objs == null || objs.Count == 0) objs = DefaultEnemyActions();
                        if (objs == null || objs.Count == 0)
                        {
                            Debug.LogWarning($"[Battle] 敌方 {battler.GetBattlerName()} 没有可用动作对象（敌群配置缺 enemyActionObj，连兜底招式都读不到）→ 这一发跳过，不让回合卡死");
                            continue;
                        }
                        GameObject obj;
                        if (WorldBossBattle.IsFixed(battler))
                        {
                            // A fixed world boss takes its k-th queued action instead of a random
                            // one.
                            obj = WorldBossBattle.QueuedAction(k);
                        }
                        else
                        {
                            // The integer Random.Range excludes its upper bound, so with 3 actions
                            // the index is 0, 1 or 2.
                            obj = objs[UnityEngine.Random.Range(0, objs.Count)];
                        }
                        var cmdDummy = BattleCommand.NewForEnmeyAction(battler, obj);
                        // Each call inserts at index 0, so the last inserted command ends up
                        // first. With timers = 2, the k = 1 command runs before the k = 0 command.
                        GetInstance().OnAddBattleCommandToFirst(battler, cmdDummy);
                    }
                    HandleBattlerCommand();
                    yield break;
                }
                // The list can be emptied during the fixed-update wait above, so it is checked
                // again before [0] is read.
                if (commandingBattlers.Count == 0)
                {
                    Debug.LogWarning("[Battle] 派发协程中指令表已空（敌方分支）→ 走回合结束，不再索引 [0]");
                    BeginRoundTail();
                    yield break;
                }
                var battleCommands = commandingBattlers[0].Item2;
                if (battleCommands.Count > 0)
                {
                    var battleCommand = battleCommands[0];
                    // battleCommand was captured before this wait, so the list is checked again
                    // afterward to see whether it was cleared meanwhile.
                    yield return new WaitForFixedUpdate();
                    // 等帧期间指令可能被清空 ⇒ 先查再读
                    if (battleCommand == null || battleCommands.Count == 0)
                    {
                        Debug.LogWarning("[Battle] 敌方指令在等帧期间被清空 → 跳过这条派发、继续流转（原行为=回合协程抛 ArgumentOutOfRange 停摆）");
                        if (commandingBattlers.Count > 0) commandingBattlers.RemoveAt(0);
                        HandleBattlerCommand();
                        yield break;
                    }
                    Debug.Log($"[TeamBattle] 主机广播 act 敌方动作对象 {(battleCommand.enemyActionObj != null ? battleCommand.enemyActionObj.name : "(空)")} who={battler.GetBattlerName()}");

                    // The name of the action component's class is used, or the prefab name when
                    // there is no I_Action. It is only passed to the broadcast calls.
                    string enemyAtkCls = null;
                    if (battleCommand.enemyActionObj != null)
                    {
                        var ia = battleCommand.enemyActionObj.GetComponent<I_Action>();
                        enemyAtkCls = ia != null ? ia.GetType().Name : battleCommand.enemyActionObj.name;
                    }
                    // Opens a new dispatch token. The dispatch counts as closed only when
                    // OnFinishOneCommand sets _flowCmdClosedSeq to this value.
                    _flowCmdSeq++;
                    bool closedByException = false;
                    try
                    {
                        // A fixed world boss broadcasts its action immediately. Other enemies go
                        // through the deferred enemy-act path, which gets the whole command.
                        if (WorldBossBattle.IsFixed(battler))
                            TeamBattleClient.BroadcastAct(battler, "worldBossAction", battleCommand.enemyActionObj.name, null, 1, 0, enemyAtkCls);
                        else
                        {
                            TeamBattleClient.BeginDeferredEnemyAct(battler, battleCommand,
                                battleCommand.enemyActionObj != null ? battleCommand.enemyActionObj.name : "",
                                enemyAtkCls);
                        }
                        // The completion callback is the normal way the token gets closed, because
                        // it starts OnFinishOneCommand.
                        ExecActionOrFinish(battleCommand.enemyActionObj, battleCommand, () =>
                        {
                            StartCoroutine(OnFinishOneCommand());
                        }, "敌方动作");
                    }
                    catch (Exception ex)
                    {
                        // 派发异常时摘掉这条、把收尾推进走，避免整场流转停摆
                        closedByException = true;
                        Debug.LogError($"[Battle] ★敌方指令派发抛异常 → 摘掉这条并继续流转（原行为=整场卡死） who={battler.GetBattlerName()} err={ex.Message}\n{ex.StackTrace}");
                    }
                    // Only the command is removed, not the entry. The next pass for the same
                    // battler sees its next command, or an empty list, which drops the entry.
                    if (battleCommands.Count > 0) battleCommands.RemoveAt(0);
                    // 派发途中抛异常 ⇒ 补一次收尾
                    if (closedByException && _flowCmdClosedSeq != _flowCmdSeq)
                    {
                        StartCoroutine(OnFinishOneCommand());
                    }
                }
                else
                {
                    commandingBattlers.RemoveAt(0);
                    HandleBattlerCommand();
                }
            }
            else
            {
                // Handles players and remotely controlled enemies. The same recheck before reading
                // [0] applies here.
                if (commandingBattlers.Count == 0)
                {
                    Debug.LogWarning("[Battle] 派发协程中指令表已空（玩家分支）→ 走回合结束，不再索引 [0]");
                    BeginRoundTail();
                    yield break;
                }
                var battleCommands = commandingBattlers[0].Item2;
                if (battleCommands.Count > 0)
                {
                    var battleCommand = battleCommands[0];
                    yield return new WaitForFixedUpdate();
                    // 等帧期间指令可能被清空 ⇒ 先查再读
                    if (battleCommand == null || battleCommands.Count == 0)
                    {
                        Debug.LogWarning("[Battle] 指令在等帧期间被清空 → 跳过这条派发、继续流转（原行为=回合协程抛 ArgumentOutOfRange 停摆）");
                        if (commandingBattlers.Count > 0) commandingBattlers.RemoveAt(0);
                        HandleBattlerCommand();
                        yield break;
                    }
                    _flowCmdSeq++;
                    bool closedByException = false;
                    try
                    {
                        // Player commands are handed to HandleActionPlayer, which is expected to
                        // close the token in the end through OnFinishOneCommand.
                        HandleActionPlayer(battleCommand);
                    }
                    catch (Exception ex)
                    {
                        closedByException = true;
                        Debug.LogError($"[Battle] ★玩家指令派发抛异常 → 摘掉这条并继续流转（原行为=整场卡死） user={(battleCommand != null && battleCommand.user != null ? battleCommand.user.battlerName : "?")} type={(battleCommand != null ? battleCommand.originType.ToString() : "?")} err={ex.Message}\n{ex.StackTrace}");
                    }
                    if (battleCommands.Count > 0) battleCommands.RemoveAt(0);
                    // 派发途中抛异常 ⇒ 补一次收尾
                    if (closedByException && _flowCmdClosedSeq != _flowCmdSeq)
                    {
                        StartCoroutine(OnFinishOneCommand());
                    }
                }
                else
                {
                    // 结束玩家指令，排序下一回合
                    // 清除回合末尾的Buff效果 比如自我增伤效果
                    BuffUtil.ClearOnBattlerTurnEnd();
                    // The entry is removed only once its command list is empty, after the turn-end
                    // buff clearing above.
                    commandingBattlers.RemoveAt(0);
                    HandleBattlerCommand();
                }
            }
        }
        else
        {
            // A battler with no HP loses its whole entry, with all its queued commands.
            commandingBattlers.RemoveAt(0);
            HandleBattlerCommand();
        }
    }

    private IEnumerator OnFinishOneCommand()
    {
        // The executing command is captured and cleared before the duplicate check, so a repeated
        // call also clears it. In that case it passes null to WorldBossPoyingScope.End.
        var closedCmd = _executingCommand; // 本条收尾的是哪一条指令
        WorldBossPoyingScope.End(closedCmd);
        _executingCommand = null;
        // Takes the current sequence, not the one saved at dispatch, so a late close marks the
        // newest dispatch as closed.
        var closedSeq = _flowCmdSeq;
        // 同一条指令只收尾一次
        if (_flowCmdClosedSeq == closedSeq)
        {
            Debug.LogWarning($"[Battle] 第 {closedSeq} 号指令被重复收尾 → 只推进一次流转");
            yield break;
        }
        // Setting the token before any yield makes a concurrent or forced second close exit at the
        // check above.
        _flowCmdClosedSeq = closedSeq;
        WorldBossBreakBenefits.AfterAction(this, closedCmd);
        NoteFlowBeat();
        // A 0.1 second pause comes before the death check. The token is already closed, so the
        // watchdog does not fire during the pause.
        yield return new WaitForSeconds(0.1f);
        bool invoked = false;
        try
        {
            // invoked records whether CheckDeath already ran its callback. If the callback ran and
            // CheckDeath then threw, HandleBattlerCommand is not called a second time.
            GetInstance().CheckDeath(() => { invoked = true; HandleBattlerCommand(); });
        }
        catch (Exception ex)
        {
            // 死亡结算里的异常不应闷死整个流转
            Debug.LogError($"[Battle] ★死亡结算抛异常 → 继续推进流转（原行为=整场卡死）err={ex.Message}\n{ex.StackTrace}");
            if (!invoked) HandleBattlerCommand();
        }
    }

    // 这回合记录每个参战者的攻击指令。用于千机改的积累效果
    internal static void RecordLastAtkBC(string actorId, BattleCommand battleCommand)
    {
        // Keeps at most one command per actor id, the latest one recorded. Passing a null command
        // deletes the record.
        if (battleCommand != null)
        {
            if (lastAtkBCDic.ContainsKey(actorId))
            {
                lastAtkBCDic[actorId] = battleCommand;
            }
            else
            {
                lastAtkBCDic.Add(actorId, battleCommand);
            }
        }
        else
        {
            if (lastAtkBCDic.ContainsKey(actorId))
            {
                lastAtkBCDic.Remove(actorId);
            }
        }
    }
    // 目前从BattleCommand中取得。如果这个角色id没有过主动攻击记录，返回null
    internal static BattleCommand GetLastAtkBC(string actorId)
    {
        // A stored command is returned only while it still fits. Its actorStat id must equal the
        // key, and for the three equipment origins the item must still be in a slot. Every other
        // origin type is returned without an equipment check.
        if (lastAtkBCDic.ContainsKey(actorId))
        {
            var battleCommand = lastAtkBCDic[actorId];
            if (!actorId.Equals(battleCommand.actorStat.id))
            {
                // 不是这人的装备，丢弃
                return null;
            }
            if (battleCommand.originType == BattleCommanType.HumanWeapon)
            {
                bool foundEquip = false;
                // Checks the three equiped slots (0 to 2) with ==. A match in any slot counts.
                for (int i = 0; i < 3; ++i)
                {
                    if (battleCommand.actorStat.equiped[i] == battleCommand.itemInstance)
                    {
                        foundEquip = true;
                    }
                }
                if (!foundEquip)
                {
                    // 不在身上，丢弃
                    return null;
                }
            }
            else if (battleCommand.originType == BattleCommanType.TankWeapon)
            {
                // An actor with no tankId cannot have the tank weapon fitted, so the record is
                // ignored.
                if (string.IsNullOrEmpty(battleCommand.actorStat.tankId))
                {
                    return null;
                }
                bool foundEquip = false;
                var tankStat = SaveManager.GetSavePlayer().GetTankStatById(battleCommand.actorStat.tankId);
                // Tank weapons are searched in holes 0 to 4 of the tank's save stat.
                for (int i = 0; i < 5; ++i)
                {
                    if (tankStat.holes[i] == battleCommand.itemInstance)
                    {
                        foundEquip = true;
                    }
                }
                if (!foundEquip)
                {
                    // 不在身上，丢弃
                    return null;
                }
            }
            else if (battleCommand.originType == BattleCommanType.TankComputer)
            {
                if (string.IsNullOrEmpty(battleCommand.actorStat.tankId))
                {
                    return null;
                }
                bool foundEquip = false;
                var tankStat = SaveManager.GetSavePlayer().GetTankStatById(battleCommand.actorStat.tankId);
                // Tank computers are searched in computer slots 0 and 1.
                for (int i = 0; i < 2; ++i)
                {
                    if (tankStat.computer[i] == battleCommand.itemInstance)
                    {
                        foundEquip = true;
                    }
                }
                if (!foundEquip)
                {
                    // 不在身上，丢弃
                    return null;
                }
            }
            return battleCommand;
        }
        return null;
    }

    private void Update()
    {
        // Runs every frame in this order: the mirror battle gate, the stall and settle watchdogs,
        // the idle timer, the server-driven tip in viewer mode only, and then the team battle
        // client tick.
        HunterMirrorBattle.MirrorBattleGate.Tick();

        // 流转停摆看门狗（仅主机）
        TickTokenGuard();
        TickSettleGuard();
        TickIdleTimer();
        if (ViewerMode)
        {
            TickServerDrivenTip();
        }
        TeamBattleClient.BattleTick();
    }

    // 令牌兜底：派发后迟迟未收尾 ⇒ 强制推进一次流转（战斗暂停时不算：世界 BOSS 收尾 / 挂起时流转本就停着）
    private void TickTokenGuard()
    {
        // The timer resets when this is not the host, when the battle is paused, before the first
        // dispatch, or once the token is closed. The 8 seconds therefore have to be continuous
        // unclosed, unpaused time.
        if (!TeamBattleClient.IsHostMode || isPause || _flowCmdSeq <= 0 || _flowCmdClosedSeq == _flowCmdSeq)
        {
            _tokenMismatchSec = 0f;
            return;
        }
        // Unscaled time keeps the 8 second limit independent of Time.timeScale.
        _tokenMismatchSec += Time.unscaledDeltaTime;
        if (_tokenMismatchSec < 8f) return;
        _tokenMismatchSec = 0f;
        Debug.LogWarning($"[Battle] ★令牌兜底：第 {_flowCmdSeq} 号指令派发后 {8f} 秒仍未收尾（令牌 {_flowCmdClosedSeq}/{_flowCmdSeq}）⇒ 强制补一次收尾（把\"永久卡死\"降级成\"顿一下\"）");
        // The forced close sets _flowCmdClosedSeq to _flowCmdSeq, so the guard stays quiet until
        // the next dispatch.
        StartCoroutine(OnFinishOneCommand());
    }

    internal void OnEnemyEscape(Battler user, UnityAction onFinish)
    {
        var deadList = new List<Battler>();
        deadList.Add(user);
        // An escaping enemy goes through the same path as a death animation, as a one-item list,
        // and onFinish runs when that path ends.
        AfterHandleDeadAnim(deadList, onFinish);
    }
    internal Battler GetToSummon()
    {
        var children = new List<Battler>();
        // Candidates are EnemyGroup children that are summon slots with no HP and an inactive
        // GameObject. One is picked at random, or null is returned when there are none.
        foreach (Transform child in battlerParent.transform.Find("EnemyGroup"))
        {
            var used = child.GetComponent<Battler>();
            if (used.isSummon && used.enemyHp <= 0 && !used.gameObject.activeInHierarchy)
            {
                children.Add(used);
            }
        }
        if (children.Count > 0)
        {
            return children[UnityEngine.Random.Range(0, children.Count)];
        }
        return null;
    }
    public void HandleSummon(Battler battler)
    {
        // Counts summons per enemy id. The first summon of an id gets suffix index 0 from
        // GetSortName, the second gets 1, and so on.
        if (enemyNameDic.ContainsKey(battler.id))
        {
            enemyNameDic[battler.id]++;
        }
        else
        {
            enemyNameDic.Add(battler.id, 1);
        }
        battler.battlerTeam = BattlerTeam.Enemy;
        battler.InitForEnemy(true);
        GoldBattleFacts.NewLife(battler.GetInstanceID());
        battler.battlerName = battler.battlerName + StringUtil.GetSortName(enemyNameDic[battler.id] - 1);
        // The broadcast has the form id|x,y|name|legendLevel, with coordinates in invariant
        // culture to two decimals, such as 1.50,-0.25. This keeps '.' as the decimal point, clear
        // of the ',' and '|' separators. The name already carries the suffix at this point.
        var data = $"{battler.id}|{battler.transform.localPosition.x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "," + battler.transform.localPosition.y.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}|{battler.battlerName}|{battler.legendLevel}";
        TeamBattleClient.BroadcastAct(battler, "summon", data);
        battlers.Add(battler);

        // The battler is added to battlers and broadcast before it is activated.
        battler.gameObject.SetActive(true);
        AudioSEManager.GetInstance().OnEnemyShow();
    }

    internal void OnNewBattleCommand(Battler user, BattleCommand battleCommand)
    {
        // Three hooks can consume the command first: the world-boss check, mirror battle
        // submission and remote upload. If any of them returns, nothing is queued locally.
        if (!WorldBossBreakBenefits.CanCommand(user)) return;
        if (MirrorBattleProduct.SubmitFromUI(user, battleCommand)) return;
        if (battleCommand != null && TeamBattleRemote.TryUploadCommand(user, battleCommand)) return;
        (Battler, List<BattleCommand>) bc = (null, null);
        foreach(var item in commandingBattlers)
        {
            if (item.Item1 == user)
            {
                bc = item;
                break;
            }
        }
        if (bc.Item1 == null)
        {
            bc = (user, new List<BattleCommand>());
            bc.Item2.Add(battleCommand);
            commandingBattlers.Add(bc);
        }
        else
        {
            bc.Item2.Add(battleCommand);
        }
        if (LockstepWindow && TeamBattleClient.IsHostMode)
        {
            RefreshCommandCounts(true);
        }
    }
    internal void ClearBattlerCommand(Battler user)
    {
        // One battler can own several entries, for example ones inserted by
        // OnAddBattleCommandToFirst. The search restarts after each removal, because removing
        // inside the foreach would break the enumeration.
        while (true)
        {
            (Battler, List<BattleCommand>) bc = (null, null);
            foreach (var item in commandingBattlers)
            {
                if (item.Item1 == user)
                {
                    bc = item;
                    break;
                }
            }
            if (bc.Item1 != null)
            {
                commandingBattlers.Remove(bc);
            }
            else
            {
                break;
            }
        }
        // On a lockstep host, command counts are refreshed after the change, the same as when a
        // command is added.
        if (LockstepWindow && TeamBattleClient.IsHostMode)
        {
            RefreshCommandCounts(true);
        }
    }

    internal void OnAddBattleCommandToFirst(Battler user, BattleCommand bc)
    {
        // Always creates a separate single-command entry at the front. It never merges into the
        // battler's existing entry, so that entry still runs later.
        bc.user = user;
        var cmds = new List<BattleCommand>();
        cmds.Add(bc);
        (Battler, List<BattleCommand>) commandingBattler = (user, cmds);
        commandingBattlers.Insert(0, commandingBattler);
    }
    internal void OnAddBattleCommandToLast(Battler user, BattleCommand bc)
    {
        // Same as the front insert, but the entry goes at the end of the queue.
        bc.user = user;
        var cmds = new List<BattleCommand>();
        cmds.Add(bc);
        (Battler, List<BattleCommand>) commandingBattler = (user, cmds);
        commandingBattlers.Add(commandingBattler);
    }
    // 战斗中加入红狼，入场动画结束后调用 onfinsh
    internal void AddHonglang(UnityAction onfinsh)
    {
        // Takes the next free PlayerGroup slot at playerInitCount, gives it a new ActorStat with a
        // default tank, and registers both display names in the save. It then hides and
        // initializes the slot.
        var battlerGroup = battlerParent.transform.Find("PlayerGroup");
        var playerObj = battlerGroup.GetChild(0).gameObject;
        GameObject honglangObj = null;
        {
            var i = playerInitCount;
            playerInitCount++;
            var bStat = new ActorStat("honglang", 50);
            bStat.tankId = "tank_meikawa"; // 默认的坐骑是梅卡瓦
            SaveManager.GetSavePlayer().nameDic["honglang"] = "红狼";
            SaveManager.GetSavePlayer().nameDic[bStat.tankId] = "梅卡瓦";
            // 将战斗者收起
            battlerGroup.GetChild(i).gameObject.transform.position = GetPlayerInitPos(i);
            battlerGroup.GetChild(i).gameObject.SetActive(false);
            honglangObj = battlerGroup.GetChild(i).gameObject;
            var bRoot = battlerGroup.GetChild(i).GetComponent<Battler>();
            bRoot.battlerTeam = BattlerTeam.Player;
            bRoot.InitForPlayer(bStat, i);
            bRoot.AddBuffSimple(BuffID.storyYanhu, 1);
            // The unit joins battlers only if its new stat has HP. The tank stat is initialized
            // for this battle only when a tankId is set.
            if (bStat.hp > 0)
            {
                battlers.Add(bRoot);
            }
            if (!string.IsNullOrEmpty(bStat.tankId))
            {
                SaveManager.GetSavePlayer().GetTankStatById(bStat.tankId).InitOnBattleStart(bStat);
            }
            BattleMenuPanel.GetInstance().OnAddBattlerPlayer(bRoot, i);
            // 校正一下位置
            for (int j = 0; j < 4; ++j)
            {
                // Resets the positions of the occupied slots, now including the new one, and looks
                // at no more than the first four children.
                if (j < playerInitCount)
                {
                    battlerGroup.GetChild(j).gameObject.transform.position = GetPlayerInitPos(j);
                }
            }
        }
        // The first player sprite is flipped while the message and the entry move play. The
        // completion callback flips it back before calling onfinsh.
        playerObj.GetComponent<SpriteRenderer>().flipX = true;
        BattleMsgPanel.GetInstance().Open("身后传来了履带声...", true, () => { }, false);
        // The new unit slides in from x 6.5 to x 4.5 at height 0.8.
        StartCoroutine(HandleBattlerMove(honglangObj, new Vector2(6.5f, 0.8f), new Vector2(4.5f, 0.8f), () =>
        {
            playerObj.GetComponent<SpriteRenderer>().flipX = false;
            onfinsh.Invoke();
        }));
    }

    private IEnumerator HandleBattlerMove(GameObject honglangObj, Vector2 startPos, Vector2 endPos, UnityAction onfinsh)
    {
        honglangObj.gameObject.SetActive(true);
        honglangObj.transform.position = startPos;
        // k grows by twice the frame delta up to 4, so k / 4 runs from 0 to just under 1 in about
        // two seconds. The coroutine resumes after fixed updates, where Time.deltaTime is the
        // fixed step.
        for (var k = 0f; k < 4f; k += Time.deltaTime * 2)
        {
            honglangObj.transform.position = Vector2.Lerp(startPos, endPos, k / 4f);
            yield return new WaitForFixedUpdate();
        }
        onfinsh.Invoke();
    }


    // 打开选招菜单，失败时隔离异常，不影响流转
    private void OpenCommandMenuSafe(Battler b)
    {
        // A failure to open the menu is only logged, so the caller's flow keeps going.
        try { BattleMenuPanel.GetInstance().Active(b); }
        catch (Exception ex) { Debug.LogWarning($"[Battle] 选招菜单打开失败（已隔离，不影响流转）：" + ex.Message); }
    }

    // 应用服务器下发的伤害 / 死亡 / 治疗事件后的 HP
    internal bool ApplyServerEvent(BattleEvent e)
    {
        // Only damage, death and heal events change HP. A heal with a negative hpAfter is
        // rejected; other negatives are raised to 0, so damage with -5 sets 0.
        if (e.kind != BattleEventKind.Damage && e.kind != BattleEventKind.Death && e.kind != BattleEventKind.Heal)
        {
            return false;
        }
        if (e.kind == BattleEventKind.Heal && e.hpAfter < 0)
        {
            return false;
        }
        int hpAfter = Mathf.Max(0, e.hpAfter);
        var target = FindBattlerByUnitKey(e.toUnit);
        if (target == null)
        {
            return false;
        }
        // Enemy HP is set directly with no upper clamp. Player HP is clamped to 0 to GetHpMax, and
        // false means no unit or no stat was found.
        if (target.battlerTeam == BattlerTeam.Enemy)
        {
            target.enemyHp = hpAfter;
            return true;
        }
        if (target.actorStat != null)
        {
            target.actorStat.hp = Mathf.Clamp(hpAfter, 0, target.GetHpMax());
            return true;
        }
        return false;
    }

    // 本地各单位 HP 摘要（按单位键排序）
    internal string LocalStateDigest()
    {
        // Builds "key=hp" pairs with HP floored at 0, sorts them ordinally and joins them with
        // ';', for example "a=0;b=120". Sorting makes the result independent of the order of
        // battlers and of culture, so digests from different machines can be compared.
        var entries = new List<string>();
        if (battlers != null)
        {
            for (int i = 0; i < battlers.Count; i++)
            {
                var battler = battlers[i];
                if (battler == null) continue;
                entries.Add(BattleUnitId.KeyOf(battler) + "=" + Mathf.Max(0, battler.GetHp()));
            }
        }
        entries.Sort(StringComparer.Ordinal);
        return string.Join(";", entries);
    }

    internal void ApplyCmdWindow(string kind, string payload, string why)
    {
        BattleCommandWindow.Apply(kind, payload, turnNum, why);
    }

    /// <summary>
    /// True only for a replay-only battle during an online arena match.
    /// </summary>
    internal static bool IsArenaVisualReplay => _replayOnly && HunterArenaPreview.InOnlineMatch;

    // 按指令种类取出该单位对应的一条指令
    private BattleCommand TakeCommandOfKind(Battler b, string kind, int actionId, string actionKey, out string why2, bool exactForReplay = false)
    {
        why2 = "";
        if (b == null)
        {
            why2 = "没有单位";
            return null;
        }
        // The kind is trimmed and lowercased, so " Skill" becomes "skill". An empty kind or an
        // unknown kind falls to the attack page through the default case.
        string kindKey = string.IsNullOrEmpty(kind) ? "attack" : kind.Trim().ToLowerInvariant();
        List<BattleCommand> page = null;
        try
        {
            switch (kindKey)
            {
                case "skill":
                    page = b.GetBattleCommandPageSkill(0, 99).Item1;
                    break;
                case "ammo":
                    page = b.GetBattleCommandPageAmmo(0, 99).Item1;
                    break;
                case "item":
                    page = b.GetBattleCommandPageItem(0, 99).Item1;
                    break;
                case "battleitem":
                    page = b.GetBattleCommandPageBattleItem(0, 99).Item1;
                    break;
                case "other":
                    page = b.GetBattleCommandPageOthers(0, 1).Item1;
                    break;
                case "defend":
                    why2 = "防御";
                    // Defend, cover and escape build a new command directly, with no page lookup.
                    return BattleCommand.NewForFangyu(b);
                case "cover":
                    why2 = "掩护";
                    return BattleCommand.NewForYanhu(b);
                case "escape":
                    why2 = "逃跑";
                    return BattleCommand.NewForEscape(b);
                default:
                    page = b.GetBattleCommandPageAtk(0, 99).Item1;
                    break;
            }
        }
        catch (Exception ex)
        {
            why2 = "取指令页失败（" + ex.Message + "）";
            return null;
        }
        if (page == null || page.Count == 0)
        {
            why2 = "这一页是空的";
            return null;
        }
        // The order of resolution is: match actionKey by originId, skipping unusable commands
        // unless in exact replay mode; then fail in exact replay mode; then use the actionId index
        // if that command is usable; then take the first usable command on the page. why2 records
        // which rule won.
        if (!string.IsNullOrEmpty(actionKey))
        {
            for (int i = 0; i < page.Count; i++)
            {
                var cmd = page[i];
                if (cmd == null || cmd.originId != actionKey) continue;
                if (!exactForReplay && BattleCommand.PickFirstUsableCommand(new List<BattleCommand> { cmd }) == null) continue;
                why2 = "按 id 命中 " + actionKey;
                return cmd;
            }
        }
        if (exactForReplay)
        {
            why2 = "缺少回放所用的装备";
            return null;
        }
        if (actionId >= 0 && actionId < page.Count)
        {
            var cmd = page[actionId];
            if (cmd != null && BattleCommand.PickFirstUsableCommand(new List<BattleCommand> { cmd }) != null)
            {
                why2 = "按下标命中 " + actionId;
                return cmd;
            }
        }
        var firstUsable = BattleCommand.PickFirstUsableCommand(page);
        why2 = firstUsable != null ? "那条不可用 ⇒ 顺延本页第一条可用" : "这一页一条可用的都没有";
        return firstUsable;
    }

    // 按玩家指令执行上车 / 下车
    private bool ApplyTankChange(Battler b, bool wantUp, string why)
    {
        if (b == null)
        {
            return false;
        }
        // Being on a tank is judged by tankStat being non-null. A request that matches the current
        // state returns false, so the caller knows the command was not applied.
        bool onTank = b.tankStat != null;
        if (wantUp == onTank)
        {
            Debug.LogWarning("[Battle] 乘降指令与现状不符（" + (wantUp ? "上车" : "下车") + "，现在" + (onTank ? "在车上" : "在步行") + "）⇒ 这条交回托管");
            return false;
        }
        // Boarding also needs a tankId on the actor stat.
        if (wantUp && b.actorStat != null && string.IsNullOrEmpty(b.actorStat.tankId))
        {
            Debug.LogWarning("[Battle] 附近没有战车（actorStat.tankId 为空）⇒ 这条交回托管");
            return false;
        }
        Debug.Log("[Battle] ★按玩家指令执行乘降（" + why + "）：" + b.battlerName + (wantUp ? " 上车" : " 下车"));
        try
        {
            // OnChangeUpdown switches the current state, so the checks above are what decide the
            // direction. An exception makes the method return false.
            b.OnChangeUpdown(() => { });
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[Battle] 乘降执行异常（已隔离）：" + ex.Message);
            return false;
        }
        return true;
    }

    // 取对方阵营中第一个还活着的单位
    private Battler PickLivingEnemyOf(Battler b)
    {
        if (b == null || battlers == null)
        {
            return null;
        }
        // Returns the first living unit of the other team, in battlers order, or null when there
        // is none.
        var opposite = b.battlerTeam == BattlerTeam.Player ? BattlerTeam.Enemy : BattlerTeam.Player;
        for (int i = 0; i < battlers.Count; i++)
        {
            var other = battlers[i];
            if (other != null && other.battlerTeam == opposite && other.GetHp() > 0)
            {
                return other;
            }
        }
        return null;
    }

    internal bool ReplayActionVisual(Battler actor, int actionKind, string actionId, Battler target)
    {
        // The short form passes null for the three extra arguments and false for the flag.
        return ReplayActionVisual(actor, actionKind, actionId, target, null, null, null, false);
    }
}
