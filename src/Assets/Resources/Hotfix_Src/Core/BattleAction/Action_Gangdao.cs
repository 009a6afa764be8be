/*
 * Performs a player melee attack. If no targets remain, randomly chosen ones are fetched first;
 * then the attack sound and message play and the hit is handed to bc.user.HandlePlayerNearAtk.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_Gangdao : MonoBehaviour, I_Action
{
    public AudioClip atkAC;
    public AudioClip defAC;
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.targets = BattleCommand.FilterTargets(bc.targets);
        // When filtering leaves nothing, targets arrive through a callback. The return stops
        // HandleCommon from running a second time.
        if (bc.targets.Count == 0)
        {
            ActionUtil.GetRandomTargetsForBC(bc, (List<Battler> rlist) => {
                bc.targets = rlist;
                HandleCommon(bc, onActionFinish);
            });
            return;
        }
        HandleCommon(bc, onActionFinish);
    }
    private void HandleCommon(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.user.PlaySE(atkAC);
        string atkMsg = bc.user.GetMsgAtk();
        BattleMsgPanel.GetInstance().Open(atkMsg, true, () => {
            bc.user.HandlePlayerNearAtk(bc, defAC, () => {
                onActionFinish.Invoke();
            });
        });
    }
}
