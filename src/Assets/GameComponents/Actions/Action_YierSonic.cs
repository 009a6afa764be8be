/*
 * Performs a single-target sound attack guarded against the battle ending mid-animation. Every
 * asynchronous step rechecks that the same BattleManager is still current and that both user and
 * target are active. Any failed check or missing piece ends the action through one finish callback
 * that runs onActionFinish at most once.
 */
using UnityEngine;
using UnityEngine.Events;

public sealed class Action_YierSonic : MonoBehaviour, I_Action
{
    public string atkText = "使出了刺耳的音波";
    public Material[] matArr;
    public AudioClip atkAC;
    public AudioClip defAC;

    void I_Action.Excute(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish)
    {
        // finished makes the finish callback run its body once, so early exits and the damage
        // callback cannot report completion twice.
        bool finished = false;
        UnityAction finish = () =>
        {
            if (finished)
            {
                return;
            }
            finished = true;
            if (onActionFinish != null)
            {
                onActionFinish();
            }
        };

        BattleManager manager = BattleManager.GetInstance();
        if (manager == null || bc == null || bc.user == null)
        {
            finish();
            return;
        }

        var targetList = manager.GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        if (targetList == null || targetList.Count == 0)
        {
            finish();
            return;
        }

        Battler target = targetList[Random.Range(0, targetList.Count)];
        // Rechecked in each callback because the battle or either battler may be gone by the time
        // a flash, message or animation ends.
        System.Func<bool> currentBattle = () => manager != null &&
            manager == BattleManager.GetInstance() &&
            bc.user != null &&
            bc.user.gameObject.activeInHierarchy &&
            target != null &&
            target.gameObject.activeInHierarchy;

        UnityAction startAction = () =>
        {
            if (!currentBattle())
            {
                finish();
                return;
            }
            BattleMsgPanel msgPanel = BattleMsgPanel.GetInstance();
            if (msgPanel == null)
            {
                finish();
                return;
            }

            bc.user.PlaySE(atkAC);
            string text = bc.user.GetMsgAtkWithText(atkText);
            msgPanel.Open(text, true, () =>
            {
                if (!currentBattle())
                {
                    finish();
                    return;
                }
                target.OffsetAnim(() =>
                {
                    if (!currentBattle())
                    {
                        finish();
                        return;
                    }
                    target.PlaySE(defAC);
                    var damageInput = new DamageInput(bc, target, DamageType.Sound);
                    // finish is passed directly, so damage completion goes through the same
                    // once-only guard.
                    ActionUtil.HandleDamageCommon(bc.user, target, null, true, damageInput, finish);
                }, new Vector3(0.3f, 0, 0));
            });
        };

        // Flashing needs at least two materials; with fewer, the attack starts at once without a
        // flash.
        if (matArr != null && matArr.Length >= 2)
        {
            bc.user.Flash(matArr, startAction);
        }
        else
        {
            startAction();
        }
    }
}
