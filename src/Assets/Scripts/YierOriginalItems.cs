/*
 * Uses one yier_mabin from the player's bag to clear paralysis. In battle, the action applies it
 * to the first target and then shows the result.
 */
using UnityEngine;
using UnityEngine.Events;

/// Original consumable that cures paralysis.
public sealed class YierOriginalItems : MonoBehaviour, I_Action
{
    public const string MabinId = "yier_mabin";

    public static string UseMabin(ActorStat actor, ItemInstance item)
    {
        var save = SaveManager.GetSavePlayer();
        // The item object must be in the save bag, so a copy held elsewhere is refused.
        if (null == actor || null == item || item.id != MabinId || item.num <= 0 || null == save || !save.items.Contains(item))
        {
            return "未持有醉药。";
        }
        // A dead or unparalyzed actor gets a message, and no item is used.
        if (actor.hp <= 0 || !actor.paralyzed)
        {
            return actor.GetActorName() + "没有使用醉药的必要。";
        }
        actor.paralyzed = false;
        // The count drops before AfterUseItem so that call sees the reduced number.
        item.num--;
        save.AfterUseItem(item);
        return actor.GetActorName() + "的麻痹解除了。";
    }

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // With no usable target the action just finishes, with no message.
        if (null == bc || null == bc.targets || bc.targets.Count == 0 || null == bc.targets[0].actorStat)
        {
            onActionFinish?.Invoke();
            return;
        }
        var message = UseMabin(bc.targets[0].actorStat, bc.itemInstance);
        BattleMsgPanel.GetInstance().Open(message, false, () => onActionFinish?.Invoke());
    }
}
