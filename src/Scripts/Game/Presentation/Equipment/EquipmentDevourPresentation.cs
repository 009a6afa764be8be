/*
 * Builds the text rows and UI widgets that show equipment refinement stats. Stats turns the values
 * from EquipmentDevourRules into name/value/detail rows that compare a target level with a
 * starting level. Scope returns the text for when the bonus applies. Details rewrites the base
 * stat labels of an item panel and adds a button that opens EquipmentDevourWindow. Row splits a
 * list label into name, star and level parts. Details and Row find their child objects by fixed
 * names, so repeated calls reuse the same objects, and both do nothing while Active is false.
 */
using HunterRes;
using Hunter.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Presentation of cumulative refinement stats.
/// </summary>
internal static class EquipmentDevourPresentation
{
    /// <summary>
    /// One display row: the stat name, the formatted value at the target level, and a detail string
    /// holding either the change alone or the previous value followed by the change.
    /// </summary>
    internal readonly struct Stat
    {
        internal readonly string Name;
        internal readonly string Value;
        internal readonly string Detail;
        internal Stat(string name, string value, string detail)
        {
            Name = name;
            Value = value;
            Detail = detail;
        }
    }
    internal static bool Active => EquipmentDevourCombat.Active;
    /// <summary>
    /// Returns an empty list for unsupported items or items without data. Base rows come first
    /// (attack, defense, guard, ammo, weight, as each applies), then one row per bonus stat. When
    /// step is true, detail strings show only the change.
    /// </summary>
    internal static List<Stat> Stats(ItemInstance item, int level, int from = 0, bool step = false)
    {
        var rows = new List<Stat>();
        if (!EquipmentDevourRules.Supported(item) || !DataUtil.TryGetItemData(item.id, out var data))
            return rows;
        void Add(string name, decimal value, decimal previous, string unit = "")
            => rows.Add(new(name, value.ToString("0.##") + unit,
                step ? Delta(value - previous) + unit : "原 " + previous.ToString("0.##") + unit + "　" + Delta(value - previous) + unit));
        if (item.itemType == ItemType.HumanWeapon || DataUtil.IsTankWeapon(item.itemType)) Add("攻击", EquipmentDevourRules.Attack(data, level), EquipmentDevourRules.Attack(data, from));
        if (item.IsFangju()) Add("防御", EquipmentDevourRules.Defense(data, level), EquipmentDevourRules.Defense(data, from));
        if (EquipmentDevourRules.IsTank(item.itemType))
        {
            Add("守备", EquipmentDevourRules.Guard(data, level), EquipmentDevourRules.Guard(data, from));
            if (DataUtil.IsTankWeapon(item.itemType) && data.ammoNum >= 0)
                Add("弹仓", EquipmentDevourRules.Ammo(data, level), EquipmentDevourRules.Ammo(data, from), " 发");
            // Weight falls 2.5% per level and is rounded to two decimals away from zero; weight 2
            // at level 4 gives 2 × 0.9 = 1.8.
            Add("重量", Math.Round((decimal)data.weight * (1m - 0.025m * level), 2, MidpointRounding.AwayFromZero),
                Math.Round((decimal)data.weight * (1m - 0.025m * from), 2, MidpointRounding.AwayFromZero), " 吨");
        }
        // Both Bonuses calls read the same stat name list for the item type, so every key looked
        // up below is present in this dictionary.
        var before = EquipmentDevourRules.Bonuses(item, from).ToDictionary(p => p.Key, p => p.Value);
        // When the target level is above the stored devourLevel, each bonus row shows a range
        // built from the growth minimum and maximum for the item type instead of an exact value.
        var delta = level > item.devourLevel;
        foreach (var bonus in EquipmentDevourRules.Bonuses(item, level))
        {
            var old = before[bonus.Key];
            // Points become percentages at 0.4 per point for the four listed stats and 0.5 for the
            // others; 10 points of 命中 show as "4%". Speed is shown as raw points.
            var factor = bonus.Key is "命中" or "暴击" or "回避" or "暴抗" ? 0.4m : 0.5m;
            var percent = bonus.Key != "速度";
            string Effect(decimal points) => percent ? (points * factor).ToString("0.###") + "%" : points.ToString("0.##");
            string Gain(decimal points) => (points >= 0 ? "+" : "−") + Effect(Math.Abs(points));
            if (delta)
            {
                // Minimum and Maximum are divided by 100 to get points. With old 10, low 1, gain 3
                // and factor 0.5, the value reads "5.5% ～ 6.5%".
                var low = (decimal)Hunter.Core.Services.EquipmentDevourGrowth.Minimum((int)item.itemType) / 100m;
                var gain = (decimal)Hunter.Core.Services.EquipmentDevourGrowth.Maximum((int)item.itemType) / 100m;
                rows.Add(new(bonus.Key, Effect(old + low) + " ～ " + Effect(old + gain), "+" + low.ToString("0.##") + "～" + gain.ToString("0.##") + " 点"));
            }
            else
                rows.Add(new(bonus.Key, percent ? Gain(bonus.Value) : Effect(bonus.Value),
                    step ? Gain(bonus.Value - old) : "原 " + Effect(old) + "　" + Gain(bonus.Value - old)));
        }
        return rows;
    }
    /// <summary>
    /// Tank computers and engines apply when mounted with the part usable, armor when worn, and
    /// everything else when the weapon is used.
    /// </summary>
    internal static string Scope(ItemInstance item)
        => item.itemType is ItemType.TankComputer or ItemType.TankEngine
            ? "装车且部件可用时生效"
            : item.IsFangju() ? "穿戴时生效" : "使用本武器时生效";
    /// <summary>
    /// Hides any earlier button first, so an unsupported item or an inactive feature leaves it
    /// hidden. The labels are replaced by fixed child index under "Properties", so the panel layout
    /// must match: child 1 for human weapon attack, 2 for tank attack, 3 for guard, 5 for weight.
    /// </summary>
    internal static void Details(Transform content, ItemInstance item)
    {
        var existing = content.Find("EquipmentProgressDetails");
        if (existing != null) existing.gameObject.SetActive(false);
        if (!Active || !EquipmentDevourRules.Supported(item)) return;
        // Reads the dictionary directly because Supported has already confirmed that item data
        // exists for this id.
        var data = DataUtil.itemDataDic[item.id];
        var properties = content.Find("Properties");
        if (item.itemType == ItemType.HumanWeapon)
            properties.GetChild(1).GetChild(0).GetComponent<Text>().text = "攻击：" + EquipmentDevourRules.Attack(data, item.devourLevel);
        else if (DataUtil.IsTankWeapon(item.itemType))
        {
            properties.GetChild(2).GetChild(0).GetComponent<Text>().text = "攻击：" + EquipmentDevourRules.Attack(data, item.devourLevel);
            properties.GetChild(5).GetChild(0).GetComponent<Text>().text = "重量：" + EquipmentDevourRules.Weight(data, item.devourLevel).ToString("0.00") + "t";
        }
        else if (item.IsFangju())
            content.Find("Item2").GetChild(0).GetComponent<Text>().text = "防御：" + EquipmentDevourRules.Defense(data, item.devourLevel);
        if (EquipmentDevourRules.IsTank(item.itemType))
        {
            // Guard text comes from the item's GetEngineDef rather than from
            // EquipmentDevourRules.Guard.
            properties.GetChild(3).GetChild(0).GetComponent<Text>().text = "守备：" + item.GetEngineDef();
            if (item.itemType == ItemType.TankComputer)
                properties.GetChild(5).GetChild(0).GetComponent<Text>().text = "重量：" + EquipmentDevourRules.Weight(data, item.devourLevel).ToString("0.00") + "t";
        }
        // Reuses the hidden button when it exists and creates it with rect, image and button
        // components otherwise. It is parented only when created.
        var action = existing == null
            ? new GameObject("EquipmentProgressDetails", typeof(RectTransform), typeof(Image), typeof(Button))
            : existing.gameObject;
        action.SetActive(true);
        if (existing == null) action.transform.SetParent(content, false);
        var rect = action.GetComponent<RectTransform>();
        // Anchored to the bottom-right corner, 20 units in from the right edge and 18 up.
        rect.pivot = rect.anchorMax = rect.anchorMin = new(1, 0);
        rect.anchoredPosition = new(-20, 18);
        rect.sizeDelta = new(270, 62);
        var assetObject = AssetService.LoadAssetPersistent<GameObject>("IndustrialUiReferenceButtons");
        var image = action.GetComponent<Image>();
        image.sprite = assetObject.transform.Find("Page").GetComponent<Image>().sprite;
        image.type = Image.Type.Sliced;
        image.fillCenter = false;
        image.pixelsPerUnitMultiplier = 1;
        var button = action.GetComponent<Button>();
        // Clearing the listeners keeps a reused button from also opening items it showed earlier.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => EquipmentDevourWindow.Inspect(item));
        // The label child is looked up by the name "Text", so later calls restyle the same label.
        var label = action.transform.Find("Text");
        var text = label == null ? new GameObject("Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>() : label.GetComponent<Text>();
        if (label == null) text.transform.SetParent(action.transform, false);
        text.rectTransform.anchorMin = Vector2.zero;
        text.rectTransform.anchorMax = Vector2.one;
        text.rectTransform.offsetMin = new(8, 2);
        text.rectTransform.offsetMax = new(-8, -2);
        var assetObject2 = AssetService.LoadAssetPersistent<GameObject>("IndustrialUiSkin");
        text.font = assetObject2.transform.Find("Font").GetComponent<Text>().font;
        text.fontSize = 32;
        text.color = Color.white;
        text.alignment = TextAnchor.MiddleCenter;
        text.raycastTarget = false;
        text.text = "强化属性 +" + item.devourLevel;
    }
    /// <summary>
    /// A null item hides the part container. Otherwise the label's own text is cleared so only the
    /// generated Name, Star and Level parts show.
    /// </summary>
    internal static void Row(Text label, ItemInstance item)
    {
        if (!Active || label == null) return;
        var container = label.transform.Find("EquipmentProgress");
        if (item == null)
        {
            if (container != null) container.gameObject.SetActive(false);
            return;
        }
        if (container == null)
        {
            container = new GameObject("EquipmentProgress", typeof(RectTransform)).transform;
            container.SetParent(label.transform, false);
            var root = (RectTransform)container;
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            root.offsetMin = root.offsetMax = Vector2.zero;
        }
        container.gameObject.SetActive(true);
        label.text = "";
        var height = label.rectTransform.rect.height;
        var width = label.rectTransform.rect.width;
        // Uses the best-fit maximum when best fit is on and fontSize otherwise. The size is then
        // capped at 83% of the row height, so a height of 40 gives floor(33.2) = 33.
        var size = label.resizeTextForBestFit ? label.resizeTextMaxSize : label.fontSize;
        Text Part(string key, float x, float w, string text)
        {
            // After the first call Name sits under NameClip, so the lookup falls back to that path
            // instead of creating a second Name.
            var found = container.Find(key) ?? (key == "Name" ? container.Find("NameClip/Name") : null);
            var part = found == null ? new GameObject(key, typeof(RectTransform), typeof(Text)) : found.gameObject;
            if (found == null) part.transform.SetParent(container, false);
            var t = part.GetComponent<Text>();
            var r = t.rectTransform;
            r.anchorMin = r.anchorMax = new(0, .5f); r.pivot = new(0, .5f);
            r.anchoredPosition = new(x, 0); r.sizeDelta = new(w, height);
            t.font = label.font; t.fontSize = size; t.color = label.color;
            t.alignment = TextAnchor.MiddleLeft; t.supportRichText = true;
            t.horizontalOverflow = HorizontalWrapMode.Overflow; t.verticalOverflow = VerticalWrapMode.Truncate; t.raycastTarget = false;
            t.text = text; return t;
        }
        size = Mathf.Min(size, Mathf.FloorToInt(height * .83f));
        // An item without an affix gets star 0; with an affix the star is at least 1.
        var star = string.IsNullOrEmpty(item.affixId) ? 0 : Mathf.Max(1, item.affixStar);
        var starWidth = size * 1.65f;
        var levelWidth = size * 1.75f;
        // Name width is what is left after the star and level columns and two 4-unit gaps, never
        // below zero. Width 300 at size 20 gives star 33, level 35 and name 224.
        var nameWidth = Mathf.Max(0, width - starWidth - levelWidth - 8);
        var raw = (string.IsNullOrEmpty(item.affixId) ? "" : StringUtil.GetNameById(item.affixId)) + StringUtil.GetNameById(item.id);
        var name = Part("Name", 0, nameWidth, StringUtil.GetQualityColorText(raw, star));
        var clip = container.Find("NameClip") as RectTransform;
        if (clip == null)
        {
            clip = new GameObject("NameClip", typeof(RectTransform), typeof(RectMask2D)).GetComponent<RectTransform>();
            clip.SetParent(container, false);
        }
        clip.pivot = clip.anchorMin = clip.anchorMax = new(0, .5f);
        clip.anchoredPosition = Vector2.zero; clip.sizeDelta = new(nameWidth, height);
        // Moving the name under the RectMask2D clip cuts off overflowing text. The scroll
        // component is then bound to the name and the label's parent.
        name.transform.SetParent(clip, false); name.rectTransform.anchoredPosition = Vector2.zero;
        var scroll = clip.GetComponent<EquipmentNameScroll>();
        if (scroll == null) scroll = clip.gameObject.AddComponent<EquipmentNameScroll>();
        scroll.Bind(name, label.transform.parent);
        Part("Star", nameWidth + 4, starWidth, star == 0 ? "" : StringUtil.GetQualityColorText(StringUtil.GetAffixStar(star), star));
        Part("Level", nameWidth + starWidth + 8, levelWidth, item.devourLevel > 0 ? "<color=#57E7FF>+" + item.devourLevel + "</color>" : "");
    }
    /// <summary>
    /// Negatives use the "−" sign and zero shows as "+0"; −1.5 gives "−1.5".
    /// </summary>
    internal static string Delta(decimal delta) => (delta >= 0 ? "+" : "−") + Math.Abs(delta).ToString("0.##");
}
