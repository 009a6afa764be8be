/*
 * Reaches native members that are not public through reflection. Each lookup is resolved on first
 * use and cached in a static field, except ArenaBegin, which resolves its types and method on
 * every call. Any lookup that fails throws at once through Find instead of returning null.
 * ItemName needs no reflection and reads the name table directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameHotfix
{
    /// <summary>
    /// 热更要用、原生却没公开（internal）的几个成员。ILRuntime 解释器调原生成员不看可见性，
    /// 这里用 .NET 加载 DLL，只好按名字反射取——只限下面这几处。
    /// </summary>
    static class Native
    {
        /// <summary>
        /// These flags match public and non-public members, both static and instance, so one set
        /// covers every lookup below.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        static MethodInfo _getSave, _legendItems, _isHumanItem;
        static FieldInfo _awardItemId;

        /// <summary>SaveManager.GetSavePlayer()：当前存档（没有时为 null）。</summary>
        public static SavePlayer Save()
        {
            // Type.EmptyTypes selects the parameterless overload of GetSavePlayer.
            _getSave = _getSave ?? Find(typeof(SaveManager).GetMethod("GetSavePlayer", Any, null, Type.EmptyTypes, null), "SaveManager.GetSavePlayer");
            return (SavePlayer)_getSave.Invoke(null, null);
        }

        /// <summary>SavePlayer.GetLegendItemByPage 的全部一页：传说装备及其所在（null=背包，"warehouse"=仓库，其余=战车 id）。</summary>
        public static List<(ItemInstance, string)> LegendItems(SavePlayer save)
        {
            _legendItems = _legendItems ?? Find(typeof(SavePlayer).GetMethod("GetLegendItemByPage", Any), "SavePlayer.GetLegendItemByPage");
            // The arguments 0 and int.MaxValue ask for a single page holding every entry. The
            // method returns a tuple, and only its list half is used.
            var page = ((List<(ItemInstance, string)>, int))_legendItems.Invoke(save, new object[] { 0, int.MaxValue, true, null });
            return page.Item1;
        }

        /// <summary>DataUtil.IsHumanItem：售货机奖品只认人类装备。</summary>
        public static bool IsHumanItem(ItemType type)
        {
            _isHumanItem = _isHumanItem ?? Find(typeof(DataUtil).GetMethod("IsHumanItem", Any, null, new[] { typeof(ItemType) }, null), "DataUtil.IsHumanItem");
            return (bool)_isHumanItem.Invoke(null, new object[] { type });
        }

        /// <summary>AutoSellPanel.awardItemId：这台售货机的奖品。</summary>
        public static string AwardItemId(AutoSellPanel panel)
        {
            _awardItemId = _awardItemId ?? Find(typeof(AutoSellPanel).GetField("awardItemId", Any), "AutoSellPanel.awardItemId");
            return (string)_awardItemId.GetValue(panel);
        }

        /// <summary>物品显示名（与 StringUtil.GetNameById 同表：DataUtil.nameDataDic）。</summary>
        public static string ItemName(string id)
        {
            NameXmlData name;
            // A name is used only when the id is non-empty, the table exists, and the entry has a
            // non-empty name.
            if (!string.IsNullOrEmpty(id) && DataUtil.nameDataDic != null && DataUtil.nameDataDic.TryGetValue(id, out name)
                && name != null && !string.IsNullOrEmpty(name.name))
                return name.name;
            // Otherwise the raw id is shown, and a null id becomes an empty string.
            return id ?? "";
        }

        /// <summary>HunterArenaPreview.BeginOnline(HunterArenaEngineProbe.Job)：按服务器配好的对局（Job 的 JSON）开一场联机竞技场。</summary>
        public static bool ArenaBegin(string jobJson)
        {
            // The "+" in the type name addresses the nested type Job inside
            // HunterArenaEngineProbe.
            Type job = Find(typeof(GameManager).Assembly.GetType("HunterArenaEngineProbe+Job"), "HunterArenaEngineProbe.Job");
            Type preview = Find(typeof(GameManager).Assembly.GetType("HunterArenaPreview"), "HunterArenaPreview");
            MethodInfo begin = Find(preview.GetMethod("BeginOnline", Any), "HunterArenaPreview.BeginOnline");
            // The job JSON is deserialized into the reflected Job type before being passed as the
            // single argument.
            return (bool)begin.Invoke(null, new[] { Newtonsoft.Json.JsonConvert.DeserializeObject(jobJson, job) });
        }

        static T Find<T>(T member, string name) where T : MemberInfo
        {
            // Failing here, with the member's readable name, gives a clear error instead of a
            // later NullReferenceException at Invoke.
            if (member == null) throw new MissingMemberException("原生代码里找不到 " + name);
            return member;
        }
    }
}
