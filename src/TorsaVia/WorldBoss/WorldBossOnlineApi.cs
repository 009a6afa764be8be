/*
 * Declares serializable receipt and push shapes for world-boss replies, and a thin facade that
 * checks arguments and forwards each request to the wrapped WorldBossClient. Each facade method
 * either passes straight through or first rejects blank request ids and keys, then calls wire.Call
 * with a numeric operation code and a payload, which is mostly an anonymous object. Because the
 * methods are not async, validation failures throw synchronously at the call site instead of
 * surfacing as a faulted Task. Several methods share an operation code (104 and 151) and differ
 * only in the payload they send.
 */
using System;
using System.Threading.Tasks;

namespace TorsaVia.WorldBoss
{
    [Serializable]
    public sealed class WbTestReceipt
    {
        public bool ok;
        public string ticket;
        public string message;
        public long expiresAt;
        public bool campaignEnded;
        public bool suppliesGranted;
        public long materialRevision;
        public int activeShadowCount;
        public int maxActiveShadows;
        public long nextShadowReadyAt;
        public long material;
        public int personalMask;
        public WbEnergy energyState;
        public WbEnergyShadows shadowState;
        /// <summary>
        /// Unlike the other numeric fields, this one starts at -1 rather than 0, so a receipt where
        /// it was never filled in can be told apart from a real zero balance.
        /// </summary>
        public long goldBalance = -1L;
    }

    [Serializable]
    public sealed class WbEnergyReceipt
    {
        public bool ok;
        public bool replay;
        public long gain;
        public long energy;
        public long fullEnergy;
        public long serverTime;
        public long expGranted;
        public int percent;
        public int bossSummoned;
        public string bossId;
        public string message;
        public WbEnergy energyState;
        public WbEnergyShadows shadowState;
    }

    [Serializable]
    public sealed class WbEnergyBattleReceipt
    {
        public bool ok;
        public bool replay;
        public bool win;
        public string token;
        public string resultToken;
        public long expireAt;
    }

    [Serializable]
    public sealed class WbInvestigationReceipt
    {
        public bool ok;
        public bool replay;
        public string ticket;
        public string message;
        public int shadowRound;
        public int shadowType;
        public long expireAt;
        public long serverTime;
    }

    [Serializable]
    public sealed class WbEnergyPush
    {
        public long sessionId;
        public long energy;
        public long fullEnergy;
        public int percent;
        public int bossSummoned;
        public int reason;
        public string bossId;
    }

    public sealed class WorldBossOnlineApi
    {
        private readonly WorldBossClient wire;

