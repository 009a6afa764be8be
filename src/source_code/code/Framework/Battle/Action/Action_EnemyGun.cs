/*
 * Runs an enemy gunshot at one random opponent without any damageRate scaling, since bc.atkFix is
 * left untouched. The muzzle effect and the target's defence animation start together rather than
 * one after the other. While they play, the target is shifted slightly, and the shift is cleared
 * once the defence animation ends and before damage is applied.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Linq;

public class Action_EnemyGun : MonoBehaviour, I_Action
{
    public AudioClip atkAC;

    public GameObject fireAnimObj;
    public GameObject defAnimObj;
    public DamageType damageType;

    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        var player = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        // The index comes from the int Random.Range, which excludes the upper bound; the list must
        // be non-empty.
        var target = player[UnityEngine.Random.Range(0, player.Count)];
        var damageInput = new DamageInput(bc, target, damageType);
        var targetTuple = (target, damageInput);
        bc.user.PlaySE(atkAC);

        var text = bc.user.GetMsgAtk();
        BattleMsgPanel.GetInstance().Open(text, true, () =>
        {
            var newobj = GameObject.Instantiate(fireAnimObj);
            newobj.transform.position = bc.user.GetFirePos("1");
            newobj.transform.rotation = Quaternion.Euler(0, 180, 0);
            // This nudge of 0.1 on x is undone at the next Offset call with a zero vector.
            targetTuple.target.Offset(new Vector3(0.1f, 0, 0));

            // The muzzle callback only cleans up the effect and does not gate the rest of the
            // chain.
            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                newobj.SetActive(false);
                GameObject.Destroy(newobj);
            });

            // The false argument differs from the projectile attacks, which pass true.
            ActionUtil.HandleDefAnim(targetTuple.target, defAnimObj, false, () =>
            {
                targetTuple.target.Offset(new Vector3(0, 0, 0));
                var damageInput = targetTuple.damageInput;
                BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
                {
                    onActionFinish();
                });
            });

        });

    }
}
