/*
 * Runs an action that throws a burning item at every target. A missing item or a zero count only
 * shows a message and finishes. Otherwise HandleCommon reads the muzzle position from holdWeapon
 * and then destroys it. It builds every DamageInput up front and flies one projectile per target
 * at once. When all of them have landed, it applies the damage one target at a time, then
 * decrements the item and saves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using YooAsset;

public class Action_Ranshaoping : MonoBehaviour,I_Action
{
    public AudioClip atkAC;

    static string animId="Anim_ranshaoBUFF";

    /// <summary>
    /// These counters are static, so they are shared by every caller of PlayerFireFly. Each call
    /// resets them before spawning.
    /// </summary>
    internal static int animCount;
    internal static int animMax;

    public void Excute(BattleCommand bc,UnityAction onActionFinish){
        // A null item and a zero count both take the message path; any other count continues.
        if(bc.itemInstance==null||bc.itemInstance.num==0){
            BattleMsgPanel.GetInstance().Open($"{bc.user.battlerName}没有可以投掷的道具！",true,()=>{
                onActionFinish();
                return;
            });
        }else{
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
    }

    void HandleCommon(BattleCommand bc,UnityAction onActionFinish){
        BattleWeaponConfig bwc=ActionUtil.PlayerHoldWeapon(bc.itemInstance.id,bc.user);
        bc.user.ChangeSprite(3);
        List<(Battler,DamageInput)> templist=new List<(Battler, DamageInput)>();//要受到伤害的目标的列表
        string msg=$"{bc.user.battlerName}扔了{StringUtil.GetNameById(bc.itemInstance.id)}！";
        BattleMsgPanel.GetInstance().Open(msg,true,()=>{
            BattleManager.GetInstance().WaitCommon(0.2f,()=>{
                bc.user.PlaySE(atkAC);
                // The fire position is read from holdWeapon's first child before that object is
                // destroyed, because it cannot be read afterwards.
                GameObject oo= bc.user.transform.Find("holdWeapon").gameObject;
                //发射出枪口
                Vector3 firepos=oo.transform.GetChild(0).position;
                //销毁举枪物件
                oo.SetActive(false);
                GameObject.Destroy(oo);
                bc.user.ChangeSprite(2);//恢复动画
                // Damage inputs are computed before the projectiles fly, so isMiss and the damage
                // are already known when each one lands and the burn is applied.
                templist=CalcTempList(templist,bc);
                PlayerFireFly(bc,firepos,bc.user,templist,bwc,()=>{
                    bc.user.ChangeSprite(0);
                    HandleDamage(bc,templist,()=>{
                        bc.itemInstance.num--;
                        SaveManager.GetSavePlayer().AfterUseItem(bc.itemInstance);
                        onActionFinish();//执行下一级动作
                    },0); 
                });
            });
        });

    }

    /// <summary>
    /// This method appends to the list it is given and returns that same list; it does not create a
    /// new one.
    /// </summary>
    List<(Battler,DamageInput)> CalcTempList(List<(Battler,DamageInput)> templist,BattleCommand bc)
    {
        foreach(Battler battler in bc.targets)
        {
            templist.Add((battler,new DamageInput(bc,battler,DamageType.Normal)));
        }
        return templist;
    }

    /// <summary>
    /// This method consumes the list head first and recurses. With three targets it applies indices
    /// 0, 1 and 2, passing false, true and true as the last argument, and then calls onfinish. An
    /// empty list calls onfinish immediately.
    /// </summary>
    void HandleDamage(BattleCommand bc,List<(Battler,DamageInput)> templist,UnityAction onfinish,int handleIndex)
    {
        if(templist.Count>0)
        {
            (Battler,DamageInput) target=templist[0];
            templist.RemoveAt(0);
            BattleManager.GetInstance().ApplyDamageCommon(target.Item2,()=>{
                HandleDamage(bc,templist,onfinish,handleIndex+1);
            },handleIndex!=0); 
        }else{
            onfinish();//执行下一级动作
        }
    }

    

    /// <summary>
    /// All projectiles start together and land independently. Each landing increments animCount,
    /// misses included, and onfinish runs once animCount reaches the number of targets.
    /// </summary>
    internal static void PlayerFireFly(BattleCommand bc,Vector3 firepos,Battler atker,List<(Battler,DamageInput)> templist,BattleWeaponConfig bwc,UnityAction onfinish)
    {
        animCount=0;
        animMax=templist.Count;

        foreach((Battler,DamageInput) target in templist)
        {
            GameObject newobj=GameObject.Instantiate(bwc.fireFly);
            newobj.GetComponent<AnimMoveChangeSprite>().Init(firepos,target.Item1.GetDefAnimPos(true),2);
            newobj.GetComponent<I_Anim>().AnimStart(()=>{
                newobj.SetActive(false);
                GameObject.Destroy(newobj);
                ActionUtil.HandleDefAnim(target.Item1,bwc.defAnim,true,()=>{
                    DamageInput damageInput=target.Item2;
                    if(!damageInput.isMiss)
                    {
                        //添加状态
                        BuffInstance tempBuff=damageInput.defer.AddBuff(BuffID.ranshao,2,damageInput.damage);
                        if(tempBuff!=null)
                        {
                            tempBuff.animId=animId;
                            if(target.Item1.transform.Find(animId)==null){
                                ActionUtil.CreateBuffAnimObj(target.Item1,animId);
                            }
                        }
                    }
                    
                    animCount++;
                    if(animCount>=animMax){
                        onfinish();
                    }
                });
            });
        }
    }
}
