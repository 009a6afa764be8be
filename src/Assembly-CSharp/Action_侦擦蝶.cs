/*
 * An enemy turn that always escapes. It shows escapeText for the user, then lets
 * BattleManager.OnEnemyEscape remove the user before calling onActionFinish.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_侦擦蝶 : MonoBehaviour, I_Action
{
    public string escapeText = "飞走了";
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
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
}
