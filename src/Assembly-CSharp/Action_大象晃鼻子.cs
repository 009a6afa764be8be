/*
 * An attack that hits every battler in the SingleEnemy target list. First, one DamageInput per
 * target is built after atkFix is set to triple the enemy attack. After the flash, sound and
 * message, each target is shifted sideways for 0.3 seconds. Damage is applied one target at a time
 * through the recursive HandleDamage, and then the targets are moved back before onActionFinish is
 * called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_大象晃鼻子 : MonoBehaviour, I_Action
{
    public Material[] matArr;
    public AudioClip atkAC;
    public AudioClip defAC;
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        var targetList = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        // atkFix must be set before the loop, because each DamageInput is created from bc.
        bc.atkFix = bc.user.GetEnemyAtk() * 3;
        var damageInputs = new List<(Battler, DamageInput)>();
        foreach (var target in targetList)
        {
            damageInputs.Add((target, new DamageInput(bc, target)));
        }
        bc.user.Flash(matArr, () =>
        {
            bc.user.PlaySE(atkAC);
            var msg = bc.user.GetMsgAtkWithText("晃着鼻子");
            BattleMsgPanel.GetInstance().Open(msg, true, () =>
            {
                foreach ((var target,_) in damageInputs)
                {
                    // Offset appears to take an absolute displacement: this shift is undone later
                    // by passing a zero vector.
                    target.Offset(new Vector3(0.1f,0,0));
                }
                BattleManager.GetInstance().WaitCommon(0.3f,()=>{
                     // HandleDamage consumes the list it receives, so it gets a copy and
                     // damageInputs stays intact for resetting the offsets afterwards.
                     HandleDamage(new List<(Battler, DamageInput)>(damageInputs),()=>{
                    foreach ((var target,_) in damageInputs)
                    {
                        target.Offset(new Vector3(0, 0, 0));
                    }
                    BattleManager.GetInstance().WaitCommon(0.3f,()=>{
                        onActionFinish();
                    });
                },1);
                });
               
            });
        });
    }

    /// <summary>
    /// HandleDamage works through the list in order, removing the head on each call and recursing
    /// from the damage callback, so each hit waits for the previous one. Targets whose HP is
    /// already 0 or below are skipped. The third argument to ApplyDamageCommon is handleIndex != 0.
    /// Because the caller starts at 1, that argument is true for every hit. For example, with two
    /// targets where the first is dead, index 1 is skipped and index 2 is applied with true.
    /// </summary>
    public void HandleDamage(List<(Battler,DamageInput)> templist, UnityAction onfinish, int handleIndex)
    {
        if (templist.Count > 0)
        {
            var item = templist[0];
            templist.RemoveAt(0);
            if (item.Item1.GetHp() > 0)
            {
                BattleManager.GetInstance().ApplyDamageCommon(item.Item2, () =>
                {
                    HandleDamage(templist, onfinish, handleIndex+1);
                }, handleIndex != 0);
            }
            else
            {
                HandleDamage(templist, onfinish, handleIndex + 1);
            }
        }
        else
        {
            // The empty list is the exit: onfinish runs only after every entry has been handled.
            onfinish();
        }
    }
}
