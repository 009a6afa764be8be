/*
 * Runs a multi-shot attack as a chain of callbacks. OnExcute resolves targets, records the first
 * target's team, equips the hold weapon, lets the subclass set the fire position, shows the attack
 * message and starts PlayShot at index 0. Each PlayShot re-checks the targets, checks and spends
 * ammo, and plays the fire animation, or a skin or bay variant. PlayTarget then visits the targets
 * one by one and queues hits in templist, and HandleDamage applies those hits before a short wait
 * leads to the next shot. Subclasses plug in through the virtual hooks, and each hook must invoke
 * its callback or the chain stalls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

/// 攻击基类
/// NOTICE 迁移的坑：「处理目标 → 弹药判定 → 开火动画 → 处理伤害 → 收尾」的状态机就是攻击的灵魂。
///   弹药按 originTimesMod 间隔扣减，holdWeapon=false 时绝不销毁武器挂点。
/// - holdWeapon：transform.Find("holdWeapon") 找到后才销毁，防手持附件缺失
/// - TryConsumeShot：每发是否开火的入口；NOTICE：PlayShot 
///   里扣弹药为 index%originTimesMod==0，改次数逻辑要同步两处
public class BaseAtkAction : MonoBehaviour
{
    public bool holdWeapon;
    public bool needAmmo;
    public AudioClip atkAC;
    public AudioClip defAC;

    protected BattleCommand bc;
    protected BattleWeaponConfig bwc;
    /// <summary>
    /// Hits queued by PlayTarget for the current shot and taken front-first by HandleDamage. The
    /// list is cleared at the start of every shot.
    /// </summary>
    protected List<(Battler, DamageInput)> templist;
    /// <summary>
    /// Set once FinishAttack has run, so several finish paths within one attack call done only
    /// once. OnExcute resets it.
    /// </summary>
    bool hasFinishAnim;
    /// <summary>
    /// Team of the first resolved target. LiveShotTargets uses it to pick a replacement even when
    /// no previous target is left.
    /// </summary>
    BattlerTeam? shotTargetTeam;
    /// <summary>
    /// Fire point set by the subclass's onCalcFirePos callback, and recomputed after a bay opens.
    /// </summary>
    protected Vector3 firepos;

    public void OnExcute(BattleCommand bc, UnityAction onActionFinish, UnityAction onCalcFirePos)
    {
        hasFinishAnim = false;
        this.bc = bc;
        this.templist = new List<(Battler, DamageInput)>();
        HandleTargets(() =>
        {
            // Read after HandleTargets, so it reflects the filtered or randomly chosen targets. It
            // is null when none were found.
            shotTargetTeam = bc.targets.Count > 0 ? (BattlerTeam?)bc.targets[0].battlerTeam : null;
            HandleHoldWeapon();
            // Runs after HandleHoldWeapon and before any shot, so firepos is set before
            // HandleFireAnim reads it.
            onCalcFirePos();
            string handleBattleMsg = HandleBattleMsg();
            // A follow-up replay skips the message panel and the affix texts, and fires at once.
            if (bc.arenaReplayFollowUp)
            {
                PlayShot(0, onActionFinish);
                return;
            }
            BattleMsgPanel.GetInstance().Open(handleBattleMsg, true, () =>
            {
                // Affix texts are shown only for live actions, never during an arena replay.
                if (!bc.arenaReplay && bc.doubleAffixTriggered)
                {
                    BattleCombatText.Trigger(bc.user, BuffID.affix_shuangdan);
                }
                if (!bc.arenaReplay && !string.IsNullOrEmpty(bc.procAffixId))
                {
                    BattleCombatText.Trigger(bc.user, bc.procAffixId);
                }
                PlayShot(0, onActionFinish);
            });
        });
    }

    void FinishAttack(UnityAction done)
    {
        if (hasFinishAnim)
        {
            return;
        }
        hasFinishAnim = true;
        if (this.holdWeapon)
        {
            Transform holdTransform = this.bc.user.transform.Find("holdWeapon");
            if (holdTransform != null)
            {
                holdTransform.gameObject.SetActive(false);
                Object.Destroy(holdTransform.gameObject);
            }
        }
        done();
    }

    internal static List<Battler> LiveShotTargets(List<Battler> previous,
        List<Battler> available, BattlerTeam? fallbackTeam = null)
    {
        // Keeps the previous targets that are alive and still in available, and drops duplicates;
        // for example, [A, A, dead B] becomes [A].
        List<Battler> targets = previous
            .Where(b => b != null && b.GetHp() > 0 && available.Contains(b))
            .Distinct().ToList();
        if (targets.Count > 0)
        {
            return targets;
        }

        // When none survive, one random living member replaces them. The member comes from
        // fallbackTeam if given, otherwise from the team of the first non-null previous target.
        // With neither, the empty list is returned.
        Battler original = previous.FirstOrDefault(b => b != null);
        if (original == null && !fallbackTeam.HasValue)
        {
            return targets;
        }
        BattlerTeam team = fallbackTeam ?? original.battlerTeam;
        List<Battler> replacement = available
            .Where(b => b != null && b.battlerTeam == team && b.GetHp() > 0)
            .ToList();
        if (replacement.Count > 0)
        {
            targets.Add(replacement[Random.Range(0, replacement.Count)]);
        }
        return targets;
    }

    void PlayShot(int index, UnityAction done)
    {
        var battle = BattleManager.GetInstance();
        // A replay that has been superseded returns without calling done, so its chain simply
        // stops.
        if (bc.arenaReplay && !battle.IsCurrentArenaReplay(bc))
        {
            return;
        }
        battle.NoteFlowBeat();
        // A replay's own shot count overrides originTimes; for example, originTimes 3 with
        // arenaReplayShotCount 1 fires a single shot.
        if (index >= (bc.arenaReplayShotCount ?? bc.originTimes))
        {
            FinishAttack(done);
            return;
        }
        // Replays only drop targets that are dead or gone from the battle and never retarget. Live
        // attacks go through LiveShotTargets instead.
        var targets = bc.arenaReplayShotCount.HasValue
            ? bc.targets.Where(target => target != null && target.GetHp() > 0
                && battle.battlers.Contains(target)).ToList()
            : LiveShotTargets(bc.targets, battle.battlers, shotTargetTeam);
        if (targets.Count == 0)
        {
            FinishAttack(done);
            return;
        }
        // Writing the list back narrows the command's targets, so the next shot starts from this
        // shot's survivors.
        bc.targets = targets;
        // Captures the current command so that the replay checks in later callbacks test this
        // shot's command, even if OnExcute reassigns the bc field.
        BattleCommand shotCommand = bc;
        bool ArenaShotStillValid()
        {
            return !shotCommand.arenaReplay || battle.IsCurrentArenaReplay(shotCommand);
        }
        // originTimesMod：每 originTimesMod 发才耗 1 发弹药，但每发都开炮/都走伤害
        if (!bc.arenaReplay && needAmmo && index % Mathf.Max(1, bc.originTimesMod) == 0 && bc.itemInstance.ammoNum == 0)
        {
            // Ammo is checked only on shots that would spend it. With originTimesMod 3, shots 0
            // and 3 need ammo while shots 1, 2, 4 and 5 fire free. Mathf.Max turns a mod of 0 into
            // 1, so the modulo never divides by zero.
            FinishAttack(done);
            return;
        }
        // A shot refused by TryConsumeShot is skipped without sound, ammo or damage, and control
        // moves straight to the next index. The ammo check above still applies to that shot.
        if (!bc.arenaReplay && !TryConsumeShot(index))
        {
            PlayShot(index + 1, done);
            return;
        }
        templist.Clear();
        bool userSkinOwns = WorldBossVehicleSkins.Selected(bc);
        ApprovedVehicleVisual bay = userSkinOwns ? null : ApprovedVehicleVisual.CrimsonBayFor(bc);
        // The default attack sound is skipped in three cases: a bay will open (the sound plays
        // after it opens), ThunderAttackPresentation is ready, or the selected skin's family is
        // crimson.
        if (bay == null && !ThunderAttackPresentation.Ready(bc)
            && (!userSkinOwns
                || WorldBossVehicleSkins.For(bc.user)?.family != "crimson"))
        {
            bc.user.PlaySE(atkAC);
        }
        // Uses the same modulus as the ammo check, so 6 shots with originTimesMod 3 spend 2 ammo.
        // Each spend is broadcast with the new ammo count.
        if (!bc.arenaReplay && needAmmo && index % Mathf.Max(1, bc.originTimesMod) == 0)
        {
            bc.itemInstance.ammoNum--;
            TeamBattleClient.BroadcastCost(bc.user, "Ammo", bc.itemInstance.id,
                bc.itemInstance.ammoNum, bc.holeIndex);
        }
        if (!bc.arenaReplay)
        {
            TankChargeAffixes.PrepareShot(bc);
        }
        UnityAction launch = () =>
        {
            if (!ArenaShotStillValid())
            {
                return;
            }
            PlayTarget(targets, 0, () =>
            {
                if (!ArenaShotStillValid())
                {
                    return;
                }
                HandleDamage(() =>
                {
                    if (!ArenaShotStillValid())
                    {
                        return;
                    }
                    // A single-shot replay ends here and skips the pause.
                    if (shotCommand.arenaReplayShotCount == 1)
                    {
                        FinishAttack(done);
                        return;
                    }
                    // The next shot starts after a 0.18 wait, and only if the replay is still
                    // current.
                    battle.WaitCommon(0.18f, () =>
                    {
                        if (ArenaShotStillValid())
                        {
                            PlayShot(index + 1, done);
                        }
                    });
                }, 0);
            });
        };
        // Fire presentation is chosen in order: a vehicle-skin effect that accepts launch, then
        // the bay coroutine, then the subclass's HandleFireAnim.
        if (WorldBossVehicleSkinFx.TryFire(bc, launch))
        {
            return;
        }
        if (bay != null)
        {
            bc.user.StartCoroutine(OpenCrimsonBayAndFire(bay, launch));
            return;
        }
        HandleFireAnim(launch);
    }

    IEnumerator OpenCrimsonBayAndFire(ApprovedVehicleVisual bay, UnityAction launch)
    {
        yield return bay.OpenCrimsonBay();
        // Once the bay is open, firepos is recomputed and the attack sound skipped earlier is
        // played.
        firepos = bc.GetTankFirePos();
        bc.user.PlaySE(atkAC);
        HandleFireAnim(() =>
        {
            bay.CloseCrimsonBayAfterLaunch();
            launch();
        });
    }

    void PlayTarget(List<Battler> targets, int index, UnityAction done)
    {
        if (index >= targets.Count)
        {
            done();
            return;
        }
        var target = targets[index];
        // Null or dead targets are skipped with no projectile and no queued hit.
        if (target == null || target.GetHp() <= 0)
        {
            PlayTarget(targets, index + 1, done);
            return;
        }
        // Each target gets a Normal DamageInput queued in templist, so its damage waits for
        // HandleDamage after all targets have been visited.
        DamageInput hit = new DamageInput(bc, target, DamageType.Normal);
        templist.Add((target, hit));
        UnityAction impact = () =>
        {
            if (hit.bc.arenaReplay && !BattleManager.GetInstance().IsCurrentArenaReplay(hit.bc))
            {
                return;
            }
            BattleManager.GetInstance()?.NoteFlowBeat();
            // A target for which WorldBossBattle.IsFixed is true is taken off the queue and
            // damaged at once, while its impact visuals play.
            if (WorldBossBattle.IsFixed(target))
            {
                templist.Remove((target, hit));
                bool damageDone = false;
                bool visualDone = false;
                bool continued = false;
                // Moves on only after both damage and visuals have reported, and only once.
                UnityAction next = () =>
                {
                    if (continued || !damageDone || !visualDone)
                    {
                        return;
                    }
                    continued = true;
                    PlayTarget(targets, index + 1, done);
                };
                BattleManager.GetInstance().ApplyDamageCommon(hit, () =>
                {
                    damageDone = true;
                    next();
                }, false);
                PlayImpact(target, hit, () =>
                {
                    visualDone = true;
                    next();
                });
                return;
            }
            // Other targets only play the impact here; their damage stays queued.
            PlayImpact(target, hit, () =>
            {
                if (!hit.bc.arenaReplay
                    || BattleManager.GetInstance().IsCurrentArenaReplay(hit.bc))
                {
                    PlayTarget(targets, index + 1, done);
                }
            });
        };
        // A skin travel effect replaces HandleFlyAnim when TryTravel accepts it.
        if (WorldBossVehicleSkinFx.TryTravel(bc, target, impact))
        {
            return;
        }
        HandleFlyAnim(target, impact);
    }

    void PlayImpact(Battler target, DamageInput hit, UnityAction done)
    {
        // The defence sound is skipped whenever WorldBossVehicleSkins.Selected is true.
        if (!WorldBossVehicleSkins.Selected(bc))
        {
            target.PlaySE(defAC);
        }
        BattleHitReaction.Present(hit);
        // Guards impactDone so done runs once even if several presentation paths report
        // completion.
        bool completed = false;
        UnityAction impactDone = () =>
        {
            if (completed)
            {
                return;
            }
            completed = true;
            BattleManager.GetInstance()?.NoteFlowBeat();
            done();
        };
        // Impact is tried in order: skin impact (which still runs HandleDefAnim inside
        // PreserveOriginalHit), then activity-reward impact, then plain HandleDefAnim.
        if (WorldBossVehicleSkinFx.TryImpact(bc, target, () =>
            WorldBossVehicleSkinFx.PreserveOriginalHit(target, () =>
                HandleDefAnim(target, hit, impactDone))))
        {
            return;
        }
        if (!WorldBossActivityRewards.TryImpact(bc, target, impactDone))
        {
            HandleDefAnim(target, hit, impactDone);
        }
    }

    /// <summary>
    /// The base version accepts every shot; overrides can skip single indices.
    /// </summary>
    protected virtual bool TryConsumeShot(int index)
    {
        return true;
    }

    /// <summary>
    /// The delay grows linearly; for example, i = 3 gives 1.2.
    /// </summary>
    public virtual float GetWaitTime(int i)
    {
        return 0.4f * i;
    }

    public virtual void HandleTargets(UnityAction onfinish)
    {
        // The filtered list replaces the command's targets. When it is empty, random targets are
        // fetched through a callback before onfinish runs.
        bc.targets = BattleCommand.FilterTargets(bc.targets);
        if (bc.targets.Count == 0)
        {
            ActionUtil.GetRandomTargetsForBC(bc, (List<Battler> rlist) =>
            {
                bc.targets = rlist;
                if (!bc.arenaReplay)
                {
                    TeamBattleClient.NoteActionTargetsResolved(bc);
                }
                onfinish();
            });
        }
        else
        {
            if (!bc.arenaReplay)
            {
                TeamBattleClient.NoteActionTargetsResolved(bc);
            }
            onfinish();
        }
    }

    /// <summary>
    /// 处理武器
    /// </summary>
    public virtual void HandleHoldWeapon()
    {
        if (holdWeapon)
        {
            bwc = ActionUtil.PlayerHoldWeapon(bc.itemInstance.id, bc.user);
        }
    }

    /// <summary>
    /// 战斗消息
    /// </summary>
    public virtual string HandleBattleMsg()
    {
        return bc.user.GetMsgAtk();
    }

    /// <summary>
    /// 开火动画
    /// </summary>
    public virtual void HandleFireAnim(UnityAction onfinish)
    {
        // The base hooks complete at once. Overrides must call onfinish or the attack never
        // continues.
        onfinish();
    }

    /// <summary>
    /// 飞行动画
    /// </summary>
    /// <param name="target"></param>
    /// <param name="onfinish"></param>
    public virtual void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        onfinish();
    }

    /// <summary>
    /// 受击动画
    /// </summary>
    public virtual void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        onfinish();
    }

    /// <summary>
    /// 处理伤害
    /// </summary>
    /// <param name="onfinish"></param>
    public virtual void HandleDamage(UnityAction onfinish, int handleIndex)
    {
        // Applies the queued hits one at a time in queue order, waiting for each ApplyDamageCommon
        // callback before taking the next.
        if (templist.Count > 0)
        {
            var temp = templist[0];
            templist.RemoveAt(0);
            if (temp.Item1 != null && temp.Item1.GetHp() > 0)
            {
                BattleManager.GetInstance().ApplyDamageCommon(temp.Item2, () =>
                {
                    // handleIndex counts every consumed entry, including skipped dead ones. The
                    // last argument is therefore false only for the first entry.
                    HandleDamage(onfinish, handleIndex + 1);
                }, handleIndex != 0);
            }
            else
            {
                HandleDamage(onfinish, handleIndex + 1);
            }
        }
        else
        {
            onfinish();
        }
    }

}
