/*
 * Routes an encounter either to the mirror battle server or to the local battle flow.
 * OnEncounterAskTeam makes that choice and opens the room, and Hook subscribes OnSettled and
 * OnRejected to the gate once. Tick runs at most once per frame: it advances the gate, then opens
 * the command menu for the next local unit the server expects this turn. SubmitFromUI and
 * SubmitTankChange forward local choices while the server drives the battle. _submitted and
 * _menuTurn are the shared per-turn state: they are cleared at each encounter and whenever the
 * server's turn number changes.
 */
using System.Collections.Generic;
using HunterMirrorBattle;
using TorsaVia;
using UnityEngine;

/// <summary>
/// 镜面战（Mirror 战斗服）接进游戏流程：遇敌时把本场交给战斗服（有战斗服地址、有队友时），
/// 战斗服点名时给本机单位开选招菜单，本机选好的指令 / 上下车交给战斗服，终局后演结算并收场；
/// 战斗服拒绝或连不上 ⇒ 降级为本机照旧打。
/// 战斗服地址：区服主机（NetSession.ZoneHost）+ PlayerPrefs "mirror_battle_port"（没设 = 不用战斗服）。
/// </summary>
public static class MirrorBattleProduct
{
    /// <summary>
    /// A stored value of 0 or below, or no value at all, turns the server path off in
    /// OnEncounterAskTeam.
    /// </summary>
    const string PortPrefKey = "mirror_battle_port";

    /// <summary>
    /// Keeps the gate handlers from being added more than once, since both Tick and
    /// OnEncounterAskTeam call Hook.
    /// </summary>
    static bool _hooked;
    static int _tickFrame = -1;
    /// <summary>
    /// Turn number for which _submitted is valid; -1 makes the first open menu of an encounter
    /// start from an empty set.
    /// </summary>
    static int _menuTurn = -1;
    /// <summary>
    /// Unit keys already sent to the server this turn; NextMine skips them so each unit is asked
    /// only once per turn.
    /// </summary>
    static readonly HashSet<string> _submitted = new HashSet<string>();

    /// <summary>本场由战斗服驱动（开场了、还没收尾）。</summary>
    internal static bool ServerDriven => MirrorBattleGate.Active && !MirrorBattleGate.Settled && MirrorBattleClient.InBattle;

    /// <summary>每帧驱动镜面战管道（人在世界走动时也跑）。</summary>
    public static void Tick()
    {
        // Several callers in one frame still drive the gate only once.
        if (_tickFrame == Time.frameCount) return;
        _tickFrame = Time.frameCount;
        if (!MirrorBattleGate.Active) return;
        Hook();
        MirrorBattleGate.Tick();
        OpenNextCommandMenu();
    }

    /// <summary>本场的共享随机种子（非 0）。不动 UnityEngine.Random，免得把本机预掷的敌波整体偏移。</summary>
    public static int MakeSeed()
    {
        var seed = 0;
        while (seed == 0) seed = System.Guid.NewGuid().GetHashCode() & 0x7fffffff;
        return seed;
    }

    /// <summary>遇敌：有战斗服、有队友 ⇒ 开一间战斗服房间把本场交出去；否则照原样上报开战（有队友开队伍房，单人什么都不做）。</summary>
    public static void OnEncounterAskTeam(string group, int seed, bool isBoss)
    {
        var port = PlayerPrefs.GetInt(PortPrefKey, 0);
        var host = NetSession.ZoneHost;
        // Any missing piece (no port, no zone host, offline, no remote mate) takes the same path
        // as a battle without the server.
        if (port <= 0 || string.IsNullOrEmpty(host) || !SaveManager.OnlineMode || !TeamBattleClient.HasRemoteMate)
        {
            TeamBattleClient.ReportBattleStart();
            return;
        }
        Hook();
        _menuTurn = -1;
        _submitted.Clear();
        // For example, server 3, account 1001 and seed 42 give "mb-3-1001-42".
        var roomKey = "mb-" + NetSession.ServerId + "-" + NetSession.AccountId + "-" + seed;
        // Counts self plus at least one mate: TeamMateCount 0 or 1 gives 2, and 3 gives 4.
        var expect = 1 + Mathf.Max(1, TeamBattleClient.TeamMateCount);
        // If the room cannot be started, the battle falls back to the normal start report.
        if (!MirrorBattleGate.BeginWithRoom(host, port, group, roomKey, expect, seed, true, "遇敌邀队友" + (isBoss ? "（BOSS）" : "")))
            TeamBattleClient.ReportBattleStart();
    }

