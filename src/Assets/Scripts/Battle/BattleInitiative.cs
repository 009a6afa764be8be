/*
 * Orders each actor's command script for a round. When playersFirst is set, enemies are placed
 * after everyone else; entries are then sorted by descending speed, plus an initiative bonus while
 * equipment devour combat is active. Optionally, only entries with equal keys in the same band are
 * shuffled by actor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>One initiative policy for open combat and Fight Now replication.</summary>
internal static class BattleInitiative
{
    internal static List<(Battler actor, List<BattleCommand> script)> Order(
        List<(Battler actor, List<BattleCommand> script)> commands,
        bool playersFirst,
        bool randomizeTies = true)
    {
        int Band(Battler actor)
        {
            return playersFirst && actor.battlerTeam == BattlerTeam.Enemy ? 1 : 0;
        }
        bool growth = EquipmentDevourCombat.Active;
        // Example: speed 12 with a bonus of 0.4 gives 1200 + 40 = 1240.
        long SpeedKey((Battler actor, List<BattleCommand> script) entry)
            // Speed is scaled by 100 so the growth bonus only orders within equal speeds.
            => entry.actor.speed * 100L
                + (growth ? Mathf.RoundToInt(100f * EquipmentDevourCombat.Initiative(
                    entry.actor, entry.script.FirstOrDefault())) : 0);
        // OrderBy is stable, so without shuffling, equal keys keep their input order.
        var ordered = commands.OrderBy(x => Band(x.actor)).ThenByDescending(SpeedKey).ToList();
        if (!randomizeTies) return ordered;

        // Randomise only a true tie. Keep actors adjacent and side bands grouped;
        // commands remain with their actor.
        for (int i = 0; i < ordered.Count; )
        {
            int j = i + 1;
            var band = ordered[i].actor;
            // Extends the run while the key and the band both match the first entry.
            while (j < ordered.Count && SpeedKey(ordered[j]) == SpeedKey(ordered[i])
                && Band(ordered[j].actor) == Band(band)) j++;
            var actors = new List<Battler>();
            var seen = new HashSet<Battler>();
            for (int k = i; k < j; k++) if (seen.Add(ordered[k].actor)) actors.Add(ordered[k].actor);
            // Fisher–Yates shuffle over the run's distinct actors.
            for (int k = actors.Count - 1; k > 0; k--)
            {
                int other = Random.Range(0, k + 1);
                var held = actors[k]; actors[k] = actors[other]; actors[other] = held;
            }
            if (actors.Count > 1)
            {
                var rank = new Dictionary<Battler, int>();
                for (int k = 0; k < actors.Count; k++) rank[actors[k]] = k;
                // The stable sort by shuffled rank keeps an actor's entries together and in their
                // original order.
                var tie = ordered.GetRange(i, j - i).OrderBy(x => rank[x.actor]).ToList();
                for (int k = 0; k < tie.Count; k++) ordered[i + k] = tie[k];
            }
            i = j;
        }
        return ordered;
    }
}
