/*
 * Runs an enemy cannon attack against one randomly drawn target as a chain of callbacks. The chain
 * runs the attack message, then a muzzle animation parented to the user, then a projectile flying
 * to the target, then the target's defense animation, then damage, and only then onActionFinish.
 * With tiedanLimit on and the zhongtiedan buff present, only two messages and a short wait run,
 * and no damage is dealt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_EnemyJuxingpao : MonoBehaviour, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    public AudioClip atkAC;
    public float damageRate = 3;
    public string fireposStr = "2";
    public DamageType damageType;
    public bool tiedanLimit;
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // Attack is scaled and truncated toward zero. Enemy attack 41 with damageRate 3 gives 123;
        // with a rate of 1.5 it gives 61, because 61.5 is cut.
        bc.atkFix = (int)(bc.user.GetEnemyAtk() * damageRate);
        List<Battler> candidates = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        // Random.Range with int bounds excludes the upper bound, so any index from 0 to Count-1
        // can be picked.
        Battler target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        string atkMsg = bc.user.GetMsgAtk();
        if (tiedanLimit && bc.user.GetBuffNum(BuffID.zhongtiedan) != null)
        {
            BattleMsgPanel.GetInstance().Open(atkMsg, true, () => {
                BattleMsgPanel.GetInstance().Open("装备破坏，无法攻击！", false, () => {
                    BattleManager.GetInstance().WaitCommon(0.2f, () => {
                        onActionFinish.Invoke();
                    });
                });
            });
            return;
        }
        // Built before the message opens, so it takes the atkFix set above.
        var damageinput = new DamageInput(bc, target, damageType);
        BattleMsgPanel.GetInstance().Open(atkMsg, true, () => {
            bc.user.PlaySE(atkAC);
            var newobj = Instantiate(fireAnimObj);
            // Turns the muzzle effect 180 degrees around Y, then parents it to the user and places
            // it at the fire point named by fireposStr.
            newobj.transform.rotation = Quaternion.Euler(0.0f, 180f, 0.0f);
            newobj.transform.SetParent(bc.user.transform);
            newobj.transform.position = bc.user.GetFirePos(fireposStr);
            newobj.GetComponent<I_Anim>().AnimStart(() => {
                var flyobj = Instantiate(flyAnimObj);
                flyobj.GetComponent<AnimTuolu>().Init(bc.user.GetFirePos(fireposStr), target.GetDefAnimPos(true), 3);
                flyobj.GetComponent<I_Anim>().AnimStart(() => {
                    flyobj.SetActive(false);
                    Destroy(flyobj);
                    ActionUtil.HandleDefAnim(target, defAnimObj, true, () => {
                        BattleManager.GetInstance().ApplyDamageCommon(damageinput, () => {
                            onActionFinish.Invoke();
                        });
                    });
                });
                // Runs right after the projectile is started, so the muzzle effect is removed
                // while the projectile is still flying.
                newobj.SetActive(false);
                Destroy(newobj);
            });
        });
    }
}
