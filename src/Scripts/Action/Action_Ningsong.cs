/*
 * Runs a skill that may apply the ningsong buff to machines. Excute sets the user's posture to 2,
 * puts an ea_0009 item on the command and hands OnExcute a callback that reads the fire position
 * from the first child of holdWeapon. HandleFlyAnim keeps the target in a field and flies
 * bwc.fireFly to it, playing the defence sound and animation on arrival. HandleDamage reads that
 * field, so it only finds a target after the fly step has run for it.
 */
using UnityEngine;
using UnityEngine.Events;
using YooAsset;

public class Action_Ningsong : BaseAtkAction,I_Action {
    public GameObject defdefAnim;
    public AudioClip defdefAC;
    Battler target;
    public void Excute(BattleCommand bc,UnityAction onActionFinish){
        bc.user.SetBattlePosture(2);//架枪
        bc.itemInstance=new ItemInstance("ea_0009",1);
        bc.skillInstance.useTimesLeft--;//预判后续的修正次数，不影响实际数值
        OnExcute(bc,onActionFinish,()=>{
            firepos=bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }
    public override float GetWaitTime(int i)
    {
        // The wait grows linearly with the index: i=0 waits 0 and i=3 waits 1.2.
        return 0.4f*i;
    }
    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        this.target=target;
        GameObject newobj=GameObject.Instantiate(bwc.fireFly);
        // The arrival callback, which plays defdefAC and defdefAnim, is separate from AnimStart's
        // callback below. Only AnimStart's callback destroys the object and advances the chain.
        newobj.GetComponent<AnimHuixuanbiao>().Init(firepos,target.GetDefAnimPos(false),()=>{
            target.PlaySE(defdefAC);
            ActionUtil.HandleDefAnim(target,defdefAnim,false,()=>{
                
            });
        },3);
        newobj.GetComponent<I_Anim>().AnimStart(()=>{
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
            onfinish();//执行下一级动作
        });
    }

    public override void HandleDamage(UnityAction onfinish, int handleIndex)
    {
        bc.user.SetBattlePosture(0);
        //执行后面的命中级动作
        BattlerType type=(target!=null&&target.enemyConfig!=null)?(BattlerType)(int)(target.enemyConfig.battlerType):
        ((target!=null&&target.tankStat!=null)?BattlerType.Tank:(BattlerType)(-1));
        // Only a live target that does not already carry ningsong can be affected. A null or dead
        // target gets the same message as one that is not mechanical.
        if(target!=null&&target.GetHp()>0&&target.GetBuffNum(BuffID.ningsong)==null)
        {
            //血量大于0且不存在宁松Buff的才有效
            if(type==BattlerType.Mechanical||type==BattlerType.Tank)
            {
                int[] tempVal=DataUtil.skillConfigDic[bc.skillInstance.id].gameObject.GetComponent<I_Number>().GetNumber(bc.skillInstance.skillLevel);
                float rate1=tempVal[0]/100f;
                // tempVal[0] is a percentage chance and tempVal[1] is the buff intensity. For
                // example, 30 gives rate1 0.3, so about 30% of rolls add the buff, and a failed
                // roll still finishes through the message.
                if(UnityEngine.Random.Range(0,1f)<rate1)
                {
                    target.AddBuffWithIntensity(BuffID.ningsong,1,tempVal[1]);
                    BattleMsgPanel.GetInstance().Open($"{target.GetBattlerName()}的防御下降了！",false,()=>{
                        onfinish();
                    });
                }else{
                    BattleMsgPanel.GetInstance().Open($"差点就拧到螺丝了！",false,()=>{
                        onfinish();
                    });
                }
            }else{
                BattleMsgPanel.GetInstance().Open($"没有螺丝可以拧松！",false,()=>{
                    onfinish();
                });
            }
        }else{
            BattleMsgPanel.GetInstance().Open($"没有螺丝可以拧松！",false,()=>{
                onfinish();
            });
        }
    }
}
