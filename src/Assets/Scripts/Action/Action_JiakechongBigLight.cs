/*
 * Flashes a light at the user's fire point "5" after the attack message: open, close, open, close,
 * with 0.1 waits between. On a 50% roll the user's jiakechong buff then gains one turn. After a
 * second message, every battler that is not on the enemy team gets hitDown with 2 and 2.
 */
using UnityEngine;
using UnityEngine.Events;
public class Action_JiakechongBigLight : MonoBehaviour, I_Action
{
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        Vector3 pos = bc.user.GetFirePos("5");
        string content = bc.user.GetMsgAtkWithText("闪烁着他的大灯");
        BattleMsgPanel.GetInstance().Open(content, true, () =>
        {
            JiakechongBigLight.GetInstance().Open(pos);
            BattleManager.GetInstance().WaitCommon(0.1f, () =>
            {
                JiakechongBigLight.GetInstance().Close();
                BattleManager.GetInstance().WaitCommon(0.1f, () =>
                {
                    JiakechongBigLight.GetInstance().Open(pos);
                    BattleManager.GetInstance().WaitCommon(0.1f, () =>
                    {
                        JiakechongBigLight.GetInstance().Close();
                        // Random.Range(0,1) below 0.5 adds one turn to jiakechong; SE reads that
                        // counter to decide how often it repeats.
                        var buff = bc.user.GetBuffNum(BuffID.jiakechong);
                        if (Random.Range(0.0f, 1.0f) < 0.5f)
                        {
                            buff.turnLeft += 1;
                        }
                        BattleMsgPanel.GetInstance().Open("我方命中率下降了！", false, () =>
                        {
                            // Applied after the second message closes, to each battler whose team
                            // is anything other than Enemy.
                            foreach (Battler battler in BattleManager.GetInstance().battlers)
                            {
                                if (battler.battlerTeam != BattlerTeam.Enemy)
                                {
                                    battler.AddBuffWithIntensity(BuffID.hitDown, 2, 2);
                                }
                            }
                            onActionFinish.Invoke();
                        });
                    });
                });
            });
        });
    }



}
