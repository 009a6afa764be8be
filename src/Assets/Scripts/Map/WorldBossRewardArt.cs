/*
 * Unity asset type that holds two prefab references, named original and nuclear.
 */
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossRewardArt : ScriptableObject
    {
        public GameObject original;
        public GameObject nuclear;
    }
}
