/*
 * Runs the chapter's interactive map facilities from a Resources JSON file: vending machines with
 * a lottery, a jukebox, a teleport point and a drainage control computer. Talk maps a map and
 * event pair to one of these and reports whether it handled it. Each facility builds choice menus
 * through Menu, which pauses the game, and leaves through End, which closes the panel, unpauses
 * and runs the caller's finish callback. Vending flows go from the goods list, optionally through
 * tank selection, to Purchase, which checks, applies and charges the sale, saves, then returns to
 * the goods list. Purchases and jukebox picks call Save, which syncs the player's position, writes
 * the story save and pushes a cloud checkpoint in online mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>Music jukebox and vending machine.</summary>
[Serializable] public sealed class SoluFacilityData
{
    /// <summary>
    /// One entry per vending machine, matched by map and event id.
    /// </summary>
    public List<SoluVendingData> vending;
    /// <summary>
    /// Jukebox entries double as audio clip names under the chapter's audio folder.
    /// </summary>
    public List<string> music;
}

[Serializable] public sealed class SoluVendingData
{
    public int map;
    public int eventId;
    public List<SoluVendingGood> goods;
    public List<string> prizes;
}

[Serializable] public sealed class SoluVendingGood
{
    /// <summary>
    /// Kind selects the purchase path: item, armor or ammo.
    /// </summary>
    public string kind;
    public string itemId;
    public string name;
    public int num;
    public int price;
    /// <summary>
    /// Armor repair amount; the other kinds use num instead.
    /// </summary>
    public int value;
}

public static class SoluChapterFacilities
{
    public static SoluFacilityData Data
    {
        get { return data ?? (data = JsonConvert.DeserializeObject<SoluFacilityData>(Resources.Load<TextAsset>("SoluChapter/Facilities").text)); }
    }

    private static SoluFacilityData data;

    private static void Save()
    {
        // Position is applied to the save before writing it.
        PositionSync.Apply(SaveManager.GetSavePlayer()); StoryRuntime.SaveNow();
        if (SaveManager.OnlineMode) TorsaVia.CloudSaveManager.PushCheckpointNow();
    }

    private static void End(UnityEngine.Events.UnityAction finish)
    {
        ChoicePanel.GetInstance().Close(); GameManager.GetInstance().isPause = false; if (finish != null) finish();
    }

    private static void Menu(List<ChoiceItem> choices)
    {
        // Clears the menu panel's active UI so the choice panel takes input while the game is
        // paused.
        GameManager.GetInstance().isPause = true; MenuPanel.GetInstance().activeUI = null;
        ChoicePanel.GetInstance().Open(choices, 0);
    }

    public static bool Talk(YierTownMap map, int mid, int eid, UnityEngine.Events.UnityAction finish)
    {
        // Vending machines are checked first, then the fixed map and event pairs; false means the
        // event is not a facility.
        var vendor = Data.vending.FirstOrDefault(x => x.map == mid && x.eventId == eid);
        if (vendor != null) { Vending(map, vendor, finish); return true; }
        if (mid == 178 && eid == 2) { Teleport(map, finish); return true; }
        if (mid == 181 && eid == 5) { Music(map, 0, finish); return true; }
        if (mid == 169 && eid == 4) { Computer(map, finish); return true; }
        return false;
    }

    private static void Vending(YierTownMap map, SoluVendingData vendor, UnityEngine.Events.UnityAction finish)
    {
        var choices = new List<ChoiceItem>();
        foreach (var good in vendor.goods)
        {
            var item = good;
            // Armor labels show the repair value, other goods their count.
            choices.Add(new ChoiceItem(item.name + "×" + (item.kind == "armor" ? item.value : item.num) + " " + item.price + "G", () =>
            {
                // Plain items that are not tank ammo go to the player with no tank; armor, ammo
                // refills and tank-ammo items first ask which tank.
                ChoicePanel.GetInstance().Close(); if (item.kind == "item" && DataUtil.itemDataDic[item.itemId].itemType != ItemType.TankAmmo) Purchase(map, vendor, item, null, finish); else Tanks(map, vendor, item, finish);
            }));
        }
        choices.Add(new ChoiceItem("离开", () => End(finish)));
        Menu(choices);
    }

    private static void Tanks(YierTownMap map, SoluVendingData vendor, SoluVendingGood good, UnityEngine.Events.UnityAction finish)
    {
        var player = SaveManager.GetSavePlayer();
        // Candidate tanks are those assigned to party members plus the towed tank.
        var ids = player.actors.Select(a => a.tankId).Where(x => !string.IsNullOrEmpty(x)).ToList();
        if (!string.IsNullOrEmpty(player.qianyinTankId)) ids.Add(player.qianyinTankId);
        var tanks = player.tanks.Where(t => ids.Contains(t.id)).ToList();
        // With no such tank a message is shown and the goods list reopens.
        if (tanks.Count == 0) { SoluChapterStory.Say(map, new[]{"没看到你的战车哟！"}, () => Vending(map, vendor, finish), null); return; }
        var choices = tanks.Select(t => new ChoiceItem(StringUtil.GetTankName(t.id), () => { ChoicePanel.GetInstance().Close(); Purchase(map, vendor, good, t, finish); })).ToList();
        choices.Add(new ChoiceItem("取消", () => { ChoicePanel.GetInstance().Close(); Vending(map, vendor, finish); }));
        Menu(choices);
    }

    private static void Purchase(YierTownMap map, SoluVendingData vendor, SoluVendingGood g, TankStat tank, UnityEngine.Events.UnityAction finish)
    {
        var player = SaveManager.GetSavePlayer();
        string error = null; ItemInstance charge = null;
        // Checks run in order and only the first failure is reported.
        if (player.gold < g.price) error = "钱不够。";
        else if (g.kind == "armor" && tank.sp >= tank.GetSpMax()) error = "装甲已经满了。";
        else if (g.kind == "ammo")
        {
            // Picks the first hole whose weapon has ammo below its item's maximum; negative counts
            // are skipped.
            charge = tank.holes.FirstOrDefault(i => i != null && i.ammoNum >= 0 && i.ammoNum < DataUtil.itemDataDic[i.id].ammoNum);
            if (charge == null) error = "弹仓里满满的！";
        }
        else if (g.kind == "item" && DataUtil.itemDataDic[g.itemId].itemType == ItemType.TankAmmo && tank.GetAmmoHaveNum() + g.num > tank.ammoMax) error = "放不下这么多。";
        // Any error returns to the goods list without charging.
        if (error != null) { SoluChapterStory.Say(map, new[]{error}, () => Vending(map, vendor, finish), null); return; }
        if (g.kind == "item" && ItemInstance.NeedsInstanceId(DataUtil.itemDataDic[g.itemId].itemType)) throw new InvalidOperationException("Equipment is not a vending consumable");
        // Refills are capped at the maximum, but the full price is still charged.
        if (g.kind == "armor") tank.sp = Math.Min(tank.GetSpMax(), tank.sp + g.value);
        else if (g.kind == "ammo") charge.ammoNum = Math.Min(DataUtil.itemDataDic[charge.id].ammoNum, charge.ammoNum + g.num);
        else if (tank != null) ItemUtil.AddItemInstanceToTankAmmo(tank, new ItemInstance(g.itemId, g.num, false, 0, 0));
        else ItemUtil.AddItemInstanceToPlayer(new ItemInstance(g.itemId, g.num, false, 0, 0));
        // Gold is taken only after the goods are applied, and saved right away.
        player.gold -= g.price;
        Save();
        // Lottery: j starts between 33 and 80 and counts down while taps cycles 0 to 15, so taps
        // ends as the step count mod 16; e.g. 40 steps leaves taps = 8, a win, while 33 leaves 1.
        int j = 16 * (UnityEngine.Random.Range(0, 3) + 2) + UnityEngine.Random.Range(0, 16) + 1, taps = 0;
        // Near the end of the count the loop may add a step, shifting the final taps.
        while (j-- > 0) { if (taps + UnityEngine.Random.Range(0,2) == 15 && j < 2 && UnityEngine.Random.Range(0,100) < 75) j += UnityEngine.Random.Range(0,2); taps = (taps + 1) % 16; }
        string reply = "OK！";
        // Winning taps are 0 and 8.
        if (taps == 0 || taps == 8)
        {
            string prize = vendor.prizes[UnityEngine.Random.Range(0, vendor.prizes.Count)];
            if (ItemInstance.NeedsInstanceId(DataUtil.itemDataDic[prize].itemType)) throw new InvalidOperationException("Vending prize must be a consumable");
            // Tank-ammo prizes go to the tank only while it has free space, otherwise to the
            // player.
            if (DataUtil.itemDataDic[prize].itemType == ItemType.TankAmmo && tank != null && tank.GetAmmoHaveNum() < tank.ammoMax) ItemUtil.AddItemInstanceToTankAmmo(tank, new ItemInstance(prize, 1, false, 0, 0));
            else ItemUtil.AddItemInstanceToPlayer(new ItemInstance(prize, 1, false, 0, 0));
            // Saved again so the prize is kept.
            reply = "啪啪！\n中了！给您奖品！\n" + StringUtil.GetNameById(prize); Save();
        }
        SoluChapterStory.Say(map, new[]{reply}, () => Vending(map, vendor, finish));
    }

    private static void Music(YierTownMap map, int page, UnityEngine.Events.UnityAction finish)
    {
        var choices = new List<ChoiceItem>();
        // Pages hold four songs; e.g. with nine songs, page 1 shows songs 5 to 8 and still offers
        // a next page.
        foreach (var song in Data.music.Skip(page * 4).Take(4))
        {
            string chosen = song;
            // The first four characters of the entry are dropped from the label.
            choices.Add(new ChoiceItem(song.Substring(4), () =>
            {
                ChoicePanel.GetInstance().Close(); var clip = Resources.Load<AudioClip>("SoluChapter/Audio/" + chosen);
                if (clip == null) throw new InvalidOperationException("Missing source music " + chosen);
                // Plays on the GameManager's AudioSource on loop, replacing whatever clip it had.
                var source = GameManager.GetInstance().GetComponent<AudioSource>(); source.clip = clip; source.loop = true; source.Play();
                // Stores the 1-based song index in the save, then reopens the same page.
                SaveManager.GetSavePlayer().UpdateEventStat("solu-jukebox-song", Data.music.IndexOf(chosen) + 1); Save();
                Music(map, page, finish);
            }));
        }
        if ((page + 1) * 4 < Data.music.Count) choices.Add(new ChoiceItem("下一页", () => { ChoicePanel.GetInstance().Close(); Music(map, page + 1, finish); }));
        if (page > 0) choices.Add(new ChoiceItem("上一页", () => { ChoicePanel.GetInstance().Close(); Music(map, page - 1, finish); }));
        choices.Add(new ChoiceItem("离开", () => End(finish)));
        Menu(choices);
    }

    private static void Teleport(YierTownMap map, UnityEngine.Events.UnityAction finish)
    {
        GameManager.GetInstance().isPause = true;
        // On a pick the panel closes and the game unpauses, then finish runs before teleporting to
        // the chosen map and entry.
        TeleportPanel.GetInstance().Open(false, t => { TeleportPanel.GetInstance().Close(false); MenuPanel.GetInstance().activeUI = null; GameManager.GetInstance().isPause = false; if (finish != null) finish(); GameManager.GetInstance().OnTP(t.Item2, t.Item3, true); }, () => { MenuPanel.GetInstance().activeUI = null; End(finish); });
    }

    private static void Computer(YierTownMap map, UnityEngine.Events.UnityAction finish)
    {
        SoluChapterStory.Say(map, new[] { "控制室" }, () => Menu(new List<ChoiceItem> {
            new ChoiceItem("启动排水", () => { ChoicePanel.GetInstance().Close(); GameManager.GetInstance().isPause=false; SoluChapterClient.Act(map, "pump", ok => { if (ok) GameManager.GetInstance().OnTP(map.Layout.mapId, "pump-return", true); if (finish!=null) finish(); }); }),
            new ChoiceItem("停止排水", () => { ChoicePanel.GetInstance().Close(); GameManager.GetInstance().isPause=false; SoluChapterClient.Act(map, "pump-off", ok => { if (ok) GameManager.GetInstance().OnTP(map.Layout.mapId, "pump-return", true); if (finish!=null) finish(); }); }),
            new ChoiceItem("退出", () => End(finish))
        }), null);
    }
}
