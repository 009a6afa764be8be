/*
 * An enemy turn that either flees or calls in another battler. It rolls an escape chance from the
 * user's HP rate and the current turn count. On success it shows escapeText and hands the user to
 * BattleManager.OnEnemyEscape. Otherwise it shows actionText, then asks GetToSummon for a battler
 * and either summons it or shows a no-show message. Each branch calls onActionFinish only from the
 * last callback in its chain.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_zhenchafeng : MonoBehaviour, I_Action
{
    public string escapeText = "逃跑了";
    public string actionText = "通知了同伴";
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        var hpRate = bc.user.GetHpRate();
        var turnNum = BattleManager.GetInstance().turnNum;
        // Lower HP and later turns raise the chance. For example, at hpRate 0.6 on turn 2 the
        // chance is 1 - 0.6 + 0.2 = 0.6. Once the value reaches 1, escape is certain.
        var escapeRate = 1f - hpRate + turnNum * 0.1f;
        if (Random.Range(0f, 1f) < escapeRate)
        {
            var escapeMsg = bc.user.GetMsgAtkWithText(escapeText);
            BattleMsgPanel.GetInstance().Open(escapeMsg, true, () =>
            {
                BattleManager.GetInstance().OnEnemyEscape(bc.user, () =>
                {
                    onActionFinish();
                });
            });
        }
        else
        {
            var actionMsg = bc.user.GetMsgAtkWithText(actionText);
            BattleMsgPanel.GetInstance().Open(actionMsg, true, () =>
            {
                // A null result means nobody is summoned, and the action ends after the no-show
                // message.
                Battler toSummon = BattleManager.GetInstance().GetToSummon();
                if (toSummon != null)
                {
                    var name = StringUtil.GetNameById(toSummon.id);
                    BattleMsgPanel.GetInstance().Open($"{name}出现了！", false, delegate
                    {
                        BattleManager.GetInstance().HandleSummon(toSummon);
                        onActionFinish();
                    });
                }
                else
                {
                    BattleMsgPanel.GetInstance().Open($"但没有出现！", false, delegate
                    {
                        onActionFinish();
                    });
                }
            });
        }
    }
}
