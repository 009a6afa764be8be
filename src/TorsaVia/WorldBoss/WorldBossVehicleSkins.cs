/*
 * Holds the world-boss vehicle skins known to the client and turns them into battle effects and
 * tooltip text. Skins arrive in three pools: the account's own list through Accept, which also
 * validates a merge-chance matrix; the room's list through RoomRights; and the in-battle list
 * through BattleRights. Clear empties them. Outside the local arena, For picks a pool for a
 * battler and returns a skin only when exactly one matches the tank and its chassis family. The
 * damage hooks go through For and the star tables to scale or roll a hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorsaVia.WorldBoss
{
    public static class WorldBossVehicleSkins
    {
        public const string DesertFamily = "desert";
        /// <summary>
        /// The account whose list is held in local; For uses local only when this matches the
        /// signed-in account.
        /// </summary>
        private static long owner;
        /// <summary>
        /// The pools start empty and are never null, because every setter replaces null input with
        /// an empty array, so the queries in For never see a null pool.
        /// </summary>
        private static WbVehicleSkin[] local = new WbVehicleSkin[0];
        private static WbVehicleSkin[] battle = new WbVehicleSkin[0];
        private static WbVehicleSkin[] room = new WbVehicleSkin[0];
        public static bool Enabled
        {
            get
            {
                // Skins work only online and on server id 1, so Accept's testOnly check can pass
                // only when testOnly is false.
                return SaveManager.OnlineMode && NetSession.ServerId == 1;
            }
        }

        public static void Accept(long account, WbVehicleSkins value)
        {
            // Any mismatch throws and leaves the previous owner and list untouched; the merge
            // matrix is checked next and can also throw before anything is stored.
            if (
                !Enabled
                || account != NetSession.AccountId
                || value == null
                || value.version != 1
                || value.ownerZone != NetSession.ServerId
                || value.testOnly != (NetSession.ServerId == 2)
            )
                throw new Exception("战车皮肤回执不匹配");
            ValidateMergePolicy(value);
            owner = account;
            local = value.skins ?? new WbVehicleSkin[0];
        }

        public static void RoomRights(WbVehicleBattleRights value)
        {
            // Unlike Accept, a mismatched room grant is ignored silently and the old room pool
            // stays.
            if (
                !Enabled
                || value == null
                || value.version != 1
                || value.zoneId != NetSession.ServerId
                || value.recipient != NetSession.AccountId
                || value.roomId <= 0
            )
                return;
            room = value.skins ?? new WbVehicleSkin[0];
        }

        /// <summary>
        /// Nothing is checked here; the given array replaces the battle pool as it is, and null
        /// becomes empty.
        /// </summary>
        public static void BattleRights(WbVehicleSkin[] value)
        {
            battle = value ?? new WbVehicleSkin[0];
        }

        public static void Clear(long account)
        {
            // The personal list is wiped only when the cleared account owns it, while the battle
            // and room pools are always reset.
            if (owner == account)
            {
                owner = 0;
                local = new WbVehicleSkin[0];
            }
            battle = new WbVehicleSkin[0];
            room = new WbVehicleSkin[0];
        }

        /// <summary>
        /// Maps a chassis id to its skin family; an unknown chassis gives the empty string.
        /// </summary>
        public static string Family(string chassis)
        {
            switch (chassis)
            {
                case "tank_xslm":
                    return "crimson";
                case "tank_ltcj":
                    return "thunder";
                case "no6":
                    return "no6";
                case "tank_smzz":
                    return DesertFamily;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Any family other than desert, crimson and thunder, including no6, falls through to the
        /// localized no6 name, with a fixed fallback when the lookup returns the id unchanged.
        /// </summary>
        public static string Name(string family)
        {
            if (family == DesertFamily) return "沙漠之舟";
            if (family == "crimson") return "血色浪漫";
            if (family == "thunder") return "雷霆裁决";
            string localized = StringUtil.GetNameById("no6");
            return localized == "no6" ? "HU" : localized;
        }

        public static string SkinName(string family)
        {
            if (family == "crimson") return "815核爆";
            if (family == "thunder") return "苍雷贯星";
            if (family == "no6") return "HU光爆";
            if (family == DesertFamily) return "漠神赐福";
            return Name(family);
        }

        /// <summary>
        /// Builds a header with the skin name, star count and vehicle, then a trait block for the
        /// family, taking its numbers from TraitPercent; for example, a 3-star crimson skin shows
        /// +14% and 15+14 = 29%. The last block covers no6 and every other family.
        /// </summary>
        public static string Description(WbVehicleSkin skin)
        {
            int percent = TraitPercent(skin.star);
            string header =
                SkinName(skin.family) + "　" + skin.star + "星\n"
                + "适用战车：" + Name(skin.family) + "\n\n";
            if (skin.family == "crimson")
                return header
                    + "特性：会心一发　　触发概率额外+" + percent + "%\n"
                    + "主炮、副炮、SE攻击命中后，按叠加后的概率判定。\n"
                    + "触发时，这次伤害无视目标防御。\n"
                    + "若目标有可大破的战车部件，还会随机大破1件未大破部件：\n"
                    + "武器、C装置、发动机或底盘。该部件本场失效，战后恢复。\n"
                    + "目标没有可大破部件时，只生效无视防御的伤害效果。\n"
                    + "可与815主炮原有的15%会心概率叠加。\n"
                    + "例如：815主炮15%＋当前皮肤" + percent + "%＝" + (15 + percent) + "%。";
            if (skin.family == "thunder")
                return header
                    + "特性：超会　　当前触发概率：" + percent + "%\n"
                    + "主炮、副炮、SE先按原本概率判定普通暴击。\n"
                    + "已经暴击的伤害，再以" + percent + "%概率判定超会。\n"
                    + "触发后，这次暴击伤害额外×2，并显示蓝色伤害数字。\n"
                    + "可与原有超会词缀叠加，两者分别判定。\n"
                    + "若同时触发，先计算词缀伤害，再额外×2。\n"
                    + "例如：原本这次暴击造成2000伤害，超会后为4000。\n"
                    + "未暴击及固定伤害不会触发，也不会提高普通暴击率。";
            if (skin.family == DesertFamily)
                return header
                    + "特性：漠灵垂恩　　全体伤害+" + DesertDamagePercent(skin.star) + "%\n"
                    + "同队不同战车可叠加，不限星级。\n"
                    + "满星每辆20%，两辆合计40%。";
            return header
                + "特性：爆伤　　当前加成：+" + percent + "%\n"
                + "主炮、副炮、SE造成暴击时，提高这次暴击的伤害倍率。\n"
                + "可与原有爆伤词缀叠加，直接加到原本的暴击伤害倍率上。\n"
                + "例如：原本暴击倍率为200%，装备当前皮肤后为" + (200 + percent) + "%。\n"
                + "普通未暴击的伤害不变，也不会提高暴击触发概率。";
        }

        public static bool CanMerge(string family)
        {
            return family == "crimson" || family == "thunder" || family == "no6" || family == DesertFamily;
        }

        /// <summary>
        /// A symmetric 6x6 table of star pairs, used when MergeChance gets no matrix: 100 on the
        /// diagonal, getting smaller as the star gap grows.
        /// </summary>
        private static readonly int[][] defaultMergeChances = new[]
        {
            new[] { 100, 48, 20, 8, 3, 1 },
            new[] { 48, 100, 40, 16, 6, 2 },
            new[] { 20, 40, 100, 32, 12, 4 },
            new[] { 8, 16, 32, 100, 24, 8 },
            new[] { 3, 6, 12, 24, 100, 16 },
            new[] { 1, 2, 4, 8, 16, 100 },
        };

        /// <summary>
        /// The server matrix must be 6x6, with every entry from 1 to 100, a diagonal of exactly 100
        /// and symmetry, and a policy version must be present; anything else makes Accept throw.
        /// </summary>
        private static void ValidateMergePolicy(WbVehicleSkins value)
        {
            int[][] chances = value.mergeChanceByStars;
            if (
                chances == null
                || chances.Length != 6
                || string.IsNullOrEmpty(value.mergePolicyVersion)
            )
                throw new Exception("合卡概率回执无效，请更新后重试");
            foreach (int[] row in chances)
            {
                if (row == null || row.Length != 6 || row.Any(x => x < 1 || x > 100))
                    throw new Exception("合卡概率回执无效");
            }
            for (int i = 0; i < 6; ++i)
            {
                for (int j = 0; j < 6; ++j)
                {
                    if ((i == j && chances[i][j] != 100) || chances[i][j] != chances[j][i])
                        throw new Exception("合卡概率回执无效");
                }
            }
        }

        public static int MergeChance(int first, int second, int[][] matrix = null)
        {
            // Stars are 1-based and out-of-range input gives 0; MergeChance(2, 4) reads [1][3] =
            // 16 from the default table.
            if (first < 1 || first > 6 || second < 1 || second > 6) return 0;
            return (matrix ?? defaultMergeChances)[first - 1][second - 1];
        }

        public static string Label(WbVehicleSkin skin)
        {
            return SkinName(skin.family)
                + (CanMerge(skin.family) ? " · " + skin.star + "星" : "");
        }

        public static WbVehicleSkin For(Battler unit)
        {
            // In the local arena the preview skins are used and none of the online checks apply.
            if (BattleRules.LocalArena) return HunterArenaPreview.SkinFor(unit);
            if (
                !Enabled
                || unit == null
                || unit.battlerTeam != BattlerTeam.Player
                || unit.tankStat == null
            )
                return null;
            string who = TeamBattleClient.WhoOf(unit);
            int split = who.IndexOf(':');
            long account;
            // The account id is the numeric text before the first colon of WhoOf; an empty or
            // non-numeric prefix, or no colon, gives no skin.
            if (split < 1 || !long.TryParse(who.Substring(0, split), out account)) return null;
            // During a world-boss battle only the battle pool counts; otherwise the personal list
            // serves the signed-in owner, and the room pool serves everyone else.
            IEnumerable<WbVehicleSkin> source = WorldBossBattle.Active
                ? battle.Where(x => x != null && x.ownerAccountId == account)
                : (account == owner && owner == NetSession.AccountId)
                    ? local.AsEnumerable()
                    : room.Where(x => x != null && x.ownerAccountId == account);
            WbVehicleSkin[] owned = source
                .Where(x => x.tankId == unit.tankStat.id && x.family == Family(unit.tankStat.dipanId))
                .ToArray();
            // Both zero and several matches give null, so two skins for the same tank cancel out
            // rather than one being picked.
            return owned.Length == 1 ? owned[0] : null;
        }

        public static bool Selected(BattleCommand command)
        {
            // A skin applies only to tank-weapon commands whose item resolves to a weapon category
            // and whose user has exactly one matching skin.
            return command != null
                && command.originType == BattleCommanType.TankWeapon
                && Category(command) >= 0
                && For(command.user) != null;
        }

        public static int ThemeIndex(int category)
        {
            return category;
        }

        // 只按当前出手装备分类：主炮0、副炮1、SE特殊2。
        public static int Category(BattleCommand command)
        {
            // A null command, a missing item or holes array, or a hole index outside the array
            // gives -1.
            TankStat tank = command?.user?.tankStat;
            ItemInstance selected = command?.itemInstance;
            int hole = command == null ? -1 : command.holeIndex;
            if (
                selected == null
                || tank?.holes == null
                || hole < 0
                || hole >= tank.holes.Length
            )
                return -1;
            // The selected item must be the one in that hole: it needs the same id, and either the
            // very same object or an equal, non-empty instanceId.
            ItemInstance equipped = tank.holes[hole];
            // PlayerStat 会把相同 ItemInstance 复制到快照/战斗两个 holes 数组。
            if (
                equipped == null
                || equipped.id != selected.id
                || (
                    !object.ReferenceEquals(equipped, selected)
                    && (
                        string.IsNullOrEmpty(selected.instanceId)
                        || equipped.instanceId != selected.instanceId
                    )
                )
            )
                return -1;
            ItemData data;
            if (!DataUtil.TryGetItemData(selected.id, out data))
                return -1;
            if (data.itemType == ItemType.TankMain) return 0;
            if (data.itemType == ItemType.TankSecond) return 1;
            return data.itemType == ItemType.TankSpecial ? 2 : -1;
        }

        public static float CriticalBonus(BattleCommand command)
        {
            return 0;
        }

        /// <summary>
        /// Stars 1 to 7 map to the trait percent and anything else to 0; for example, 4 stars gives
        /// 20.
        /// </summary>
        public static int TraitPercent(int star)
        {
            switch (star)
            {
                case 7: return 50;
                case 6: return 38;
                case 5: return 28;
                case 4: return 20;
                case 3: return 14;
                case 2: return 10;
                case 1: return 8;
                default: return 0;
            }
        }

        public static int TraitChance(BattleCommand command, string family)
        {
            // Gives 0 unless the command qualifies and its user's skin belongs to the requested
            // family.
            WbVehicleSkin skin = Selected(command) ? For(command.user) : null;
            if (skin == null || skin.family != family) return 0;
            return TraitPercent(skin.star);
        }

        public static int DesertDamagePercent(int star)
        {
            // Gives 2% per star up to 6 stars (6 stars gives 12), jumps to 20 at 7 stars, and
            // gives 0 otherwise.
            if (star >= 1 && star <= 6) return star * 2;
            return star == 7 ? 20 : 0;
        }

        internal static int ApplyDesertDamage(
            int damage, Battler attacker, DamageType type
        )
        {
            // Heals, non-positive damage, a missing attacker or a missing battle manager leave the
            // damage unchanged.
            BattleManager manager = BattleManager.GetInstance();
            if (
                damage <= 0
                || type == DamageType.Heal
                || attacker == null
                || manager == null
            )
                return damage;
            int bonus;
            // The bonus is summed over the living desert carriers on the attacker's team; the
            // returned first carrier is not used here.
            DesertCarrier(manager, attacker.battlerTeam, out bonus);
            // The product is computed in long and capped at int.MaxValue; for example, 1000 damage
            // with two 7-star carriers (40) gives 1000 * 140 / 100 = 1400.
            return (int)Math.Min(
                int.MaxValue,
                damage * (100L + bonus) / 100L
            );
        }

        // 沙漠能力自动生效；每个载具每次只显示一次，避免多目标造成飘字刷屏。
        internal static void ShowDesertRoundTrait(BattleManager manager)
        {
            // Keyed by team, owner and tank id, so each distinct carrier triggers the text once
            // per call.
            HashSet<string> shown = new HashSet<string>();
            foreach (Battler unit in manager.battlers)
            {
                if (
                    unit == null
                    || unit.GetHp() <= 0
                    || unit.tankStat?.dipanId != "tank_smzz"
                ) continue;
                WbVehicleSkin skin = For(unit);
                if (skin == null || skin.family != DesertFamily
                    || skin.star < 1 || skin.star > 7
                ) continue;
                string carrier = unit.battlerTeam
                    + ":" + skin.ownerAccountId
                    + ":" + unit.tankStat.id;
                if (shown.Add(carrier))
                    BattleCombatText.Trigger(unit, "skin_desert_war");
            }
        }

        /// <summary>
        /// Each owner-and-tank pair counts once, so battlers that map to the same owner's tank add
        /// their bonus only once; the first qualifying unit in battler order is returned.
        /// </summary>
        private static Battler DesertCarrier(
            BattleManager manager, BattlerTeam team, out int bonusPercent
        )
        {
            bonusPercent = 0;
            Battler first = null;
            HashSet<string> carriers = new HashSet<string>();
            foreach (Battler unit in manager.battlers)
            {
                if (
                    unit == null
                    || unit.battlerTeam != team
                    || unit.tankStat?.dipanId != "tank_smzz"
                    || unit.GetHp() <= 0
                ) continue;
                WbVehicleSkin skin = For(unit);
                if (
                    skin == null
                    || skin.family != DesertFamily
                    || skin.star < 1
                    || skin.star > 7
                ) continue;
                string id =
                    skin.ownerAccountId + ":" + unit.tankStat.id;
                if (!carriers.Add(id)) continue;
                bonusPercent += DesertDamagePercent(skin.star);
                if (first == null) first = unit;
            }
            return first;
        }

        public static float CriticalDamageBonus(BattleCommand command)
        {
            // The no6 percent is returned as a fraction, so 5 stars gives 28 / 100 = 0.28.
            return TraitChance(command, "no6") / 100f;
        }

        public static bool RollDecisive(BattleCommand command)
        {
            int extra = TraitChance(command, "crimson");
            // Without a crimson skin the normal decisive-hit roll is used unchanged.
            if (extra == 0) return BuffUtil.rollZhongzhan(command?.user);
            // The base rate counts only if the user has the affix buff; the skin percent is added
            // and the sum clamped to 1, so a base of 0.15 plus 14 rolls against 0.29.
            float baseRate = command?.user?.GetBuffNum(BuffID.affix_zhongzhan) != null
                ? BattleTuning.ZhongzhanProcRate : 0f;
            bool hit = UnityEngine.Random.Range(0f, 1f) <
                UnityEngine.Mathf.Clamp01(baseRate + extra / 100f);
            if (hit) BattleCombatText.TriggerVehicleSkin(command.user, "skin_huixin");
            return hit;
        }

        public static void ApplySuperCritical(DamageInput hit)
        {
            // Only a positive critical hit that is not already super and has no fixed damage
            // (fixedDamage negative) qualifies, so a hit is doubled at most once.
            if (
                hit == null || !hit.isBaoji || hit.isSuperCritical
                || hit.damage <= 0 || hit.fixedDamage >= 0
            )
                return;
            int chance = TraitChance(hit.bc, "thunder");
            if (chance <= 0
                || UnityEngine.Random.Range(0f, 1f) >= chance / 100f
            ) return;
            // Doubling is done in long and capped at int.MaxValue; 2000 becomes 4000.
            hit.damage = (int)Math.Min(int.MaxValue, (long)hit.damage * 2);
            hit.isSuperCritical = true;
            BattleCombatText.TriggerVehicleSkin(hit.atker, "skin_chaohui");
        }
    }
}
