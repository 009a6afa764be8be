/*
 * Runs one enemy's single-target ranged attack as a chain of callbacks: the attack message, a
 * muzzle effect at the fire point, a projectile flying to a randomly picked opponent, that
 * target's defence animation, and then damage. onActionFinish is called only at the end of
 * whichever branch runs, so the battle waits for the whole animation. When tiedanLimit is set and
 * the user holds the zhongtiedan buff, the attack is replaced by a second fixed message and a
 * short wait.
 */
using UnityEngine;
using UnityEngine.Events;
using System;


public class Action_EnemyAtm : MonoBehaviour, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    public AudioClip atkAC;

    public DamageType damageType;
    /// <summary>
    /// Multiplies GetEnemyAtk into bc.atkFix; the int cast truncates, so an attack of 25 at rate
    /// 1.5 gives 37.
    /// </summary>
    public float damageRate = 1;
    /// <summary>
    /// Key handed to GetFirePos to choose which of the user's fire positions the effects start
    /// from.
    /// </summary>
    public string fireposStr = "1";
    public bool tiedanLimit;

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.atkFix = (int)(bc.user.GetEnemyAtk() * damageRate);
        var player = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        // The int overload of Random.Range excludes its upper bound, so the index lies in
        // 0..Count-1; the list must not be empty.
        var target = player[UnityEngine.Random.Range(0, player.Count)];

        var text = bc.user.GetMsgAtk();
        // A non-null result from GetBuffNum is treated as the buff being present.
        if (tiedanLimit && bc.user.GetBuffNum(BuffID.zhongtiedan) != null)
        {
            BattleMsgPanel.GetInstance().Open(text, true,()=>
            {
                
                BattleMsgPanel.GetInstance().Open("装备破坏，无法攻击！",false, () =>
                   {
                      
                       BattleManager.GetInstance().WaitCommon(0.2f, () =>
                       {
                           onActionFinish();
                       });
                   });
            }
            );
            // Returning here skips building the DamageInput, so no damage is applied on this
            // branch.
            return;
        }


        var damageInput = new DamageInput(bc, target, damageType);
        var targetTuple = (target, damageInput);

        BattleMsgPanel.GetInstance().Open(text,
            true,
        () =>
        {
            bc.user.PlaySE(atkAC);
            var newobj = GameObject.Instantiate(fireAnimObj);
            // Turns the effect 180 degrees about Y so it faces the other way.
            newobj.transform.rotation = Quaternion.Euler(0, 180, 0);
            newobj.transform.position = bc.user.GetFirePos(fireposStr);
            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                newobj.SetActive(false);
                // The muzzle effect is removed before the projectile is spawned, so the two never
                // show together.
                Destroy(newobj);

                var flyobj = Instantiate(flyAnimObj);
                flyobj.GetComponent<AnimMoveChangeSprite>().Init(bc.user.GetFirePos(fireposStr), targetTuple.target.GetDefAnimPos(true), 3);
                flyobj.GetComponent<I_Anim>().AnimStart(() =>
                {
                    flyobj.SetActive(false);
                    Destroy(flyobj);

                    ActionUtil.HandleDefAnim(targetTuple.target, defAnimObj, true, () =>
                    {
                        var damageInput = targetTuple.damageInput;
                        BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
                        {
                            onActionFinish();
                        });
                    });

                });

            });

        });

    }
}
