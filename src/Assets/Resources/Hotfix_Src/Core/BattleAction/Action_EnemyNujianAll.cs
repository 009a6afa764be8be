/*
 * Fires one projectile at each candidate target at once, then applies damage to the targets one
 * after another. DamageInput values are built for every target up front. The message callback
 * launches all projectiles in one loop, and the first arrival callback that finds the loop
 * finished starts HandleDamage. HandleDamage empties the list from the front and calls
 * onActionFinish when nothing is left.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_EnemyNujianAll : MonoBehaviour, I_Action
{
    public AudioClip atkAC;
    public AudioClip defAC;
    public GameObject flyAnimObj;
    public float damageRate = 1;
    public DamageType damageType;
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.atkFix = (int)(bc.user.GetEnemyAtk() * damageRate);
        List<Battler> candidates = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        // Pairs each candidate with its own DamageInput, all built from the same atkFix.
        List<(Battler target, DamageInput damageinput)> targets = new List<(Battler target, DamageInput damageinput)>();
        foreach (var candidate in candidates)
        {
            targets.Add((candidate, new DamageInput(bc, candidate, damageType)));
        }
        bc.user.PlaySE(atkAC);
        string atkMsg = bc.user.GetMsgAtk();

        {
            // flag, index and defAcFlag are captured by every projectile callback and shared among
            // them.
            bool flag = false;
            int index = 0;
            bool defAcFlag = false;
            BattleMsgPanel.GetInstance().Open(atkMsg, true, () => {
                while (index < targets.Count)
                {
                    var target = targets[index];
                    var newobj = Instantiate(flyAnimObj);
                    newobj.transform.position = bc.user.GetFirePos("1");
                    newobj.GetComponent<AnimMove>().Init(newobj.transform.position, target.target.GetDefAnimPos(false), 3);
                    newobj.GetComponent<I_Anim>().AnimStart(() => {
                        newobj.SetActive(false);
                        Destroy(newobj);
                        // The defense sound plays only for the first projectile to land, not once
                        // per target.
                        if (!defAcFlag)
                        {
                            defAcFlag = true;
                            target.target.PlaySE(defAC);
                        }
                        ActionUtil.HandleDefAnim(target.target, null, true, () => {
                            // index equals targets.Count once the launch loop has ended. flag lets
                            // only one defense callback start the damage sequence.
                            if (index >= targets.Count && !flag)
                            {
                                flag = true;
                                HandleDamage(targets, ()=>{
                                    onActionFinish.Invoke();
                                }, 0);
                            }
                        }, true);
                    });
                    index++;
                }
            });
        }
    }

    /// <summary>
    /// Recursive: each call removes the first entry, so the caller's list ends empty. A target with
    /// HP of 0 or less is skipped but still advances handleIndex, and ApplyDamageCommon gets false
    /// only for handleIndex 0. For example, with A (HP 0), B and C, A is skipped at 0, then B is
    /// applied at 1 with true and C at 2 with true.
    /// </summary>
    public virtual void HandleDamage(List<(Battler target, DamageInput damageinput)> templist, UnityAction onfinish, int handleIndex)
    {
        if (templist.Count > 0)
        {
            var cur = templist[0];
            templist.RemoveAt(0);
            if (cur.target.GetHp() > 0)
            {
                BattleManager.GetInstance().ApplyDamageCommon(cur.damageinput, ()=>
                {
                    HandleDamage(templist, onfinish, handleIndex + 1);
                }, handleIndex != 0);
            }
            else
            {
                HandleDamage(templist, onfinish, handleIndex + 1);
            }
        }
        else
        {
            onfinish.Invoke();
        }
    }
}
