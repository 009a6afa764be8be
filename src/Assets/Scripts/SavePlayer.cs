/*
 * Holds one player's serializable save state and the queries and changes that screens and game
 * flow run against it. That state covers party actors, tanks, inventory, warehouse, events,
 * renown, tasks, bounty records, collection lists and lifetime counters. Most list queries gather
 * entries from the party's tanks, the qianyin tank, the inventory or the warehouse. They then cut
 * one page out of that list with the same min/max slice and report a page total. Actors point at
 * tanks only through ActorStat.tankId, which GetTankStatById resolves by a linear search of tanks.
 * OnNewZhoumu resets the per-cycle part of this state and then saves.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TorsaVia.WorldBoss;

// 存档数据;
[Serializable]
public class SavePlayer
{
    public string username;
    public string token;
    public string version;


    public string qianyinTankId;//battletemp/小战/qianyin02/  xiao:122.2,-23.3,0.2
    /// <summary>
    /// Cleared by OnUpToTank when that tank is boarded with checkQianyinRecordId set, and by
    /// OnNewZhoumu. While it is empty, UpdateQianyinTankOriginIds leaves qianyinTankOriginIds
    /// empty.
    /// </summary>
    public string qianyinTankRecordId;//用来记录当前在玩的战车，如果出问起，切换场景时是这辆战车
    public string locId;//battletemp/小战/xiao/
    public float locX;
    public float locY;

    public int gold;
    public int legend;
    public int saveVersion;
    /// <summary>
    /// Set back to 0 by OnNewZhoumu; the per-difficulty base rate comes from
    /// GetLegendAttentionBase.
    /// </summary>
    public float legendAttention;
    //全局累计
    public int killedEnmeyNum;
    /// <summary>
    /// OnKillEnemy raises these three counters for legend levels 1, 2 and 3 only; higher levels are
    /// counted only in killedLegendEnmeyNumByStar.
    /// </summary>
    public int killedLegendEnmeyNum1;
    public int killedLegendEnmeyNum2;
    public int killedLegendEnmeyNum3;
    /// <summary>
    /// These three counters are only read here by the statistics page, entry 4, which joins them
    /// with slashes.
    /// </summary>
    public int legendDecomposeNum = 0;
    public int legendComposeNum = 0;
    public int legendSmithNum = 0;
    //除去打击遭遇的，但是不消除
    public int meetLegendEnmeyNum;
    //修理回收费用
    public int repairRecycleMoney;
    //补给费用
    public int fullServiceMoney;
    //出租车租金
    public int tankRentMoney;
    //明奇复活次数
    public int mingqiTimes;
    //休息次数
    public int restTimes;
    //休息金额
    public int restMoney;
    /// <summary>
    /// Total in-game minutes, shown by GetPastTime as hours and minutes.
    /// </summary>
    public int gamePastMinutes;
    /// <summary>
    /// Cycled by ChangeGameSpeed through 0..1, or through 0..2 once the "jiasu0" value is non-zero.
    /// </summary>
    public int gameSpeed;
    /// <summary>
    /// Zero-based cycle count: OnNewZhoumu adds 1, and the statistics page shows it plus 1, so a
    /// first playthrough reads 1.
    /// </summary>
    public int gameZhoumu;
    //佩刃ID
    public string penwuId;
    //佩刃Num
    public int penwuNum;
    // 每日进度（ppValue 类）本自然日（东八区）对应的值；跨日由 EnsureDailyStat 按 UTC+8 日期重置
    public Dictionary<string, int> dailyStatDic = new Dictionary<string, int>();
    /// <summary>
    /// The "yyyy-MM-dd" UTC+8 date that dailyStatDic belongs to; EnsureDailyStat compares it
    /// ordinally with today's string.
    /// </summary>
    public string dailyStatDate;

    // 地图图鉴：在首次看到敌人时记录 id
    public void OnTujianEnemy(string id)
	{
        // The duplicate check uses the list's default string equality, which is case-sensitive,
        // while the sort ignores case. Ids that differ only in case are therefore both kept.
        if (tujianEnemys.Contains(id)) return;
        tujianEnemys.Add(id);
        // Re-sorting after each new entry keeps the list in the order the collection page expects.
        tujianEnemys.Sort(StringComparer.OrdinalIgnoreCase);
    }
  //  物品图鉴：在获得或组装物品时记录 itemInstance
    public void OnTujianItem(ItemInstance itemInstance)
    {
        // The item id is recorded once, but its affix is still recorded below even when the item
        // was already known.
        if(!tujianItems.Contains(itemInstance.id))
        {
            tujianItems.Add(itemInstance.id);
            tujianItems.Sort(StringComparer.OrdinalIgnoreCase);
        }
        if(!String.IsNullOrEmpty(itemInstance.affixId))//如果有词缀
           {
                OnTujianAffix(itemInstance.affixId);
        }
    }

    // 词缀图鉴：在词缀使用时记录 id
    public void OnTujianAffix(string id)
    {
        // Same pattern as OnTujianEnemy: skip known ids, append, then keep the list sorted
        // ignoring case.
        if (tujianAffixs.Contains(id)) return;
        tujianAffixs.Add(id);
        tujianAffixs.Sort(StringComparer.OrdinalIgnoreCase);
    }
    //到达城镇
    public void OnArriveTown(string townId)
    {
        // Null or empty town ids are ignored, so they never reach arrivedTownIdList or the
        // teleport list.
        if (String.IsNullOrEmpty(townId)) return;
        if (!arrivedTownIdList.Contains(townId))
        {
            arrivedTownIdList.Add(townId);
        }
    }

    //冒险队人；冒险队+火枪手+战车中的人都是队长
    public List<ActorStat> actors = new List<ActorStat>();
    /// <summary>
    /// Rebuilt by OnNewZhoumu from the party before it is cleared, so every earlier companion can
    /// still be found by id afterwards. The first copy of a duplicated id wins.
    /// </summary>
    public Dictionary<string, ActorStat> initActorStatDic = new Dictionary<string, ActorStat>();
    //战车
    public List<TankStat> tanks = new List<TankStat>();
    /// <summary>
    /// Filled by UpdateQianyinTankOriginIds with the tank ids the party members sit in, but only
    /// while qianyinTankRecordId is set.
    /// </summary>
    public List<string> qianyinTankOriginIds = new List<string>();

    //库存物品
    public List<ItemInstance> items = new List<ItemInstance>();
    //名字
    public Dictionary<string, string> nameDic = new Dictionary<string, string>();
    //演出履痕发言时用的替代皮肤（每个演员一份独立的皮肤 id）
    public Dictionary<string, string> actorSkinDic = new Dictionary<string, string>();
    //已解锁的替代皮肤（演出履痕挑选界面从这里取）
    public List<string> ownedSkins = new List<string>();
    //事件
    public Dictionary<string, int> eventDic = new Dictionary<string, int>();
    //威名
    public Dictionary<string, int> renownDic = new Dictionary<string, int>();
    //Call
    public List<string> calls = new List<string>();
    //任务
    public List<TaskInstance> tasks = new List<TaskInstance>();
    //仓库
    public List<ItemInstance> warehouseList =new List<ItemInstance>();
    //赏金
    public List<WantedRecord> wantedRecords = new List<WantedRecord>();

    //到达的城镇id
    public List<string> arrivedTownIdList = new List<string>();
    //图鉴
    public List<int> killedLegendEnmeyNumByStar = new List<int>();
    /// <summary>
    /// These three lists are kept sorted ignoring case by the OnTujian methods and are read by
    /// GetGameTujianPage.
    /// </summary>
    public List<string> tujianEnemys = new List<string>();//遇到过的敌人id
    public List<string> tujianItems = new List<string>();//获得过的物品id
    public List<string> tujianAffixs = new List<string>();//使用过的词缀id
    //游戏难度
    public int gameDifficulty = 1;
    //游戏音量
    public int gameVolume = 2;

    /// <summary>
    /// The caller is expected to lower item.num first. The stack leaves the inventory once its
    /// count is zero or below, and stays otherwise.
    /// </summary>
    internal void AfterUseItem(ItemInstance item)
    {
        if (item.num <= 0) items.Remove(item);
    }

    /// <summary>
    /// Missing keys read as 0, so an event that was never set and one set to 0 look the same to
    /// callers.
    /// </summary>
    internal int GetEventStat(string id)
    {
        if (eventDic.ContainsKey(id)) return eventDic[id];
        return 0;
    }

    //确保每日进度按本日（东八区）重置
    private void EnsureDailyStat()
    {
        // UTC shifted by eight hours gives the UTC+8 calendar date. The string changes at 16:00
        // UTC, which is when the daily counts reset.
        string today = DateTime.UtcNow.AddHours(8).Date.ToString("yyyy-MM-dd");
        // The counts are also replaced when the dictionary is null, such as after loading a save
        // that lacks it.
        if (dailyStatDic == null || !string.Equals(dailyStatDate, today, StringComparison.Ordinal))
        {
            dailyStatDic = new Dictionary<string, int>();
            dailyStatDate = today;
        }
    }

    //本日累计次数（ppValue 类专用）
    internal int GetDailyStat(string id)
    {
        // Reading also runs the reset, so a value from an earlier day is never returned; that
        // day's id reads 0.
        EnsureDailyStat();
        return dailyStatDic.TryGetValue(id, out int v) ? v : 0;
    }

    //本日累计次数 +1 并返回（ppValue 类专用）
    internal int AddDailyStat(string id)
    {
        EnsureDailyStat();
        // A missing key leaves v at 0, so the first call of the day stores and returns 1.
        dailyStatDic.TryGetValue(id, out int v);
        dailyStatDic[id] = ++v;
        return v;
    }

    /// <summary>
    /// Returns true on the first living actor that is people-race. A living actor whose id is
    /// empty, or has no config entry, or whose config or config table is null, also counts as a
    /// leader. Dead or null entries are skipped, and a null actors list gives false.
    /// </summary>
    internal bool HasLivingPartyLeader()
    {
        if (actors == null) return false;
        foreach (ActorStat stat in actors)
        {
            if (stat == null || stat.hp <= 0) continue;
            if (string.IsNullOrEmpty(stat.id)
                || DataUtil.actorConfigDic == null
                || !DataUtil.actorConfigDic.TryGetValue(stat.id, out ActorConfig actorConfig)
                || actorConfig == null
                || actorConfig.IsPeopleRace())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each actor id must be a key of DataUtil.actorConfigDic, because the dictionary indexer
    /// throws on a missing key.
    /// </summary>
    internal int GetHumanAliveCount()
    {
        int count = 0;
        foreach (ActorStat actorStat in actors)
        {
            if (actorStat.hp > 0 && DataUtil.actorConfigDic[actorStat.id].race == ActorRace.People) count++;
        }
        return count;
    }

    /// <summary>
    /// Page pageNum (zero-based) covers indices pageNum*pageCount up to, but not including,
    /// min(count, (pageNum+1)*pageCount). For 23 entries and pageCount 10, page 2 returns entries
    /// 20..22 and pageTotal is ceil(2.3) = 3. An empty source returns an empty page with a total of
    /// 1, and a page past the end gives an empty list.
    /// </summary>
    internal (List<(ItemInstance, string)>, int) GetTankEquipByTypesByPage(int pageNum, int pageCount, ItemType itemType, string tankId)
    {
        // The overload below is called on the instance returned by SaveManager.GetSavePlayer(),
        // not necessarily on this one.
        List<(ItemInstance, string)> items = SaveManager.GetSavePlayer().GetTankEquipByTypesByPage(itemType, tankId);
        if (items.Count == 0) return (new List<(ItemInstance, string)>(), 1);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<(ItemInstance, string)>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)items.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal);
    }
    //战车id -> ItemInstance, tankId
    List<(ItemInstance, string)> GetTankEquipByTypesByPage(ItemType itemType, string tankId)
    {
        List<(ItemInstance, string)> items = new List<(ItemInstance, string)>();
        // Only each tank's items list is scanned; parts mounted in holes, computer or engine are
        // not included here.
        foreach(ItemInstance it in GetTankStatById(tankId).items)
        {
            if(it.itemType == itemType) items.Add((it,tankId));
        }
        for (int i = 0; i < actors.Count; i++)
        {
            if (string.IsNullOrEmpty(actors[i].tankId)) continue;
            if (actors[i].tankId.Equals(tankId)) continue;
            foreach (ItemInstance it in GetTankStatById(actors[i].tankId).items)
            {
                if (it.itemType == itemType) items.Add((it, actors[i].tankId));
            }
        }
        if (!String.IsNullOrEmpty(qianyinTankId) && !qianyinTankId.Equals(tankId))
        {
            foreach (ItemInstance it in GetTankStatById(qianyinTankId).items)
            {
                if (it.itemType == itemType) items.Add((it, qianyinTankId));
            }
        }
        return items;
    }

    /// <summary>
    /// Same source order as GetTankEquipByTypesByPage, but only TankArmor is kept and only the
    /// first item of each id. The requested tank's copy is preferred over copies in other tanks.
    /// </summary>
    internal List<(ItemInstance, string)> GetTankArmorPags(string tankId)
    {
        // Serves as a set of ids already taken; the stored value 1 is never read.
        Dictionary<string,int> names= new Dictionary<string, int>();
        List<(ItemInstance, string)> items = new List<(ItemInstance, string)>();
        foreach (ItemInstance it in GetTankStatById(tankId).items)
        {
            if (it.itemType == ItemType.TankArmor)
            {
                if (!names.ContainsKey(it.id))
                {
                    names.Add(it.id, 1);
                    items.Add((it, tankId));
                }
            }
        }
        for (int i = 0; i < actors.Count; i++)
        {
            if (string.IsNullOrEmpty(actors[i].tankId)) continue;
            if (actors[i].tankId.Equals(tankId)) continue;
            foreach (ItemInstance it in GetTankStatById(actors[i].tankId).items)
            {
                if (it.itemType == ItemType.TankArmor)
                {
                    if (!names.ContainsKey(it.id))
                    {
                        names.Add(it.id, 1);
                        items.Add((it, actors[i].tankId));
                    }
                }
            }
        }
        if (!String.IsNullOrEmpty(qianyinTankId) && !qianyinTankId.Equals(tankId))
        {
            foreach (ItemInstance it in GetTankStatById(qianyinTankId).items)
            {
                if (it.itemType == ItemType.TankArmor) {
                    if (!names.ContainsKey(it.id))
                    {
                        names.Add(it.id, 1);
                        items.Add((it, qianyinTankId));
                    }
                }
            }
        }
        return items;
    }
   

    /// <summary>
    /// The warehouse list is sliced in its stored order, using the paging rule described at
    /// GetTankEquipByTypesByPage.
    /// </summary>
    internal (List<ItemInstance>, int) GetWarehouseListByPage(int pageNum, int pageCount)
    {
        List<ItemInstance> items = SaveManager.GetSavePlayer().warehouseList;
        if (items.Count == 0) return (new List<ItemInstance>(), 1);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<ItemInstance>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)items.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal);
    }
    //获得库存内itemType的物品
    internal List<ItemInstance> GetItemByTypes(params ItemType[] itemTypes)
    {
        // Keeps inventory order, so an item moved by TopItems also comes first in these results.
        return items.Where(i => itemTypes.Contains(i.itemType)).ToList();
    }

    //进入任务列表界面
    internal (List<TaskInstance>, int) GetTaskListPage(int pageNum, int pageCount)
    {
        // Stable ascending sort by taskStat, so tasks with the same status keep their list order.
        List<TaskInstance> items = tasks.OrderBy(t => t.taskStat).ToList();
        if (items.Count == 0) return (new List<TaskInstance>(), 1);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<TaskInstance>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)items.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal);
    }
    //获得战车内的弹药
    internal (List<ItemInstance>, int, int) GetTankAmmoList(int pageNum, int pageCount, string tankId)
    {
        List<ItemInstance> items = new List<ItemInstance>();
        int num = 0;
        foreach (ItemInstance ammoStat in GetTankStatById(tankId).ammos)
        {
            if (ammoStat.itemType == ItemType.TankAmmo)
            {
                num += ammoStat.num;
                items.Add(ammoStat);
            }

        }
        if (items.Count == 0) return (new List<ItemInstance>(), 1, num);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<ItemInstance>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)items.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal, num);
    }

    /// <summary>
    /// Same as GetItemByTypesByPage but also returns the number of matching inventory entries, or 0
    /// when there are none.
    /// </summary>
    internal (List<ItemInstance>, int, int) GetItemByTypesByPage2(int pageNum, int pageCount, params ItemType[] itemTypes)
    {
        List<ItemInstance> items = SaveManager.GetSavePlayer().GetItemByTypes(itemTypes);
        if (items.Count == 0) return (new List<ItemInstance>(), 1, 0);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<ItemInstance>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)items.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal, items.Count);
    }

    /// <summary>各上车乘员之战车与乾引上所装配件（非租用战车）。</summary>
    internal (List<(ItemInstance, string)>, int) GetTankEquipListPage(int pageNum, int pageCount, params ItemType[] itemTypes)
    {
        var items = new List<(ItemInstance, string)>();
        void AddTankEquips(TankStat tankStat)
        {
            if (tankStat.isRent) return;
            foreach (ItemInstance hole in tankStat.holes)
            {
                // Empty slots are null in these arrays, hence the null checks; the items list is
                // not checked for null.
                if (hole != null && itemTypes.Contains(hole.itemType)) items.Add((hole, tankStat.id));
            }
            foreach (ItemInstance computer in tankStat.computer)
            {
                if (computer != null && itemTypes.Contains(computer.itemType)) items.Add((computer, tankStat.id));
            }
            foreach (ItemInstance engine in tankStat.engine)
            {
                if (engine != null && itemTypes.Contains(engine.itemType)) items.Add((engine, tankStat.id));
            }
            foreach (ItemInstance it in tankStat.items)
            {
                if (itemTypes.Contains(it.itemType)) items.Add((it, tankStat.id));
            }
        }
        foreach (ActorStat actorStat in actors)
        {
            if (string.IsNullOrEmpty(actorStat.tankId)) continue;
            AddTankEquips(GetTankStatById(actorStat.tankId));
        }
        if (!String.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId))
        {
            AddTankEquips(GetTankStatById(SaveManager.GetSavePlayer().qianyinTankId));
        }
        if (items.Count == 0) return (new List<(ItemInstance, string)>(), 1);
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<(ItemInstance, string)>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        // Dividing a float by the int pageCount gives the same ceiling as the explicit double cast
        // used elsewhere.
        int pageTotal = (int)Math.Ceiling((float)items.Count / pageCount);
        return (selectedItemList, pageTotal);
    }

    internal (List<ItemInstance>, int) GetItemByTypesByPage(int pageNum, int pageCount, params ItemType[] itemTypes)
    {

        List<ItemInstance> items = SaveManager.GetSavePlayer().GetItemByTypes(itemTypes);
        if (items.Count == 0) return (new List<ItemInstance>(), 1);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<ItemInstance>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)items.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal);
    }

    //传说物品：战车、乾引、库存、仓库中带词缀的物品（isLegend=false 时为无词缀的装备）
    internal (List<(ItemInstance, string)>, int) GetLegendItemByPage(int pageNum, int pageCount, bool isLegend = true, ItemInstance originItem = null)
    {
        var result = new List<(ItemInstance, string)>();
        void TryAdd(ItemInstance it, string from)
        {
            if (isLegend)
            {
                if (string.IsNullOrEmpty(it.affixId)) return;
                // With no originItem every affixed item passes; with one, only items of the same
                // itemType pass.
                if (originItem == null || originItem.itemType == it.itemType) result.Add((it, from));
            }
            else if (string.IsNullOrEmpty(it.affixId) && DataUtil.IsEquip(it.itemType))
            {
                result.Add((it, from));
            }
        }
        foreach (ActorStat actorStat in actors)
        {
            if (string.IsNullOrEmpty(actorStat.tankId)) continue;
            TankStat tankStat = GetTankStatById(actorStat.tankId);
            foreach (ItemInstance it in tankStat.items) TryAdd(it, tankStat.id);
        }
        if (!String.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId))
        {
            TankStat tankStat = GetTankStatById(SaveManager.GetSavePlayer().qianyinTankId);
            foreach (ItemInstance it in tankStat.items) TryAdd(it, tankStat.id);
        }
        foreach (ItemInstance it in items) TryAdd(it, null);
        foreach (ItemInstance it in warehouseList) TryAdd(it, "warehouse");
        if (originItem != null)
        {
            // Only when an origin item is given, entries whose id
            // WorldBossEpilogueClient.ProtectedGift accepts are dropped from the choices.
            result.RemoveAll(x => WorldBossEpilogueClient.ProtectedGift(x.Item1.id));
        }
        if (result.Count == 0) return (new List<(ItemInstance, string)>(), 1);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(result.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<(ItemInstance, string)>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(result[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)result.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal);
    }

    /// <summary>
    /// Each tuple holds the town id and the two strings stored for it in the chosen teleport table.
    /// </summary>
    internal (List<(string, string, string)>, int) GetArrivedTownListByPage(int pageNum, int pageCount, bool isTankTp)
    {
        List<(string, string, string)> items = SaveManager.GetSavePlayer().GetArrivedTownList(isTankTp);
        if (items.Count == 0) return (new List<(string, string, string)>(), 1);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<(string, string, string)>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)items.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal);
    }

    /// <summary>
    /// The chapter check comes first and can block any town. "solu" then depends only on its
    /// visited event. Every other town needs the global unlock flag or an earlier arrival.
    /// </summary>
    private bool CanTeleportToTown(string id)
    {
        if (!SoluChapterAccess.AllowsTown(id)) return false;
        if (id == "solu") return GetEventStat("solu-town-visited") > 0;
        return GameSetting.UNLOCK_ALL_TELEPORT || arrivedTownIdList.Contains(id);
    }

    private List<(string, string, string)> GetArrivedTownList(bool isTankTp)
    {
        var list = new List<(string, string, string)>();
        // isTankTp selects teleportDic; otherwise teleportDic2 is used. Towns appear in that
        // dictionary's enumeration order.
        var teleportDic = isTankTp ? DataUtil.teleportDic : DataUtil.teleportDic2;
        foreach (KeyValuePair<string, (string, string)> pair in teleportDic)
        {
            if (CanTeleportToTown(pair.Key)) list.Add((pair.Key, pair.Value.Item1, pair.Value.Item2));
        }
        return list;
    }

    //回收战车列表，价格为修理费的1.1倍，最低100
    internal (List<(string, int)>, int) GetRecycleTankListPage(string locId, int pageNum, int pageCount, float consumeRate)
    {
        List<string> tankIds = GetRecycleTankList(locId);
        if (tankIds.Count == 0) return (new List<(string, int)>(), 1);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(tankIds.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<(string, int)>();
        for (int v = min; v < max; v++)
        {
            int gold = (int)(GetTankStatById(tankIds[v]).GetRepaiGold(consumeRate) * 1.1f);
            gold = Math.Max(gold, 100);
            selectedItemList.Add((tankIds[v], gold));
        }
        int pageTotal = (int)Math.Ceiling((((float)tankIds.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal);
    }

    //不在当前场景、未被使用、非出租车的战车
    private List<string> GetRecycleTankList(string locId)
    {
        List<string> usingTankIds = new List<string>();
        foreach (ActorStat actorStat in actors)
        {
            if (!string.IsNullOrEmpty(actorStat.tankId)) usingTankIds.Add(actorStat.tankId);
        }
        if (!String.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId))
        {
            usingTankIds.Add(SaveManager.GetSavePlayer().qianyinTankId);
        }
        List<string> list = new List<string>();
        foreach (TankStat tankStat in tanks)
        {
            // Tanks without a nameDic entry are left out; GetTankNum applies the same nameDic test
            // to count owned tanks.
            if (!nameDic.ContainsKey(tankStat.id)) continue;
            // A tank parked in the given scene is skipped. A boarded tank has a null locId and is
            // excluded only by the in-use check.
            if (!string.IsNullOrEmpty(tankStat.locId) && locId.Equals(tankStat.locId)) continue;
            if (usingTankIds.Contains(tankStat.id)) continue;
            // Ids beginning with "taxi" never appear in the recycle list.
            if (tankStat.id.StartsWith("taxi")) continue;
            list.Add(tankStat.id);
        }
        return list;
    }

    internal (List<TaskItemInstance>, int) GetTaskItemListPage(TaskInstance taskInstance, int pageNum, int pageCount)
    {
        List<TaskItemInstance> items = taskInstance.taskList;
        if (items.Count == 0) return (new List<TaskItemInstance>(), 1);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<TaskItemInstance>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)items.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal);
    }

    /// <summary>
    /// Calls whose config has no limitActorId are open to every actor; otherwise only the matching
    /// actor sees them. Each call id must exist in actorCallConfigDic, whose indexer throws on a
    /// missing key.
    /// </summary>
    internal (List<string> list, int pageMax) GetCallListByPage(int pageNum, int pageCount, string actorId)
    {
        List<string> items = new List<string>();
        foreach (string callId in calls)
        {
            ActorCallConfig callConfig = DataUtil.actorCallConfigDic[callId];
            if (string.IsNullOrEmpty(callConfig.limitActorId) || callConfig.limitActorId.Equals(actorId))
            {
                items.Add(callId);
            }
        }
        if (items.Count == 0) return (new List<string>(), 1);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<string>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)items.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal);
    }

    /// <summary>
    /// Steps v places from the actor with the same id and wraps by jumping to the other end rather
    /// than by modulo. With 4 actors, index 3 and v = 1 gives 0, and index 0 and v = -1 gives 3,
    /// but index 3 and v = 2 also gives 0. An actor not found is treated as index 0.
    /// </summary>
    internal ActorStat GetNextActorStat(ActorStat actorStat, int v)
    {
        int index = 0;
        for (int i = 0; i < actors.Count; i++)
        {
            if (actorStat.id.Equals(actors[i].id))
            {
                index = i;
                break;
            }
        }
        index += v;
        if (index < 0) index = actors.Count - 1;
        else if (index >= actors.Count) index = 0;
        return actors[index];
    }

    /// <summary>
    /// The cycle runs over the party members' tank ids in actor order, then the qianyin tank. An id
    /// not in that list leaves index at the count, so v = 1 wraps to the first id and v = -1 gives
    /// the last.
    /// </summary>
    internal string GetNextTankId(string tankId, int v)
    {
        List<string> tankIds = new List<string>();
        for (int i = 0; i < actors.Count; i++)
        {
            if (!string.IsNullOrEmpty(actors[i].tankId)) tankIds.Add(actors[i].tankId);
        }
        if (!String.IsNullOrEmpty(qianyinTankId)) tankIds.Add(qianyinTankId);
        int index = 0;
        foreach (string id in tankIds)
        {
            if (id.Equals(tankId)) break;
            index++;
        }
        index += v;
        if (index < 0) index = tankIds.Count - 1;
        else if (index >= tankIds.Count) index = 0;
        return tankIds[index];
    }

    /// <summary>
    /// Counts living people-race actors that currently have a tank id. GetTeamOrderList only
    /// reorders the party, so it does not change the count.
    /// </summary>
    internal int GetOnTankHumanNum()
    {
        int num = 0;
        List<ActorStat> teamList = SaveManager.GetSavePlayer().GetTeamOrderList();
        for (int i = 0; i < teamList.Count; i++)
        {
            if (teamList[i].hp > 0 && DataUtil.actorConfigDic[teamList[i].id].race == ActorRace.People && !string.IsNullOrEmpty(teamList[i].tankId)) num++;
        }
        return num;
    }

    internal TankStat GetTankStatById(string tankid)
    {
        // "no" is a reserved id that always resolves to null, as does any id that is not in tanks.
        if (tankid.Equals("no")) return null;
        foreach (TankStat tankStat in tanks)
        {
            if (tankid.Equals(tankStat.id)) return tankStat;
        }
        return null;
    }

    /// <summary>
    /// Stores where and facing which way the tank was left. GetRecycleTankList reads locId to tell
    /// parked tanks apart.
    /// </summary>
    internal void OnDownFromTank(string tankId, string sceneId, Vector3 newpos, string directionRecord)
    {
        TankStat tankStat = GetTankStatById(tankId);
        tankStat.directionRecord = directionRecord;
        tankStat.locId = sceneId;
        tankStat.locX = newpos.x;
        tankStat.locY = newpos.y;
    }

    internal void OnUpToTank(string tankId, bool checkQianyinRecordId = false)
    {
        // A null locId marks the tank as boarded rather than parked in a scene.
        GetTankStatById(tankId).locId = null;
        // The record id is cleared only when the caller asks for it and the boarded tank is the
        // recorded one.
        if (checkQianyinRecordId && tankId.Equals(qianyinTankRecordId))
        {
            qianyinTankRecordId = null;
        }
    }

    //把物品移到库存最前
    internal void TopItems(ItemInstance itemInstance)
    {
        // Items not in the inventory are ignored; otherwise the same instance is moved to index 0
        // and the other items keep their order.
        int index = items.IndexOf(itemInstance);
        if (index < 0) return;
        items.RemoveAt(index);
        items.Insert(0, itemInstance);
    }

    /// <summary>
    /// Overwrites the value, while PlusEventStat below adds to it; both create a missing key with
    /// the given value.
    /// </summary>
    internal void UpdateEventStat(string eventId, int eventStat)
    {
        if (eventDic.ContainsKey(eventId)) eventDic[eventId] = eventStat;
        else eventDic.Add(eventId, eventStat);
    }

    internal void PlusEventStat(string eventId, int eventStat)
    {
        if (eventDic.ContainsKey(eventId)) eventDic[eventId] += eventStat;
        else eventDic.Add(eventId, eventStat);
    }

    /// <summary>
    /// The list is always emptied first. It is refilled from the party's current tank assignments
    /// only when a qianyin record id exists.
    /// </summary>
    internal void UpdateQianyinTankOriginIds()
    {
        qianyinTankOriginIds.Clear();
        if (String.IsNullOrEmpty(qianyinTankRecordId)) return;
        foreach (ActorStat actorStat in actors)
        {
            if (!string.IsNullOrEmpty(actorStat.tankId)) qianyinTankOriginIds.Add(actorStat.tankId);
        }
    }

    internal ActorStat GetActorStatById(string actorId)
    {
        foreach (ActorStat actorStat in actors)
        {
            if (actorStat.id.Equals(actorId)) return actorStat;
        }
        return null;
    }

    //存活的在前，阵亡的在后
    internal List<ActorStat> GetTeamOrderList()
    {
        List<ActorStat> list = new List<ActorStat>();
        foreach (ActorStat actorStat in actors)
        {
            if (actorStat.hp > 0) list.Add(actorStat);
        }
        foreach (ActorStat actorStat in actors)
        {
            if (actorStat.hp <= 0) list.Add(actorStat);
        }
        return list;
    }

    /// <summary>
    /// Party tanks are checked before the qianyin tank, and the first with items.Count below
    /// itemMax is returned. Returns null when every tank is full.
    /// </summary>
    internal TankStat GetFirstTankCanTakeItem()
    {
        foreach (ActorStat actorStat in actors)
        {
            if (string.IsNullOrEmpty(actorStat.tankId)) continue;
            TankStat tankStat = GetTankStatById(actorStat.tankId);
            if (tankStat.items.Count < tankStat.itemMax) return tankStat;
        }
        if (!String.IsNullOrEmpty(qianyinTankId))
        {
            TankStat tankStat = GetTankStatById(qianyinTankId);
            if (tankStat.items.Count < tankStat.itemMax) return tankStat;
        }
        return null;
    }

    /// <summary>
    /// Adds up free cargo slots (itemMax minus items.Count) on every party tank and the qianyin
    /// tank. Tanks of 6/4 and 3/3 give 2.
    /// </summary>
    internal int GetCanTakeTankItem()
    {
        int count = 0;
        foreach (ActorStat actorStat in actors)
        {
            if (string.IsNullOrEmpty(actorStat.tankId)) continue;
            TankStat tankStat = GetTankStatById(actorStat.tankId);
            count += tankStat.itemMax - tankStat.items.Count;
        }
        if (!String.IsNullOrEmpty(qianyinTankId))
        {
            TankStat tankStat = GetTankStatById(qianyinTankId);
            count += tankStat.itemMax - tankStat.items.Count;
        }
        return count;
    }

    /// <summary>
    /// Adds num over every inventory stack with this id, so split stacks are counted together.
    /// </summary>
    internal int GetHumanItemsHaveCount(string id)
    {
        int count = 0;
        foreach (ItemInstance it in items.Where(i => i.id.Equals(id)))
        {
            count += it.num;
        }
        return count;
    }

    /// <summary>
    /// A bounty counts as finished only when its record exists and its gold has been collected; a
    /// kill alone is not enough.
    /// </summary>
    internal bool IsFinishWanted(string wantedId)
    {
        foreach (WantedRecord record in wantedRecords)
        {
            if (record.wantedId.Equals(wantedId) && record.receiveGold) return true;
        }
        return false;
    }

    /// <summary>
    /// Only the first kill of a bounty is recorded. The level stored is that of actors[0], which
    /// GetMainLevel also treats as the main character. The event flag is set to 1 only if absent.
    /// </summary>
    internal void OnKillWanted(string wantedId)
    {
        foreach (WantedRecord record in wantedRecords)
        {
            if (record.wantedId.Equals(wantedId)) return;
        }
        wantedRecords.Add(new WantedRecord(wantedId, actors[0].level));
        if (!eventDic.ContainsKey(wantedId)) eventDic.Add(wantedId, 1);
    }

    /// <summary>
    /// Difficulties 0..3 map to 0.01, 0.02, 0.03 and 0.04; any other value falls back to the normal
    /// 0.02.
    /// </summary>
    internal float GetLegendAttentionBase()
    {
        if (gameDifficulty == 0) return 0.01f;
        else if (gameDifficulty == 1) return 0.02f;
        else if (gameDifficulty == 2) return 0.03f;
        else if (gameDifficulty == 3) return 0.04f;
        return 0.02f;
    }

    internal int GetTankRentedCount()
    {
        int count = 0;
        foreach (TankStat tankStat in tanks)
        {
            if (tankStat.isRent) count++;
        }
        return count;
    }

    /// <summary>
    /// The rented tank starts with sp 0 and is placed in the active scene through OnDownFromTank.
    /// Its display name is read from "&lt;dipanId&gt;_name". Dictionary.Add throws if nameDic
    /// already holds this tank id.
    /// </summary>
    internal void OnNewRentTank(Vector3 newpos, TankStat tankStat, string directionRecord)
    {
        tankStat.isRent = true;
        tankStat.sp = 0;
        tanks.Add(tankStat);
        SaveManager.GetSavePlayer().nameDic.Add(tankStat.id, StringUtil.GetNameById(tankStat.dipanId + "_name"));
        OnDownFromTank(tankStat.id, GameManager.GetInstance().activeGameSceneId, newpos, directionRecord);
    }

    internal List<TankStat> GetTankRentedList()
    {
        List<TankStat> list = new List<TankStat>();
        foreach (TankStat tankStat in tanks)
        {
            if (tankStat.isRent) list.Add(tankStat);
        }
        return list;
    }

    /// <summary>
    /// The tank is removed from the save by reference. The scene copy is removed by id only when
    /// deleteSceneRentTank is true.
    /// </summary>
    internal void OnDeleteRentTank(TankStat huanTankStat, bool deleteSceneRentTank = true)
    {
        string tankId = huanTankStat.id;
        tanks.Remove(huanTankStat);
        if (deleteSceneRentTank) GameManager.GetInstance().OnDeleteRentTank(tankId);
    }

    //正在使用或被乾引的战车不能换
    internal bool CanHuanTank(TankStat huanTankStat)
    {
        string tankId = huanTankStat.id;
        foreach (ActorStat actorStat in actors)
        {
            if (!string.IsNullOrEmpty(actorStat.tankId) && tankId.Equals(actorStat.tankId)) return false;
        }
        // The qianyin id is read from the instance returned by SaveManager.GetSavePlayer().
        if (tankId.Equals(SaveManager.GetSavePlayer().qianyinTankId)) return false;
        return true;
    }

    /// <summary>
    /// Lists the tank body and each non-null hole, computer and engine part whose situation is not
    /// OK, across party and qianyin tanks. Parts carry their tank id. The third value is the full
    /// count of entries before paging.
    /// </summary>
    internal (List<RepairListItem>, int, int) GetRepairListPage(int pageNum, int pageCount)
    {
        List<RepairListItem> items = new List<RepairListItem>();
        foreach (TankStat tankStat in GetTankStatListUsingAndQianyin())
        {
            if (tankStat.tankSituation != TankEquipSituation.OK) items.Add(new RepairListItem(tankStat));
            foreach (ItemInstance hole in tankStat.holes)
            {
                if (hole != null && hole.tankSituation != TankEquipSituation.OK) items.Add(new RepairListItem(hole, tankStat.id));
            }
            foreach (ItemInstance computer in tankStat.computer)
            {
                if (computer != null && computer.tankSituation != TankEquipSituation.OK) items.Add(new RepairListItem(computer, tankStat.id));
            }
            foreach (ItemInstance engine in tankStat.engine)
            {
                if (engine != null && engine.tankSituation != TankEquipSituation.OK) items.Add(new RepairListItem(engine, tankStat.id));
            }
        }
        if (items.Count == 0) return (new List<RepairListItem>(), 1, 0);
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(items.Count, (pageNum + 1) * pageCount);
        var selectedItemList = new List<RepairListItem>();
        for (int v = min; v < max; v++)
        {
            selectedItemList.Add(items[v]);
        }
        int pageTotal = (int)Math.Ceiling((((float)items.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal, items.Count);
    }

    /// <summary>
    /// The qianyin tank is added after the party tanks. A tank shared by two party members appears
    /// twice.
    /// </summary>
    private List<TankStat> GetTankStatListUsingAndQianyin()
    {
        List<TankStat> list = new List<TankStat>();
        foreach (ActorStat actorStat in actors)
        {
            if (!string.IsNullOrEmpty(actorStat.tankId)) list.Add(GetTankStatById(actorStat.tankId));
        }
        if (!String.IsNullOrEmpty(qianyinTankId)) list.Add(GetTankStatById(qianyinTankId));
        return list;
    }

    internal ItemInstance GetRepairItem()
    {
        // The repair item is the first inventory stack whose id is "repair00"; null when none is
        // held.
        string repairItemId = "repair00";
        foreach (ItemInstance it in items)
        {
            if (it.id.Equals(repairItemId)) return it;
        }
        return null;
    }

    internal (List<(string, string, string)>, int) GetGameStatPage(int pageNum, int pageCount)
    {
        // Must equal the number of cases in GetGameStatItemByIndex (0..12). A larger total would
        // list "未注册" placeholder rows.
        int total = 13;//有x个条目 进入游戏界面显示
        int min = pageNum * pageCount;
        int max = Mathf.Min(total, (pageNum + 1) * pageCount);
        var list = new List<(string, string, string)>();
        for (int v = min; v < max; v++)
        {
            list.Add(GetGameStatItemByIndex(v));
        }
        int pageTotal = (int)Math.Ceiling((((float)total) / ((float)pageCount)));

        return (list, pageTotal);
    }

    private (string, string, string) GetGameStatItemByIndex(int i)
    {
        switch (i)
        {
            case 0: return ("获得赏金", null, GetWantedMoney().ToString() + "G");
            case 1: return ("击破数", null, killedEnmeyNum.ToString() ?? "");
            case 2: return ("传说遭遇数", null, meetLegendEnmeyNum.ToString() ?? "");
            case 3: return ("传说1/2/3星击破数", null, killedLegendEnmeyNum1.ToString() + "/" + killedLegendEnmeyNum2.ToString() + "/" + killedLegendEnmeyNum3.ToString());
            case 4: return ("传说分解/合成/锻造数", null, legendDecomposeNum.ToString() + "/" + legendComposeNum.ToString() + "/" + legendSmithNum.ToString());
            case 5: return ("修理/回收费用", null, repairRecycleMoney.ToString() + "G");
            case 6: return ("补给费用", null, fullServiceMoney.ToString() + "G");
            case 7: return ("明奇复活数", null, mingqiTimes.ToString() ?? "");
            case 8: return ("游戏时间", null, GetPastTime());
            case 9: return ("战车数", null, GetTankNum().ToString() ?? "");
            // gameZhoumu is zero-based, so 1 is added for display.
            case 10: return ("主角等级/周目数", null, GetMainLevel().ToString() + "/" + (SaveManager.GetSavePlayer().gameZhoumu + 1).ToString());
            case 11: return ("休息次数/费用", null, restTimes.ToString() + "/" + restMoney.ToString() + "G");
            case 12: return ("出租车租金", null, tankRentMoney.ToString() + "G");
            default: return ("未注册", "", "");
        }
    }

    //赏金列表
    internal (List<(string, string, string)>, int) GetGameStatPage2(int pageNum, int pageCount)
    {
        List<WantedConfig> wantedList = DataUtil.GetWantedListByOrder();
        int total = wantedList.Count;
        int min = pageNum * pageCount;
        int max = Mathf.Min(total, (pageNum + 1) * pageCount);
        var list = new List<(string, string, string)>();
        for (int v = min; v < max; v++)
        {
            WantedConfig wantedConfig = wantedList[v];
            string name = StringUtil.GetNameById(wantedConfig.id);
            WantedRecord record = GetWantedRecord(wantedConfig.id);
            string stat = record == null ? StringUtil.GetColorTextRedTanksiduation("在逃中") : StringUtil.GetColorTextGreenTanksiduation("LV" + record.finishLevel.ToString() + "击破");
            list.Add((name, stat, wantedConfig.gold.ToString() + "G"));
        }
        int pageTotal = (int)Math.Ceiling((((float)total) / ((float)pageCount)));

        return (list, pageTotal);
    }

    internal WantedRecord GetWantedRecord(string key)
    {
        foreach (WantedRecord record in wantedRecords)
        {
            if (record.wantedId.Equals(key)) return record;
        }
        return null;
    }

    /// <summary>
    /// Assumes the first actor is the main character; it throws when actors is empty.
    /// </summary>
    private int GetMainLevel()
    {
        return actors[0].level;
    }

    private int GetTankNum()
    {
        int count = 0;
        foreach (TankStat tankStat in tanks)
        {
            if (!tankStat.isRent && nameDic.ContainsKey(tankStat.id)) count++;
        }
        return count;
    }

    private string GetPastTime()
    {
        // 125 minutes gives hours 2 and minutes 5, shown as "002:05".
        int hours = gamePastMinutes / 60;
        int minutes = gamePastMinutes % 60;
        return hours.ToString("000") + ":" + minutes.ToString("00");
    }

    /// <summary>
    /// Only bounties whose gold has been collected count; recorded but uncollected kills add
    /// nothing.
    /// </summary>
    private int GetWantedMoney()
    {
        int total = 0;
        foreach (KeyValuePair<string, WantedConfig> pair in DataUtil.wantedConfigDic)
        {
            WantedRecord record = GetWantedRecord(pair.Key);
            if (record != null && record.receiveGold)
            {
                total += pair.Value.gold;
            }
        }
        return total;
    }

    internal void OnKillEnemy(int legendLevel, string enemyId)
    {
        killedEnmeyNum += 1;
        if (legendLevel == 1)
        {
            killedLegendEnmeyNum1 += 1;
        }
        else if (legendLevel == 2)
        {
            killedLegendEnmeyNum2 += 1;
        }
        else if (legendLevel == 3)
        {
            killedLegendEnmeyNum3 += 1;
        }
        if (legendLevel > 0)
        {
           // A missing list is created here, then padded with zeros up to the star index before
           // that index is incremented.
           if(killedLegendEnmeyNumByStar == null) killedLegendEnmeyNumByStar = new List<int>();
            int index = legendLevel - 1;
            while (killedLegendEnmeyNumByStar.Count <= index)
            {
                killedLegendEnmeyNumByStar.Add(0);
            }
            killedLegendEnmeyNumByStar[index] += 1;
        }
        // Every kill, legendary or not, also records the enemy in the collection.
        OnTujianEnemy(enemyId);
    }

    /// <summary>
    /// arrowIndex 0, 1 and 2 select enemies, items and affixes. Ids with no current config entry
    /// are dropped and duplicates removed. The third value counts only these checked ids, while
    /// paging also includes the two trigger affixes added below.
    /// </summary>
    internal (List<(string, string)>, int, int) GetGameTujianPage(int pageNum, int pageCount, int arrowIndex)
    {
        List<string> src = null;
        // Any other arrowIndex leaves src null.
        if (arrowIndex == 0) src = tujianEnemys;
        else if (arrowIndex == 1) src = tujianItems;
        else if (arrowIndex == 2) src = tujianAffixs;
        var ordered = src.Where(id => !string.IsNullOrEmpty(id) && (
            arrowIndex == 0 ? (DataUtil.enemyConfigDic.TryGetValue(id, out EnemyConfig cfg) && cfg != null)
            : arrowIndex == 1 ? (DataUtil.itemDataDic.TryGetValue(id, out ItemData item) && item != null)
            : DataUtil.affixDic.ContainsKey(id))).Distinct().ToList();
        int totalCount = ordered.Count;
        if (arrowIndex == 2)
        {
            // 词缀条目再加上触发词缀
            if (DataUtil.affixDic.ContainsKey("affix_xuli") && !ordered.Contains("affix_xuli")) ordered.Add("affix_xuli");
            if (DataUtil.affixDic.ContainsKey("affix_tanxu") && !ordered.Contains("affix_tanxu")) ordered.Add("affix_tanxu");
            ordered.Sort(StringComparer.OrdinalIgnoreCase);
        }
        int total = ordered.Count;
        // Unlike the other pagers, an empty list reports a page total of 0.
        if (total == 0) return (new List<(string, string)>(), 0, 0);
        int pageTotal = (int)Math.Ceiling((float)total / pageCount);
        // An out-of-range page number is clamped to the last or the first page instead of
        // returning an empty page.
        pageNum = Mathf.Clamp(pageNum, 0, pageTotal - 1);
        int min = pageNum * pageCount;
        int max = Mathf.Min(total, (pageNum + 1) * pageCount);
        var list = new List<(string, string)>();
        for (int v = min; v < max; v++)
        {
            list.Add((ordered[v], StringUtil.GetNameById(ordered[v])));
        }
        return (list, pageTotal, totalCount);
    }

    /// <summary>
    /// These are the denominators for the collection pages. Affixes use DataUtil.affixNumMax, and
    /// an unknown index falls back to 100.
    /// </summary>
    internal int GetGameTujianMax(int arrowIndex)
    {
        switch (arrowIndex)
        {
            case 0: return DataUtil.enemyConfigDic.Count;
            case 1: return DataUtil.itemDataDic.Count;
            case 2: return DataUtil.affixNumMax;
            default: return 100;
        }
    }


    internal bool HasActor(string actorId)
    {
        foreach (ActorStat actorStat in actors)
        {
            if (actorStat.id.Equals(actorId)) return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first dead actor that is not people-race, in party order, or null. Every actor
    /// id must be in actorConfigDic.
    /// </summary>
    internal ActorStat GetBattlePetActorStatDead()
    {
        foreach (ActorStat actorStat in actors)
        {
            if (DataUtil.actorConfigDic[actorStat.id].IsPeopleRace()) continue;
            if (actorStat.hp > 0) continue;
            return actorStat;
        }
        return null;
    }



    internal void ChangeGameSpeed()
    {
        gameSpeed += 1;
        // Without the "jiasu0" value the speed alternates between 0 and 1; with it the speed
        // cycles 0, 1, 2. The new speed is applied at once.
        if (SaveManager.GetPPValue("jiasu0") == 0)
        {
            if (gameSpeed > 1) gameSpeed = 0;
        }
        else
        {
            if (gameSpeed > 2) gameSpeed = 0;
        }
        GameManager.ApplyGameSpeed(gameSpeed);
    }

    internal void ChangeGameDifficulty()
    {
        // Cycles 0, 1, 2, 3, then back to 0.
        gameDifficulty += 1;
        if (gameDifficulty > 3) gameDifficulty = 0;
    }

    /// <summary>
    /// Starts a new cycle. Inventory (minus HumanImportant items), warehouse, tanks, gold,
    /// collection lists, lifetime counters, difficulty and volume carry over. Party, events, tasks,
    /// bounties, towns, renown, penwu and position are reset. The save is written at the end.
    /// </summary>
    internal void OnNewZhoumu()
    {
        // The main character's name is fetched before anything below is reset, and it becomes the
        // only nameDic entry.
        string name1 = ActorNameLookup.Of("main1");
        initActorStatDic = new Dictionary<string, ActorStat>();
        foreach (ActorStat actorStat in actors)
        {
            // Every companion loses its tank before being stored, so the stored stats sit in no
            // tank.
            actorStat.tankId = null;//先重置战车
            if (initActorStatDic.ContainsKey(actorStat.id))
            {
                Debug.LogWarning("[新周目] 队伍里有重复的同伴 id=" + actorStat.id + "（队伍 [ " + GameManager.DumpActorIds(this) + " ]），只保留第一份；请查这份存档为什么会重复发放同伴。");
            }
            else
            {
                initActorStatDic.Add(actorStat.id, actorStat);
            }
        }

        actors.Clear();
        // The party restarts with "main1" alone; the dictionary indexer throws if no actor had
        // that id.
        actors.Add(initActorStatDic["main1"]);//主角单机
        qianyinTankId = null;
        qianyinTankRecordId = null;
        qianyinTankOriginIds = new List<string>();
        nameDic.Clear();
        nameDic.Add("main1", name1);
        // 事件清空，只保留市场费用修订标记
        int marketFeeRevision = 0;
        // TryGetValue leaves 0 when the key is absent, so the marker is restored only when it was
        // positive.
        eventDic.TryGetValue("__market_fee_revision_v1", out marketFeeRevision);
        eventDic.Clear();
        if (marketFeeRevision > 0)
            eventDic["__market_fee_revision_v1"] = marketFeeRevision;
        locId = GameSetting.START_POS_LOC;
        locX = GameSetting.START_POS_X;
        locY = GameSetting.START_POS_Y;
        // Hands this save to PositionSync as the new cycle after the start position is set.
        PositionSync.NewCycle = this;
        calls.Clear();
        int index = 0;
        foreach (var tank in tanks)
        {
            // Each tank is re-initialised with its position in tanks as the index.
            DataUtil.InitTankData(index++, tank);
        }
        tasks = new List<TaskInstance>();
        wantedRecords = new List<WantedRecord>();
        arrivedTownIdList = new List<string>();
        // 新周目罗兰到达伯都
        OnArriveTown("baduo");
        legendAttention = 0;

        // 历代消失物品。
        items = items.Where(i => i.itemType != ItemType.HumanImportant).ToList();

        renownDic = new Dictionary<string, int>();
        penwuId = null;
        penwuNum = 0;
        gameZhoumu += 1;
        SaveManager.Save();
    }

    /// <summary>
    /// Lists every renown config in config order with the player's value, which is 0 for entries
    /// never earned.
    /// </summary>
    internal (List<(RenownConfig, int)>, int) GetRenownListPage(int pageNum, int pageCount)
    {
        //本页 从 min 开始 到 max 结束
        int min = pageNum * pageCount;
        int max = Mathf.Min(DataUtil.renownConfigList.Count, (pageNum + 1) * pageCount);
        List<(RenownConfig, int)> selectedItemList = new List<(RenownConfig, int)>();
        for (int v = min; v < max; v++)
        {
            var renownConfig = DataUtil.renownConfigList[v];
            selectedItemList.Add((renownConfig, SaveManager.GetSavePlayer().GetRenownValue(renownConfig.id)));
        }
        int pageTotal = (int)Math.Ceiling((((float)DataUtil.renownConfigList.Count) / ((float)pageCount)));

        return (selectedItemList, pageTotal);
    }

    internal int GetRenownValue(string id)
    {
        if (renownDic.ContainsKey(id)) return renownDic[id];
        return 0;
    }

    /// <summary>
    /// Adds each reward's value and returns the reward names joined by commas, such as "A,B" for
    /// two rewards. A null list returns null and an empty list returns "".
    /// </summary>
    internal string OnAddRenown(List<IdValue> renownRewards)
    {
        if (renownRewards == null) return null;
        string renownStr = "";
        int v = 0;
        foreach (IdValue item in renownRewards)
        {
            if (v == 0)
            {
                renownStr += StringUtil.GetNameById(item.id);
            }
            else
            {
                renownStr = renownStr + "," + StringUtil.GetNameById(item.id);
            }
            if (renownDic.ContainsKey(item.id)) renownDic[item.id] += item.value;
            else renownDic.Add(item.id, item.value);
            v++;
        }
        return renownStr;
    }

    internal void ChangeGameVolume()
    {
        gameVolume += 1;
        // Cycles 0, 1, 2 and applies the new volume at once.
        if (gameVolume > 2) gameVolume = 0;
        GameManager.ApplyGameVolume(gameVolume);
    }


    //是否有该战车，id基于dipanId
    internal bool HasTank(string tankId)
    {
        // The match is on the tank's id only, with exact case.
        foreach (TankStat tankStat in tanks)
        {
            if (tankStat.id.Equals(tankId)) return true;
        }
        return false;
    }

    /// <summary>
    /// Difficulties 0, 1 and 2 give 0.5, 1 and 1.5. Difficulty 3, or any other value, gives 2.
    /// </summary>
    internal float GetDropRateFix()
    {
        if (gameDifficulty == 0) return 0.5f;
        else if (gameDifficulty == 1) return 1f;
        else if (gameDifficulty == 2) return 1.5f;
        return 2f;
    }
}
