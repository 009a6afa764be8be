/*
 * Moves an arena item inventory between JSON and the player's save, and records inventory and
 * mount changes as buff-kind battle events tagged by note strings. LoadInventory takes a
 * snapshot's arenaInventory object and hands it to SetInventory, which rebuilds the save's items.
 * CaptureInventory writes that same name-to-count shape into an event's actionId. RecordMount adds
 * its event to the log itself, but CaptureInventory only returns its event.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>Hunter Arena inventory and mount event helpers.</summary>
internal static class HunterArenaControls
{
    internal const string InventoryEvent = "arena-inventory";
    internal const string MountEvent = "arena-mount";
    internal const string EjectionEvent = "arena-eject";
    internal const string ThrowSkill = "soldier_0003";

    /// <summary>Items used by an item command, or the count used by the throw skill.</summary>
    internal static int RequestedItemCount(BattleCommand command)
    {
        // A null command yields 0, and an item command always uses exactly one item.
        if (command != null && command.originType == BattleCommanType.HumanItem)
        {
            return 1;
        }
        // Among skills, only the throw skill uses items, with the count taken from its skill
        // instance; every other skill yields 0.
        return command != null && command.originType == BattleCommanType.HumanSkill &&
               command.originId == ThrowSkill
            ? DataUtil.soldier_0003(command.skillInstance)
            : 0;
    }

    internal static bool LoadInventory(SavePlayer save, string snapshot)
    {
        // A missing or non-object key returns false and leaves the save unchanged, but text that
        // is not valid JSON makes JObject.Parse throw.
        if (JObject.Parse(snapshot)["arenaInventory"] is not JObject inventory)
        {
            return false;
        }
        SetInventory(save, inventory);
        return true;
    }

    internal static void SetInventory(SavePlayer save, JObject inventory)
    {
        var entries = new List<ItemInstance>();
        foreach (var property in inventory.Properties())
        {
            // Non-integer values such as 2.5 or "3" count as 0, so they are skipped along with
            // zero and negative counts.
            var count = property.Value.Type == JTokenType.Integer ? property.Value.Value<int>() : 0;
            // An item is kept only if its data exists and passes IsHumanBattleUseItem, and it is
            // also battle-usable, of HumanBattle type, or named shenbao.
            if (count <= 0 || !DataUtil.TryGetItemData(property.Name, out var data) ||
                data == null || (!data.canUseInBattle &&
                    data.itemType != ItemType.HumanBattle && property.Name != "shenbao") ||
                !DataUtil.IsHumanBattleUseItem(data.itemType))
            {
                continue;
            }
            entries.Add(new ItemInstance(property.Name, count, false, 0, 0));
        }
        // The filtered list replaces the save's items instead of merging with them.
        save.items = entries;
    }

    internal static BattleEvent CaptureInventory(int turn, SavePlayer save)
    {
        // ToDictionary throws if two kept items share an id.
        var capturedInventory = save.items
            .Where(item => item != null && item.num > 0)
            .ToDictionary(item => item.id, item => item.num);
        return new BattleEvent
        {
            kind = BattleEventKind.Buff,
            note = InventoryEvent,
            turn = turn,
            actionId = JsonConvert.SerializeObject(capturedInventory)
        };
    }

    internal static void RecordMount(Battler actor, bool mounted, int turn)
    {
        // A dismount is logged as an ejection only when the registered tank is broken. With no
        // tank or an intact one, it is a mount event with value 0.
        BattleEventLog.Add(new BattleEvent
        {
            kind = BattleEventKind.Buff,
            turn = turn,
            fromUnit = BattleUnitId.KeyOf(actor),
            note = mounted ? MountEvent :
                (actor.ArenaRegisteredTank?.tankSituation == TankEquipSituation.Broken ?
                    EjectionEvent : MountEvent),
            value = mounted ? 1 : 0
        });
    }
}
