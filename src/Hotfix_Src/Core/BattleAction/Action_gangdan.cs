/*
 * Fires one shell from a consumable ammo stack through BaseAtkAction's attack flow. Excute spends
 * one shell from the save data and broadcasts the cost before the attack starts. The fire
 * animation nudges the user and moves it back, the shell flies from the tank fire position, and
 * each hit that is not a miss adds the zhongGangdan buff.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_gangdan : BaseAtkAction, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // When the stack reaches 0, it is removed from the tank's ammo list. tankStat is read
        // again afterwards, so the broadcast gets the list after removal and still passes the
        // spent item's id.
        bc.itemInstance.num--;
        if (bc.itemInstance.num <= 0)
        {
            SaveManager.GetSavePlayer().GetTankStatById(bc.actorStat.tankId).ammos.Remove(bc.itemInstance);
        }
        TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(bc.actorStat.tankId);
        TeamBattleClient.BroadcastShellCost(bc.user, tankStat, bc.itemInstance.id, bc.holeIndex);
        OnExcute(bc, onActionFinish, () => {
            firepos = bc.GetTankFirePos();
        });
    }
    public override void HandleFireAnim(UnityAction onfinish)
    {
        var newobj = Instantiate(fireAnimObj);
        newobj.GetComponent<AnimZhupao>().Init(()=>{
            bc.user.Offset(new Vector3(0.2f, 0, 0));
        },()=>{
            bc.user.Offset(new Vector3(0, 0, 0));
            onfinish.Invoke();
        });
        // firepos is added to the user's position here and in HandleFlyAnim, so it acts as an
        // offset from the user. With no parent set, localPosition is the world position.
        newobj.transform.localPosition = firepos + bc.user.transform.position;
        newobj.GetComponent<I_Anim>().AnimStart(()=>{
            newobj.SetActive(false);
            Destroy(newobj);
        });
    }
    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        var flyobj = Instantiate(flyAnimObj);
        flyobj.GetComponent<AnimMoveWithShell>().Init(firepos + bc.user.transform.position, target.GetDefAnimPos(false), 3);
        flyobj.GetComponent<I_Anim>().AnimStart(()=>{
            flyobj.SetActive(false);
            Destroy(flyobj);
            onfinish.Invoke();
        });
    }
    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        // A missed hit adds no buff. No defense animation plays, and onfinish runs at once either
        // way.
        if (!damageInput.isMiss)
        {
            damageInput.defer.AddBuffWithIntensity(BuffID.zhongGangdan, 1, 1);
        }
        onfinish.Invoke();
    }
}
