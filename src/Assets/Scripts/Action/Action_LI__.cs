/*
 * Tank shell attack on BaseAtkAction that needs ammo. With no item or a zero count it shows a
 * message and finishes. Otherwise ActionUtil lowers the attack times to fit the ammo, and OnExcute
 * runs with a setup that stores the tank fire position. Here firepos is an offset added to the
 * user's position in both the fire and fly animations.
 */
using UnityEngine;
using UnityEngine.Events;
public class Action_LI旋炮 : BaseAtkAction, I_Action
{

    public GameObject fireAnimObj;
    public GameObject flyAnimObj;

    public GameObject defAnimObj;
    /// <summary>
    /// Reset to 0 in each Excute; counts fly animations within one action.
    /// </summary>
    int flyIndex = 0;
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        flyIndex = 0;
        if (bc.itemInstance == null || bc.itemInstance.num == 0)
        {
            BattleMsgPanel.GetInstance().Open(string.Format("{0}没有弹药", bc.user.battlerName), true, () =>
            {
                onActionFinish.Invoke();
            });
            return;
        }
        //弹药数量过少时，降低攻击次数
        ActionUtil.FixOriginTimesByAmmoNum(bc);
        OnExcute(bc, onActionFinish, () =>
        {
            firepos = bc.GetTankFirePos();
        }
        );
    }

    public override void HandleFireAnim(UnityAction onfinish)
    {
        //生成子弹
        GameObject newobj = MonoBehaviour.Instantiate(fireAnimObj);
        // A newly instantiated object has no parent, so setting localPosition places it at the
        // user's position plus the offset.
        newobj.transform.localPosition = firepos + bc.user.transform.position;
        var animInterface = newobj.GetComponent<I_Anim>();
        animInterface.AnimStart(() =>
        {
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
            onfinish.Invoke();
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject flyobj = MonoBehaviour.Instantiate(flyAnimObj);
        // Only the projectile with flyIndex 0 draws its sprite; later ones still move and call
        // onfinish but are invisible.
        flyobj.GetComponent<SpriteRenderer>().enabled = flyIndex == 0;
        flyIndex++;
        AnimMoveChangeSprite animmove = flyobj.GetComponent<AnimMoveChangeSprite>();
        animmove.Init(firepos + bc.user.transform.position, target.GetDefAnimPos(true), 2.5f);
        var animInterface = flyobj.GetComponent<I_Anim>();
        animInterface.AnimStart(() =>
        {
            flyobj.SetActive(false);
            GameObject.Destroy(flyobj);
            onfinish.Invoke();
        });
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target, defAnimObj, true, () =>
        {
            onfinish.Invoke();
        }, false);
    }

}
