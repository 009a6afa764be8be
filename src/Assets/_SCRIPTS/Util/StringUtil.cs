/*
 * Collects static helpers that turn game values into display text: enum-to-label switches,
 * rich-text color wrapping, star-grade coloring, percentage and integer formatting, and lookups of
 * task, name, tank and equipment-origin text. Star-grade coloring goes through StarConfig: HexOf
 * supplies each color, StarConfig.Rainbow supplies the top-grade palette and MaxStar decides when
 * a name turns rainbow. Several lookups read the current save through SaveManager.GetSavePlayer or
 * read DataUtil.nameDataDic, so they depend on that data being loaded. GetTankNameSafe and
 * GetNameById fall back instead of failing when the data is missing.
 */
using System.Text;
using UnityEngine;
using System;
using UnityEngine.UI; 

public class StringUtil
{
    /**
 * GetTaskItemText
 * 【描述】生成task的text
 * @param tii task的实例
 */
    internal static string GetTaskItemText(TaskItemInstance tii, TaskConfig taskBase)
    {
        // Scans the config's task list linearly for the entry whose id equals the instance's id.
        // The first match wins, and an empty string is returned when none matches.
        foreach (TaskItemConfig tic in taskBase.taskList)
        {
            if (tii.id.Equals(tic.id))
            {
                return tic.value;
            }
        }
        return "";
    }

    /**
  * GetNameById
  * 【描述】取出名字
  * @param id 名字的id
  */
    internal static string GetNameById(string id)
    {
        if (string.IsNullOrEmpty(id)) { return ""; }
        NameXmlData nxd;
        // Falls back to the id itself when the table is not loaded, has no entry or holds an empty
        // name, so a non-empty id always produces displayable text.
        if (DataUtil.nameDataDic != null && DataUtil.nameDataDic.TryGetValue(id, out nxd)
            && nxd != null && !string.IsNullOrEmpty(nxd.name))
        {
            return nxd.name;
        }
        return id;
    }
    internal static string GetEngineLoadAffixDescription(string affixId)
    {
        // Affix ids that TankConfig maps to no race return null, which callers must handle.
        TankRace? race = TankConfig.GetEngineLoadAffixRace(affixId);
        if (!race.HasValue) { return null; }
        // The rate is fixed at 2.5 and formatted with "0.#" in the invariant culture. This gives
        // "2.5" with a dot on any device locale, so the full text reads race name + 积载量提升2.5%×星数.
        string value = 2.5f.ToString(
            "0.#",
            System.Globalization.CultureInfo.InvariantCulture
        );
        return GetTankRaceName(race.Value) + "积载量提升" + value + "%×星数";
    }

    /// <summary>
    /// Format an integer value for display. Accepts floats so callers can
    /// pass original computed values without truncating at the caller.
    /// </summary>
    public static string FormatInt(float num)
    {
        // The float goes to MathUtil.GetInt unchanged, and concatenating an empty string turns the
        // result into text.
        return MathUtil.GetInt(num) + "";
    }   

