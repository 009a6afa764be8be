/*
 * Plain serializable data holders for vehicle skin state. WbVehicleSkins bundles owned skins and
 * tanks, status flags, merge chances and an optional merge outcome. WbVehicleBattleRights carries
 * skins tied to a zone, a recipient and a room.
 */
using System;

namespace TorsaVia.WorldBoss
{
    [Serializable]
    public sealed class WbVehicleSkin
    {
        public string id;
        public string family;
        public string theme;
        /// <summary>
        /// Null or empty when the skin is not equipped; the menu offers unequipping only when this
        /// is non-empty.
        /// </summary>
        public string tankId;
        /// <summary>
        /// The menu offers merging only while this is below 7.
        /// </summary>
        public int star;
        public long ownerAccountId;
    }

    [Serializable]
    public sealed class WbVehicleSkinMerge
    {
        public bool success;
        public int chancePercent;
        public int beforeStar;
        public int afterStar;
        public string keepId;
        public string materialId;
    }

    [Serializable]
    public sealed class WbVehicleTank
    {
        public string tankId;
        public string chassis;
        public string family;
    }

    [Serializable]
    public sealed class WbVehicleSkins
    {
        public int version;
        public int ownerZone;
        public int effectChoicesAvailable;
        public bool ok;
        public bool testOnly;
        public bool replay;
        public string message;
        public string mergePolicyVersion;
        public int[][] mergeChanceByStars;
        public WbVehicleSkin[] skins;
        public WbVehicleTank[] tanks;
        /// <summary>
        /// Null when the response carries no merge outcome; the menu then asks the player to check
        /// star levels instead of showing a result.
        /// </summary>
        public WbVehicleSkinMerge merge;
    }

    [Serializable]
    public sealed class WbVehicleBattleRights
    {
        public int version;
        public int zoneId;
        public long recipient;
        public long roomId;
        public WbVehicleSkin[] skins;
    }
}
