/*
 * Plays a sound and shows an idle message, then ends the turn with no effect on any battler.
 */
using UnityEngine;
using UnityEngine.Events;


public class Action_EnemyIdel : MonoBehaviour, I_Action
{
    public AudioClip idelClip;
    public string idelText = "在耍酒疯";
    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.user.PlaySE(idelClip);
        var text = bc.user.GetMsgAtkWithText(idelText);
        BattleMsgPanel.GetInstance().Open(text,true,()=>
        {
            onActionFinish();
        });
    }
}
