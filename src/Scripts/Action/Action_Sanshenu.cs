/*
 * Runs a handheld weapon attack. Its callback takes firepos from the first child of holdWeapon.
 * HandleFlyAnim moves bwc.fireFly from there to the target's defence position, destroys it and
 * continues the chain; all other steps use BaseAtkAction's behaviour.
 */
using UnityEngine;
using UnityEngine.Events;
using YooAsset;

public class Action_Sanshenu : BaseAtkAction,I_Action {
    public void Excute(BattleCommand bc,UnityAction onActionFinish){
        OnExcute(bc,onActionFinish,()=>{
            firepos=bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject newobj=GameObject.Instantiate(bwc.fireFly);
        newobj.GetComponent<AnimMove>().Init(firepos,target.GetDefAnimPos(false),3);
        newobj.GetComponent<I_Anim>().AnimStart(()=>{
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
            onfinish();//执行下一级动作
        });
             
    }

    
}
