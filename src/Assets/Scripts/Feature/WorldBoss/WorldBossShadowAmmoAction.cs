/*
 * Fires a counted ammo item during a world boss battle and plays the boss skill animations.
 * WorldBossShadowAmmoAction trims the requested shot count to what the stack can pay for. For
 * virtual ammo it charges the online service before any shot runs. It then hands off to the
 * inherited OnExcute, which calls TryConsumeShot per shot to take items off the local stack.
 * WorldBossSkillVisual is a coroutine that spawns a cast flash and one projectile per target,
 * moves them on a fixed timeline, plays launch and impact sounds, and destroys them at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossShadowAmmoAction : Action_tiedan, I_Action
    {
        /// <summary>
        /// Set to false at the start of each Excute and to true only after the server charge
        /// succeeds. TryConsumeShot reads it to skip list removal and broadcasting for shots the
        /// server already paid for.
        /// </summary>
        private bool walletPaid;
        public async void Excute(BattleCommand command, UnityAction done)
        {
            // With no stat block, no item or an empty stack, nothing is fired, but done is still
            // invoked so the caller's sequence goes on.
            if (command?.user?.tankStat == null || command.itemInstance == null ||
                command.itemInstance.num <= 0)
            {
                done?.Invoke();
                return;
            }
            // A requested count of zero or less is treated as one shot.
            var originalRequested = Math.Max(1, command.originTimes);
            // For these ammo kinds each item covers exactly one shot, so originTimesMod is forced
            // to 1 before the shot budget is worked out.
            if (BattleTuning.IsPoyingAmmo(command.originId) || command.wbBarrageExtra)
            {
                command.originTimesMod = 1;
            }
            // originTimesMod is the number of shots each item covers. The product is taken in long
            // and clamped to int.MaxValue so a large stack cannot overflow. Example: 2 items at 3
            // shots each give 6 shots, so a request for 10 is cut to 6 and the floating text
            // reports 6.
            long shotAmmoNumber = (long)command.itemInstance.num *
                                   Math.Max(1, command.originTimesMod);
            var availableShots = (int)Math.Min(int.MaxValue, shotAmmoNumber);
            command.originTimes = Math.Min(originalRequested, availableShots);
            if (command.originTimes < originalRequested)
            {
                WorldBossBattleHud.FloatText(command.user,
                    "破影弹不足，本次仅打出" + command.originTimes + "发");
            }
            // Reset before every charge attempt so a value left by an earlier command on this
            // instance is not reused.
            walletPaid = false;
            // Virtual ammo is charged on the server before any shot. Local ammo is instead
            // deducted and broadcast shot by shot in TryConsumeShot.
            if (WorldBossPoyingWallet.IsVirtual(command.itemInstance.id))
            {
                try
                {
                    var service = WorldBossOnlineServices.Current;
                    long ownerAccount;
                    // Each failed precondition is thrown as a WbException so that it shares the
                    // catch below with network failures: no live service, no active battle, this
                    // client not the ledger reporter, or no owner account for the user.
                    if (service == null || !service.Live ||
                        !WorldBossBattle.Active ||
                        !WorldBossBattle.Ledger.Reporter ||
                        !TeamBattleClient.TryOwnerOf(command.user,
                            out ownerAccount))
                    {
                        throw new WbException(-3, "破影弹使用资格尚未确认");
                    }
                    // Rows are items, rounded up from shots: 7 shots at 3 shots per item give (7 +
                    // 2) / 3 = 3 items.
                    var ammoRows =
                        (command.originTimes + Math.Max(1,
                            command.originTimesMod) - 1) /
                        Math.Max(1, command.originTimesMod);
                    await service.Poying("ammo-use",
                        command.itemInstance.id, ammoRows,
                        WorldBossBattle.Ledger.SessionId,
                        ownerAccount);
                    // Reached only when the await completes without throwing.
                    walletPaid = true;
                }
                catch (Exception fault)
                {
                    // On any failure the innermost exception's message is shown, done is called
                    // and no shot is fired, so nothing is deducted locally either.
                    WorldBossBattleHud.FloatText(command.user,
                        fault.GetBaseException().Message);
                    done?.Invoke();
                    return;
                }
            }
            // Hands control to the inherited shot sequence. The delegate sets firepos from the
            // tank's fire position when that sequence invokes it.
            OnExcute(command, done, delegate
            {
                firepos = command.GetTankFirePos();
            });
        }

        /// <summary>
        /// Called with each shot's index. It returns false only when a shot that must take an item
        /// finds the stack empty. With originTimesMod 3, indices 0, 3 and 6 each take one item, and
        /// the shots between them cost nothing.
        /// </summary>
        protected override bool TryConsumeShot(int index)
        {
            if (index % Math.Max(1, bc.originTimesMod) != 0)
            {
                return true;
            }
            if (bc.itemInstance.num <= 0)
            {
                return false;
            }
            // The local count drops for every consuming shot, whether or not the server has
            // already charged for it.
            bc.itemInstance.num--;
            var stat = bc.user.tankStat;
            // Server-paid shots return here, so an empty stack stays in stat.ammos and no shell
            // cost is broadcast for them.
            if (walletPaid)
            {
                return true;
            }
            // An exhausted local stack is removed from the tank's ammo list, then the cost is
            // broadcast with the item id and holeIndex.
            if (bc.itemInstance.num == 0)
            {
                stat.ammos.Remove(bc.itemInstance);
            }
            TeamBattleClient.BroadcastShellCost(bc.user, stat,
                bc.itemInstance.id, bc.holeIndex);
            return true;
        }
    }

    public static class WorldBossSkillVisual
    {
        /// <summary>
        /// Runs boss skills 0 to 2 and passes skill 3 to WorldBossGunMotion. It yields once per
        /// frame until the cast duration passes or caster is destroyed, then destroys every layer
        /// it created.
        /// </summary>
        public static System.Collections.IEnumerator Play(Battler caster,
            System.Collections.Generic.IList<Battler> targets, int skill)
        {
            if (skill == 3)
            {
                yield return WorldBossGunMotion.Play(caster, targets);
                yield break;
            }
            // If the art is not ready, caster or the target list is null, or the skill index is
            // outside 0 to 2, the coroutine ends with no visuals.
            var art = WorldBossArtLayers.Load();
            if (art == null || !art.Ready || caster == null || targets == null ||
                skill < 0 || skill > 2)
            {
                yield break;
            }
            // The flash is parented to the caster, so Layer draws it 6 sorting orders above the
            // caster's own sprite when the caster has a SpriteRenderer.
            var flash = Layer(caster.transform, art, "WorldBossCast", 6);
            var start = Time.time;
            // Seconds from cast start until the projectile appears: 0.41 for skill 0, 0.32 for
            // skill 1 and 0.49 for skill 2.
            var launch = skill == 0 ? .41f : skill == 1 ? .32f : .49f;
            var flights = new System.Collections.Generic.List<SpriteRenderer>();
            var ends = new System.Collections.Generic.List<Vector3>();
            // Fixed muzzle point in the caster's local space. TransformPoint makes it follow the
            // caster's position, rotation and scale.
            var origin = caster.transform.TransformPoint(new Vector3(
                -0.140625f, 2.15625f, -.04f));
            foreach (var target in targets)
            {
                if (target == null)
                {
                    continue;
                }
                // Projectiles have no parent, so they don't move with the caster. Layer therefore
                // puts them on sorting layer 0 at order 30, and the scene move keeps them in the
                // caster's scene.
                var flight = Layer(null, art, "WorldBossProjectile", 30);
                flight.transform.position = origin;
                if (caster.gameObject.scene.IsValid())
                {
                    UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(
                        flight.gameObject, caster.gameObject.scene);
                }
                // Always aim at the visible hull center. An object's own
                // transform.position may be its prefab/model origin outside
                // the visible bounds.
                var visibleBody = WorldBossArtLayers.VisibleBody(target);
                var end = visibleBody == null ? target.transform.position :
                    visibleBody.bounds.center;
                var delta = end - origin;
                // Rotates the sprite about Z so that its X axis points from origin to the target.
                flight.transform.rotation = Quaternion.Euler(0, 0,
                    Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
                // Example: a target 3.5625 units away gives an X scale of 3.5625 / 1.78125 = 2.
                // Any shorter distance keeps scale 1.
                if (skill == 1)
                {
                    // Stretch the beam along X across the full
                    // caster-to-target distance.
                    flight.transform.localScale = new Vector3(Mathf.Max(
                        1f, delta.magnitude / 1.78125f), 1, 1);
                }
                flights.Add(flight);
                ends.Add(end);
            }
            var travel = .24f;
            var launched = false;
            var impacted = false;
            // The cast lasts at least until the projectile lands. For skill 0 that floor is 0.41 +
            // 0.24 = 0.65 seconds.
            var duration = Mathf.Max(art.skills[skill].Duration,
                launch + travel);
            // Facing is the X offset from caster to the first target, or 1 when the list is empty
            // or its first entry is null.
            var facing = targets.Count > 0 && targets[0] != null ?
                targets[0].transform.position.x - caster.transform.position.x : 1;
            WorldBossCastMotion.Begin(caster, duration, facing);
            while (Time.time - start < duration && caster != null)
            {
                var elapsed = Time.time - start;
                if (!launched && elapsed >= launch)
                {
                    launched = true;
                    var cue = Resources.Load<AudioClip>("Audio/SE/" +
                        (skill == 0 ? "laser" : skill == 1 ? "dianguangDEF" :
                        "冰冻"));
                    if (cue != null)
                    {
                        AudioSEManager.GetInstance()?.PlaySE(cue);
                    }
                }
                if (!impacted && elapsed >= launch + travel)
                {
                    impacted = true;
                    ImpactSound(skill);
                }
                if (flash != null)
                {
                    flash.sprite = art.skills[skill].At(elapsed, false);
                }
                // t runs from 0 at launch to 1 at impact and is clamped at both ends.
                var t = Mathf.Clamp01((elapsed - launch) / travel);
                for (var i = 0; i < flights.Count; i++)
                {
                    if (flights[i] == null)
                    {
                        continue;
                    }
                    // Projectiles are visible only between launch and impact.
                    flights[i].gameObject.SetActive(elapsed >= launch &&
                        elapsed < launch + travel);
                    // Each projectile's animation runs 0.11 seconds ahead of the one before it.
                    flights[i].sprite = art.projectiles[skill].At(
                        Mathf.Max(0f, elapsed - launch) + i * (0.11f), true);
                    // The beam sprite is an emitter-to-target SEGMENT. Keep
                    // its center at the center of that path; interpolating a
                    // full-length beam to the target center makes it overshoot
                    // beyond the enemy.
                    flights[i].transform.position = skill == 1 ?
                        (origin + ends[i]) * .5f : Vector3.Lerp(origin, ends[i], t);
                }
                yield return null;
            }
            // Finish runs even if caster was destroyed. The late impact sound below covers a loop
            // that ended before its impact frame while caster still exists.
            WorldBossCastMotion.Finish(caster);
            if (launched && !impacted && caster != null)
            {
                ImpactSound(skill);
            }
            if (flash != null)
            {
                UnityEngine.Object.Destroy(flash.gameObject);
            }
            foreach (var flight in flights)
            {
                if (flight != null)
                {
                    UnityEngine.Object.Destroy(flight.gameObject);
                }
            }
        }

        /// <summary>
        /// Skill 0 and skill 1 each play their own clip, and skill 2 has no impact sound. A missing
        /// clip or sound manager is skipped.
        /// </summary>
        private static void ImpactSound(int skill)
        {
            if (skill != 2)
            {
                var clip = Resources.Load<AudioClip>("Audio/SE/" +
                    (skill == 0 ? "laserdef" : "normalDef"));
                if (clip != null)
                {
                    AudioSEManager.GetInstance()?.PlaySE(clip);
                }
            }
        }

        /// <summary>
        /// Creates a named GameObject with a SpriteRenderer that uses the art material. If the
        /// parent has a SpriteRenderer, the new layer copies its sorting layer and sits order steps
        /// above it; otherwise it uses sorting layer 0 and takes order as an absolute value.
        /// </summary>
        private static SpriteRenderer Layer(Transform parent,
            WorldBossArtLayers art, string name, int order)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sharedMaterial = art.material;
            var actor = parent == null ? null :
                parent.GetComponent<SpriteRenderer>();
            renderer.sortingLayerID = actor == null ? 0 : actor.sortingLayerID;
            renderer.sortingOrder = actor == null ? order : actor.sortingOrder +
                order;
            return renderer;
        }
    }
}
