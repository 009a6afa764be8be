/*
 * Defines a serializable cosmetic-right record: scope, owner, activity, granted effect or skin
 * instance, receipt, rank, expiry, and equip flags.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    [Serializable]
    public sealed class WbCosmeticRight
    {
        public string scope, actorId, effectId, skinInstanceId, weaponInstanceId;
        public string receiptId;
        public long ownerAccountId, activityId, expiresAt;
        public int rank;
        public bool activityWon, permanent, equipped;
    }
}