    /**
 * GetMoneyName
 * 【描述】金钱的名字
 * @param 
 */
    internal static string GetMoneyName()
    {
        return "金币";
    }
    /**
* GetMoneyDescription
* 【描述】金钱的简介
* @param 
*/
    internal static string GetMoneyDescription()
    {
        return "金币用途非常广泛";
    }
    /**
    * GetColorTextGreenNamePage
    * 【描述】上为获得绿色的文字或者规则（区别服装和tank的配色）
    * @param 
    */
    internal static string GetColorTextGreenNamePage(string str)
    {
        return "<color=" + ConstantSet.TEXT_COLOR_GREEN_NAMEPAGE + ">" + str + "</color>";
    }
    /**
* GetColorText
* 【描述】上为获得某种色彩的文字或者规则
* @param 
*/
    internal static string GetColorText(string str, string colorText)
    {
        // The color is inserted verbatim, so it must already be a value Unity rich text accepts,
        // such as a #RRGGBB string from StarConfig or ConstantSet.
        return "<color=" + colorText + ">" + str + "</color>";
    }
    // 按星级取名字色值（总附录 "★文字颜色追加"）。超出色表的星级复用最后一档。
    internal static string GetQualityColorHex(int star)
    {
        return StarConfig.HexOf(star);
    }
    // 按星级给名字上色：0~5★ 纯色，≥6★ 一律 <b> 加粗，满级彩虹加粗。
    internal static string GetQualityColorText(string str, int star)
    {
        if (string.IsNullOrEmpty(str)) { return str; }
        // The rainbow check uses StarConfig.MaxStar, whereas StarConfig.ProfileGearText uses the
        // color table's last index. The two agree while MaxStar equals Length - 1.
        if (star >= StarConfig.MaxStar)
        {
            return GetRainbowColorText(str);
        }
        // Negative stars clamp to 0; HexOf then clamps any star past the table's end to the last
        // color.
        if (star < 0) { star = 0; }
        string pure = GetColorText(str, GetQualityColorHex(star));
        // With MaxStar 10: star 4 gets a plain color, stars 6 to 9 get a bold color and star 10 or
        // more goes rainbow.
        return star >= 6 ? "<b>" + pure + "</b>" : pure;
    }
    // 彩虹名字文本（满级档）：每个字符循环按 StarConfig.Rainbow 上不同色，并加粗 <b>。
    internal static string GetRainbowColorText(string str)
    {
        if (string.IsNullOrEmpty(str)) { return str; }
        // Each character is wrapped in its own color tag, cycling through the palette by index, so
        // a 6-color palette repeats from the 7th character.
        string[] rainbow = StarConfig.Rainbow;
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < str.Length; i++)
        {
            sb.Append(GetColorText(str[i].ToString(), rainbow[i % rainbow.Length]));
        }
        return "<b>" + sb.ToString() + "</b>";
    }
    internal static string GetColorTextGreenTanksiduation(string str)
    {
        return "<color=" + ConstantSet.TEXT_COLOR_GREEN_TANKSIDUATION + ">" + str + "</color>";
    }

    internal static string GetColorTextRedTanksiduation(string str)
    {
        return "<color=" + ConstantSet.TEXT_COLOR_RED_TANKSIDUATION + ">" + str + "</color>";
    }

    internal static string GetColorTextYellowTanksiduation(string str)
    {
        return "<color=" + ConstantSet.TEXT_COLOR_YELLOW_TANKSIDUATION + ">" + str + "</color>";
    }


    /// <summary>
    /// Measures the string's preferred width with the Text component's own font settings, using
    /// zero extents so the size is unconstrained. It then divides by pixelsPerUnit to return layout
    /// units rather than pixels.
    /// </summary>
    internal static float GetTextWidth(Text text, string name)
    {
        TextGenerator generator = text.cachedTextGeneratorForLayout;
        TextGenerationSettings set = text.GetGenerationSettings(Vector2.zero);
        return generator.GetPreferredWidth(name, set) / text.pixelsPerUnit;
    }

    /**
 * GetItemName
 * 【描述】装备的类型
 * @param enundef.item.类型
 */
    internal static string GetItemTypeText(ItemType itemType)
    {
        switch (itemType)
        {
            case ItemType.TankEngine:
                return "引擎";
            case ItemType.TankComputer:
                return "C装置";
            case ItemType.TankSpecial:
                return "S-E";
            case ItemType.TankSecond:
                return "副炮";
            case ItemType.TankMain:
                return "主炮";
            case ItemType.TankTool:
                return "战车工具";
            case ItemType.TankArmor:
                return "装甲片";
            case ItemType.HumanJewelry:
                return "饰品";
            case ItemType.HumanShoe:
                return "鞋子";
            case ItemType.HumanGlove:
                return "手套";
            case ItemType.HumanCloth:
                return "体用防具";
            case ItemType.HumanArmor:
                return "护甲";
            case ItemType.HumanHelmet:
                return "头盔";
            case ItemType.HumanWeapon:
                return "武器";
            case ItemType.HumanBattle:
                return "战具";
            case ItemType.HumanRecover:
                return "回复";
            case ItemType.HumanTool:
                return "工具";
            case ItemType.HumanImportant:
                return "重要";
            case ItemType.HumanNormal:
                return "一般";
            default:
                return "未注册";
        }

    }

    /**
* GetReturn
* 【描述】返回
*/
    internal static string GetNewLine()
    {
        return "\n";
    }

    // 返回整个中文 一行数
    // 在width为2400是 一行数为81
    internal static float GetHeight(string str, float width, int widthHasFontNum)
    {
        // str.Length / widthHasFontNum is integer division, so a partial line is dropped before
        // the two extra lines are added, and widthHasFontNum must not be zero. Example: 100
        // characters at 81 per line gives 1 + 2 = 3 lines.
        float line = str.Length / widthHasFontNum;
        line += 2; // 应对 类似 标题
        // Each line gets the height of one character cell, width / widthHasFontNum; with width
        // 2400 and 81 per line, 3 lines give about 88.9.
        return (float)width / (float)widthHasFontNum * line;
    }

    /// <summary>
    /// 数值类（小数）属性展示：转为百分比并保留 2 位小数（对齐公式表 38/39：万分比取整展示）。
    /// 底层取整线 GDD §1.2 浮点一律精确：展示保留 2 位是产品定版；真实运算尾差对齐按 0.01 验收整数容差，不做量化钳制。
    /// </summary>
    public static string FormatStatFloat(float num)
    {
        // Multiplies by 100 and rounds to 2 decimals in double, so 0.1234 shows as "12.34%" and
        // 0.5 as "50%". ToString uses the current culture's decimal separator.
        float v = (float)Math.Round((double)(num * 100f), 2);
        return v.ToString() + "%";
    }
    /// <summary>
    /// 百分比展示（技能/笔记等被动行）：原画要求「百分比去小数点」，故取整显示（如 15%）。
    /// 13/14号。
    /// </summary>
    public static string FormatIntPercent(float num)
    {
        // Math.Round with no mode rounds halves to even, so 0.125 becomes 12.5 and then "12%",
        // while 0.154 becomes "15%".
        float v = (float)Math.Round((double)(num * 100f), 0);
        return v.ToString() + "%";
    }

    internal static string GetBuffName(string id)
    {
        // Returns the first character of the resolved name, or of the id when no name is found. An
        // empty id resolves to "", and Substring(0, 1) then throws, so id must be non-empty.
        return GetNameById(id).Substring(0, 1);
    }

    /**
    * GetRandomOne
    * 【描述】从参数中随机获得一个字符串
    * @param  
    */
     

    internal static string GetRandomOne(params string[] ids)
    {
        // Unity's integer Random.Range excludes the upper bound, so every element can be picked;
        // at least one argument is required.
        return ids[UnityEngine.Random.Range(0, ids.Length)];
    }

    /// <summary>
    /// ActorProfession.All and any unlisted value fall through to "未注册".
    /// </summary>
    internal static string GetPropName(ActorProfession prof)
    {
        switch (prof)
        {
            case ActorProfession.Hunter:
                return "猎人";
            case ActorProfession.Nurse:
                return "护士";
            case ActorProfession.Mechanic:
                return "机械师";
            case ActorProfession.Soldier:
                return "士兵";
            case ActorProfession.Wrestlers:
                return "摔跤手";
            case ActorProfession.Dancer:
                return "舞斗家";
            case ActorProfession.Artist:
                return "艺术家";
            case ActorProfession.Dog:
                return "犬";
            case ActorProfession.Bear:
                return "熊";
            default:
                return "未注册";
        }
    }

    /// <summary>
    /// An attack count of 1 or less, including 0, gives the plain range label, while higher counts
    /// add the count. For example SingleEnemy with 3 gives "3连射", and AllEnemy with 3 gives "全3连射".
    /// Ranges not listed return "未注册".
    /// </summary>
    internal static string GetAttackRange(AttackRange attackRange, int attackTimes)
    {
        if (attackRange == AttackRange.SingleEnemy)
        {
            if (attackTimes <= 1)
            {
                return "敌单体";
            }
            else
            {
                return attackTimes + "连射";
            }
        }
        else if (attackRange == AttackRange.AllEnemy)
        {
            if (attackTimes <= 1)
            {
                return "敌全体";
            }
            else
            {
                return "全" + attackTimes + "连射";
            }
        }
        else if (attackRange == AttackRange.SectorEnemy)
        {
            if (attackTimes <= 1)
            {
                return "扇形";
            }
            else
            {
                return "扇" + attackTimes + "连射";
            }
        }
        else if (attackRange == AttackRange.CircleEnemy)
        {
            if (attackTimes <= 1)
            {
                return "圆形";
            }
            else
            {
                return "圆" + attackTimes + "连射";
            }
        }
        else if (attackRange == AttackRange.ThroughEnemy)
        {
            if (attackTimes <= 1)
            {
                return "贯穿";
            }
            else
            {
                return "穿" + attackTimes + "连射";
            }
        }
        return "未注册";

    }

    internal static string GetDistanceTypeText(WeaponDistanceType weaponDistanceType)
    {
        switch (weaponDistanceType)
        {
            case WeaponDistanceType.NearDistance:
                return "近距离用";
            case WeaponDistanceType.MediumDistance:
                return "中距离用";
            case WeaponDistanceType.LongDistance:
                return "远距离用";
            case WeaponDistanceType.AntiAir:
                return "对空能力";
            case WeaponDistanceType.AntiWater:
                return "对水能力";
            case WeaponDistanceType.AntiEarth:
                return "对地能力";
            default:
                return "未注册";
        }
    }

    /// <summary>
    /// Returns a colored OK, 损 or 坏 label; any other state leaves result null.
    /// </summary>
    internal static string GetSiduationWithColor(TankEquipSituation tankSituation)
    {
        string result = null;
        if (tankSituation == TankEquipSituation.OK)
        {
            result = GetColorTextGreenTanksiduation("OK");
        }
        else if (tankSituation == TankEquipSituation.Injure)
        {
            result = GetColorTextYellowTanksiduation("损");
        }
        if (tankSituation == TankEquipSituation.Broken)
        {
            result = GetColorTextRedTanksiduation("坏");
        }
        return result;
    }

    // 按装备状态给传入文字上色（正常=绿 / 受损=黄 / 损坏=红）。
    internal static string GetSiduationWithColor(TankEquipSituation tankSituation, string text)
    {
        if (tankSituation == TankEquipSituation.OK)
        {
            text = GetColorTextGreenTanksiduation(text);
        }
        else if (tankSituation == TankEquipSituation.Injure)
        {
            text = GetColorTextYellowTanksiduation(text);
        }
        if (tankSituation == TankEquipSituation.Broken)
        {
            text = GetColorTextRedTanksiduation(text);
        }
        // States other than OK, Injure and Broken return the text uncolored.
        return text;
    }

    internal static string GetAttackProperty(AttackProperty attackProperty)
    {
        switch (attackProperty)
        {
            case AttackProperty.Normal:
                return "通常";
            case AttackProperty.Fire:
                return "火焰";
            case AttackProperty.Ice:
                return "冷气";
            case AttackProperty.Electricity:
                return "电击";
            case AttackProperty.Sound:
                return "音波";
            case AttackProperty.Gas:
                return "毒气";
            case AttackProperty.Laser:
                return "激光";
            default:
                return "未注册";
        }
    }

    /// <summary>
    /// Gives the same labels as GetHoleText, except that unknown values read "未注册" here and "错误"
    /// there.
    /// </summary>
    internal static string GetHoleTypeName(TankWeaponType tankWeaponType)
    {
        switch (tankWeaponType)
        {
            case TankWeaponType.None:
                return "无";
            case TankWeaponType.Main:
                return "主炮类型";
            case TankWeaponType.Second:
                return "副炮类型";
            case TankWeaponType.Special:
                return "S-E类型";
            default:
                return "未注册";
        }
    }

    /// <summary>坦克种族（对齐公式表 §1 坦克种族常系数表 7 系）：空降/轮式战车/装甲车/轻型/中型/重型/生化。</summary>
    internal static string GetTankRaceName(TankRace tankrace)
    {
        switch (tankrace)
        {
            case TankRace.Airborne:
                return "空降坦克";
            case TankRace.Wheeled:
                return "轮式战车";
            case TankRace.Armored:
                return "装甲车";
            case TankRace.Light:
                return "轻型坦克";
            case TankRace.Medium:
                return "中型坦克";
            case TankRace.Heavy:
                return "重型坦克";
            case TankRace.Biochemical:
                return "生化坦克";
            default:
                return "未注册";
        }
    }

    internal static string GetTaskSimpleText(string text, int maxLength)
    {
        // The check is >=, so a text exactly maxLength long still gets "..." appended; text must
        // be non-null.
        if (text.Length >= maxLength)
        {
            return text.Substring(0, maxLength) + "...";
        }
        return text;
    }

    internal static string GetSortName(int tempindex)
    {
        if (tempindex < 0 || tempindex > 25)
        {
            return "";
        }
        // Index 0 maps to 'A' (char code 65) and 25 to 'Z'; anything outside 0 to 25 returns an
        // empty string.
        return ((char)(65 + tempindex)) + "";
    }

    // 获得火炮坐标的名字
    internal static string GetTankFirePosStr(ItemType itemType)
    {
        if (itemType == ItemType.TankMain)
        {
            return "firepos1";
        }
        else if (itemType == ItemType.TankSecond)
        {
            return "firepos2";
        }
        else if (itemType == ItemType.TankSpecial)
        {
            return "firepos3";
        }
        else
        {
            // Any other item type uses the generic fire point name.
            return "firepos";
        }
    }

    /**
* GetIconIdByItemType
* 【描述】根据物品的类型 查询icon
* @param 
*/
    internal static string GetIconIdByItemType(ItemType itemType)
    {
        // TankArmor and TankTool share teicon6. HumanTool, HumanImportant, HumanNormal and any
        // unlisted type fall through to battleicon4.
        switch (itemType)
        {
            //item
            case ItemType.TankMain:
                return "teicon1";
            case ItemType.TankSecond:
                return "teicon2";
            case ItemType.TankSpecial:
                return "teicon3";
            case ItemType.TankComputer:
                return "teicon4";
            case ItemType.TankEngine:
                return "teicon5";
            case ItemType.TankArmor:
                return "teicon6";
            case ItemType.TankTool:
                return "teicon6";
            case ItemType.HumanWeapon:
                return "battleicon1";
            case ItemType.HumanHelmet:
                return "humanEquip1";
            case ItemType.HumanArmor:
                return "humanEquip2";
            case ItemType.HumanCloth:
                return "humanEquip3";
            case ItemType.HumanGlove:
                return "humanEquip4";
            case ItemType.HumanShoe:
                return "humanEquip5";
            case ItemType.HumanJewelry:
                return "humanEquip6";
            case ItemType.HumanBattle:
                return "battleicon3";
            case ItemType.HumanRecover:
                return "battleicon2";
            default:
                return "battleicon4";
        }
    }

    /**
* GetTankName
* 【描述】获取名字 （根据 id）
 */
    internal static string GetTankName(string tankid)
    {
        // Shows the raw id when the lookup finds no name.
        return GetTankNameSafe(tankid) ?? tankid;
    }
    // 安全版：存档没就绪或 id 不在 nameDic 时返回 null。
    internal static string GetTankNameSafe(string tankid)
    {
        SavePlayer sp = SaveManager.GetSavePlayer();
        // Returns null when the save, its name map or the id is missing, and also when the id has
        // no entry.
        if (sp == null || sp.nameDic == null || string.IsNullOrEmpty(tankid)) { return null; }
        if (sp.nameDic.ContainsKey(tankid))
        {
            return sp.nameDic[tankid];
        }
        return null;
    }


    /**
    * GetRandomTankId
    * 【描述】生成随机的id,保证同一个车里面不能有相同id
    * @param dipanId 底盘id
    */
    internal static string GetRandomTankId(string dipanId)
    {
        // Keeps drawing a six-digit number from 100000 to 999999 and appending it to dipanId until
        // no saved tank has that id. isHas stays true only when the scan finds no match. A loaded
        // save is required.
        string id = null;
        while (true)
        {
            int random = UnityEngine.Random.Range(100000, 1000000);
            id = dipanId + random;
            bool isHas = true;
            foreach (TankStat tankStat in SaveManager.GetSavePlayer().tanks)
            {
                if (tankStat.id.Equals(id))
                {
                    isHas = false;
                    break;
                }
            }
            if (isHas)
            {
                break;
            }
        }
        return id;
    }



    /**
* GetDipanIdById
* 【描述】通过战车的id获取底盘ID
* @param tankId 车的ID
*/
    internal static string GetDipanIdByTankId(string tankId)
    {
        // Returns the chassis id of the first saved tank with this id, or null when none matches.
        foreach (TankStat ts in SaveManager.GetSavePlayer().tanks)
        {
            if (ts.id.Equals(tankId))
            {
                return ts.dipanId;
            }
        }
        return null;
    }
    /**
* GetEnemyBattlerType
* 【描述】获得enemy的类型
* @param battlerType enemy类型
*/
    internal static string GetEnemyBattlerType(BattlerType battlerType)
    {
        switch (battlerType)
        {
            case BattlerType.Creature:
                return "生物";
            case BattlerType.Mechanical:
                return "机械";
            case BattlerType.Tank:
                return "坦克";
            default:
                return "未注册";
        }
    }

    internal static string GetCanEquipProp(System.Collections.Generic.List<ActorProfession> canEquipProp)
    {
        if (canEquipProp == null || canEquipProp.Count == 0)
        {
            return "";
        }
        string result = "";
        int count = 0;
        bool isBreak = false;
        // An All entry anywhere returns "无限制", even if earlier professions were already appended.
        // Otherwise names are joined with commas and the trailing comma is cut, so [Hunter, Nurse]
        // gives "猎人,护士".
        foreach (ActorProfession prof in canEquipProp)
        {
            if (prof == ActorProfession.All)
            {
                isBreak = true;
                break;
            }
            else
            {
                result += GetPropName(prof) + ",";
            }
            count++;
        }
        if (isBreak)
        {
            return "无限制";
        }
        if (result.Length > 0)
        {
            result = result.Substring(0, result.Length - 1);
        }
        return result;
    }

    internal static string GetAffixStar(int affixStar)
    {
        string result = "★";
        // Values of 1 or less show a bare star, and larger values append their digits as
        // superscripts, so 12 becomes "★¹²".
        if (affixStar > 1)
        {
            // 纯数字转 Unicode 上标符号（保持视觉一致，避免与彩色 ★ 混显）
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string s = affixStar.ToString();
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                switch (ch)
                {
                    case '0': sb.Append('⁰'); break;
                    case '1': sb.Append('¹'); break;
                    case '2': sb.Append('²'); break;
                    case '3': sb.Append('³'); break;
                    case '4': sb.Append('⁴'); break;
                    case '5': sb.Append('⁵'); break;
                    case '6': sb.Append('⁶'); break;
                    case '7': sb.Append('⁷'); break;
                    case '8': sb.Append('⁸'); break;
                    case '9': sb.Append('⁹'); break;
                    default: sb.Append(ch); break;
                }
            }
            result += sb.ToString();
        }
        return result;
    }

    internal static string GetEquipOriginText(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            // A null or empty id means the bag and the literal "warehouse" means storage. Any
            // other id is treated as an equipping actor and resolved through ActorNameLookup.
            return "背包";
        }
        if ("warehouse".Equals(id))
        {
            return "仓库";
        }
        // 其他来源显示装备者的角色名
        return ActorNameLookup.Of(id);
    }

    internal static string GetGameDifficulty(int gameDifficulty)
    {
        // Values outside 0 to 3 read "未知", as do out-of-range values in the speed and volume
        // switches below.
        switch (gameDifficulty)
        {
            case 0:
                return "简单";
            case 1:
                return "普通";
            case 2:
                return "困难";
            case 3:
                return "地狱";
            default:
                return "未知";
        }
    }

    internal static string GetGameSpeed(int gameSpeed)
    {
        switch (gameSpeed)
        {
            case 0:
                return "普通";
            case 1:
                return "快速";
            case 2:
                return "高速";
            default:
                return "未知";
        }
    }

    internal static string GetGameVolume(int gameVolume)
    {
        switch (gameVolume)
        {
            case 0:
                return "静音";
            case 1:
                return "中等";
            case 2:
                return "最大";
            default:
                return "未知";
        }
    }


    internal static string GetHoleText(TankWeaponType tankWeaponType)
    {
        switch (tankWeaponType)
        {
            case TankWeaponType.None:
                return "无";
            case TankWeaponType.Main:
                return "主炮类型";
            case TankWeaponType.Second:
                return "副炮类型";
            case TankWeaponType.Special:
                return "S-E类型";
            default:
                return "错误";
        }
    }

    internal static string GetHoleTitle(int index)
    {
        // Indexes 0 to 4 map to slots one to five; any other index reads "未知".
        switch (index)
        {
            case 0:
                return "穴一";
            case 1:
                return "穴二";
            case 2:
                return "穴三";
            case 3:
                return "穴四";
            case 4:
                return "穴五";
            default:
                return "未知";
        }
    }
}
