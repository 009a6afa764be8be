/*
 * Tank shell attack that spends one shell up front. TryConsumeShell checks and decrements the
 * ammo, then the cost is broadcast with the item id and hole index. OnExcute then runs with the
 * tank fire position as an offset. The fire animation clears flyFlag and the first fly animation
 * sets it, so only the first projectile after each fire is drawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
public class Action_liudan : BaseAtkAction, I_Action
{

    public GameObject fireAnimObj;
    public GameObject flyAnimObj;

    public GameObject defAnimObj;
    bool flyFlag = false;
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        TankStat tankstat;
        // If no shell can be spent, the action ends with no broadcast or animation; a null
        // onActionFinish is allowed here.
        if (!TryConsumeShell(bc, out tankstat))
        {
            if (onActionFinish != null)
            {
                onActionFinish.Invoke();
            }
            return;
        }
        TeamBattleClient.BroadcastShellCost(bc.user, tankstat, bc.itemInstance.id, bc.holeIndex);
        OnExcute(bc, onActionFinish, () =>
        {
            firepos = bc.GetTankFirePos();
        }
        );
    }

    /// <summary>
    /// Returns false and changes nothing when the command, user, tank, ammo list or item is
    /// missing, when the count is 0 or less, or when the item is not in the tank's list. On success
    /// the count drops by one, and an item that reaches 0 is removed: num 1 becomes 0 and the entry
    /// is gone.
    /// </summary>
    internal static bool TryConsumeShell(BattleCommand command, out TankStat tank)
    {
        tank = command != null && command.user != null ? command.user.tankStat : null;
        ItemInstance ammo = command == null ? null : command.itemInstance;
        if (tank == null || tank.ammos == null || ammo == null || ammo.num <= 0 || !tank.ammos.Contains(ammo))
        {
            return false;
        }
        ammo.num--;
        if (ammo.num == 0)
        {
            tank.ammos.Remove(ammo);
        }
        return true;
    }



    public override void HandleFireAnim(UnityAction onfinish)
    {
        //生成子弹
        GameObject newobj = MonoBehaviour.Instantiate(fireAnimObj);
        AnimZhupao animMove = newobj.GetComponent<AnimZhupao>();
        animMove.Init(() =>
        {
            bc.user.Offset(new Vector3(0.2f, 0, 0));
        }, () =>
        {
            bc.user.Offset(new Vector3(0, 0, 0));
            onfinish.Invoke();
        });
        // The new object has no parent, so localPosition is the user's world position plus the
        // fire offset.
        newobj.transform.localPosition = firepos + bc.user.transform.position;
        var animInterface = newobj.GetComponent<I_Anim>();
        animInterface.AnimStart(() =>
        {
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
        });
        // Clearing flyFlag here makes the next fly animation visible.
        flyFlag = false;
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject flyobj = MonoBehaviour.Instantiate(flyAnimObj);
        AnimMove animmove = flyobj.GetComponent<AnimMove>();
        animmove.Init(firepos + bc.user.transform.position, target.GetDefAnimPos(false), 3f);
        // The first projectile after a fire animation is drawn; later ones in the same volley hide
        // their sprite but still run.
        flyobj.GetComponent<SpriteRenderer>().enabled = !flyFlag;
        var animInterface = flyobj.GetComponent<I_Anim>();
        animInterface.AnimStart(() =>
        {
            flyobj.SetActive(false);
            GameObject.Destroy(flyobj);
            onfinish.Invoke();
        });
        flyFlag = true;
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target, defAnimObj, true, () =>
        {
            onfinish.Invoke();
        }, false);
    }

}
