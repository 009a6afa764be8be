/*
 * Runs an enemy cannon shot that uses up ammo held as the gupaoAmmo buff. The attack message
 * always shows first, and the ammo check happens inside its callback. Without ammo, a fixed
 * message and a short wait end the action. Otherwise, a muzzle effect is attached to the user at
 * the chosen fire point and tilted to that point's z rotation. A projectile then flies from the
 * fire point to the target, followed by the defence animation, damage, and the removal of one
 * ammo.
 */
using UnityEngine;
using UnityEngine.Events;
using System;


public class Action_EnemyGupao : MonoBehaviour, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    public AudioClip atkAC;

    public DamageType damageType;
    public float damageRate = 3;
    public string fireposStr = "1";
    public bool tiedanLimit;

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // The default rate of 3 triples the enemy attack, and the result is truncated by the int
        // cast.
        bc.atkFix = (int)(bc.user.GetEnemyAtk() * damageRate);
        var player = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        // The int Random.Range excludes the upper bound, so the list must be non-empty.
        var target = player[UnityEngine.Random.Range(0, player.Count)];


        var damageInput = new DamageInput(bc, target, damageType);
        var targetTuple = (target, damageInput);

        var text = bc.user.GetMsgAtk();
        BattleMsgPanel.GetInstance().Open(text, true, () =>
        {

            if (bc.user.GetBuffNum(BuffID.gupaoAmmo) == null)
            {
                BattleMsgPanel.GetInstance().Open("但没有子弹了！", false, () =>
                {
                    BattleManager.GetInstance().WaitCommon(0.2f, () =>
                    {
                        onActionFinish();
                    });
                });
                // The return leaves the ammo count unchanged and starts no effects.
                return;
            }
            bc.user.PlaySE(atkAC);
            var firepos = bc.user.GetFirePosTrans(fireposStr);
            var newobj = GameObject.Instantiate(fireAnimObj);
            newobj.transform.rotation = Quaternion.Euler(0, 180, firepos.rotation.eulerAngles.z);
            // Parenting to the user lets the muzzle effect follow it; the world position is then
            // set to the fire point.
            newobj.transform.SetParent(bc.user.transform);
            newobj.transform.position = firepos.position;

            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                GameObject flyobj = Instantiate(flyAnimObj);
                // firepos is a Transform, so its position is read again at this moment, after the
                // muzzle animation ends.
                flyobj.GetComponent<AnimMove>().Init(firepos.position, targetTuple.target.GetDefAnimPos(false), 3);
                flyobj.GetComponent<I_Anim>().AnimStart(() =>
                {
                    flyobj.SetActive(false);
                    Destroy(flyobj);
                    ActionUtil.HandleDefAnim(targetTuple.target, defAnimObj, true, () =>
                    {
                        var damageInput = targetTuple.damageInput;
                        BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
                        {
                            // Ammo is consumed only after damage resolves, so a shot that reaches
                            // this point always costs one.
                            bc.user.ReduceBuff(BuffID.gupaoAmmo, 1);
                            onActionFinish();
                        });
                    });

                });

                // The muzzle effect is removed right after the projectile is launched, while the
                // projectile keeps flying.
                newobj.SetActive(false);
                Destroy(newobj);
            });

        });

    }
}
