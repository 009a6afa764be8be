/*
 * Serializable data shapes for a battle settlement result: battle id, dup and win flags, gold, exp
 * and an array of drop entries.
 */
using System;

[Serializable]
public class BattleClientDropDto
{
    public string itemId;
    public int num;
    public int star;
    public string affixId;
    public string instanceId;
    public string dropToken;
}

[Serializable]
public class BattleClientSettleResult
{
    public string battleId;
    public bool dup;
    public bool win;
    public long gold;
    public long exp;
    public BattleClientDropDto[] drops;
}
