/*
 * Gun attack built on BaseAtkAction. Excute hands control to OnExcute with a setup callback that
 * stores the muzzle position, taken from holdWeapon's first child. The three overrides supply the
 * fire, fly and hit animations.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_Huoqiang : BaseAtkAction, I_Action
{
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        OnExcute(bc, onActionFinish, () =>
        {
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        }
        );
    }
    /// <summary>
    /// AnimZhupao's first callback nudges the user by 0.1 on x and its second resets the offset and
    /// calls onfinish. The object's own AnimStart completion only destroys it, so the sequence
    /// continues from the AnimZhupao callback.
    /// </summary>
    public override void HandleFireAnim(UnityAction onfinish)
    {
        GameObject newobj = MonoBehaviour.Instantiate(base.bwc.fireFly as GameObject);
        newobj.GetComponent<AnimZhupao>().Init(() =>
        {
            bc.user.Offset(new Vector3(0.1f, 0, 0));
        }, () =>
        {
            bc.user.Offset(new Vector3(0, 0, 0));
            onfinish.Invoke();
        });
        newobj.transform.position = firepos;
        var animInterface = newobj.GetComponent<I_Anim>();
        animInterface.AnimStart(() =>
        {
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
        });
    }

    /// <summary>
    /// Uses fireFly2, a different prefab from the muzzle's fireFly, and moves it from firepos to
    /// the target's hit position with 3f.
    /// </summary>
    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject newobj = MonoBehaviour.Instantiate(bwc.fireFly2 as GameObject);
        AnimMove animmove = newobj.GetComponent<AnimMove>();
        animmove.Init(firepos, target.GetDefAnimPos(false), 3f);
        var animInterface = newobj.GetComponent<I_Anim>();
        animInterface.AnimStart(() =>
        {
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
            onfinish.Invoke();
        });
    }

    /// <summary>
    /// Both flags passed to ActionUtil.HandleDefAnim are false here, unlike the item-throw actions,
    /// which pass true.
    /// </summary>
    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        var animpf = base.bwc.defAnim;
        ActionUtil.HandleDefAnim(target, animpf, false, () =>
        {
            onfinish.Invoke();
        }, false);
    }
}
