/*
 * Runs an enemy's flame attack on one random opponent: a sound, the attack message, a fire effect
 * at fire position "1", then the target's defence animation. On a hit, a buff named by
 * createBuffId is added to the defender and given its animation object. Damage is applied
 * afterwards and then onActionFinish is called. A miss skips the buff but still goes through
 * ApplyDamageCommon.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Linq;

public class Action_EnemyFire : MonoBehaviour, I_Action
{
    public AudioClip atkAC;
    public GameObject fireAnimObj;
    public GameObject defAnimObj;
    public DamageType damageType;
    public float damageRate = 1;
    public string createBuffId;

    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.atkFix = (int)(bc.user.GetEnemyAtk() * damageRate);
        var player = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        // Random index in 0..Count-1, so at least one target is required.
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

            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                newobj.SetActive(false);
                GameObject.Destroy(newobj);

                ActionUtil.HandleDefAnim(targetTuple.target, defAnimObj, true, () =>
                {
                    var damageInput = targetTuple.damageInput;
                    if (!damageInput.isMiss)
                    {
                        // Looks up the buff prefab only to read its animId for the new instance.
                        var buff = PrefabUtil.GetBattleBuff(createBuffId);
                        // The damage value from the DamageInput is passed into the new buff; a
                        // null return means no buff was added and the animation step is skipped.
                        var buffinstance = damageInput.defer.AddBuff(createBuffId, 2, damageInput.damage);
                        if (buffinstance != null)
                        {
                            buffinstance.animId = buff.animId;

                            // The animation object is created only when the target has no child
                            // with that name, so a repeated hit does not stack copies.
                            if (targetTuple.target.transform.Find(buff.animId) == null)
                            {
                                ActionUtil.CreateBuffAnimObj(targetTuple.target, buff.animId);

                            }
                        }
                    }

                    // The buff is added before damage is applied, so it exists by the time
                    // ApplyDamageCommon runs its callback.
                    BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
                    {
                        onActionFinish();
                    });
                });
            });

        });

    }
}
