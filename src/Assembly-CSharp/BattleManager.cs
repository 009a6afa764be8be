/*
 * Runs the battle's on-screen status tips, the host's wait for a remote teammate to finish
 * replaying a round, battle teardown, target lookup and the start of round execution. TipShow
 * chooses between a corner label, built lazily by EnsureIdleTip, and a message-panel prompt for
 * waiting on the mate, and WaitingForMate decides which one shows. When the host has a remote mate
 * whose playback has not caught up, WaitMatePlaybackBeforeNextRound starts a coroutine that polls
 * each frame. That coroutine then either opens the next command window or requests an abort after
 * a time limit. OnPlayerOkAllCommand gates a round start, ExecuteQueuedCommands queues enemy
 * commands and orders battlers, and ExecActionOrFinish runs each action with a single completion
 * callback. OnBattleEnd runs its teardown once per battle and resets the shared wait flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorsaVia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class BattleManager : MonoBehaviour
{
    // _matePlaybackWaitFrom is declared once, in Assets/Scripts/Battle/Core/BattleManager.cs.

    void EnsureIdleTip()
    {
        // The canvas and label are created once; later calls reuse the cached label, so calling
        // this every refresh costs only this null check.
        if (_idleTip != null) return;
        var cv = new GameObject("BattleIdleTipCanvas");
        var canvas = cv.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order draws this overlay above overlay canvases with a lower order.
        canvas.sortingOrder = 999;
        var scaler = cv.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        // Weighting width and height equally keeps the label's scale between the two axes' ratios
        // when the screen aspect differs from 1920x1080.
        scaler.matchWidthOrHeight = 0.5f;
        var go = new GameObject("Countdown", new System.Type[] { typeof(RectTransform) });
        go.transform.SetParent(cv.transform, false);
        var rt = (RectTransform)go.transform;
        // Anchor and pivot at the top-right corner make the anchored position an inset: 30 units
        // left of and 24 units below that corner.
        rt.anchorMin = (rt.anchorMax = new Vector2(1f, 1f));
        rt.pivot = new Vector2(1f, 1f);
        rt.anchoredPosition = new Vector2(-30f, -24f);
        rt.sizeDelta = new Vector2(460f, 40f);
        var txt = go.AddComponent<TMPro.TextMeshProUGUI>();
        var font = UnityEngine.Resources.Load<TMPro.TMP_FontAsset>("Fonts/FMM1_凤凰点阵体 SDF");
        // If the font asset fails to load, the label keeps the default TextMeshPro font.
        if (font != null) txt.font = font;
        txt.fontSize = 30f;
        txt.alignment = TMPro.TextAlignmentOptions.Right;
        ((Graphic)txt).color = new Color(1f, 0.85f, 0.3f);
        ((Graphic)txt).raycastTarget = false;
        _idleTip = txt;
    }

    /// <summary>
    /// With force the label refreshes at once; otherwise it rebuilds at most every 0.25 s of
    /// unscaled time, so it keeps updating while Time.timeScale is zero.
    /// </summary>
    void TipShow(bool force)
    {
        if (WaitingForMate())
        {
            // The corner label and the mate prompt are exclusive, so the label is hidden before
            // the panel prompt is shown.
            HideIdleTip(); ShowWaitMateTip(force); return;
        }
        // Clearing the mate prompt here stops it lingering once the wait condition turns false.
        ClearWaitMateTip();
        EnsureIdleTip();
        if (_idleTip == null) return;
        _idleTipTimer += Time.unscaledDeltaTime;
        // Example: with 0.1 s frames, the timer reaches 0.3 s on the third frame, the text is
        // rebuilt and the timer resets.
        if (!force && _idleTipTimer < 0.25f) return;
        _idleTipTimer = 0f;
        string text;
        // While a command executes or no phase timer runs, the label shows whole seconds elapsed,
        // rounded down.
        if (_tipExecuting || !_phaseTimerActive) text = "行动演出中：" + Mathf.FloorToInt(_tipExecElapsed) + "s";
        else
        {
            // Rounding up and clamping to 1 means 0.2 s remaining shows 1 s, and a negative
            // remainder also shows 1 s rather than 0.
            int sec = Mathf.Max(1, Mathf.CeilToInt(_phaseRemain));
            text = "本队出招倒计时：" + sec + "s";
        }
        // Text is written and the object activated only when they differ, avoiding redundant
        // writes on each refresh.
        if (_idleTip.text != text) _idleTip.text = text;
        if (!_idleTip.gameObject.activeSelf) _idleTip.gameObject.SetActive(true);
    }

    /// <summary>
    /// The first three checks each mean the local side is the one being waited on (tips off, a
    /// local battler still lacking a command in a lockstep window, or an open local command menu),
    /// so the mate prompt is suppressed.
    /// </summary>
    bool WaitingForMate()
    {
        if (!_tipOn) return false;
        if (LockstepWindow && GetSelfBattlerThatNoCommand() != null) return false;
        if (IsLocalCommandMenuOpen()) return false;
        // The remote-wait flag takes precedence; otherwise the prompt shows only during the remote
        // side's timed turn while nothing is executing.
        if (_tipWaitRemote) return true;
        return _phaseRemoteTurn && !_tipExecuting && _phaseTimerActive;
    }

    static bool IsLocalCommandMenuOpen()
    {
        // Any exception while looking up the menu panel is treated as no menu open.
        try { var p = BattleMenuPanel.GetInstance(); return p != null && p.activeUI != null; }
        catch { return false; }
    }

    void ShowWaitMateTip(bool force)
    {
        string text = "等待队友下达指令";
        // Progress counts are appended only in a lockstep window with at least one command
        // counted; with totals 0/0 the plain prompt is kept.
        if (LockstepWindow && (_cmdMineTotal + _cmdMateTotal) > 0)
            text += "：我 " + _cmdMineDone + "/" + _cmdMineTotal + " · 队友 " + _cmdMateDone + "/" + _cmdMateTotal;
        if (_tipWaitRemote) text += "（已超时，稍后将自动出招）";
        _waitMateTipTimer += Time.unscaledDeltaTime;
        // The panel is reopened when forced, when the text changes, or after 4 s of unscaled time
        // with the same text.
        if (!force && text == _waitMateTipText && _waitMateTipTimer < 4f) return;
        _waitMateTipTimer = 0f;
        _waitMateTipText = text;
        var panel = BattleMsgPanel.GetInstance();
        if (panel != null) panel.OpenAuto(text, true, () => { }, 3f, false);
    }

    void ClearWaitMateTip()
    {
        // A null stored text means no prompt was opened through this path, so there is nothing to
        // close.
        if (_waitMateTipText == null) return;
        var panel = BattleMsgPanel.GetInstance();
        // The panel is closed only if its last message is the one opened here, so a different
        // message shown since then is left alone.
        if (panel != null && BattleMsgPanel.LastMsg == _waitMateTipText) panel.Close();
        _waitMateTipText = null; _waitMateTipTimer = 0f;
    }

    void HideIdleTip()
    {
        if (_idleTip != null && _idleTip.gameObject.activeSelf) _idleTip.gameObject.SetActive(false);
    }

    void HideBattleTip()
    {
        // Resets all tip and flow-watchdog state together, so later TipShow calls treat tips as
        // off until they are switched on again.
        _tipOn = false; _tipExecuting = false; _tipExecElapsed = 0f; _tipWaitRemote = false; _flowStuckSec = 0f; _flowGuardFired = 0;
        ClearWaitMateTip();
        HideIdleTip();
    }

    /// <summary>
    /// Only logs the receipt and the time waited; the wait itself ends in WaitMatePlayback, which
    /// polls MatePlaybackCaughtUp.
    /// </summary>
    public void NoteMatePlaybackDone(int playedSeq)
    {
        if (!_matePlaybackWaiting) return;
        UnityEngine.Debug.Log("[TeamBattle] 收到队友完播回执 seq=" + playedSeq + "（等待 " + (UnityEngine.Time.unscaledTime - _matePlaybackWaitFrom).ToString("0.0") + "s）");
    }

    /// <summary>
    /// Returns true when the caller must not open the next round now. A wait already in progress
    /// also returns true, without starting a second coroutine.
    /// </summary>
    bool WaitMatePlaybackBeforeNextRound()
    {
        if (_matePlaybackWaiting)
        {
            UnityEngine.Debug.Log("[TeamBattle] 已在等待队友播完 → 忽略重复开下一轮请求（保持出招闸关闭）");
            return true;
        }
        // Viewers, non-host clients and hosts without a remote mate never wait.
        if (ViewerMode) return false;
        if (!TeamBattleClient.IsHostMode || !TeamBattleClient.HasRemoteMate) return false;
        // If the mate has already caught up, the round opens at once; the diagnostic log prints
        // only once until OnBattleEnd clears the flag.
        if (TeamBattleClient.MatePlaybackCaughtUp)
        {
            if (!_mateGateDiagnosed)
            {
                _mateGateDiagnosed = true;
                UnityEngine.Debug.Log("[TeamBattle] 开窗前已有有效完播回执：主机已发 seq=" + TeamBattleClient.LastSentSeq + " 队友完播水位 seq=" + TeamBattleClient.MaxRxSeq);
            }
            return false;
        }
        // Flags are set before the coroutine starts, so a repeated call hits the early return
        // above.
        _matePlaybackWaiting = true;
        _matePlaybackWaitFrom = UnityEngine.Time.unscaledTime;
        _matePlaybackWaitWarned = false;
        StartCoroutine(WaitMatePlayback());
        UnityEngine.Debug.Log("[TeamBattle] 等待队友完播确认：主机已发 seq=" + TeamBattleClient.LastSentSeq + " 队友已确认 seq=" + TeamBattleClient.MaxRxSeq + "（6s 提醒，75s 总时限；到期安全退战）");
        // A non-positive sent seq still leaves the gate closed; the wait then ends only by
        // catch-up or by the time limit.
        if (TeamBattleClient.LastSentSeq <= 0)
            UnityEngine.Debug.LogWarning("[TeamBattle] 主机暂无有效 seq 水位：本轮无完播证明，继续关闸；75 秒后安全结束本场");
        return true;
    }

    /// <summary>
    /// Polls once per frame in unscaled time. It exits quietly if the battle has ended, warns once
    /// after 6 s, and aborts the battle at MatePlaybackAbortAfterSec. On catch-up it clears the
    /// wait flags and opens the next command window.
    /// </summary>
    System.Collections.IEnumerator WaitMatePlayback()
    {
        WaitMatePlaybackTip(true, "等待队友战斗演出");
        while (true)
        {
            // Once battle end has begun the coroutine stops without touching the flags, which
            // OnBattleEnd resets itself.
            if (_battleEndStarted) yield break;
            if (TeamBattleClient.MatePlaybackCaughtUp)
            {
                UnityEngine.Debug.Log("[TeamBattle] 队友已完整播完（完播水位 seq=" + TeamBattleClient.MaxRxSeq + " ≥ 主机已发 seq=" + TeamBattleClient.LastSentSeq + "）⇒ 开下一轮");
                break;
            }
            float waitedSec = UnityEngine.Time.unscaledTime - _matePlaybackWaitFrom;
            // On timeout the coroutine exits with _matePlaybackWaiting still set, so further
            // next-round requests keep returning true and no window opens.
            if (waitedSec >= MatePlaybackAbortAfterSec)
            {
                const string why = "队友演出超时未确认，已安全结束本场";
                UnityEngine.Debug.LogWarning("[TeamBattle] 等队友完播达到总时限（" + waitedSec.ToString("0.0") + "s ≥ " + MatePlaybackAbortAfterSec + "s）"
                    + "⇒ 不开放下一轮，调用 RequestAbort 安全结束本场。队友已确认 seq=" + TeamBattleClient.MaxRxSeq + " 主机已发 seq=" + TeamBattleClient.LastSentSeq);
                WaitMatePlaybackTip(true, "队友演出确认超时，正在安全结束本场");
                TeamBattleClient.RequestAbort(TeamBattleClient.CurrentRoomId, why);
                yield break;
            }
            // The warning fires once per wait because its flag is reset only when a wait starts,
            // completes or the battle ends.
            if (!_matePlaybackWaitWarned && waitedSec >= 6f)
            {
                _matePlaybackWaitWarned = true;
                UnityEngine.Debug.LogWarning("[TeamBattle] 等待队友完播已达 " + waitedSec.ToString("0.0") + "s；继续等并依赖固定水位回执重试/既有缺帧恢复，出招闸保持关闭。队友已确认 seq=" + TeamBattleClient.MaxRxSeq + " 主机已发 seq=" + TeamBattleClient.LastSentSeq);
            }
            WaitMatePlaybackTip(false, "等待队友战斗演出");
            yield return null;
        }
        _matePlaybackWaiting = false;
        _matePlaybackWaitWarned = false;
        // Null text closes the panel prompt through ClearWaitMateTip.
        WaitMatePlaybackTip(false, null);
        OpenRoundCommandWindow();
    }

    /// <summary>
    /// Shares the timer and stored text with ShowWaitMateTip, so ClearWaitMateTip can close a
    /// prompt from either source.
    /// </summary>
    void WaitMatePlaybackTip(bool force, string text)
    {
        _waitMateTipTimer += UnityEngine.Time.unscaledDeltaTime;
        if (text == null) { ClearWaitMateTip(); return; }
        if (!force && text == _waitMateTipText && _waitMateTipTimer < 4f) return;
        _waitMateTipTimer = 0f;
        _waitMateTipText = text;
        var panel = BattleMsgPanel.GetInstance();
        if (panel != null) panel.OpenAuto(text, true, () => { }, 3f, false);
    }

    /// <summary>
    /// A world boss battle that Finish handles returns before the duplicate guard and skips all
    /// teardown below.
    /// </summary>
    internal void OnBattleEnd(bool isAlive, bool isWin)
    {
        if (TorsaVia.WorldBoss.WorldBossBattle.Finish(this, isAlive, isWin, "本次挑战结束")) return;
        // Only the first accepted call runs the teardown; later calls log and return.
        if (_battleEndStarted) { UnityEngine.Debug.LogWarning("[Battle] OnBattleEnd 重复调用，忽略 isAlive=" + isAlive + " isWin=" + isWin); return; }
        _battleEndStarted = true;
        UnityEngine.Debug.Log("[Battle] ★OnBattleEnd accepted isAlive=" + isAlive + " isWin=" + isWin);
        bool __storySolo = !string.IsNullOrEmpty(BattleParam.storySoloActorId);
        // Captured once so the settlement branch and the snapshot restore use the same value even
        // though ClearFriendly resets the rule below.
        bool __friendly = BattleRules.Friendly;
        LastBattleFriendly = __friendly;
        HideBattleTip();
        StopIdleTimer();
        _matePlaybackWaiting = false; _matePlaybackWaitWarned = false;
        // Clearing the wait flags leaves no pending mate-playback wait for a later battle, and
        // -999 places the wait start far in the past.
        _matePlaybackWaitFrom = -999f;
        _endBroadcastToMates = false; _mateGateDiagnosed = false;
        EndCommandPhase();
        BattleSnapshotFeature.ClearOnBattleEnd();
        RuntimeEnemyGroup.DestroyLastBuilt();
        // A defeat outside the local arena switches off the tank recorded in qianyinTankId, when
        // one is set.
        if (!isAlive && !BattleRules.LocalArena && !string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId))
        {
            GameManager.GetInstance().QianyinOff(SaveManager.GetSavePlayer().qianyinTankId);
        }
        SavePlayer sp = SaveManager.GetSavePlayer();
        // Friendly and world boss battles skip outcome effects. A win records each killed wanted
        // target and adds the legend attention base; a loss halves positive attention, so 40
        // becomes 20.
        if (__friendly || TorsaVia.WorldBoss.WorldBossBattle.Active)
        {
            UnityEngine.Debug.Log("[PVP] 友好对战收尾：跳过胜负结算（不记赏金首、不动传说关注度） isWin=" + isWin + " isAlive=" + isAlive);
        }
        else if (isWin)
        {
            foreach (var item in beKilledWantedList) { sp.OnKillWanted(item); }
            float num = sp.GetLegendAttentionBase();
            sp.legendAttention += num;
        }
        else if (sp.legendAttention > 0f) { sp.legendAttention /= 2f; }
        // Armor cooldown is reset on every owned tank, whatever the outcome.
        foreach (TankStat tankStat in sp.tanks) { tankStat.armorCD = 0; }
        TankStat.RestoreBattleBrokenParts();
        if (__friendly)
        {
            // A failing snapshot restore is logged, and the teardown continues.
            try { BattleFriendlySnapshot.Restore(); }
            catch (Exception ex) { UnityEngine.Debug.LogWarning("[PVP] 快照回滚异常（已忽略，不挡收尾）：" + ex.Message); }
            BattleRules.ClearFriendly();
        }
        // Each callback runs only on its matching outcome but is cleared either way, so it cannot
        // fire in a later battle.
        if (BattleParam.onWinBattleAction != null) { if (isWin) BattleParam.onWinBattleAction(); BattleParam.onWinBattleAction = null; }
        if (BattleParam.onLoseBattleAction != null) { if (!isWin) BattleParam.onLoseBattleAction(); BattleParam.onLoseBattleAction = null; }
        // Drops are settled here as a non-win only for a lost battle whose enemy group prefab name
        // starts with EG_SOLU_.
        if (!isWin && BattleParam.enemyGroupPrefab != null && BattleParam.enemyGroupPrefab.name.StartsWith("EG_SOLU_", StringComparison.Ordinal))
            ServerBattleDropClient.SettleAndGrantNow(false, isAlive, null);
        ServerBattleDropClient.ConfirmDeliveredDrops();
        BattleParam.OnBattleEnd();
        BattleResult.Fill(isAlive, isWin);
        if (BattleRules.LocalArena) HunterArenaPreview.RestoreWorldSave();
        // Story-solo battles send no team messages; otherwise the end is broadcast to mates
        // outside world boss battles, then reported.
        if (!__storySolo)
        {
            if (!_endBroadcastToMates && !TorsaVia.WorldBoss.WorldBossBattle.Active) TeamBattleClient.BroadcastEnd(isWin, isAlive);
            TeamBattleClient.ReportBattleEnding();
        }
        // The scene unload is asynchronous, and GameManager is notified right after it starts.
        SceneManager.UnloadSceneAsync(SceneID.Battle);
        GameManager.GetInstance().OnBattleEnd(isAlive, isWin);
        TorsaVia.WorldBoss.WorldBossBattle.Clear();
    }

    public Vector2 GetPlayerInitPos(int index)
    {
        // Positions share x = 4.5 and sit 1.5 apart on y. Counts other than 1 to 3 use the
        // four-slot layout, and index must be below the slot count.
        if (playerInitCount == 1) return new Vector2(4.5f, 1.6f);
        if (playerInitCount == 2) return new Vector2[] { new Vector2(4.5f, 2.3f), new Vector2(4.5f, 0.8f) }[index];
        if (playerInitCount == 3) return new Vector2[] { new Vector2(4.5f, 2.9f), new Vector2(4.5f, 1.4f), new Vector2(4.5f, -0.1f) }[index];
        return new Vector2[] { new Vector2(4.5f, 3.4f), new Vector2(4.5f, 1.9f), new Vector2(4.5f, 0.4f), new Vector2(4.5f, -1.1f) }[index];
    }

    internal System.Collections.Generic.List<Battler> GetTargetListByRange(Battler user, AttackRange originRange)
    {
        // Every resolved list is also passed to NoteResolvedTargetsForSync.
        var result = GetTargetListByRangeCore(user, originRange);
        NoteResolvedTargetsForSync(user, result);
        return result;
    }

    internal System.Collections.Generic.List<Battler> GetCommandTargetChoices(Battler user, AttackRange range)
    {
        // Outside the local arena, the choices match execution-time lookup. In the arena every
        // living opposing battler is offered for enemy ranges, with no cover redirection, and
        // other ranges are filtered to living battlers.
        if (!BattleRules.LocalArena) return GetTargetListByRange(user, range);
        if (range == AttackRange.SingleEnemy || range == AttackRange.CircleEnemy ||
            range == AttackRange.SectorEnemy || range == AttackRange.ThroughEnemy)
            return battlers.Where(target => target != null && target.battlerTeam != user.battlerTeam && target.GetHp() > 0).ToList();
        return GetTargetListByRangeCore(user, range).Where(target => target != null && target.GetHp() > 0).ToList();
    }

    void NoteResolvedTargetsForSync(Battler user, System.Collections.Generic.List<Battler> list)
    {
        // Null or empty input leaves the previously noted target unchanged; otherwise only the
        // first target is kept.
        if (user == null || list == null || list.Count == 0) return;
        _lastProbedTargets = list.Count > 0 ? list[0] : null;
    }

    /// <summary>
    /// Fills in the executing command's targets from the first real hit, only when the attacker
    /// owns that command and it has no targets yet, then reports them. Later hits are ignored
    /// because the list is no longer empty.
    /// </summary>
    internal void NoteRealHit(Battler atker, Battler victim)
    {
        if (atker == null || victim == null) return;
        var cmd = _executingCommand;
        if (cmd == null || cmd.user != atker) return;
        if (cmd.targets != null && cmd.targets.Count > 0) return;
        if (cmd.targets == null) cmd.targets = new System.Collections.Generic.List<Battler>();
        cmd.targets.Add(victim);
        TeamBattleClient.NoteActionTargetsResolved(cmd);
    }

    internal System.Collections.Generic.List<Battler> GetTargetListByRangeCore(Battler user, AttackRange originRange)
    {
        // Candidates are not filtered by HP here.
        List<Battler> targetList = new List<Battler>();
        if (originRange == AttackRange.SingleEnemy || originRange == AttackRange.CircleEnemy || originRange == AttackRange.SectorEnemy || originRange == AttackRange.ThroughEnemy)
        {
            // Enemy ranges are redirected. Opposing storyYanhu holders take every such attack;
            // failing that, opposing yanhu holders take it when Random.Range falls below 0.9;
            // otherwise every opposing battler is a candidate.
            List<Battler> list = battlers.Where(b => b.battlerTeam != user.battlerTeam && b.GetBuffNum(BuffID.storyYanhu) != null).ToList<Battler>();
            if (list != null && list.Count > 0) return list;
            List<Battler> list2 = battlers.Where(b => b.battlerTeam != user.battlerTeam && b.GetBuffNum(BuffID.yanhu) != null).ToList<Battler>();
            if (list2 != null && list2.Count > 0 && UnityEngine.Random.Range(0f, 1f) < 0.9f) return list2;
            foreach (Battler battler in battlers) { if (battler.battlerTeam != user.battlerTeam) targetList.Add(battler); }
        }
        else if (originRange == AttackRange.AllEnemy)
        {
            foreach (Battler battler2 in battlers) { if (battler2.battlerTeam != user.battlerTeam) targetList.Add(battler2); }
        }
        else if (originRange == AttackRange.Self) { targetList.Add(user); }
        else if (originRange == AttackRange.SingleFriend || originRange == AttackRange.AllFriend)
        {
            // Both friend ranges return every same-team battler, including the user.
            foreach (Battler battler3 in battlers) { if (battler3.battlerTeam == user.battlerTeam) targetList.Add(battler3); }
        }
        // Any range not handled above yields an empty list.
        return targetList;
    }

    internal void OnPlayerOkAllCommand()
    {
        // A round is refused while a command token is still open or enemy commands are already
        // queued, which keeps a second enemy command set and a speed reroll out of one round.
        if ((_flowCmdSeq > 0 && _flowCmdClosedSeq != _flowCmdSeq) || AnyEnemyCommandQueued())
        {
            UnityEngine.Debug.LogWarning("[Battle] 这一轮已经开过打/上一轮尚未收尾 → 忽略本次\"再开打\"（防止一轮塞进两套敌人指令 / 重掷速度）〔令牌=" + _flowCmdClosedSeq + "/" + _flowCmdSeq + " 敌人指令在队=" + AnyEnemyCommandQueued() + "〕");
            return;
        }
        if (BattleRules.LocalArena)
        {
            // In the local arena _roundExecuting blocks double submission. Online matches submit
            // the player team's non-null commands, and offline ones queue arena commands in a
            // coroutine.
            if (_roundExecuting) return;
            _roundExecuting = true;
            if (HunterArenaPreview.InOnlineMatch)
            {
                HunterArenaPreview.SubmitOnlineRound(this,
                    commandingBattlers.Where(entry => entry.Item1.battlerTeam == BattlerTeam.Player)
                        .SelectMany(entry => entry.Item2.Where(command => command != null)));
                return;
            }
            StartCoroutine(QueueArenaCommands());
            return;
        }
        ExecuteQueuedCommands();
    }

    void ExecuteQueuedCommands()
    {
        // The round is marked executing first, and in a lockstep window mates are told the command
        // window has closed.
        _roundExecuting = true;
        if (LockstepWindow)
            TeamBattleClient.BroadcastCmdWindow("cmdClose", "");
        foreach (Battler battler in battlers)
        {
            // During a world boss extra action, battlers skip turn start, speed refresh and enemy
            // command generation.
            if (TorsaVia.WorldBoss.WorldBossBreakBenefits.State?.InExtraAction ?? false) continue;
            battler.OnBigTurnStart();
            battler.RefreshTurnSpeed();
            if (battler.battlerTeam == BattlerTeam.Enemy && !TeamBattleClient.IsRemoteControlled(battler))
            {
                // An enemy's action count starts from its config and is adjusted by two buff
                // functions in turn; remotely controlled enemies get no locally generated command.
                battler.actionTimersLeft = battler.enemyConfig.commandTimers;
                battler.actionTimersLeft = BuffUtil.wanbahua2(battler.actionTimersLeft, battler);
                battler.actionTimersLeft = BuffUtil.legend_gaosu2(battler.actionTimersLeft, battler);
                OnNewBattleCommand(battler, null);
            }
        }
        // Ordering runs after the enemy commands are added, so they are sorted together with
        // player commands.
        commandingBattlers = BattleInitiative.Order(commandingBattlers, TorsaVia.WorldBoss.WorldBossBattle.Active, TorsaVia.WorldBoss.WorldBossBreakBenefits.State?.InExtraAction != true);
        foreach (var item in commandingBattlers)
        {
            if (item.Item1.UsesActorBattleRules && item.Item2.Count > 0)
            {
                // Only the first command of a battler using actor rules decides a defend or cover
                // buff, applied before any command runs.
                if (item.Item2[0].originType == BattleCommanType.Fangyu) item.Item1.AddBuff(BuffID.fangyu, 1);
                else if (item.Item2[0].originType == BattleCommanType.Yanhu) item.Item1.AddBuff(BuffID.yanhu, 1);
            }
        }
        HandleBattlerCommand();
    }

    void ExecActionOrFinish(UnityEngine.GameObject actionObj, BattleCommand bc, UnityEngine.Events.UnityAction onDone, string what)
    {
        // Records the command as executing, then runs its I_Action. finishOnce latches, so
        // completion runs once even when the action both throws and calls back; it uses onDone if
        // given, else OnFinishOneCommand.
        _executingCommand = bc;
        // Event-log failures are swallowed, so logging cannot stop execution.
        try { BattleEventLog.AddAct(bc); } catch { }
        I_Action ia = (actionObj != null) ? actionObj.GetComponent<I_Action>() : null;
        if (ia != null)
        {
            bool latched = false;
            UnityEngine.Events.UnityAction finishOnce = () =>
            {
                if (latched) { UnityEngine.Debug.LogWarning("[Battle] 一条指令被重复收尾（动作脚本既抛了异常、演出协程又回调了一次）→ 忽略后一次"); return; }
                latched = true;
                if (onDone != null) onDone();
                else StartCoroutine(OnFinishOneCommand());
            };
            try
            {
                TorsaVia.WorldBoss.WorldBossBreakBenefits.BeforeAction(bc);
                ia.Excute(bc, finishOnce);
            }
            catch (Exception ex)
            {
                string who = (bc != null && bc.user != null) ? bc.user.battlerName : "?";
                UnityEngine.Debug.LogError("[Battle] ★动作执行抛异常 → 收尾这条指令并让回合继续流转（原行为=整场卡死） act=" + ia.GetType().Name + " who=" + who + " err=" + ex.Message + "\n" + ex.StackTrace);
                // An exception finishes the command through the latch, so the round keeps moving.
                finishOnce();
            }
            return;
        }
        // Without an I_Action the command is logged by item id or origin id and finished at once,
        // with no presentation.
        string what2 = bc != null ? (bc.itemInstance != null ? bc.itemInstance.id : bc.originId) : "?";
        UnityEngine.Debug.LogWarning("[Battle] 动作对象缺失 → 跳过行动演出并直接结束这条指令（防止卡死）："
            + what + " id=" + what2 + " go=" + (actionObj != null ? actionObj.name : "(null)")
            + "（该物品多半是热更注册的裸对象，给它配一个带 I_Action 的 prefab 就不会再走这条兜底）");
        if (onDone != null) onDone();
        else StartCoroutine(OnFinishOneCommand());
    }
}
