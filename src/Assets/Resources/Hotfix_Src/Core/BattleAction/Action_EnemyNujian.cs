/*
 * Fires a single projectile from an enemy at one random target. After the message, the projectile
 * moves from fire point "1" to the target's defense position and is destroyed on arrival. The
 * defense sound, defense handling and damage then follow in that order before onActionFinish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_EnemyNujian : MonoBehaviour, I_Action
{
    public AudioClip atkAC;
    public AudioClip defAC;
    public GameObject flyAnimObj;
    public float damageRate = 1;
    public DamageType damageType;
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // Set before the DamageInput below is built. With the default damageRate of 1, it is the
        // enemy attack truncated to int.
        bc.atkFix = (int)(bc.user.GetEnemyAtk() * damageRate);
        List<Battler> candidates = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        Battler target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        var damageinput = new DamageInput(bc, target, damageType);
        // The attack sound plays before the message panel opens, not inside its callback.
        bc.user.PlaySE(atkAC);
        string atkMsg = bc.user.GetMsgAtk();
        BattleMsgPanel.GetInstance().Open(atkMsg, true, () => {
            var newobj = Instantiate(flyAnimObj);
            newobj.transform.position = bc.user.GetFirePos("1");
            newobj.GetComponent<AnimMove>().Init(newobj.transform.position, target.GetDefAnimPos(false), 3);
            newobj.GetComponent<I_Anim>().AnimStart(()=>{
                newobj.SetActive(false);
                Destroy(newobj);
                target.PlaySE(defAC);
                // No defense animation object is passed, so only the handling inside
                // ActionUtil.HandleDefAnim runs.
                ActionUtil.HandleDefAnim(target, null, true, () => {
                    BattleManager.GetInstance().ApplyDamageCommon(damageinput, () => {
                        onActionFinish.Invoke();
                    });
                }, true);
            });
        });
    }
}
