/*
 * A cold-breath attack on one random battler from the SingleEnemy range. The target is paired with
 * its DamageInput up front, using damageType. After the message, a projectile flies from the
 * user's fire position "1" to the target. When it lands, the hit sound and defence animation play,
 * and damage is applied. If the hit lands, a bingdong buff worth the damage is added and its
 * animation object is created on the target.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_大象释放冷气 : MonoBehaviour, I_Action
{
    public float zhongsuanRate = 0.5f;
    public AudioClip atkAC;
    public AudioClip defAC;
    private string animId = "Anim_bingdongBUFF";
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    public DamageType damageType;
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        var targetList = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        var target = targetList[Random.Range(0, targetList.Count)];
        // The tuple keeps the chosen target and its DamageInput together for the nested callbacks
        // that run after the animations.
        var oldTarget = (target, new DamageInput(bc, target, damageType));
        string fireposStr = "1";
        var msg = bc.user.GetMsgAtkWithText("释放冷气");
        BattleMsgPanel.GetInstance().Open(msg, true, () =>
        {
            bc.user.PlaySE(atkAC);
            var flyobj = UnityEngine.Object.Instantiate(flyAnimObj);
            // The projectile moves from the fire point to the target's defence point at speed 3.
            flyobj.GetComponent<AnimMoveChangeSprite>().Init(bc.user.GetFirePos(fireposStr), target.GetDefAnimPos(false), 3f);
            flyobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                flyobj.SetActive(false);
                UnityEngine.Object.Destroy(flyobj);
                bc.user.PlaySE(defAC);
                // The trailing false is passed through to ActionUtil.HandleDefAnim. The damage
                // step waits for that call's callback.
                ActionUtil.HandleDefAnim(oldTarget.Item1, defAnimObj, true, () =>
                {
                    var damageInput = oldTarget.Item2;
                    BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
                    {
                        // The buff step runs after damage is resolved, so damageInput.isMiss and
                        // damage hold their final values here.
                        if (!damageInput.isMiss)
                        {
                            // The buff lasts 2 with the dealt damage as its value. The returned
                            // buff is tagged with the animation name, and the animation object is
                            // created only if the target has no child of that name yet.
                            var oldBuff = damageInput.defer.AddBuff(BuffID.bingdong, 2, damageInput.damage);
                            if (oldBuff != null)
                            {
                                oldBuff.animId = animId;
                                if (oldTarget.Item1.transform.Find(animId) == null)
                                {
                                    ActionUtil.CreateBuffAnimObj(oldTarget.Item1, animId);
                                }
                            }
                        }

                        onActionFinish();
                    });
                }, false);
            });
        });
    }
}
