/*
 * Plain serializable data types for the skin lottery: one draw result, the lottery state that
 * holds an array of results and an inventory, and a pending request record. They carry only public
 * fields and no logic.
 */
using System;
using TorsaVia;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    [Serializable]
    public sealed class WbSkinLotteryResult
    {
        public string tier;
        public string name;
        public string skinId;
        public string family;
        public string itemId;
        public int charge;
        public int num;
        public long gold;
        public long legend;
        public long diamond;
        public bool guaranteed;
    }

    /// <summary>
    /// results holds WbSkinLotteryResult entries. Its array fields and inventory can be null, since
    /// nothing here initializes them.
    /// </summary>
    [Serializable]
    public sealed class WbSkinLotteryState
    {
        public int version;
        public int ownerZone;
        public int freeLeft;
        public int paidSinceTop;
        public int pityDiamond;
        public int price1;
        public int price10;
        public int costDiamond;
        public long ownerAccountId;
        public long diamond;
        public bool ok;
        public bool enabled;
        public bool replay;
        public string pool;
        public string reqId;
        public string publicity;
        public string policyVersion;
        public double baseTopPercent;
        public WbSkinLotteryResult[] results;
        public WbVehicleSkins inventory;
    }

    /// <summary>
    /// A pending request record holding its reqId, policyVersion, count and pay.
    /// </summary>
    [Serializable]
    public sealed class WbSkinLotteryPending
    {
        public string reqId;
        public string policyVersion;
        public int count;
        public int pay;
    }
}
