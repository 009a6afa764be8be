/*
 * Runs a shout skill that spends one use and shows two chained battle messages. After the second
 * message closes, each target that lacks the jiang buff gets one count of it, with the skill level
 * as intensity, and only then does the action finish.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_Dahou : BaseAtkAction, I_Action
{
    public GameObject defdefAnim;
    public AudioClip defdefAC;

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.skillInstance.useTimesLeft--;

        Battler b = bc.user;

        b.GetMsgAtk();
        BattleMsgPanel.GetInstance().Open($"{b.GetMsgAtkWithText(" 大叫了一声")}",
            true, () => {
                BattleMsgPanel.GetInstance().Open("大家都变得激昂起来了！",
                    false, () => {
                        foreach (Battler tg in bc.targets)
                        {
                            // Targets that already hold the buff are skipped, so a repeated shout
                            // neither stacks nor refreshes it.
                            if (tg.GetBuffNum(BuffID.jiang) == null)
                            {
                                tg.AddBuffWithIntensity(
                                    BuffID.jiang, 1, bc.skillInstance.skillLevel);
                            }
                        }
                        onActionFinish.Invoke();
                    });
            });
    }
}
