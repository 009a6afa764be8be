/*
 * Gives every enemy with HP above zero atkUp2 (1, 1) at once. It then shows the user's message and
 * a follow-up, waits 0.3 and finishes.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_jianshiqi : MonoBehaviour, I_Action
{
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        var enemygroup = BattleManager.GetInstance().battlerParent.transform.Find("EnemyGroup");
        foreach (Transform child in enemygroup)
        {
            Battler battler = child.GetComponent<Battler>();
            // Enemies are found as children of EnemyGroup; those at 0 HP or below are skipped. The
            // buff is applied before any message appears.
            if (battler.enemyHp > 0)
            {
                battler.AddBuffWithIntensity(BuffID.atkUp2, 1, 1);
            }
        }
        string content = bc.user.GetMsgAtkWithText("正在监视我方");
        BattleMsgPanel.GetInstance().Open(content, true, () =>
        {
            BattleMsgPanel.GetInstance().Open("友方的输出功率 提高了！", false, () =>
            {
                BattleManager.GetInstance().WaitCommon(0.3f, () =>
                {
                    onActionFinish.Invoke();
                });
            });
        });
    }
}