    /// <summary>本机菜单选好的指令：战斗服驱动时交给战斗服并拦下本地执行（返回 true）。</summary>
    public static bool SubmitFromUI(Battler user, BattleCommand bc)
    {
        if (!ServerDriven || user == null || bc == null) return false;
        var unitId = BattleUnitId.KeyOf(user);
        var kind = KindOf(bc);
        var target = bc.targets != null && bc.targets.Count > 0 && bc.targets[0] != null ? BattleUnitId.KeyOf(bc.targets[0]) : "";
        // A refused submission returns false, so the caller runs the command locally instead of
        // waiting on the server.
        if (!MirrorBattleClient.SubmitCommand(unitId, IndexOnPage(user, bc, kind), kind, OriginIdOf(bc), target)) return false;
        _submitted.Add(unitId);
        // Once no living local unit is left to command this turn, a short wait message shows
        // instead of a menu.
        if (NextMine(BattleManager.GetInstance()) == null)
        {
            var panel = BattleMsgPanel.GetInstance();
            if (panel != null) panel.OpenAuto("等待其他玩家下达指令…", true, () => { }, 2f, false);
        }
        return true;
    }

    /// <summary>本机单位上下车：战斗服驱动时报给战斗服（本机照旧演上下车）。</summary>
    public static void SubmitTankChange(Battler b)
    {
        if (!ServerDriven || b == null) return;
        // The command is chosen from the current state: a unit with no tank stat is boarding
        // ("tankup"), otherwise it is leaving.
        var kind = b.tankStat == null ? "tankup" : "tankdown";
        var tankId = b.actorStat != null ? b.actorStat.tankId : "";
        MirrorBattleClient.SubmitCommand(BattleUnitId.KeyOf(b), 0, kind, tankId ?? "", "");
    }

    static void Hook()
    {
        if (_hooked) return;
        _hooked = true;
        MirrorBattleGate.OnSettled += OnSettled;
        MirrorBattleGate.OnRejected += OnRejected;
    }

    /// <summary>战斗服点名本回合要出招的本机单位：一个一个开菜单（菜单关着时开下一位）。</summary>
    static void OpenNextCommandMenu()
    {
        if (!ServerDriven || !MirrorBattleClient.TurnOpen) return;
        var bm = BattleManager.GetInstance();
        var menu = BattleMenuPanel.GetInstance();
        if (bm == null || menu == null) return;
        // A new server turn empties the submitted set, so every local unit can be asked again.
        if (_menuTurn != MirrorBattleClient.Turn)
        {
            _menuTurn = MirrorBattleClient.Turn;
            _submitted.Clear();
        }
        // Menus open one at a time; the next unit's menu opens on a later Tick after this one
        // closes.
        if (menu.activeUI != null) return;
        var next = NextMine(bm);
        if (next == null) return;
        var msg = BattleMsgPanel.GetInstance();
        if (msg != null) msg.Close();
        menu.Active(next, true);
    }

    static Battler NextMine(BattleManager bm)
    {
        if (bm == null) return null;
        // Follows the server's ExpectedUnits order and skips empty keys, submitted units, units
        // owned by others, and units that are missing or have no HP.
        foreach (var unitId in MirrorBattleClient.ExpectedUnits)
        {
            if (string.IsNullOrEmpty(unitId) || _submitted.Contains(unitId) || !MirrorBattleClient.IsMine(bm, unitId)) continue;
            var b = bm.FindBattlerByUnitKey(unitId);
            if (b != null && b.GetHp() > 0) return b;
        }
        return null;
    }

