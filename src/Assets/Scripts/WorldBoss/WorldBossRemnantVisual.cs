/*
 * Runs a remnant attack's battle visual as a coroutine. The actor first enters a cast pose facing
 * its first target. It then replays the lowest-id human weapon action that has the requested
 * attack property, or plays a fallback sound and waits 0.3 s when no such weapon exists. The pose
 * is finished in a finally block, so it ends whether the replay completes or throws.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    public static class WorldBossRemnantVisual
    {
        public static IEnumerator Play(Battler actor, IList<Battler> targets, AttackProperty property)
        {
            if (actor == null || targets == null) yield break;
            if (targets.Count == 0) yield break;
            // Sorting by ascending id makes the pick the same on every run, whatever order the
            // dictionary enumerates in. Only items that carry an I_Action component qualify, and
            // the result is null when none match.
            ItemData act = DataUtil.itemDataDic.Values
                .Where(delegate (ItemData d) { return d != null && d.itemType == ItemType.HumanWeapon && d.attackProperty == property; })
                .OrderBy(delegate (ItemData d) { return d.id; })
                .FirstOrDefault(delegate (ItemData d) { return d.GetComponent<I_Action>() != null; });
            // Facing comes from the horizontal offset from actor to first target, for example
            // actor at x=2 and target at x=-1 gives -3. A null first target falls back to 1.
            WorldBossCastMotion.Begin(actor, 0.7f, targets[0] == null
                ? 1f : targets[0].transform.position.x - actor.transform.position.x);
            try
            {
            if (act != null)
            {
                // Null targets are dropped before the replay, and the action component's class
                // name is passed along with the item id.
                yield return BattleFxReplay.PlayAct(actor, act.id, "HumanWeapon",
                    targets.Where(delegate (Battler b) { return b != null; }).ToList(), 1, 0,
                    act.GetComponent<I_Action>().GetType().Name);
            }
            else
            {
                // Gas and Fire each have their own sound name, and every other property uses
                // normalDef; a missing clip or audio manager only skips the sound.
                string se = property == AttackProperty.Gas ? "气体"
                    : property == AttackProperty.Fire ? "huoyanqiang" : "normalDef";
                AudioClip clip = Resources.Load<AudioClip>("Audio/SE/" + se);
                if (clip != null) AudioSEManager.GetInstance()?.PlaySE(clip);
                yield return new WaitForSeconds(0.3f);
            }
            }
            finally { if (actor != null) WorldBossCastMotion.Finish(actor); }
        }
    }
}
