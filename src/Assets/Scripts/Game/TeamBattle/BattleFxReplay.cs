/*
 * Replays an attack's visuals on a machine that does not settle damage: it looks up a weapon
 * config prefab and an attack action by item key, then for each shot plays the muzzle effect at a
 * fire position and, for each target, the flight, an impact callback and the hit effect.
 * PlayHitTail plays only the flight and hit for one target that arrives later, after PlayAct ran
 * with no targets. Every wait goes through WaitFor or Wait, which count time scaled by
 * PresentationSpeed. WaitFor also gives up after AnimTimeoutSeconds, so an effect that never
 * reports completion cannot stall the caller. CleanupHoldWeapon removes the hand-held weapon
 * object that PlayAct may attach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 参战端的出手演出回放：主机广播 act（谁、用什么、打谁、几发、哪个炮位）后，本机只播动画、不结算——
/// 伤害、血量和状态由随后的伤害帧落地。
/// 演出素材取 Prefab/BattleWeaponConfig/&lt;物品id&gt;：fireFly 枪口、fireFly2 弹道、defAnim 命中；
/// 音效取物品预制体上攻击动作（BaseAtkAction）的 atkAC / defAC。没有武器配置的出手（怪物动作等）只按节拍走。
/// PresentationSpeed：回放追赶倍速（队列积压时 TeamBattleRemote 调高），各演出脚本按它加快。
/// </summary>
public static class BattleFxReplay
{
    /// <summary>
    /// Read at each wait and at flight setup, always clamped to at least 1, so it can only speed
    /// playback up: at 2 the 0.25 s beat ends after 0.125 real seconds.
    /// </summary>
    public static float PresentationSpeed = 1f;

    private const string HoldWeaponName = "holdWeapon";
    /// <summary>
    /// Used only when there is no flight asset, so target-less or config-less acts still take a
    /// visible amount of time per target.
    /// </summary>
    private const float BeatSeconds = 0.25f;         // 没有弹道素材时一发的节拍
    /// <summary>
    /// Counted in scaled time, so at PresentationSpeed 3 a silent animation is abandoned after
    /// about 1 real second.
    /// </summary>
    private const float AnimTimeoutSeconds = 3f;     // 单段动画最长等待，素材没回调也不卡住回放队列

    /// <summary>这个出手能不能按命中帧逐段驱动（每来一条伤害帧播一次弹道+命中）：要有可播的弹道或命中素材。</summary>
    internal static bool SupportsHitDrivenPlayback(Battler actor, string key, string kind, string actObj)
    {
        if (actor == null || string.IsNullOrEmpty(key))
        {
            return false;
        }
        BattleWeaponConfig bwc = WeaponConfigOf(key);
        // Either asset is enough, because hit-driven playback plays only the flight and hit parts;
        // a config with only a muzzle effect returns false.
        return bwc != null && (bwc.fireFly2 != null || bwc.defAnim != null);
    }

    /// <summary>
    /// 整段回放一次出手：times 发，每发依次打 targets；每发落点时调 impact（按命中帧驱动时由它落伤害）。
    /// targets 为空时只播开火，命中段等伤害帧用真目标补（PlayHitTail）。
    /// </summary>
    internal static IEnumerator PlayAct(Battler actor, string key, string kind, List<Battler> targets,
        int times, int hole, string actObj, Action<Battler> impact = null)
    {
        if (actor == null)
        {
            yield break;
        }
        BattleWeaponConfig bwc = WeaponConfigOf(key);
        BaseAtkAction sounds = AttackActionOf(key);
        // The weapon is attached only for human-weapon commands that have a config, and only when
        // none is present, so repeated acts do not stack copies.
        if (bwc != null && kind == BattleCommanType.HumanWeapon.ToString() && actor.transform.Find(HoldWeaponName) == null)
        {
            ActionUtil.PlayerHoldWeapon(key, actor);
        }
        // A times value of zero or less still plays one shot.
        int shots = Mathf.Max(1, times);
        for (int shot = 0; shot < shots; shot++)
        {
            // Checked before every shot, so the remaining shots are skipped once the actor is
            // destroyed or reaches 0 hp mid-sequence.
            if (actor == null || actor.GetHp() <= 0)
            {
                yield break;
            }
            // Recomputed each shot because the hold weapon, tank hole children or their active
            // state may change between shots.
            Vector3 firePos = FirePosOf(actor, hole);
            if (sounds != null)
            {
                actor.PlaySE(sounds.atkAC);
            }
            yield return PlayAnimAt(bwc != null ? bwc.fireFly : null, firePos, actor);
            // With no targets only the muzzle plays; the continue also skips the 0.18 s pause, so
            // target-less shots run back to back.
            if (targets == null || targets.Count == 0)
            {
                continue;
            }
            foreach (Battler target in targets)
            {
                if (target == null)
                {
                    continue;
                }
                yield return PlayFlight(bwc, firePos, target);
                // Called after the flight arrives and before the hit effect, so damage applied by
                // the caller lands when the projectile reaches the target.
                impact?.Invoke(target);
                yield return PlayImpact(bwc, sounds, target);
            }
            if (shot + 1 < shots)
            {
                yield return Wait(0.18f);
            }
        }
    }

    /// <summary>
    /// 命中段补播：act 当时没带目标（只播了开火），伤害帧到了再按真目标播弹道和命中。
    /// firstHit=false 表示同一次出手的后续几发，先补一次开火。落点时调 hitReaction(0)。
    /// </summary>
    internal static IEnumerator PlayHitTail(Battler attacker, string key, Battler target, bool firstHit,
        string actObj, int hole, Action<float> hitReaction)
    {
        // The reaction is still called with 0 so a caller that waits for the hit is released even
        // when nothing can be shown.
        if (attacker == null || target == null)
        {
            hitReaction?.Invoke(0f);
            yield break;
        }
        BattleWeaponConfig bwc = WeaponConfigOf(key);
        BaseAtkAction sounds = AttackActionOf(key);
        Vector3 firePos = FirePosOf(attacker, hole);
        // The first hit reuses the muzzle effect PlayAct already showed; later hits of the same
        // act replay the fire sound and muzzle first.
        if (!firstHit)
        {
            if (sounds != null)
            {
                attacker.PlaySE(sounds.atkAC);
            }
            yield return PlayAnimAt(bwc != null ? bwc.fireFly : null, firePos, attacker);
        }
        yield return PlayFlight(bwc, firePos, target);
        hitReaction?.Invoke(0f);
        yield return PlayImpact(bwc, sounds, target);
    }

    /// <summary>收掉回放时挂上的手持武器。</summary>
    internal static void CleanupHoldWeapon(Battler actor)
    {
        if (actor == null)
        {
            return;
        }
        Transform hold;
        // SetParent(null) is needed because Destroy only takes effect at the end of the frame;
        // without detaching, Find would return the same child forever.
        while ((hold = actor.transform.Find(HoldWeaponName)) != null)
        {
            hold.SetParent(null);
            hold.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(hold.gameObject);
        }
    }

    static BattleWeaponConfig WeaponConfigOf(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }
        GameObject prefab = PrefabUtil.GetBattleWeaponConfig(key);
        // Null when no prefab exists for the key or it lacks the component; callers then fall back
        // to beats with no effects.
        return prefab != null ? prefab.GetComponent<BattleWeaponConfig>() : null;
    }

    static BaseAtkAction AttackActionOf(string key)
    {
        ItemData itemData;
        if (string.IsNullOrEmpty(key) || !DataUtil.TryGetItemData(key, out itemData) || itemData == null)
        {
            return null;
        }
        // Sounds come from the attack action on the item's object; an unknown key yields null and
        // no sound plays.
        return itemData.gameObject.GetComponent<BaseAtkAction>();
    }

    // 开火点：手持武器的枪口 > 战车对应炮位 > 单位的 firepos 挂点
    static Vector3 FirePosOf(Battler actor, int hole)
    {
        // The hold weapon's first child is taken as the muzzle. The hole index is zero-based,
        // while tank children and fire-pos names are one-based: hole 0 looks up "hole1" and fire
        // pos "1".
        Transform hold = actor.transform.Find(HoldWeaponName);
        if (hold != null)
        {
            return hold.childCount > 0 ? hold.GetChild(0).position : hold.position;
        }
        Transform tank = actor.transform.Find("TankInstance");
        Transform holeRoot = tank != null ? tank.Find("hole" + (hole + 1)) : null;
        if (holeRoot != null)
        {
            // The first active child under the hole wins; with none active, the hole root itself
            // is used.
            foreach (Transform child in holeRoot)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    return child.position;
                }
            }
            return holeRoot.position;
        }
        return actor.GetFirePos((hole + 1).ToString());
    }

    static IEnumerator PlayAnimAt(GameObject prefab, Vector3 pos, Battler facing)
    {
        if (prefab == null)
        {
            yield break;
        }
        GameObject fx = UnityEngine.Object.Instantiate(prefab);
        fx.transform.position = pos;
        // Actors on the enemy side get the effect turned 180 degrees about Y so it faces the other
        // way.
        if (facing != null && facing.battlerTeam == BattlerTeam.Enemy)
        {
            fx.transform.rotation = Quaternion.Euler(0, 180, 0);
        }
        AnimZhupao zhupao = fx.GetComponent<AnimZhupao>();
        if (zhupao != null)
        {
            // The two callbacks shift the facing actor 0.1 along x and then set the offset back to
            // zero.
            zhupao.Init(() => { facing.Offset(new Vector3(0.1f, 0, 0)); }, () => { facing.Offset(new Vector3(0, 0, 0)); });
        }
        yield return RunAnim(fx);
    }

    static IEnumerator PlayFlight(BattleWeaponConfig bwc, Vector3 from, Battler target)
    {
        if (bwc == null || bwc.fireFly2 == null)
        {
            yield return Wait(BeatSeconds);
            yield break;
        }
        GameObject fly = UnityEngine.Object.Instantiate(bwc.fireFly2);
        fly.transform.position = from;
        AnimMove move = fly.GetComponent<AnimMove>();
        if (move != null)
        {
            // Speed 3 multiplied by PresentationSpeed: at speed 2 the flight moves at 6. Without
            // AnimMove the object is simply placed at the target before its animation runs.
            move.Init(from, target.GetDefAnimPos(false), 3f * Mathf.Max(1f, PresentationSpeed));
        }
        else
        {
            fly.transform.position = target.GetDefAnimPos(false);
        }
        yield return RunAnim(fly);
    }

    static IEnumerator PlayImpact(BattleWeaponConfig bwc, BaseAtkAction sounds, Battler target)
    {
        if (target == null)
        {
            yield break;
        }
        if (sounds != null)
        {
            target.PlaySE(sounds.defAC);
        }
        if (bwc == null || bwc.defAnim == null)
        {
            yield break;
        }
        bool done = false;
        // Completion comes from HandleDefAnim's callback, bounded by the shared timeout.
        ActionUtil.HandleDefAnim(target, bwc.defAnim, false, () => { done = true; });
        yield return WaitFor(() => done);
    }

    // 播一段 I_Anim 并等它回调（或超时），播完收掉物体
    static IEnumerator RunAnim(GameObject fx)
    {
        I_Anim anim = fx.GetComponent<I_Anim>();
        if (anim == null)
        {
            // An object without I_Anim is destroyed at once and nothing is waited on.
            UnityEngine.Object.Destroy(fx);
            yield break;
        }
        bool done = false;
        anim.AnimStart(() => { done = true; });
        yield return WaitFor(() => done);
        // The animation may have destroyed its own object already; the Unity null check skips
        // cleanup in that case.
        if (fx != null)
        {
            fx.SetActive(false);
            UnityEngine.Object.Destroy(fx);
        }
    }

    static IEnumerator WaitFor(Func<bool> done)
    {
        float waited = 0f;
        while (!done() && waited < AnimTimeoutSeconds)
        {
            // Time keeps accruing even when done never turns true, which is what enforces the
            // timeout.
            waited += Time.deltaTime * Mathf.Max(1f, PresentationSpeed);
            yield return null;
        }
    }

    static IEnumerator Wait(float seconds)
    {
        float waited = 0f;
        while (waited < seconds)
        {
            // Same scaling as WaitFor, so the 0.18 s shot gap and the 0.25 s beat both shrink
            // under catch-up speed.
            waited += Time.deltaTime * Mathf.Max(1f, PresentationSpeed);
            yield return null;
        }
    }
}
