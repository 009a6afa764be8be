/*
 * A charge attack against one random battler from the SingleEnemy range. It sets atkFix to three
 * times the user's enemy attack, flashes the user, plays the attack sound and shows a message. It
 * then plays the defence animation and applies damage through BattleManager. A chongzhuang buff is
 * attached to the target only for the duration of that damage call.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_大象冲撞 : MonoBehaviour, I_Action
{
    public GameObject defAnimObj;
    public Material[] matArr;
    public AudioClip atkAC;
    public AudioClip defAC;
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        var targetList = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        var target = targetList[Random.Range(0, targetList.Count)];
        // atkFix is written onto the shared BattleCommand before DamageInput is built from it. For
        // example, an enemy attack of 12 gives 36.
        bc.atkFix = bc.user.GetEnemyAtk() * 3;
        bc.user.Flash(matArr, () =>
        {
            bc.user.PlaySE(atkAC);
            var msg = bc.user.GetMsgAtkWithText("冲撞");
            BattleMsgPanel.GetInstance().Open(msg, true, () =>
            {
                ActionUtil.HandleDefAnim(target, defAnimObj, true, () =>
                {
                    // The buff is removed again in the damage callback, so it exists only while
                    // ApplyDamageCommon processes this hit.
                    target.AddBuffSimple(BuffID.chongzhuang, 1);
                    DamageInput damageInput = new DamageInput(bc, target);
                    BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
                    {
                        target.RemoveBuff(BuffID.chongzhuang);
                        onActionFinish();
                    });
                });
            });
        });
    }
}
