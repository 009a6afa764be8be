/*
 * Holds fixed phase two map and timing constants and the reward text, plus helpers that turn
 * server energy values into display text and reward tiers.
 */
using System;
using System.Globalization;

namespace TorsaVia.WorldBoss
{
    public static class WorldBossPhaseTwoRules
    {
        public const int RegionCount=42,ActiveRegionCount=28,HiddenPointsPerRegion=5,ActiveHiddenPoints=2,RespawnSeconds=600,TeleportTownRespawnSeconds=900,MerchantRefreshHour=3;
        public const int TreasureGridX=90,TreasureGridY=15;
        public const string BattleWindows="每日12:00—14:00、20:00—22:00";
        public const string RewardPreview="全服累计奖励\n25%：活动宝箱5个\n50%：8万金币、活动宝箱5个\n75%：8万金币、因子500、活动宝箱5个\n100%：8万金币、因子500、活动宝箱5个、活动纪念名片\n各档伤害加成为25%、50%、75%、100%，按当前最高档计算。";
        /// <summary>
        /// Removes two fixed marker phrases and trims; null becomes an empty string.
        /// </summary>
        public static string PlayerText(string value)=>(value??"").Replace("【测试临时值·待策划替换】","").Replace("测试临时值·待策划替换","").Trim();
        public static string EnergyProgress(WbEnergy energy){
            if(energy==null)return "全服能量正在更新";
            // Energy is clamped to at least 0 and the percent to at most 100; a non-positive full
            // energy gives 0.
            decimal percent=energy.fullEnergy>0?Math.Min(100,Math.Max(0,energy.energy)*100m/energy.fullEnergy):0m;
            // Tiny positive progress shows as "<0.01%" instead of rounding to 0.
            string text=percent>0&&percent<.01m?"<0.01%":percent.ToString("0.##",CultureInfo.InvariantCulture)+"%";
            return "全服能量　"+text;
        }
        public static int Milestone(long energy,long fullEnergy){
            if(energy<=0||fullEnergy<=0)return 0;
            decimal percent=Math.Min(100,energy*100m/fullEnergy);
            // Rounds down to the last tier reached, e.g. 300 of 1000 is 30%, which gives 25.
            return percent>=100?100:percent>=75?75:percent>=50?50:percent>=25?25:0;
        }
    }
}
