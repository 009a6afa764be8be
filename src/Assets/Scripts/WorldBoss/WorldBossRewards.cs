/*
 * Keeps two tables of skin rights. local is keyed by this device's account's weapon instances and
 * filled from the personal record or the skin inventory. battle is keyed by "account/weapon" from
 * the battle receipt. Carries uses the battle table while a world boss battle is active; otherwise
 * it uses local, and only for the account stored in owner. It then checks expiry against a clock
 * shifted to server time. HitEffect and CriticalBonus both decide through Carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 815核爆皮肤（skin_boss_01）在战斗中的效果：装在战车武器槽里的815炮（lqc_pao815）
    /// 若绑定了皮肤，命中特效换成核爆，且该炮的会心一发（暴击）概率+8%。
    /// 本机账号的绑定来自皮肤库存或个人记录；世界BOSS战中按开战回执里各参战账号的权利判定。
    /// </summary>
    public static class WorldBossRewards
    {
        public const string CannonId = "lqc_pao815", SkinId = "skin_boss_01";
        public const float CriticalRate = .08f;

        /// <summary>
        /// Account whose rights fill local; 0 after Clear, which matches no actor.
        /// </summary>
        static long owner;
        // 武器实例 → 到期时间（服务端秒，0 = 永久）
        static readonly Dictionary<string, long> local = new Dictionary<string, long>();
        // 账号/武器实例 → 到期时间
        static readonly Dictionary<string, long> battle = new Dictionary<string, long>();
        /// <summary>
        /// Server seconds minus local seconds, set by Sync and added in ServerNow.
        /// </summary>
        static long clockOffset;

        static long ServerNow => DateTimeOffset.UtcNow.ToUnixTimeSeconds() + clockOffset;

        static void Sync(long now)
        {
            // A server time of 0 or less leaves the previous offset in place.
            if (now > 0) clockOffset = now - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        static bool Usable(WbCosmeticRight right, long now)
        {
            // expiresAt 0 means permanent. With expiresAt 1000 and now 1000, the right has already
            // lapsed.
            return right != null && right.equipped && !string.IsNullOrEmpty(right.skinInstanceId)
                && !string.IsNullOrEmpty(right.weaponInstanceId) && (right.expiresAt == 0 || right.expiresAt > now);
        }

        /// <summary>本机账号的个人记录里带回的皮肤权利。</summary>
        public static void ReplaceFromServer(long account, WbCosmeticRight[] rights, long now)
        {
            // A non-positive account leaves every table and the clock untouched.
            if (account <= 0) return;
            Sync(now);
            owner = account;
            local.Clear();
            // Rights with ownerAccountId 0 are taken as belonging to this account.
            foreach (WbCosmeticRight right in rights ?? new WbCosmeticRight[0])
                if (Usable(right, now) && (right.ownerAccountId == 0 || right.ownerAccountId == account))
                    local[right.weaponInstanceId] = right.expiresAt;
        }

        /// <summary>本机账号的皮肤库存：已装备在815炮上的皮肤（永久、账号绑定）。</summary>
        public static void ReplaceInventoryFromServer(long account, WbSkinInventory inventory)
        {
            if (account <= 0) return;
            if (inventory?.serverTime > 0) Sync(inventory.serverTime);
            owner = account;
            local.Clear();
            // A null or closed inventory still replaces owner and leaves local empty.
            if (inventory == null || inventory.open != 1) return;
            WbSkin[] skins = inventory.skins ?? new WbSkin[0];
            // A binding counts when its itemId is empty or the cannon, and its skin is the boss
            // skin, named either directly or through a matching skin instance. Entries are stored
            // with expiry 0, meaning permanent.
            foreach (WbSkinBinding binding in inventory.bindings ?? new WbSkinBinding[0])
                if (binding != null && !string.IsNullOrEmpty(binding.weaponInstanceId)
                    && (string.IsNullOrEmpty(binding.itemId) || binding.itemId == CannonId)
                    && (binding.skinItemId == SkinId || skins.Any(s => s != null && s.skinInstanceId == binding.skinInstanceId && s.itemId == SkinId)))
                    local[binding.weaponInstanceId] = 0;
            // Skins in state 1 that name a weapon instance are added as permanent too.
            foreach (WbSkin skin in skins)
                if (skin != null && skin.state == 1 && skin.itemId == SkinId && !string.IsNullOrEmpty(skin.weaponInstanceId))
                    local[skin.weaponInstanceId] = 0;
        }

        /// <summary>世界BOSS开战回执：本场各参战账号可用的皮肤（按账号/武器实例）。</summary>
        public static void BattleRightsFromServer(WbCosmeticRight[] rights, long now)
        {
            Sync(now);
            battle.Clear();
            foreach (WbCosmeticRight right in rights ?? new WbCosmeticRight[0])
                if (Usable(right, now) && right.ownerAccountId > 0)
                    battle[right.ownerAccountId + "/" + right.weaponInstanceId] = right.expiresAt;
        }

        public static void Clear()
        {
            owner = 0;
            local.Clear();
            battle.Clear();
            clockOffset = 0;
        }

        static long Owner(Battler actor)
        {
            string who = actor == null ? null : TeamBattleClient.WhoOf(actor);
            int colon = who == null ? -1 : who.IndexOf(':');
            // The account is the number before the first colon: "42:1" gives 42. No colon, a
            // leading colon, or non-numeric text gives 0, which Carries rejects.
            return colon > 0 && long.TryParse(who.Substring(0, colon), out long account) ? account : 0;
        }

        /// <summary>这次出手是否用的是装着核爆皮肤、且装在武器槽里的815炮。</summary>
        static bool Carries(BattleCommand command)
        {
            Battler user = command?.user;
            ItemInstance weapon = command?.itemInstance;
            // Requires a player-side user and the cannon item with an instance id, and that exact
            // instance must currently sit in one of the tank's holes.
            if (user == null || user.battlerTeam != BattlerTeam.Player || weapon == null || weapon.id != CannonId
                || string.IsNullOrEmpty(weapon.instanceId) || user.tankStat?.holes == null
                || !user.tankStat.holes.Any(h => h != null && h.instanceId == weapon.instanceId)) return false;
            long account = Owner(user);
            if (account <= 0) return false;
            long expires;
            if (WorldBossBattle.Active)
            {
                if (!battle.TryGetValue(account + "/" + weapon.instanceId, out expires)) return false;
            }
            else if (account != owner || !local.TryGetValue(weapon.instanceId, out expires)) return false;
            // Expiry is checked at each use, so a right that lapses mid-session stops applying.
            return expires == 0 || expires > ServerNow;
        }

        /// <summary>命中特效：皮肤生效时换成核爆特效，否则用原本的特效。</summary>
        public static GameObject HitEffect(BattleCommand command, GameObject original = null)
        {
            if (!Carries(command)) return original;
            // Loaded on every call; a missing asset or nuclear prefab falls back to original.
            WorldBossRewardArt art = Resources.Load<WorldBossRewardArt>("WorldBoss/RewardArt");
            return art != null && art.nuclear != null ? art.nuclear : original;
        }

        /// <summary>皮肤的会心一发概率加成。</summary>
        public static float CriticalBonus(BattleCommand command) => Carries(command) ? CriticalRate : 0f;
    }
}
