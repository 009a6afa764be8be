/*
 * Throws a consumable item at one or more targets. After checking that an item is held, it fills
 * in random targets when none survive filtering. HandleCommon then shows the throw, removes the
 * held-weapon object, flies one projectile per target and applies damage to each in order. The
 * item count is decreased and saved only after all damage has been applied.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public class Action_Shoulei : MonoBehaviour, I_Action {
    public AudioClip atkAC;

    public void Excute(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish) {
        if (bc.itemInstance == null || bc.itemInstance.num == 0) {
            BattleMsgPanel.GetInstance().Open(string.Format("{0}没有可以投掷的道具！", bc.user.battlerName), true, () => {
                onActionFinish();
            });
            return;
        }

        // FilterTargets may leave nothing; in that case targets are chosen at random and the
        // action continues from that callback.
        bc.targets = BattleCommand.FilterTargets(bc.targets);
        if (bc.targets.Count == 0) {
            ActionUtil.GetRandomTargetsForBC(bc, (List<Battler> rlist) => {
                bc.targets = rlist;
                HandleCommon(bc, onActionFinish);
            });
        }
        else {
            HandleCommon(bc, onActionFinish);
        }
    }

    private void HandleCommon(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish) {
        // The returned config supplies the projectile and defence animations, and the fire point
        // is read afterwards from the user's holdWeapon child.
        BattleWeaponConfig bwc = ActionUtil.PlayerHoldWeapon(bc.itemInstance.id, bc.user);
        bc.user.ChangeSprite(3);
        string text = string.Format("{0}扔了{1}！", bc.user.battlerName, StringUtil.GetNameById(bc.itemInstance.id));
        BattleMsgPanel.GetInstance().Open(text, true, () => {
            BattleManager.GetInstance().WaitCommon(0.2f, () => {
                bc.user.PlaySE(atkAC);
                var holdWeaponObj = bc.user.transform.Find("holdWeapon").gameObject;
                // The world position of holdWeapon's first child is copied before the object is
                // destroyed, so the projectiles start where the held weapon was.
                var firepos = holdWeaponObj.transform.GetChild(0).position;

                holdWeaponObj.SetActive(false);
                GameObject.Destroy(holdWeaponObj);
                // The sprite goes 3, then 2, then back to 0 only once every projectile's defence
                // animation has finished.
                bc.user.ChangeSprite(2);
                PlayerFireFly(bc, firepos, bc.user, bc.targets, bwc, () => {
                    bc.user.ChangeSprite(0);
                    HandleDamage(bc, () => {
                        // Spent only after damage finishes; by then HandleDamage has emptied
                        // bc.targets.
                        bc.itemInstance.num--;
                        SaveManager.GetSavePlayer().AfterUseItem(bc.itemInstance);
                        onActionFinish();
                    }, 0);
                });
            });
        });
    }

    /// <summary>
    /// Removes targets from the front of bc.targets, one per call, so the command's target list
    /// ends empty. Unlike the sand attack's version it does not skip defeated targets, and the last
    /// argument of ApplyDamageCommon is false only for the first target.
    /// </summary>
    private void HandleDamage(BattleCommand bc, UnityAction onfinish, int handleIndex) {
        if (bc.targets.Count > 0) {
            var target = bc.targets[0];
            bc.targets.RemoveAt(0);

            var damageInput = new DamageInput(bc, target, DamageType.Normal);

            BattleManager.GetInstance().ApplyDamageCommon(damageInput, () => {
                HandleDamage(bc, onfinish, handleIndex + 1);
            }, handleIndex != 0);

        }
        else {
            onfinish();
        }
    }

    /// <summary>
    /// Static, so shared by every instance; each PlayerFireFly call resets them before launching.
    /// </summary>
    internal static int animCount;
    internal static int animMax;
    /// <summary>
    /// Launches one projectile per target at once, and each one's defence animation increments
    /// animCount. onfinish runs when the count reaches the number of targets, e.g. with three
    /// targets it runs after the third defence animation ends.
    /// </summary>
    internal static void PlayerFireFly(BattleCommand bc, Vector3 firepos, Battler atker, List<Battler> targets, BattleWeaponConfig bwc, UnityAction onfinish) {
        animCount = 0;
        animMax = targets.Count;
        foreach (var target in targets) {
            var newobj = GameObject.Instantiate(bwc.fireFly);
            newobj.GetComponent<AnimMoveChangeSprite>().Init(firepos, target.transform.position, 2f);
            newobj.GetComponent<I_Anim>().AnimStart(() => {
                newobj.SetActive(false);
                GameObject.Destroy(newobj);
                ActionUtil.HandleDefAnim(target, bwc.defAnim, true, () => {
                    animCount++;
                    if (animCount >= animMax) {
                        onfinish();
                    }
                });

            });
        }
    }

}
