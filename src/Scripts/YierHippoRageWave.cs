/*
 * Turns a wave of yellow hippos into pink rage hippos once per Arm. Arm records the opening
 * enemies only when every one of them is a yellow hippo. A later TrySpawn waits until all of them
 * are dead, no enemy is alive and some player lives, then places one pink hippo at each yellow's
 * position through the manager's summon handling.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class YierHippoRageWave
{
    internal const string YellowId = "Enemy_REGION_HIPPO";
    internal const string PinkId = "Enemy_REGION_HIPPO_RAGE";
    private readonly List<Battler> yellow = new List<Battler>();
    private bool spawned;

    // A roster with any enemy other than the yellow hippo is ignored.
    internal void Arm(IEnumerable<Battler> openingEnemies)
    {
        yellow.Clear();
        spawned = false;
        if (openingEnemies == null) return;
        List<Battler> opening = openingEnemies.Where(b => b != null).ToList();
        if (opening.Count == 0 || opening.Any(b => b.id != YellowId)) return;
        yellow.AddRange(opening);
    }

    internal bool TrySpawn(BattleManager manager)
    {
        // PvP, viewer and server-driven battles never spawn.
        if (spawned || yellow.Count == 0 || manager == null || BattleRules.PvpMode || BattleManager.ViewerMode || BattleManager.ServerDrivenMode) return false;
        // A yellow that is null or destroyed, which Unity's == also reports as null, blocks the
        // spawn.
        if (yellow.Any(b => b == null || b.enemyHp > 0)) return false;
        if (manager.battlers.Any(b => b != null && b.battlerTeam == BattlerTeam.Enemy && b.GetHp() > 0)) return false;
        if (!manager.battlers.Any(b => b != null && b.battlerTeam == BattlerTeam.Player && b.GetHp() > 0)) return false;
        Transform enemyGroup = manager.battlerParent != null ? manager.battlerParent.transform.Find("EnemyGroup") : null;
        GameObject prefab = Resources.Load<GameObject>("Prefab/Battler");
        if (enemyGroup == null || prefab == null || HotRes.LoadEnemyConfig(PinkId) == null) return false;

        // Every check above returns before this flag is set, so a failed call can be retried; once
        // it is set, later calls return false until Arm runs again.
        spawned = true;
        foreach (Battler old in yellow)
        {
            GameObject go = Object.Instantiate(prefab, enemyGroup);
            go.name = PinkId;
            go.transform.localPosition = old.transform.localPosition;
            Battler pink = go.GetComponent<Battler>();
            pink.id = PinkId;
            // With 3 battlers listed, this pink gets sequence 103.
            pink.battleSeq = 100 + manager.battlers.Count;
            pink.isSummon = false;
            manager.HandleSummon(pink);
        }
        Debug.Log("[YIER_HIPPO_RAGE] Yellow formation defeated; pink rage formation spawned before settlement: " + yellow.Count);
        return true;
    }
}
