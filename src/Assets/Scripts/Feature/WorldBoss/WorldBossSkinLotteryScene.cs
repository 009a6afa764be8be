/*
 * Places up to three lottery machines on fixed tiles of the hunter association map while vehicle
 * skins are enabled, and removes them when the scene is left. A persistent host calls Tick every
 * frame. While any machine is missing, Tick retries placement at most every half second. Each
 * placed machine gets a talk component that opens the lottery panel for its pool.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    /// <summary>Three fixed Hunter Association lottery terminals.</summary>
    public sealed class WorldBossSkinLotteryScene : MonoBehaviour
    {
        /// <summary>
        /// Pools, Seeds and machines are parallel arrays: index i gives the pool, its tile and its
        /// spawned machine.
        /// </summary>
        internal static readonly string[] Pools =
            { "crimson", "thunder", "desert" };

        // One fixed tile per machine, in association map space.
        internal static readonly Vector3[] Seeds =
        {
            new Vector3(-4.5f, -2.5f, -1),
            new Vector3(-2.5f, -2.5f, -1),
            new Vector3(-0.5f, -2.5f, -1)
        };
        private readonly GameObject[] machines = new GameObject[Pools.Length];
        /// <summary>
        /// Unscaled time before which placement is not retried. Clear resets it to 0, so the
        /// machines are placed right away on entry.
        /// </summary>
        private float nextPlacement;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Init()
        {
            var host = new GameObject("SkinLotteryScene");
            DontDestroyOnLoad(host);
            host.AddComponent<WorldBossSkinLotteryScene>();
        }

        private void Update()
        {
            Tick(GameManager.GetInstance());
        }

        internal void Tick(GameManager gm)
        {
            if (!WorldBossVehicleSkins.Enabled || gm == null ||
                gm.activeGameSceneId != "猎人协会" ||
                gm.gameSceneRoot == null)
            {
                Clear();
                return;
            }
            // Re-check the three fixed tiles twice a second rather than every
            // frame.
            if (machines.All(delegate(GameObject x) { return x != null; }) ||
                Time.unscaledTime < nextPlacement)
            {
                return;
            }
            // Unscaled time keeps the retry interval running even when the time scale is zero.
            nextPlacement = Time.unscaledTime + 0.5f;
            var map = gm.gameSceneRoot.transform.Find("猎人协会");
            if (map == null || gm.player == null)
            {
                return;
            }
            // The prefab is loaded on each retry. If it is missing, no machine is placed and the
            // next try comes half a second later.
            var art = Resources.Load<GameObject>(
                "VehicleSkins/LotteryMachine");
            if (art == null)
            {
                return;
            }
            // Validate and instantiate every machine independently. One busy
            // seed must not prevent either other draw machine from spawning.
            for (var i = 0; i < Pools.Length; i++)
            {
                if (machines[i] != null)
                {
                    continue;
                }
                var seed = map.TransformPoint(Seeds[i]);
                Vector3 tile;
                // The search also receives the player's position. A seed that fails here is tried
                // again on the next pass.
                if (!WorldBossPreludeScene.FindReachableFree(map, seed,
                    gm.player.transform.position, out tile) ||
                    Vector2.Distance(seed, tile) > .1f)
                {
                    // Only the exact seed tile is accepted; the machine is
                    // never relocated.
                    continue;
                }
                // Each machine is parented to the map, moved to the world-space tile, put on layer
                // 12 and given its pool for the talk handler.
                var instance = Instantiate(art, map);
                instance.name = WorldBossVehicleSkins.Name(Pools[i]) + "皮肤抽奖机";
                instance.transform.position = tile;
                instance.layer = 12;
                instance.AddComponent<WorldBossSkinLotteryTalk>().pool = Pools[i];
                machines[i] = instance;
            }
        }

        /// <summary>
        /// Destroys any spawned machines and empties every slot, so the next visit rebuilds all
        /// three.
        /// </summary>
        private void Clear()
        {
            nextPlacement = 0;
            foreach (var machine in machines)
            {
                if (machine != null)
                {
                    Destroy(machine);
                }
            }
            for (var i = 0; i < machines.Length; i++)
            {
                machines[i] = null;
            }
        }

        private void OnDestroy()
        {
            Clear();
        }
    }

    public sealed class WorldBossSkinLotteryTalk : MonoBehaviour, I_Event
    {
        public string pool;
        /// <summary>
        /// Opens the lottery panel for this machine's pool and passes done through to it.
        /// </summary>
        public void ExcuteEvent(UnityAction done)
        {
            WorldBossSkinLotteryPanel.Open(pool, done);
        }
    }
}
