/*
 * Fires a tank shell that can put targets to sleep. It spends one shell from the command's item,
 * removes the item from the tank's saved ammo list once it is spent, broadcasts the shell cost,
 * then runs the shared flow. Only the first flight after each fire stage shows its sprite, and
 * HandleFireAnim resets flyFlag for that. HandleDamage overrides the base version without calling
 * it: it takes queued battler and damage pairs from templist one at a time, puts sleep and beituxi
 * on living, hit enemy creatures, and moves on to the next index until the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_cuimiandan : BaseAtkAction, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    bool flyFlag;

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // The decrement comes before the check, so an item with num 1 drops to 0 and is removed
        // from the tank's ammo list.
        bc.itemInstance.num--;

        if (bc.itemInstance.num <= 0)
        {
            SaveManager.GetSavePlayer().GetTankStatById(bc.actorStat.tankId).ammos.Remove(bc.itemInstance);
        }
        TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(bc.actorStat.tankId);
        // The broadcast happens after the count change and reports the shell id and the hole
        // index.
        TeamBattleClient.BroadcastShellCost(bc.user, tankStat,
            bc.itemInstance.id, bc.holeIndex);

        OnExcute(bc, onActionFinish, () => {
            firepos = bc.GetTankFirePos();
        });
    }

    public override void HandleFireAnim(UnityAction onfinish)
    {
        GameObject newobj = Instantiate(fireAnimObj);
        newobj.GetComponent<AnimZhupao>().Init(() => {
            bc.user.Offset(new Vector3(0.2f, 0, 0));
        }, () => {
            bc.user.Offset(new Vector3(0, 0, 0));
            onfinish.Invoke();
        });
        newobj.transform.localPosition = firepos + bc.user.transform.position;
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            Destroy(newobj);
        });
        // Reset on every fire stage so the next flight shows its sprite again.
        flyFlag = false;
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject flyobj = Instantiate(flyAnimObj);
        flyobj.GetComponent<AnimTuolu>().Init(
            firepos + bc.user.transform.position,
            target.GetDefAnimPos(false),
            3);
        // With 3 flights after one fire stage, the sprite is visible on the first and hidden on
        // the second and third, while all three still animate and call onfinish.
        flyobj.GetComponent<SpriteRenderer>().enabled = !flyFlag;
        flyobj.GetComponent<I_Anim>().AnimStart(() => {
            flyobj.SetActive(false);
            Destroy(flyobj);
            onfinish.Invoke();
        });
        flyFlag = true;
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target, defAnimObj, true, () => {
            onfinish.Invoke();
        });
    }

    public override void HandleDamage(UnityAction onfinish, int handleIndex)
    {
        // Each call consumes the head of templist, so the recursion ends when the list is empty.
        if (templist.Count > 0)
        {
            var ob = templist[0];
            templist.RemoveAt(0);
            // An entry gets the sleep buffs only if the battler has HP above 0, was not missed, is
            // on the enemy team and is a creature; any other entry is skipped with no message.
            if (ob.Item1.GetHp() > 0 && !ob.Item2.isMiss && ob.Item1.battlerTeam == BattlerTeam.Enemy &&
                ob.Item1.enemyConfig.battlerType == BattlerType.Creature)
            {
                ob.Item1.AddBuffWithIntensity(BuffID.sleep, 1, 1);
                ob.Item1.AddBuffWithIntensity(BuffID.beituxi, 1, 1);
                // The second argument is false only for index 0. After the message closes, a 0.2
                // second wait runs before the next entry.
                BattleMsgPanel.GetInstance().Open($"{ob.Item1.GetBattlerName()}睡着了！", handleIndex != 0, () => {
                    BattleManager.GetInstance().WaitCommon(0.2f, () => {
                        HandleDamage(onfinish, handleIndex + 1);
                    });
                });
            }
            else
            {
                HandleDamage(onfinish, handleIndex + 1);
            }
        }
        else
        {
            // The empty list ends damage handling, which is reached after the last entry.
            onfinish.Invoke();
        }
    }
}
