/*
 * Runs a tank-only attack. A user without tankStat finishes at once; otherwise attack times are
 * fixed from the ammo count. Only the fly step is overridden: it moves fireAnimObj from the tank
 * fire position, offset by the user's world position, to the target's defence position.
 */
using UnityEngine;
using UnityEngine.Events;
using YooAsset;

public class Action_SecondYuqiang : BaseAtkAction,I_Action {
    public GameObject fireAnimObj;
    public GameObject defAnimObj;
    public void Excute(BattleCommand bc,UnityAction onActionFinish){
        if(bc.user.tankStat==null){
            onActionFinish();
            return;
        }
        ActionUtil.FixOriginTimesByAmmoNum(bc);
        OnExcute(bc,onActionFinish,()=>{
            firepos=bc.GetTankFirePos();
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject newobj=GameObject.Instantiate(fireAnimObj);
        // firepos is added to the user's world position because GetTankFirePos's value is used as
        // an offset from the user.
        newobj.GetComponent<AnimMove>().Init(firepos+bc.user.transform.position,target.GetDefAnimPos(false),3);
        newobj.GetComponent<I_Anim>().AnimStart(()=>{
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
            onfinish();//执行下一级动作
        });
    }
}
