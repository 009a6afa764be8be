/*
 * A tank missile attack on BaseAtkAction that needs ammunition on bc.itemInstance. Without
 * ammunition it shows a message and ends. Otherwise ActionUtil.FixOriginTimesByAmmoNum adjusts the
 * command, and OnExcute runs with firepos from bc.GetTankFirePos. The hooks play a fire effect and
 * missiles relative to the user's position, with only the first missile's sprite visible.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_犀牛导弹 : BaseAtkAction, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    /// <summary>
    /// flyIndex counts missiles launched in the current action and is reset at the start of each
    /// Excute.
    /// </summary>
    private int flyIndex = 0;
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        flyIndex = 0;
        // A null item or a count of 0 means there is nothing to fire. The action ends after the
        // message, without calling OnExcute.
        if (bc.itemInstance == null || bc.itemInstance.num == 0)
        {
            BattleMsgPanel.GetInstance().Open($"{bc.user.battlerName}没有弹药", true, () =>
            {
                onActionFinish();
            });
            return;
        }
        ActionUtil.FixOriginTimesByAmmoNum(bc);
        OnExcute(bc, onActionFinish, () =>
        {
            firepos = bc.GetTankFirePos();
        });
    }

    public override void HandleFireAnim(UnityAction onfinish)
    {
        {
            var newobj = UnityEngine.Object.Instantiate(fireAnimObj);
            // firepos is added to the user's position, so the tank fire position acts as an offset
            // from the user. With no parent, localPosition is the world position.
            newobj.transform.localPosition = firepos + bc.user.transform.position;
            newobj.transform.rotation = Quaternion.Euler(0,180,0);
            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                newobj.SetActive(false);
                UnityEngine.Object.Destroy(newobj);
                onfinish();
            });
        }
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        {
            var flyobj = UnityEngine.Object.Instantiate(flyAnimObj);
            flyobj.transform.rotation = Quaternion.Euler(0, 180f, 0);
            // Only the first missile of an action has its sprite enabled. Later calls still
            // animate and report completion, but nothing is drawn.
            flyobj.GetComponent<SpriteRenderer>().enabled = flyIndex == 0;
            flyIndex++;
            var offset = Vector3.left;
            // The missile starts one unit to the left of the offset fire point and flies to the
            // target's defence point, passing true to GetDefAnimPos, at speed 2.5.
            flyobj.GetComponent<Anim导弹蛙>().Init(offset + firepos + bc.user.transform.position, target.GetDefAnimPos(true), 2.5f);
            flyobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                flyobj.SetActive(false);
                UnityEngine.Object.Destroy(flyobj);
                onfinish();
            });
        }
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target, defAnimObj, true, () =>
        {
            // The trailing false is the extra argument to ActionUtil.HandleDefAnim, and the
            // sequence continues only from its callback.
            onfinish();
        }, false);
    }
}
