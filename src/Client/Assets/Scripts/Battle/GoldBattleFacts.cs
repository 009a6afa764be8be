/*
 * Collects, in static state, one entry per defeated enemy life, along with the battle's opening,
 * group and dungeon strings. Record gives each unit identity a life number on its first record,
 * and NewLife drops that mapping so the unit's next record starts a new life. Any invalid or
 * conflicting record clears Complete, after which Capture returns null until Reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

internal static class GoldBattleFacts
{
    private static readonly Dictionary<int, string> Defeated = new Dictionary<int, string>();
    private static readonly List<int> Order = new List<int>();
    private static readonly Dictionary<int, int> CurrentLife = new Dictionary<int, int>();
    private static int NextLife;
    private static bool Complete = true;

    internal static string Opening { get; private set; }

    internal static string Group { get; private set; }

    internal static string Dungeon { get; private set; }

    internal static void SetOpening(string group, string opening, string dungeon)
    {
        Group = group;
        Opening = opening;
        Dungeon = dungeon;
    }

    internal static void NewLife(int unitIdentity)
    {
        CurrentLife.Remove(unitIdentity);
    }

    internal static void Reset()
    {
        Defeated.Clear();
        Order.Clear();
        Complete = true;
        CurrentLife.Clear();
        NextLife = 0;
        Opening = null;
        Group = null;
        Dungeon = null;
    }

    internal static void Record(int unitIdentity, string enemyId, int legend, int hp)
    {
        // Ids containing '@' or '|' would break the entry format, so those, ',' and ';', a
        // negative legend and non-positive hp all invalidate the capture.
        if (string.IsNullOrEmpty(enemyId) || enemyId.IndexOfAny(new[] { '@', '|', ',', ';' }) >= 0 || legend < 0 || hp <= 0)
        {
            Complete = false;
            return;
        }
        if (!CurrentLife.TryGetValue(unitIdentity, out int life))
        {
            life = ++NextLife;
            CurrentLife.Add(unitIdentity, life);
        }
        string incoming = enemyId + "@"
            + legend.ToString(CultureInfo.InvariantCulture) + "@"
            + hp.ToString(CultureInfo.InvariantCulture) + "@"
            + life.ToString(CultureInfo.InvariantCulture);
        // Unit 7 recorded as e1, legend 0, hp 500 gets life 1 and entry e1@0@500@1; an identical
        // repeat is ignored, while any difference invalidates the capture.
        if (Defeated.TryGetValue(life, out string existing))
        {
            if (existing != incoming)
            {
                Complete = false;
            }
            return;
        }
        Defeated.Add(life, incoming);
        Order.Add(life);
    }

    internal static string Capture()
    {
        if (!Complete)
        {
            return null;
        }
        // Entries are joined with | in first-record order.
        string[] result = new string[Order.Count];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = Defeated[Order[i]];
        }
        return string.Join("|", result);
    }
}
