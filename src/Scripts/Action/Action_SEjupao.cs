/*
 * Fires a cannon shell from a tank using an ammo item. A missing item or a zero count shows a
 * message and finishes. Otherwise attack times are fixed from the ammo count, and firepos comes
 * from GetTankFirePos. The fire and fly animations start at firepos offset by the user's world
 * position. The defence animation then continues without adding any buff.
 */
using UnityEngine;
using UnityEngine.Events;
using YooAsset;

public class Action_SEjupao : BaseAtkAction,I_Action {
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    public void Excute(BattleCommand bc,UnityAction onActionFinish){
        if(bc.itemInstance==null||bc.itemInstance.num==0){
            BattleMsgPanel.GetInstance().Open($"{bc.user.battlerName}没有弹药",true,()=>{
                onActionFinish();
                return;
            });
        }else{
            ActionUtil.FixOriginTimesByAmmoNum(bc);
            OnExcute(bc,onActionFinish,()=>{
                firepos=bc.GetTankFirePos();
            });
        }
    }

    public override void HandleFireAnim(UnityAction onfinish)
    {
         GameObject newobj=GameObject.Instantiate(fireAnimObj);
        // The object has no parent, so setting localPosition places it at the world position made
        // from the user's position plus the firepos offset.
        newobj.transform.localPosition=firepos+bc.user.transform.position;
        newobj.GetComponent<I_Anim>().AnimStart(()=>{
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
            onfinish();//执行下一级动作
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject flyobj=GameObject.Instantiate(flyAnimObj);
        // The start point uses the same offset as the fire animation, so the shell appears to
        // leave the muzzle.
        flyobj.GetComponent<AnimMove>().Init(firepos+bc.user.transform.position,target.GetDefAnimPos(false),3);
        flyobj.GetComponent<I_Anim>().AnimStart(()=>{
            flyobj.SetActive(false);
            GameObject.Destroy(flyobj);
            onfinish();//执行下一级动作
        });
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target,defAnimObj,true,()=>{
            onfinish();
        });
    }
}
