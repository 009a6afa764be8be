/*
 * Battle action: on turns divisible by 9 the user escapes with chance .625, otherwise .4, which
 * ends the battle; failing that, it shows a taunt.
 */
using UnityEngine;
using UnityEngine.Events;

public sealed class SoluMysteryAction : MonoBehaviour, I_Action
{
    public void Excute(BattleCommand command, UnityAction onActionFinish)
    { var bm=BattleManager.GetInstance(); float pEscape=bm.turnNum%9==0 ? .625f : .4f; if(Random.value>=pEscape){ BattleMsgPanel.GetInstance().Open(command.user.GetMsgAtkWithText("挑衅……"),true,onActionFinish,false); return; } AudioSEManager.GetInstance().OnEscape(); BattleMsgPanel.GetInstance().Open(command.user.battlerName+"逃走了！",true,()=>bm.OnBattleEnd(true,false),false); }
}