        public WorldBossOnlineApi(WorldBossClient client)
        {
            // A null client fails here at construction, so no later method needs to null-check
            // wire.
            this.wire = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// With no arguments, the payload sent is { x = 90, y = 15 }.
        /// </summary>
        public Task<WbTreasureStatus> TreasureStatus(int x = 90, int y = 15)
            => wire.Call<WbTreasureStatus>(97,
                new { x = x, y = y });

        public Task<WbTreasureReceipt> Dig(string reqId, int mapId, int x, int y)
        {
            Required(reqId);
            return wire.Call<WbTreasureReceipt>(98, new
            {
                reqId = reqId,
                mapId = mapId,
                x = x,
                y = y
            });
        }

        public Task<WbTreasureReceipt> TreasureResult(string reqId)
        {
            Required(reqId);
            return wire.Call<WbTreasureReceipt>(
                99, new { reqId = reqId });
        }

        public Task<WbSkinInventory> Skins()
            => wire.Call<WbSkinInventory>(100, null);

        public Task<WbSkinReceipt> Equip(string reqId, string skin, string weapon)
        {
            // All three strings are checked before anything is sent, so a blank weapon aborts the
            // request even when reqId and skin are valid.
            Required(reqId); Required(skin); Required(weapon);
            return wire.Call<WbSkinReceipt>(101,
                new { reqId = reqId, skin = skin, weapon = weapon });
        }

        public Task<WbSkinReceipt> Unequip(string reqId, string skin)
        {
            Required(reqId); Required(skin);
            return wire.Call<WbSkinReceipt>(102,
                new { reqId = reqId, skin = skin });
        }

        /// <summary>
        /// None of these strings is validated; a plain query sends action "query" with every other
        /// field as an empty string.
        /// </summary>
        public Task<WbVehicleSkins> VehicleSkins(
            string action = "query", string reqId = "",
            string skinId = "", string tankId = "", string materialId = "",
            string mergePolicyVersion = "")
            => wire.Call<WbVehicleSkins>(151, new
            {
                action = action,
                reqId = reqId,
                skinId = skinId,
                tankId = tankId,
                materialId = materialId,
                mergePolicyVersion = mergePolicyVersion
            });

        /// <summary>
        /// Shares operation 151 with VehicleSkins and is told apart only by its payload fields;
        /// pool is sent unchecked, even if null.
        /// </summary>
        public Task<WbSkinLotteryState> SkinLottery(string pool,
            string action = "lottery-query", string reqId = "",
            int count = 1,
            int pay = 1,
            string policyVersion = "")
            => wire.Call<WbSkinLotteryState>(151, new
            {
                pool = pool,
                action = action,
                reqId = reqId,
                count = count,
                pay = pay,
                policyVersion = policyVersion
            });

        /// <summary>
        /// Reads the client's clock directly, so callers compare expiry fields such as expireAt
        /// against the same time source the wire uses.
        /// </summary>
        public long Now => wire.Now;

        public Task<WbEnergyBattleReceipt> BeginEnergyBattle(string reqId, string shadowKey)
        {
            Required(reqId); Required(shadowKey);
            return wire.Call<WbEnergyBattleReceipt>(89, new
            {
                reqId = reqId,
                shadowKey = shadowKey
            });
        }

        public Task<WbEnergyBattleReceipt> FinishEnergyBattle(string reqId, string shadowKey, string token, bool win, int rounds)
        {
            Required(reqId); Required(shadowKey); Required(token);
            // Accepts 1 through 200 inclusive: rounds = 200 is sent, while 0 or 201 throws before
            // any request goes out.
            if (rounds < 1 || rounds > 200) throw new ArgumentOutOfRangeException(nameof(rounds));
            return wire.Call<WbEnergyBattleReceipt>(90, new
            {
                reqId = reqId,
                shadowKey = shadowKey,
                token = token,
                win = win,
                rounds = rounds
            });
        }

        /// <summary>
        /// Goes through the client's own Chest method rather than wire.Call, so no validation or
        /// operation code is applied here.
        /// </summary>
        public Task<WbChest> Chest(int count, string reqId)
            => wire.Chest(count, reqId);

        public Task<WbEnergy> Energy()
            => wire.Call<WbEnergy>(104, null);

        public Task<WbEnergyShadows> Shadows()
            => wire.Call<WbEnergyShadows>(106, null);

        public Task<WbInvestigationReceipt> Investigation(
            string reqId, WbEnergyShadow shadow, string talkNode, string battleToken)
        {
            Required(reqId);
            if (shadow == null) throw new ArgumentNullException(nameof(shadow));
            Required(shadow.shadowKey);
            // Type 1 needs a talk node and type 2 a battle token; both fields are still sent, so
            // the one not required may travel as null or blank.
            if (shadow.type == 1) Required(talkNode);
            else if (shadow.type == 2) Required(battleToken);
            else throw new ArgumentException("残影类型无效");
            return wire.Call<WbInvestigationReceipt>(108,
                new
                {
                    reqId = reqId,
                    shadowKey = shadow.shadowKey,
                    talkNode = talkNode,
                    battleToken = battleToken
                });
        }

        public Task<WbEnergyReceipt> Contribute(string reqId, WbEnergyShadow shadow, bool win, string ticket = null)
        {
            Required(reqId);
            // Signals bad shadow data with WbException code -3 rather than the ArgumentException
            // used elsewhere, so callers catching only ArgumentException will miss it. The ticket
            // is optional and is sent as null when omitted.
            if (shadow == null || String.IsNullOrEmpty(shadow.shadowKey) ||
                (shadow.type != 1 && shadow.type != 2))
                throw new WbException(-3, "残影信息不完整");
            return wire.Call<WbEnergyReceipt>(105, new
            {
                reqId = reqId,
                shadowKey = shadow.shadowKey,
                type = shadow.type,
                win = win,
                ticket = ticket
            });
        }

        /// <summary>
        /// Uses the same operation 104 as Energy and Poying; the action goes out under the field
        /// name test, which sets this payload apart from theirs.
        /// </summary>
        public Task<WbTestReceipt> TestAction(string action, string reqId,
            string shadowKey = "", int index = 0, int tier = 0, string itemId = "")
        {
            Required(reqId);
            return wire.Call<WbTestReceipt>(104, new
            {
                test = action,
                reqId = reqId,
                shadowKey = shadowKey,
                index = index,
                tier = tier,
                itemId = itemId
            });
        }

        /// <summary>
        /// The request object is forwarded as the payload unchanged, with no null or field checks.
        /// </summary>
        public Task<WbPoyingState> Poying(WbPoyingRequest request)
            => wire.Call<WbPoyingState>(104, request);

        private static void Required(string value)
        {
            // Whitespace-only strings are rejected along with null and empty ones, so reqId = " "
            // throws just as null does.
            if (String.IsNullOrWhiteSpace(value)) throw new ArgumentException("请求凭据不完整");
        }
    }
}
