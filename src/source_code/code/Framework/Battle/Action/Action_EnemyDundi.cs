/*
 * Either idles with a message or burrows away. A burrow drops a map mine at the player's position,
 * sized from the enemy's HP plus 100, and then removes the enemy through OnEnemyEscape.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class Action_EnemyDundi : MonoBehaviour, I_Action
{
    public string idleText = "在发呆";
    public string actionText = "潜入地下";
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        var rate = bc.user.GetHpRate();
        // The float Random.Range includes both ends, so a rate of 0.8 idles about 80% of the time
        // and a rate of 1 always idles.
        if(UnityEngine.Random.Range(0f, 1f) <= rate)
        {
            var text = bc .user.GetMsgAtkWithText(idleText);
            BattleMsgPanel.GetInstance().Open(text, true, () =>
            {
                onActionFinish();
            });
            return;
        }


        var text2 = bc.user.GetMsgAtkWithText(actionText);
        BattleMsgPanel.GetInstance().Open(text2, true, () =>
        {
            BattleManager.GetInstance().WaitCommon(0.5f, () =>
            {
                // With enemyHp at 40 the mine receives 140.
                GameManager.GetInstance().OnCreateMapMine(bc.user.enemyHp+100, GameManager.GetInstance().player.transform.position);
                BattleManager.GetInstance().OnEnemyEscape(bc.user, () =>
                {
                    onActionFinish();
                });
            });
        });
    }
}
