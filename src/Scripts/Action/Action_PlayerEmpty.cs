/*
 * Runs the player's empty-handed attack. It filters the targets and, if none remain, asks
 * ActionUtil for random ones before continuing. HandleCommon plays the attack sound, shows the
 * user's attack message, and then lets Battler.HandlePlayerEmpty finish the action.
 */
using UnityEngine;
using UnityEngine.Events;
using YooAsset;

public class Action_PlayerEmpty : MonoBehaviour,I_Action
{
    public AudioClip atkAC;
    public Material[] matArr;
     public void Excute(BattleCommand bc,UnityAction onActionFinish){
         bc.targets=BattleCommand.FilterTargets(bc.targets);
        if(bc.targets.Count==0){
            ActionUtil.GetRandomTargetsForBC(bc,(rlist)=>{
                bc.targets=rlist;
                HandleCommon(bc,onActionFinish);
            });
        }else{
            HandleCommon(bc,onActionFinish);
        }
    }

    void HandleCommon(BattleCommand bc,UnityAction onActionFinish){
        bc.user.PlaySE(atkAC);
        string initialMsg=bc.user.GetMsgAtk();
        BattleMsgPanel.GetInstance().Open(initialMsg,true,()=>{
            // onActionFinish runs only after HandlePlayerEmpty calls back, so the action chain
            // waits for it.
            bc.user.HandlePlayerEmpty(bc,()=>{
                onActionFinish();//执行下一级
            });;
        });
    }
}
