/*
 * Marks every battler under the EnemyGroup child of battlerParent as a summon. It then shows
 * actionText and tries to bring in the battler returned by GetToSummon. If GetToSummon returns
 * one, its name is announced and HandleSummon adds it; a null result shows a no-show message. Both
 * branches call onActionFinish from the last message callback.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_火焰炮 : MonoBehaviour, I_Action
{
    public string actionText = "通知了同伴";
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // Iterating a Transform walks its direct children, so the flag is set on every current
        // member of the enemy group. Each child is expected to carry a Battler.
        foreach (Transform x in BattleManager.GetInstance().battlerParent.transform.Find("EnemyGroup"))
        {
            x.GetComponent<Battler>().isSummon = true;
        }
        var actionMsg = bc.user.GetMsgAtkWithText(actionText);
        BattleMsgPanel.GetInstance().Open(actionMsg, true, () =>
        {
            Battler toSummon = BattleManager.GetInstance().GetToSummon();
            if (toSummon != null)
            {
                // The displayed name comes from StringUtil.GetNameById with the summoned battler's
                // id.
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
