/*
 * Throws the held item at the command's targets. With no item left it shows a message and
 * finishes. Otherwise it settles the targets and removes the user's holdWeapon object. It then
 * launches one projectile per target and adds a ranshao buff to each target that is hit. Last, it
 * applies the damage entries one at a time and spends one item. The steps form a chain of
 * callbacks: templist is filled before the projectiles launch, read by PlayerFireFly, then drained
 * by HandleDamage, and onActionFinish runs at the end of that chain or after the no-item message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_Huoping : MonoBehaviour, I_Action
{
    public AudioClip atkAC;
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // A null item instance or a count of zero ends the action once the message closes, with no
        // damage dealt and no change to the count.
        if (bc.itemInstance == null || bc.itemInstance.num == 0)
        {
            BattleMsgPanel.GetInstance().
                Open(string.Format("{0}没有可以投掷的道具！", bc.user.battlerName), true, ()=> {
                    onActionFinish.Invoke();
                });
        }
        else
        {
            // Targets are filtered first. If none remain, random targets are requested and the
            // shared path continues from inside that callback.
            bc.targets = BattleCommand.FilterTargets(bc.targets);
            if (bc.targets.Count == 0)
            {
                ActionUtil.GetRandomTargetsForBC(bc, (rlist) =>
                {
                    bc.targets = rlist;
                    HandleCommon(bc, onActionFinish);
                }, null);
            }
            else
            {
                HandleCommon(bc, onActionFinish);
            }
        }
    }


    void HandleCommon(BattleCommand bc, UnityAction onActionFinish)
    {
        // The weapon config is read before the holdWeapon object is destroyed below; it supplies
        // the projectile and hit prefabs used later.
        BattleWeaponConfig bwc = ActionUtil.PlayerHoldWeapon(bc.itemInstance.id, bc.user);
        bc.user.ChangeSprite(3);
        List<(Battler, DamageInput)> templist = new List<(Battler, DamageInput)>();
        string content = string.Format("{0}扔了{1}！", bc.user.battlerName, StringUtil.GetNameById(bc.itemInstance.id));
        BattleMsgPanel.GetInstance().Open(content, true, () => {
            BattleManager.GetInstance().WaitCommon(0.2f, () => {
                bc.user.PlaySE(atkAC);
                // The fire position is read from holdWeapon's first child before that object is
                // hidden and destroyed, so the projectiles start where the weapon was.
                GameObject oldweapeon = bc.user.transform.Find("holdWeapon").gameObject;
                Vector3 firepos = oldweapeon.transform.GetChild(0).position;
                oldweapeon.SetActive(false);
                Destroy(oldweapeon);
                bc.user.ChangeSprite(2);
                // Damage inputs are built here, before any projectile lands, so each target's
                // isMiss and damage are already fixed when PlayerFireFly decides on the burn buff.
                templist = CalcTempList(templist, bc);
                PlayerFireFly(bc, firepos, bc.user, templist, bwc, () =>
                {
                    bc.user.ChangeSprite(0);
                    HandleDamage(bc, templist, () =>
                    {
                        // The item count drops by one only after the last damage entry has been
                        // applied.
                        bc.itemInstance.num -= 1;
                        SaveManager.GetSavePlayer().AfterUseItem(bc.itemInstance);
                        onActionFinish.Invoke();
                    }, 0);

                });
            });
        });
    }

    List<(Battler, DamageInput)> CalcTempList(List<(Battler, DamageInput)> templist, BattleCommand bc)
    {
        foreach (Battler b in bc.targets)
        {
            templist.Add((b, new DamageInput(bc, b, DamageType.Normal)));
        }
        return templist;
    }

    /// <summary>
    /// Removes the head entry, applies it, and calls itself again from the completion callback with
    /// handleIndex one higher, which empties the list. The last argument to ApplyDamageCommon is
    /// false only for the first entry: three targets pass false, true, true.
    /// </summary>
    void HandleDamage(BattleCommand bc, List<(Battler, DamageInput)> templist, UnityAction onfinish, int handleIndex)
    {
        if (templist.Count > 0)
        {
            var temp = templist[0];
            templist.RemoveAt(0);
            BattleManager.GetInstance().ApplyDamageCommon(temp.Item2, () =>
            {
                HandleDamage(bc, templist, onfinish, handleIndex + 1);
            }, handleIndex != 0);
        }
        else
        {
            onfinish.Invoke();
        }
    }

    static string animId = "Anim_ranshaoBUFF";
    /// <summary>
    /// These counters are static, so every caller of PlayerFireFly shares them; each call resets
    /// both.
    /// </summary>
    internal static int animCount = 0;
    internal static int animMax;
    /// <summary>
    /// All projectiles start at once, each passing firepos, the target's hit position and 2f to
    /// AnimMove.Init. When one ends, it is destroyed and the hit animation plays. A hit that did
    /// not miss adds ranshao with 2 and the damage value. onfinish fires when the counter reaches
    /// the entry count: with three targets, it fires after the third landing.
    /// </summary>
    internal static void PlayerFireFly(BattleCommand bc, Vector3 firepos, Battler atker, List<(Battler, DamageInput)> templist, BattleWeaponConfig bwc, UnityAction onfinish)
    {
        animCount = 0;
        animMax = templist.Count;
        foreach (var target in templist)
        {
            GameObject newobj = Instantiate(bwc.fireFly);
            AnimMove animmove = newobj.GetComponent<AnimMove>();
            animmove.Init(firepos, target.Item1.GetDefAnimPos(true), 2f);
            I_Anim animInter = newobj.GetComponent<I_Anim>();
            animInter.AnimStart(() =>
            {
                newobj.SetActive(false);
                Destroy(newobj);
                Battler targetbtl = target.Item1;
                GameObject defanimpf = bwc.defAnim;
                ActionUtil.HandleDefAnim(targetbtl, defanimpf, true, () =>
                {
                    DamageInput damageInput = target.Item2;
                    if (!damageInput.isMiss)
                    {
                        var buffins = damageInput.defer.AddBuff(BuffID.ranshao, 2, damageInput.damage);
                        if (buffins != null)
                        {
                            buffins.animId = animId;
                            // The buff animation object is created only when the target has no
                            // child of that name yet, so a target burned again does not get a
                            // second one.
                            if (target.Item1.transform.Find(animId) == null)
                            {
                                ActionUtil.CreateBuffAnimObj(target.Item1, animId);
                            }
                        }
                    }
                    animCount++;
                    if (animCount >= animMax)
                    {
                        onfinish.Invoke();
                    }
                });
            });
        }
    }
}
