/*
 * Runs an enemy's single-target projectile attack. The attack sound plays before the message.
 * After the message, a projectile is spawned at fire position "1" and moved to the target's
 * defence point. On arrival, the target's defence sound and defence animation play, and the
 * precomputed DamageInput is applied. The attack is scaled by damageRate into bc.atkFix before the
 * target is chosen and the DamageInput is built, as in the other enemy attacks.
 */
using UnityEngine;
using UnityEngine.Events;
using System;


public class Action_EnemyDangong : MonoBehaviour, I_Action
{
    public AudioClip atkAC;
    public AudioClip defAC;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    public DamageType damageType;
    public float damageRate = 1;
    public string createBuffId;

    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.atkFix = (int)(bc.user.GetEnemyAtk() * damageRate);
        var player = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        // The target is picked at random and the list must be non-empty.
        var target = player[UnityEngine.Random.Range(0, player.Count)];
        var damageInput = new DamageInput(bc, target, damageType);
        var targetTuple = (target, damageInput);
        bc.user.PlaySE(atkAC);

        var text = bc.user.GetMsgAtk();
        BattleMsgPanel.GetInstance().Open(text, true, () =>
        {
            var newobj = Instantiate(flyAnimObj);

            newobj.transform.position = bc.user.GetFirePos("1");

            // Init is given the object's own position, which was set to the fire point just above.
            newobj.GetComponent<AnimMove>().Init(newobj.transform.position, targetTuple.target.GetDefAnimPos(false), 3);

            newobj.transform.rotation = Quaternion.Euler(0, 180, 0);

            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                newobj.SetActive(false);
                Destroy(newobj);

                targetTuple.target.PlaySE(defAC);
                
                // Unlike the other actions here, this call passes an extra true argument to
                // HandleDefAnim.
                ActionUtil.HandleDefAnim(targetTuple.target, defAnimObj, true, () =>
                {
                    var damageInput = targetTuple.damageInput;
                    BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
                    {
                        onActionFinish();
                    });
                }, true);

            });

        });

    }
}
