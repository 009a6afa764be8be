/*
 * Plain [Serializable] classes with public fields describing world boss treasure digs, cannon
 * skins, energy sessions and energy shadows, a shape Unity's JsonUtility can read and write. They
 * carry no behaviour and only hold values, with flags such as open stored as ints and times as
 * longs.
 */
using System;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// Status of one treasure dig: the cost and held counts of the map and shovel items, the target
    /// grid cell and its center, the reward, and a reason code with its text.
    /// </summary>
    [Serializable] public sealed class WbTreasureStatus
    {
        public int open;
        public int claimed;
        public int canDig;
        public int reasonCode;
        public int mapId;
        public int gridX;
        public int gridY;
        public int costMapNum;
        public int costShovelNum;
        public int haveMapNum;
        public int haveShovelNum;
        public int rewardNum;
        public float cellCenterX;
        public float cellCenterY;
        public string reasonText;
        public string mapItemId;
        public string shovelItemId;
        public string rewardItemId;
        public long serverTime;
    }

    /// <summary>
    /// One consumed item together with its count; WbTreasureReceipt lists these.
    /// </summary>
    [Serializable] public sealed class WbConsume
    {
        public string itemId;
        public int num;
    }

    /// <summary>
    /// Result of a dig request, carrying reqId and a replay flag alongside the outcome, the reward,
    /// the mail and record ids, and the consumed items.
    /// </summary>
    [Serializable] public sealed class WbTreasureReceipt
    {
        public bool ok;
        public bool replay;
        public bool found;
        public bool rewardSent;
        public long recordId;
        public long mailId;
        public long serverTime;
        public string reqId;
        public string rewardItemId;
        public string instanceId;
        public string message;
        public int rewardNum;
        public WbConsume[] consume;
    }

    [Serializable] public sealed class WbSkin
    {
        public string skinInstanceId;
        public string itemId;
        public string weaponInstanceId;
        public int state;
        public int source;
    }
    /// <summary>
    /// Links a weapon instance to an equipped skin instance; both WbSkinInventory and WbSkinReceipt
    /// carry it.
    /// </summary>
    [Serializable] public sealed class WbSkinBinding
    {
        public string weaponInstanceId;
        public string itemId;
        public string skinInstanceId;
        public string skinItemId;
    }
    [Serializable] public sealed class WbSkinInventory
    {
        public int open;
        public string cannonItemId;
        public WbSkin[] skins;
        public string[] cannons;
        public WbSkinBinding[] bindings;
        public long serverTime;
    }
    /// <summary>
    /// Result of binding a skin: the new binding, the skin instance it replaced, and any ids that
    /// were unequipped.
    /// </summary>
    [Serializable] public sealed class WbSkinReceipt
    {
        public bool ok;
        public bool replay;
        public WbSkinBinding binding;
        public string replacedSkinInstanceId;
        public string message;
        public string[] unequipped;
    }

    [Serializable] public sealed class WbEnergy
    {
        public long sessionId;
        public int open;
        public int stage;
        public long energy;
        public long fullEnergy;
        public int percent;
        public long summonedAt;
        public long sessionEndAt;
        public int bossSummoned;
        public int canInvestigate;
        public bool preludeUnlocked;
        public bool phaseTwoIntroduced, ammoUnlocked;
        public long phaseTwoStartsAt;
        public int phaseTwoDurationDays;
        public int weaponResidueCost;
        public int ammoResidueCost;
        public int effectChoicesAvailable;
        public int storyFlowVersion;
        public int rewardBagVersion;
        public int energyBattleVersion;
        public long inventoryRevision;
        public DzBagItem[] bagItems;
        public DzBagItem[] rewardBag;
        public ItemInstance[] grantedInstances;
        /// <summary>
        /// Initialized to -1. If a reader leaves fields absent from the payload untouched, as
        /// JsonUtility.FromJson does, -1 stays distinct from a real zero balance.
        /// </summary>
        public long goldBalance = -1;
        public long myContribution;
        public long serverTime;
        public string bossId;
        public string testProfileLabel;
        public string profileId;
        public string campaignResult;
        public string[] missingParams;
        public bool campaignEnded, suppliesGranted;
        public long materialRevision;
        public int activeShadowCount, maxActiveShadows;
        public long nextShadowReadyAt;
        public long material;
        public int personalMask;
        /// <summary>
        /// These are separate arrays, and nothing here checks that their lengths match.
        /// </summary>
        public long[] personalThresholds;
        public long[] personalGold;
        public string[] personalRewardNames;
        public WbAttackEffect attackEffect;
        public WbMerchant merchant;
        public bool finalHitTitleOwned, fishingTitleOwned, disasterTitleOwned, commemorativeCardOwned;
        public string fishingTitleActorId, finalHitTitleActorId, disasterTitleActorId;
    }

    [Serializable] public sealed class WbEnergyShadow
    {
        public string shadowKey;
        public string typeName;
        public string mapId;
        public int type, x, y, state, respawnIn;
        /// <summary>
        /// Starts at -1 like goldBalance, so an absent value differs from generation 0.
        /// </summary>
        public int generation = -1;
    }

    /// <summary>
    /// Snapshot of a session's shadows: the visible ones with type, position, state and respawn
    /// timer, plus hidden entries identified by shadowKey, map and index.
    /// </summary>
    [Serializable] public sealed class WbEnergyShadows
    {
        public int open;
        public long sessionId;
        public long serverTime;
        public WbEnergyShadow[] shadows;
        public WbEnergyHidden[] hidden;
    }

    [Serializable] public sealed class WbEnergyHidden
    {
        public string shadowKey;
        public string mapId;
        public int index;
        public int x, y;
    }
}
