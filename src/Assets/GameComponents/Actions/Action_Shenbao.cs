/*
 * Handles a strength item usable only by people and dogs on the player team. Each successful use
 * adds one intensity to the shenbao_strength buff and consumes one item. Uses and Bonus read that
 * buff back, with a cap of five uses, and Excute applies the item and shows a success or failure
 * message.
 */
using UnityEngine;
using UnityEngine.Events;

public sealed class Action_Shenbao : MonoBehaviour, I_Action
{
    public const string BuffId = "shenbao_strength";

    public static int Uses(Battler user)
    {
        var buff = user == null ? null : user.GetBuffNum(BuffId);
        // Intensity is clamped to 0..5, and a null user or a missing buff counts as zero uses.
        return buff == null ? 0 : Mathf.Clamp(buff.intensity, 0, 5);
    }

    public static int Bonus(Battler user)
    {
        // 20 per use: three uses give 60, and the clamp in Uses keeps the maximum at 100.
        return Uses(user) * 20;
    }

    public static bool CanUse(BattleCommand command)
    {
        var user = command == null ? null : command.user;
        ActorConfig actorConfig;
        // A null command or user, a non-item command, a different item id, an empty stack, a
        // non-player battler or an actor config that cannot be loaded all make the item unusable.
        if (command == null || command.originType != BattleCommanType.HumanItem || command.itemInstance == null ||
            command.itemInstance.id != "shenbao" || command.itemInstance.num <= 0 || user == null ||
            user.battlerTeam != BattlerTeam.Player || user.actorStat == null ||
            !DataUtil.TryGetActorConfig(user.actorStat.id, out actorConfig) || actorConfig == null)
        {
            return false;
        }
        return (actorConfig.race == ActorRace.People || actorConfig.race == ActorRace.Dog) &&
               user.GetHp() > 0 &&
               Uses(user) < 5;
    }

    public static bool TryApply(BattleCommand command)
    {
        if (!CanUse(command))
        {
            return false;
        }
        // If the buff cannot be added, the method returns before the item count is touched.
        if (command.user.AddBuffWithIntensity(BuffId, 1, 1) == null)
        {
            return false;
        }

        command.itemInstance.num--;
        // The item belongs to remoteSpOwner when set, otherwise to the local save; AfterUseItem is
        // called only when that player's item list holds this exact instance.
        var player = command.user.remoteSpOwner ?? SaveManager.GetSavePlayer();
        if (player != null && player.items != null && player.items.Contains(command.itemInstance))
        {
            player.AfterUseItem(command.itemInstance);
        }
        return true;
    }

    public void Excute(BattleCommand command, UnityAction finished)
    {
        bool used = TryApply(command);
        string text = used
            ? command.user.battlerName + "使用肾宝，腕力提高20！"
            : "肾宝未生效（仅限人或狗对自己使用，每场最多5次）。";
        BattleMsgPanel.GetInstance().Open(text, true, () =>
        {
            // The panel is closed explicitly before the finish callback, and a null finished
            // callback is tolerated.
            BattleMsgPanel.GetInstance().Close();
            if (finished != null)
            {
                finished();
            }
        });
    }
}
