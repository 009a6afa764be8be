/*
 * Uses a healing item on the first target. After the message and a 0.2 wait, it refuses when the
 * item count is zero or less, or when the target's HP is already zero. Otherwise it spends one
 * item, saves, heals by itemData.value and broadcasts the change. After the animation it refreshes
 * the bottom menu and shows the result text.
 */
using UnityEngine;
using UnityEngine.Events;
using YooAsset;

public class Action_RecoverItem : MonoBehaviour,I_Action {
    public GameObject  defAnim;
    public  void Excute(BattleCommand bc,UnityAction onActionFinish){
        BattleManager battle=BattleManager.GetInstance();
        // Only the first target is read here and healed below; any other targets are ignored.
        ActorStat actorStat=bc.targets[0].actorStat;
        ItemInstance item=bc.itemInstance;
        string itemName=StringUtil.GetNameById(item.id);

        BattleMsgPanel.GetInstance().Open($"{bc.user.battlerName}使用{itemName}！",true,()=>{
            BattleManager.GetInstance().WaitCommon(0.2f,()=>{
                string text=null;
                // The count is checked after the wait, at the moment of use, not when the command
                // was chosen.
                if(item.num<=0)
                {
                    text=$"{itemName}未持有！";
                    BattleMsgPanel.GetInstance().Open(text,false,()=>{
                        onActionFinish();
                    });
                    return;
                }

                if(actorStat.hp<=0)
                {
                    text=$"没有把{itemName}对{actorStat.GetActorName()}使用的必要！";
                    BattleMsgPanel.GetInstance().Open(text,false,()=>{
                        onActionFinish();
                    });
                    return;
                }
                ItemData itemData=DataUtil.itemDataDic[item.id];

                //执行恢复行为
                item.num--;
                SaveManager.GetSavePlayer().AfterUseItem(item);//保存物品变化
                // The broadcast sends the actual change: an HP of 40 before and 70 after sends 30.
                // This can differ from itemData.value, which the text shows when the heal is not
                // full.
                int oldHp=actorStat.hp;
                bool isFull= actorStat.OnAddHp(itemData.value);
                TeamBattleClient.BroadcastHeal(bc.targets[0],actorStat.hp,actorStat.hp-oldHp);

                //显示文本
                if(isFull)
                {
                    text=$"{actorStat.GetActorName()}的HP完全恢复了！";
                }else{
                    text=$"{actorStat.GetActorName()}的HP恢复了{itemData.value}！";
                }
                //播放动画
                GameObject animObjInstaneDef=GameObject.Instantiate(defAnim);
                animObjInstaneDef.transform.position=bc.targets[0].GetDefAnimPos(false);
                animObjInstaneDef.GetComponent<I_Anim>().AnimStart(()=>{
                    animObjInstaneDef.SetActive(false);
                    GameObject.Destroy(animObjInstaneDef);
                    BattleMenuPanel menuPanel=BattleMenuPanel.GetInstance();
                    BattleMsgPanel msgPanel=BattleMsgPanel.GetInstance();
                    // battle was captured when the action started. If it was replaced or a panel
                    // is gone by the time the animation ends, the method returns without
                    // refreshing the menu or calling onActionFinish.
                    if(battle==null||BattleManager.GetInstance()!=battle||menuPanel==null||msgPanel==null)
                    {
                        return;
                    }
                    menuPanel.RefreshBottom();
                    msgPanel.Open(text,false,()=>{
                        onActionFinish();
                    });
                });

                
            });
        });
    }
}