    static void OnSettled(int winner)
    {
        var exp = MirrorBattleClient.RewardExp;
        var gold = MirrorBattleClient.RewardGold;
        var drops = MirrorBattleClient.DropsText;
        var reason = MirrorBattleClient.EndReason;
        // The local side wins only when the winner equals MySide; everything else, draws included,
        // takes the loss path.
        var win = winner == MirrorBattleClient.MySide;
        MirrorBattleGate.End("战斗服结算完成");
        var bm = BattleManager.GetInstance();
        if (bm == null) return;
        var gm = GameManager.GetInstance();
        // A missing GameManager counts as alive.
        var alive = gm == null || gm.IsAlive();
        if (win)
        {
            bm.PlayServerSettlementMessages(exp, gold, drops, () => bm.OnBattleEnd(alive, true));
            return;
        }
        var panel = BattleMsgPanel.GetInstance();
        // The server's end reason comes first; otherwise "战斗结束" is shown when alive and "全体阵亡！"
        // when not.
        var text = !string.IsNullOrEmpty(reason) ? reason : alive ? "战斗结束" : "全体阵亡！";
        if (panel != null) panel.Open(text, true, () => bm.OnBattleEnd(alive, false), true);
        else bm.OnBattleEnd(alive, false);
    }

    static void OnRejected(string why)
    {
        MirrorBattleGate.End("降级本机：" + why);
        TeamBattleClient.ReportBattleStart();
        var bm = BattleManager.GetInstance();
        if (bm == null) return;
        var panel = BattleMsgPanel.GetInstance();
        if (panel != null) panel.OpenAuto("战斗服暂不可用，本场改由本机进行", true, () => { }, 2f, false);
        var menu = BattleMenuPanel.GetInstance();
        // If some commands had already gone to the server and no menu is open, the local command
        // flow restarts so the remaining units are asked locally.
        if (menu != null && menu.activeUI == null && _submitted.Count > 0) menu.FlowNextCommand();
    }

    static string KindOf(BattleCommand bc)
    {
        // Weapon and tank-computer commands all map to "attack"; any type not listed becomes
        // "other".
        switch (bc.originType)
        {
            case BattleCommanType.HumanWeapon:
            case BattleCommanType.TankWeapon:
            case BattleCommanType.TankComputer:
                return "attack";
            case BattleCommanType.HumanSkill: return "skill";
            case BattleCommanType.TankAmmo: return "ammo";
            case BattleCommanType.HumanItem: return "item";
            case BattleCommanType.Fangyu: return "defend";
            case BattleCommanType.Yanhu: return "cover";
            case BattleCommanType.Escape: return "escape";
            default: return "other";
        }
    }

    /// <summary>这条指令在它那一页里的下标（战斗服按 kind 取页、按下标/originId 找回同一条）。</summary>
    static int IndexOnPage(Battler user, BattleCommand bc, string kind)
    {
        List<BattleCommand> page;
        try
        {
            // Each kind reads its own command list; defend, cover and escape have no page and send
            // index 0.
            switch (kind)
            {
                case "attack": page = user.GetBattleCommandPageAtk(0, 99).Item1; break;
                case "skill": page = user.GetBattleCommandPageSkill(0, 99).Item1; break;
                case "ammo": page = user.GetBattleCommandPageAmmo(0, 99).Item1; break;
                case "item": page = user.GetBattleCommandPageItem(0, 99).Item1; break;
                case "other": page = user.GetBattleCommandPageOthers(0, 1).Item1; break;
                default: return 0;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[MB-PRODUCT] 取指令页失败（按 originId 交给战斗服）：" + e.Message);
            // -1 means no index, and the server is left to match by originId.
            return -1;
        }
        if (page == null) return -1;
        var id = OriginIdOf(bc);
        var firstSameId = -1;
        // Returns the slot with the same originId and holeIndex; if none, the first slot with the
        // same originId; if none, -1. For example, on the page [A hole0, B hole0, B hole1], B
        // hole1 gives 2 and B hole2 gives 1.
        for (var i = 0; i < page.Count; i++)
        {
            var c = page[i];
            if (c == null || OriginIdOf(c) != id) continue;
            if (c.holeIndex == bc.holeIndex) return i;
            if (firstSameId < 0) firstSameId = i;
        }
        return firstSameId;
    }

    static string OriginIdOf(BattleCommand bc)
    {
        // The id comes from originId, then the item instance id, then the skill instance id, and
        // is empty if none is set.
        if (bc == null) return "";
        if (!string.IsNullOrEmpty(bc.originId)) return bc.originId;
        if (bc.itemInstance != null) return bc.itemInstance.id ?? "";
        if (bc.skillInstance != null) return bc.skillInstance.id ?? "";
        return "";
    }
}
