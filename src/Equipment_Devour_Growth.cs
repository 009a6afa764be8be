/*
 * Derives equipment stat values for human and tank gear from an item id and a level. Stats maps a
 * gear type to its stat names. ExistingPoints hashes the id with Seed to choose a fixed base value
 * per stat from the level tables. Roll produces per-level growth steps in hundredths, Valid checks
 * them, and Points adds them to the base. Each inner step array must follow the Stats order for
 * the same type.
 */
using System;
using System.Linq;

namespace Hunter.Core.Services
{
    public static class EquipmentDevourGrowth
    {
        /// <summary>
        /// Human values run 5 to 11 and tank values 14 to 18. IsArmor depends on helmet through
        /// jewelry being contiguous at 6 to 11.
        /// </summary>
        private enum Gear
        {
            HumanWeapon = 5,
            HumanHelmet,
            HumanArmor,
            HumanCloth,
            HumanGlove,
            HumanShoe,
            HumanJewelry,
            TankMain = 14,
            TankSecond,
            TankSpecial,
            TankComputer,
            TankEngine,
        }

        private static readonly string[] Weapon = new[] { "速度", "命中", "暴击", "连击" };
        private static readonly string[] Main = new[] { "命中", "暴击", "连击" };
        private static readonly string[] Computer = new[] { "命中", "暴击", "连击", "回避" };
        private static readonly string[] Engine = new[] { "速度", "回避", "暴抗", "连抗" };
        private static string[] Armor(string element) => new[] { "回避", "暴抗", "连抗", element };
        private static readonly string[] Helmet = Armor("冰抗");
        private static readonly string[] Body = Armor("激光抗");
        private static readonly string[] Cloth = Armor("音波抗");
        private static readonly string[] Gloves = Armor("火抗");
        private static readonly string[] Shoes = Armor("毒抗");
        private static readonly string[] Accessory = Armor("电抗");
        private static readonly string[] Elements = new[] { "火抗", "冰抗", "电抗", "毒抗", "音波抗", "激光抗" };
        /// <summary>
        /// These four tables are indexed by level 0 to 10, which matches the level range that Valid
        /// accepts.
        /// </summary>
        private static readonly int[] PrimaryMin = { 3, 4, 6, 8, 9, 11, 12, 14, 15, 17, 18 };
        private static readonly int[] PrimaryMax = { 5, 7, 9, 11, 13, 15, 17, 19, 21, 23, 25 };
        private static readonly int[] ElementMin = { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
        private static readonly int[] ElementMax = { 3, 4, 5, 7, 8, 9, 10, 11, 13, 14, 15 };
        /// <summary>
        /// The Old arrays are the stat lists ExistingPoints hashes over to pick a primary stat.
        /// They differ from what Stats returns; cloth alone adds HP to the armor list.
        /// </summary>
        private static readonly string[] OldEngine = { "速度", "暴击", "命中" };
        private static readonly string[] OldArmor = new[] { "暴抗", "连抗" }.Concat(Elements).ToArray();
        private static readonly string[] OldCloth = OldArmor.Concat(new[] { "HP" }).ToArray();
        private static readonly string[] OldComputer = { "暴击", "命中", "连击", "回避" };

        public static int ItemType(string name)
        {
            // Any name that is not a Gear member gives 0, which Stats treats as having no stats.
            return Enum.TryParse(name, out Gear type) ? (int)type : 0;
        }

        public static string[] Stats(int type)
        {
            switch ((Gear)type)
            {
                case Gear.HumanWeapon:
                case Gear.TankSecond:
                case Gear.TankSpecial:
                    return Weapon;
                case Gear.TankMain:
                    return Main;
                case Gear.TankComputer:
                    return Computer;
                case Gear.TankEngine:
                    return Engine;
                case Gear.HumanHelmet:
                    return Helmet;
                case Gear.HumanArmor:
                    return Body;
                case Gear.HumanCloth:
                    return Cloth;
                case Gear.HumanGlove:
                    return Gloves;
                case Gear.HumanShoe:
                    return Shoes;
                case Gear.HumanJewelry:
                    return Accessory;
                default:
                    return Array.Empty<string>();
            }
        }

        public static int Minimum(int type)
        {
            // Armor pieces and the tank engine take 100 as their lowest step value; every other
            // type takes 150.
            return type == (int)Gear.TankEngine || IsArmor(type) ? 100 : 150;
        }

        public static int Maximum(int type)
        {
            return type == (int)Gear.TankEngine ? 300 : 200;
        }

        private static bool IsArmor(int type)
        {
            return type >= (int)Gear.HumanHelmet && type <= (int)Gear.HumanJewelry;
        }

        public static int[] Roll(int type, Func<int, int, int> random)
        {
            int minimum = Minimum(type), maximum = Maximum(type);
            // Each stat gets one draw with maximum + 1 as the upper argument, so a
            // Random.Next-style exclusive bound can still yield the maximum. For an engine that is
            // four values in 100 to 300.
            return Stats(type).Select(_ => random(minimum, maximum + 1)).ToArray();
        }

        public static bool Valid(int type, int level, int[][] steps)
        {
            string[] names = Stats(type);
            // There can be no more steps than levels, and every step needs one in-range value per
            // stat.
            return names.Length > 0 && level >= 0 && level <= 10 &&
                (steps == null || steps.Length <= level &&
                 steps.All(step => step != null && step.Length == names.Length && step.All(points =>
                     points >= Minimum(type) && points <= Maximum(type))));
        }

        private static uint Seed(string identity, uint salt)
        {
            // This is FNV-1a over UTF-16 chars with the salt mixed into the offset basis. The uint
            // multiply wraps, and the final shift folds the high bits into the low ones.
            uint hash = 2166136261u ^ salt;
            foreach (char character in identity)
                hash = (hash ^ character) * 16777619u;
            return hash ^ hash >> 16;
        }

        private static int Seeded(string id, uint salt, string stat, int level)
        {
            bool element = Elements.Contains(stat);
            int minimum = element ? ElementMin[level] : PrimaryMin[level];
            int maximum = element ? ElementMax[level] : PrimaryMax[level];
            // The hash scaled to 0 to 1 interpolates between the level bounds. At level 0 a
            // primary stat spans 3 to 5, so a fraction of 0.75 gives 3 + round(1.5) = 5 with
            // away-from-zero rounding.
            return minimum + (int)Math.Round((maximum - minimum) * (Seed(id, salt) / 4294967295.0), MidpointRounding.AwayFromZero);
        }

        private static int ExistingPoints(string id, int type, string stat, int level)
        {
            string[] statOrder = type == (int)Gear.TankMain ? Main : type == (int)Gear.TankComputer ? OldComputer :
                type == (int)Gear.TankEngine ? OldEngine :
                type == (int)Gear.HumanCloth ? OldCloth : IsArmor(type) ? OldArmor : Weapon;
            // The hashed primary keeps salt 71, and every other stat gets a salt hashed from its
            // own name.
            string primary = statOrder[Seed(id, 17) % (uint)statOrder.Length];
            uint primarySalt = stat == primary ? 71u : Seed(stat, 71);

            if (IsArmor(type) && Elements.Contains(stat))
            {
                // An armor piece scales one element with level: the primary if it is an element,
                // otherwise one chosen by hashing the id. Non-cloth pieces also scale one extra
                // element out of the remaining five. All other elements stay at their level-0
                // value.
                string firstElement = Elements.Contains(primary) ? primary :
                    Elements[(int)(Seed(id, 173) % (uint)Elements.Length)];
                if (stat == firstElement) return Seeded(id, primarySalt, stat, level);
                if (type != (int)Gear.HumanCloth)
                {
                    string[] extras = Elements.Where(key => key != firstElement).ToArray();
                    if (stat == extras[Seed(id, 251) % (uint)extras.Length])
                        return Seeded(id, Seed(stat, 71), stat, level);
                }
                return Seeded(id, primarySalt, stat, 0);
            }

            // On armor only the first two OldArmor resistances grow. Elsewhere a stat grows only
            // if it appears in the type's Old list.
            bool persistent = IsArmor(type) ? stat == "暴抗" || stat == "连抗" : statOrder.Contains(stat);
            return Seeded(id, primarySalt, stat, persistent ? level : 0);
        }

        public static decimal Points(string id, int type, int index, int currentLevel, int[][] steps, int shownLevel)
        {
            // Steps cover the most recent levels, so with level 5 and two steps the base stops at
            // level 3.
            int baseLevel = currentLevel - (steps?.Length ?? 0);
            int level = Math.Min(currentLevel, Math.Max(0, shownLevel));
            int basePoints = ExistingPoints(id, type, Stats(type)[index], Math.Min(baseLevel, level));
            int stepPoints = 0;
            // Continuing that case with shownLevel 5, steps[0] and steps[1] are added, so 150 +
            // 200 adds 3.50 to the base. With shownLevel 2 the loop does not run.
            for (int at = 0; steps != null && at < level - baseLevel; at++) stepPoints += steps[at][index];
            return basePoints + stepPoints / 100.0m;
        }
    }
}
