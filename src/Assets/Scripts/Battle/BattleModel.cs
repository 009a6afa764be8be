/*
 * Declares plain data classes that hold only public fields and have no behaviour: a team snapshot
 * wrapper, payload classes for setup, action, damage, death, cost, command, turn, state and end,
 * and a drop entry nested in the end payload. Each is marked Serializable, so Unity's serializer
 * and JSON converters can map fields by name. Values such as team, enemies, targets, units, buffs
 * and tanks are carried as plain strings, so whatever they contain must be parsed separately.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;

[Serializable]
public class TeamSnapshotWrap {
    public long   accountId;
    public int    seq;
    public string team;
}
[Serializable]
public class SetupPayload {
    public long   accountId;
    public string enemyPrefab;
    public int    isBoss;
    public string team;
    public string enemies;
    public string enemyPos;
    public int    turn;
    public long   sentUtcMs;
}
[Serializable]
public class ActPayload {
    public string who;
    public string kind;
    public string arg;
    public string targets;
    public int    hole;
    public string actObj;
    /// <summary>
    /// The initializer runs on construction, so a payload whose data omits this field keeps 1
    /// rather than 0.
    /// </summary>
    public int    times = 1;
}
[Serializable]
public class DamagePayload {
    public string who;
    public string atk;
    public int    dmg;
    public int    hp;
    public int    miss;
    public int    batch;
    public bool   superCritical;
    public bool   critical;
    public string affixText;
    public string defenderAffixText;
    public int    wbKind;
    public int    wbShieldHp;
    public int    wbProperty;
}
[Serializable]
public class DeadPayload {
    public string who;
}
[Serializable]
public class CostPayload {
    public string who;
    public string kind;
    public string itemId;
    public int    value;
    public int    hole;
    public int    full;
}
[Serializable]
public class CmdPayload {
    public int    type;
    public string id;
    public string targets;
    public int    hole;
    public string text;
    public string skillId;
    public int    wbRound;
    public int    wbPhase;
    public string who;
    public int    itemType;
    public string affixId;
    public int    affixStar;
    public int    num;
    public string itemId;
    /// <summary>
    /// Unlike ActPayload.times, this has no initializer, so an omitted value reads as 0.
    /// </summary>
    public int    times;
    public int    timesMod;
}
[Serializable]
public class TurnPayload {
    public int turnNum;
}
[Serializable]
public class StatePayload {
    public int    turn;
    public string units;
    public string buffs;
    public string tanks;
}
[Serializable]
public class EndPayload {
    public int    isWin;
    public int    escaped;
    public int    exp;
    public int    gold;
    /// <summary>
    /// Stays null, not an empty array, when the data carries no items, so readers must check for
    /// null.
    /// </summary>
    public DropEntry[] items;
    public string goldSourceId;
    public int goldProofVersion;
    public string goldOpening;
    public string goldGroup;
    public string goldDungeon;
    public string goldEnemyIds;
    public int goldRentedCount;
    public string nativeSummary;
    public string nativeSignature;
}
/// <summary>
/// Marked Serializable so that the items array inside EndPayload is serialized together with its
/// parent.
/// </summary>
[Serializable]
public class DropEntry {
    public string id;
    public int    num;
    public int    isLegend;
    public int    enemyLevel;
    public int    enemyLegend;
}
