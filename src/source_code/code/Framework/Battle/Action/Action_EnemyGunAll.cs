/*
 * Runs an enemy gunshot against every opponent at once. Each target's DamageInput is built up
 * front. After the message, a single muzzle effect plays, every target is nudged and has its
 * defence animation started in parallel, and each nudge is undone as its animation ends. After 0.3
 * seconds, HandleDamage applies the damage one target at a time, and a further 0.3 second wait
 * comes before onActionFinish.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;


public class Action_EnemyGunAll : MonoBehaviour, I_Action
{
    public AudioClip atkAC;
    public GameObject fireAnimObj;
    public GameObject defAnimObj;
    public DamageType damageType;

    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        var player = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.AllEnemy);
        // DamageInputs are created before any damage is applied, so each one is built against the
        // battle state at the moment of attack.
        var damageInputs = new List<(Battler, DamageInput)>();
        foreach (var target in player)
        {
            damageInputs.Add((target, new DamageInput(bc, target, damageType)));
        }
        bc.user.PlaySE(atkAC);

        var text = bc.user.GetMsgAtk();
        BattleMsgPanel.GetInstance().Open(text, true, () =>
        {
            var newobj = GameObject.Instantiate(fireAnimObj);
            newobj.transform.position = bc.user.GetFirePos("1");
            newobj.transform.rotation = Quaternion.Euler(0, 180, 0);

            foreach(var target in player)
            {
                target.Offset(new Vector3(0.1f, 0, 0));
            }

            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                newobj.SetActive(false);
                GameObject.Destroy(newobj);
            });

            foreach (var target in damageInputs)
            {
                ActionUtil.HandleDefAnim(target.Item1, defAnimObj, false, () =>
                {
                    target.Item1.Offset(new Vector3(0, 0, 0));
                });
            }

            // Damage waits on this fixed delay, not on the defence animations, which finish on
            // their own callbacks.
            BattleManager.GetInstance().WaitCommon(0.3f,()=>
            {
                HandleDamage(damageInputs, () =>
                {
                    BattleManager.GetInstance().WaitCommon(0.3f, () =>
                    {
                        onActionFinish();
                    });
// Starting at 1 means handleIndex is never 0 on this path, so every ApplyDamageCommon call here
// gets true.
;               }, 1);
            });

        });

    }

    /// <summary>
    /// Applies the list's damages in order by recursion, removing each entry as it goes, so the
    /// caller's list is emptied. Targets whose HP is already 0 or lower are skipped. With targets
    /// A, B (dead) and C, damage goes to A, B is skipped, damage goes to C, and then onfinish runs.
    /// An empty list calls onfinish at once.
    /// </summary>
    public void HandleDamage(List<(Battler, DamageInput)> templist, UnityAction onfinish, int handleIndex)
    {
        if (templist.Count > 0)
        {
            var first = templist[0];
            templist.RemoveAt(0);
            if(first.Item1.GetHp() <= 0)
            {
                HandleDamage(templist, onfinish, handleIndex + 1);
                return;
            }

            BattleManager.GetInstance().ApplyDamageCommon(first.Item2, () =>
            {
                HandleDamage(templist, onfinish, handleIndex + 1);
            }, handleIndex!=0);
        }
        else
        {
            onfinish();
        }
    }
}
