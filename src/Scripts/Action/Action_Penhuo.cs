/*
 * Runs a tank-only flame attack. A user without tankStat finishes at once. Otherwise attack times
 * are fixed from the ammo count, and firepos comes from the tank's fire position. The fire
 * animation plays attached to the user, and a hit then adds ranshao to the defender.
 */
using UnityEngine;
using UnityEngine.Events;
using YooAsset;

public class Action_Penhuo : BaseAtkAction,I_Action {

    public GameObject fireAnimObj;
    public GameObject defAnimObj;
    /// <summary>
    /// This value is both the buff's animation id and the child name used to find an existing
    /// burning animation on the target.
    /// </summary>
    static string animId="Anim_ranshaoBUFF";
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

    public override void HandleFireAnim(UnityAction onfinish)
    {
        GameObject newobj=GameObject.Instantiate(fireAnimObj);
        newobj.transform.SetParent(bc.user.transform);
        // Because the object is parented first, firepos is applied as an offset relative to the
        // user.
        newobj.transform.localPosition=firepos;
        newobj.GetComponent<I_Anim>().AnimStart(()=>{
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
            onfinish();//执行下一级动作
        });
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target,defAnimObj,true,()=>{
            if(!damageInput.isMiss)
            {
                //添加状态
                BuffInstance tempBuff=damageInput.defer.AddBuff(BuffID.ranshao,2,damageInput.damage);
                if(tempBuff!=null)
                {
                    tempBuff.animId=animId;
                    // This lookup creates a burning animation only when the target has none, so a
                    // second burn does not stack visuals.
                    if(target.transform.Find(animId)==null){
                        ActionUtil.CreateBuffAnimObj(target,animId);
                    }
                }
            }
            onfinish();
        });
    }
}
