/*
 * Performs an enemy's plain hit on one random target. The user flashes, then the attack sound and
 * message play, then the target's offset animation runs, then its defense sound and the common
 * damage handling, and finally onActionFinish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_EnemyNormalAtk : MonoBehaviour, I_Action
{
    public Material[] matArr;
    public AudioClip atkAC;
    public AudioClip defAC;
    public string atkText = "攻击";
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        List<Battler> candidates = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        Battler target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        var buff = bc.user.GetBuffNum(BuffID.jiakechong);
        // With the jiakechong buff present, a roughly one-in-two roll adds one turn to that buff
        // before the attack starts.
        if (buff != null && UnityEngine.Random.Range(0f, 1f) < 0.5f)
        {
            buff.turnLeft++;
        }
        bc.user.Flash(matArr, ()=>{
            bc.user.PlaySE(atkAC);
            string atkMsg = bc.user.GetMsgAtkWithText(atkText);
            BattleMsgPanel.GetInstance().Open(atkMsg, true, ()=>{
                target.OffsetAnim(()=>{
                    target.PlaySE(defAC);
                    // bc.atkFix is not set in this action, so the DamageInput uses bc as it
                    // arrives.
                    var damageinput = new DamageInput(bc, target, DamageType.Normal);
                    ActionUtil.HandleDamageCommon(bc.user, target, null, true, damageinput ,()=>{onActionFinish.Invoke();
                    });
                }, new Vector3(0.3f, 0, 0));
            });
        });
    }
}
