/*
 * Runs this enemy's turn in two modes decided by the UnderTheGround buff. While buried it either
 * heals itself (half the time) or surfaces, dropping the buff and striking every enemy at once.
 * When not buried it flashes and hits one random enemy. The area attack starts all hit animations
 * together and then applies damage one target after another through HandleDamage, which finishes
 * the action once its list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_Shajiao : MonoBehaviour, I_Action {
    public Material[] matArr;
    public AudioClip atkAC;
    public AudioClip defAC;
    void I_Action.Excute(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish) {
        if (bc.user.GetBuffNum(BuffID.UnderTheGround) != null) {
            // Float Range(0f, 1f), so the 0.5 threshold gives an even split between the heal and
            // the surfacing attack.
            if (UnityEngine.Random.Range(0f, 1f) < 0.5f) {
                // Shows the name looked up for the id "Wanted_0004" rather than the user's own
                // battler name.
                string msg = string.Format("{0} 在沙子里游来游去！", StringUtil.GetNameById("Wanted_0004"));
                BattleMsgPanel.GetInstance().Open(msg, true, () => {
                    int oldHp = bc.user.enemyHp;
                    // Flat heal of 300 capped at enemyHpMax; the broadcast delta is what was
                    // actually gained, e.g. 900 of 1000 gains 100.
                    bc.user.enemyHp += 300;
                    string msg2 = null;
                    if (bc.user.enemyHp > bc.user.enemyHpMax) {
                        bc.user.enemyHp = bc.user.enemyHpMax;
                        msg2 = "生命恢复满了！";
                    }
                    else {
                        msg2 = "恢复了部分生命！";
                    }
                    TeamBattleClient.BroadcastHeal(bc.user, bc.user.enemyHp, bc.user.enemyHp - oldHp);
                    BattleMsgPanel.GetInstance().Open(msg2, false, () => {
                        onActionFinish();
                    });
                });
            }
            else {
                // Damage inputs for all enemies are created before the buff is removed and before
                // any animation starts.
                var targets = new List<(Battler, DamageInput)>();
                List<Battler> targetList = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.AllEnemy);
                foreach (var item in targetList) {
                    targets.Add((item, new DamageInput(bc, item, DamageType.Normal)));
                }
                bc.user.RemoveBuff(BuffID.UnderTheGround);
                bc.user.Flash(matArr, () => {
                    bc.user.PlaySE(atkAC);
                    string msg = bc.user.GetMsgAtkWithText("一跃而起，砸了过来");
                    // These locals are shared by every per-target callback. finishIndex counts
                    // started animations, finishFlag stops damage from being started twice, and
                    // defAcPlayed limits the hit sound to one play for the whole group.
                    bool finishFlag = false;
                    int finishIndex = 0;
                    bool defAcPlayed = false;
                    BattleMsgPanel.GetInstance().Open(msg, true, () => {
                        bc.user.UpdateSpriteForIndex(0);
                        BattleManager.GetInstance().WaitCommon(0.3f, () => {
                            // Starts an offset animation on each target in turn without waiting
                            // for any of them to end.
                            while (finishIndex < targets.Count) {
                                var target = targets[finishIndex];
                                if (!defAcPlayed) {
                                    defAcPlayed = true;
                                    target.Item1.PlaySE(defAC);
                                }
                                target.Item1.OffsetAnim(() => {
                                    // Damage begins only from a callback that sees finishIndex has
                                    // reached the target count, and finishFlag then makes later
                                    // callbacks do nothing, so HandleDamage runs once.
                                    if (finishIndex >= targets.Count && !finishFlag) {
                                        finishFlag = true;
                                        // HandleDamage removes entries from targets as it goes,
                                        // leaving the list empty.
                                        HandleDamage(targets, () => {
                                            onActionFinish();
                                        }, 0);
                                    }
                                }, new Vector3(0.3f, 0, 0));
                                finishIndex++;
                            }
                        });
                    });
                });
            }
        }
        else {
            List<Battler> tmp = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
            // The single-target branch picks uniformly from the single-enemy range list; its hit
            // sound and damage run after the target's offset animation ends.
            Battler target = tmp[UnityEngine.Random.Range(0, tmp.Count)];
            bc.user.Flash(matArr, () => {
                bc.user.PlaySE(atkAC);
                string msg = bc.user.GetMsgAtkWithText("攻击");
                BattleMsgPanel.GetInstance().Open(msg, true, () => {
                    target.OffsetAnim(() => {
                        target.PlaySE(defAC);
                        var damageInput = new DamageInput(bc, target, DamageType.Normal);
                        ActionUtil.HandleDamageCommon(bc.user, target, null, true, damageInput, () => {
                            onActionFinish();
                        });
                    }, new Vector3(0.3f, 0, 0));
                });
            });
        }
    }

    /// <summary>
    /// Consumes the list from the front, one entry per recursive call, and waits for each
    /// ApplyDamageCommon callback before taking the next. Targets already at zero hp are skipped
    /// but still advance handleIndex. The last argument is false only for the first entry
    /// (handleIndex 0) and true for the rest, and an empty list calls onfinish at once.
    /// </summary>
    public virtual void HandleDamage(List<(Battler, DamageInput)> templist, UnityAction onfinish, int handleIndex) {
        if (templist.Count > 0) {
            var temp = templist[0];
            templist.RemoveAt(0);
            var target = temp.Item1;
            var damage = temp.Item2;
            if (target.GetHp() > 0) {
                BattleManager.GetInstance().ApplyDamageCommon(damage, () => {
                    HandleDamage(templist, onfinish, handleIndex + 1);
                }, handleIndex != 0);
            }
            else {
                HandleDamage(templist, onfinish, handleIndex + 1);
            }
        }
        else {
            onfinish();
        }
    }
}
