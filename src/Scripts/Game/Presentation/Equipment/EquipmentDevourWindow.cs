/*
 * Runs the devour refinement screens as a chain of AsidePanel text and ChoicePanel choices:
 * Targets, then Detail, then Confirm, then the async Upgrade. Each "back" choice rebuilds the
 * screen above it. Each screen checks Live first and recomputes its costs and materials from the
 * current save, so it never reuses what an earlier screen showed. The constructor records the
 * account, the previous menu focus and the pause flag. Show takes focus and pauses the game, and
 * Close either hands control to the done callback or restores those values. busy stops overlapping
 * upgrade requests, and closed stops a late server reply from drawing after the window has closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using TorsaVia;

/// <summary>
/// Devour refinement window (传说服务「吞噬强化」, 设置菜单, the 强化属性 button of the item detail).
/// Pick an item, read its next-level stats and cost, refine it with same-model items as material:
/// a normal refinement succeeds by chance, a diamond refinement always succeeds.
/// The result comes only from the server's receipt (EquipmentDevourOnline.UpgradeAsync, op 153).
/// Shown with AsidePanel (text) and ChoicePanel (choices) like the world-boss cosmetic menu.
/// </summary>
internal sealed class EquipmentDevourWindow
{
    /// <summary>
    /// Items per page; Targets uses it for paging and for the page count in its header.
    /// </summary>
    private const int PageSize = 4;

    /// <summary>
    /// When set, Close calls this instead of restoring the recorded focus and pause.
    /// </summary>
    private readonly UnityAction returned;
    private readonly GameObject previousUI;
    private readonly bool previousPause;
    /// <summary>
    /// Account at open time; Live fails once NetSession.AccountId differs, so screens close instead
    /// of acting on another account's save.
    /// </summary>
    private readonly long account;
    private bool busy;
    /// <summary>
    /// Set only by Close, which makes Close run once and tells Upgrade to drop a late result.
    /// </summary>
    private bool closed;

    internal static bool Available => EquipmentDevourOnline.Active && SaveManager.GetSavePlayer() != null;

    internal static void Open(UnityAction done)
    {
        new EquipmentDevourWindow(done).Targets(0);
    }

    /// <summary>Read-only view of one item's accumulated refinement; back returns to where it was opened.</summary>
    internal static void Inspect(ItemInstance item)
    {
        if (item == null) return;
        var window = new EquipmentDevourWindow(null);
        // A null done makes Back restore the recorded focus and pause; the stats are shown at the
        // current level with no comparison.
        window.Show(Describe(item, item.devourLevel, 0, false), new List<ChoiceItem> { new ChoiceItem("返回", window.Close) });
    }

    private EquipmentDevourWindow(UnityAction done)
    {
        returned = done;
        account = NetSession.AccountId;
        var menu = MenuPanel.GetInstance();
        // Recorded before any Show clears activeUI, so Close can give focus back.
        previousUI = menu != null ? menu.activeUI : null;
        var gm = GameManager.GetInstance();
        previousPause = gm != null && gm.isPause;
    }

    private static SavePlayer Save => SaveManager.GetSavePlayer();

    private bool Live => !closed && account == NetSession.AccountId && Available;

    private void Show(string text, List<ChoiceItem> choices)
    {
        if (MenuPanel.GetInstance() != null) MenuPanel.GetInstance().activeUI = null;
        var gm = GameManager.GetInstance();
        if (gm != null) gm.isPause = true;
        AsidePanel.GetInstance().OpenImmediate(text);
        ChoicePanel.GetInstance().Open(choices, 0);
    }

    private void Info(string text, UnityAction next)
    {
        Show(text, new List<ChoiceItem> { new ChoiceItem("返回", next) });
    }

    private static string Wallet()
    {
        var save = Save;
        var (stones, diamonds) = EquipmentDevourRules.Wallet(save);
        // Reached only from screens that passed Live, which needs Available and so a save.
        return "金币 " + save.gold + "G　传说因子 " + save.legend + "\n强化石 " + stones + "　钻石 " + diamonds;
    }

    private static string Label(ItemInstance item)
    {
        // Level 3 gives "name +3"; level 0 adds nothing.
        return item.GetShowNamePlain() + (item.devourLevel > 0 ? " +" + item.devourLevel : "");
    }

    // 装备选择：每页 4 件，光标移到哪件就显示哪件的概况
    private void Targets(int page)
    {
        if (!Live) { Close(); return; }
        var targets = EquipmentDevourRules.Targets(Save);
        if (targets.Length == 0)
        {
            Info("吞噬强化\n没有可以强化的装备。", Close);
            return;
        }
        // Clamps to the pages that exist: 9 targets give a last page index of 8 / 4 = 2, so page 5
        // becomes 2 and -1 becomes 0.
        page = Math.Max(0, Math.Min(page, (targets.Length - 1) / PageSize));
        var shown = targets.Skip(page * PageSize).Take(PageSize).ToArray();
        var choices = new List<ChoiceItem>();
        foreach (var target in shown)
        {
            var item = target;
            choices.Add(new ChoiceItem(Label(item), () => Detail(item, page)));
        }
        // "Next page" appears only when items remain past this page, and "Previous page" only
        // after the first page; "Return" always comes last.
        if ((page + 1) * PageSize < targets.Length) choices.Add(new ChoiceItem("下一页", () => Targets(page + 1)));
        if (page > 0) choices.Add(new ChoiceItem("上一页", () => Targets(page - 1)));
        choices.Add(new ChoiceItem("返回", Close));
        // For example, the first page of 9 targets shows "（1/3）".
        string header = "吞噬强化（" + (page + 1) + "/" + ((targets.Length - 1) / PageSize + 1) + "）\n" + Wallet();
        Show(header, choices);
        // Item choices are added first, so a cursor index below shown.Length is an item and shows
        // its summary; the paging and return choices show the header again.
        ChoicePanel.GetInstance().onCursorChanged = index =>
            AsidePanel.GetInstance().OpenImmediate(index < shown.Length ? Summary(shown[index]) : header);
    }

    private static string Summary(ItemInstance item)
    {
        var level = item.devourLevel;
        var text = Label(item) + "\n" + EquipmentDevourRules.BaseStats(item, level);
        // At MaxLevel there is no next level, so no cost is quoted.
        if (level >= EquipmentDevourRules.MaxLevel) return text + "\n已强化到最高等级";
        var quote = EquipmentDevourRules.Cost(level + 1);
        return text + "\n强化到 +" + (level + 1) + "：成功率 " + quote.Success + "%　材料 " + quote.Materials + " 份";
    }

    // 属性一览：level 为要显示的等级，from 为对比的等级
    private static string Describe(ItemInstance item, int level, int from, bool step)
    {
        var lines = new List<string> { Label(item), EquipmentDevourRules.BaseStats(item, level) };
        foreach (var stat in EquipmentDevourPresentation.Stats(item, level, from, step))
            lines.Add(stat.Name + " " + stat.Value + "　" + stat.Detail);
        lines.Add(EquipmentDevourPresentation.Scope(item));
        // Empty lines, such as an empty base-stat or scope string, are dropped from the text.
        return string.Join("\n", lines.Where(line => !string.IsNullOrEmpty(line)));
    }

    // 材料按 EquipmentDevourRules.Materials 的顺序取，够份数为止（同词条算 3 份）
    private static List<ItemInstance> PickMaterials(ItemInstance item, int portions, out int units)
    {
        var picked = new List<ItemInstance>();
        units = 0;
        foreach (var material in EquipmentDevourRules.Materials(Save, item))
        {
            // The check runs before adding, so the last pick can go past the need: if 4 portions
            // are needed and each pick is worth 3, two picks give 6.
            if (units >= portions) break;
            picked.Add(material);
            units += EquipmentDevourRules.MaterialUnits(item, material);
        }
        return picked;
    }

    private void Detail(ItemInstance item, int page)
    {
        if (!Live) { Close(); return; }
        var level = item.devourLevel;
        if (level >= EquipmentDevourRules.MaxLevel)
        {
            Info(Describe(item, level, 0, false) + "\n已强化到最高等级 +" + level, () => Targets(page));
            return;
        }
        var quote = EquipmentDevourRules.Cost(level + 1);
        // Here only the portion count is shown, capped at the requirement.
        var materials = PickMaterials(item, quote.Materials, out var units);
        var text = Describe(item, level + 1, level, true)
                   + "\n消耗：金币 " + quote.Gold + "G　强化石 " + quote.Stones + "　传说因子 " + quote.Factors
                   + "\n材料：同名装备 " + quote.Materials + " 份（同词条算 3 份），现有 " + Math.Min(units, quote.Materials) + " 份"
                   + "\n成功率 " + quote.Success + "%；钻石强化另付 " + quote.Diamonds + " 钻石，必定成功"
                   + "\n" + Wallet();
        var choices = new List<ChoiceItem>
        {
            new ChoiceItem("强化（" + quote.Success + "%）", () => Confirm(item, page, false)),
            new ChoiceItem("钻石强化（" + quote.Diamonds + "钻石）", () => Confirm(item, page, true)),
            new ChoiceItem("返回", () => Targets(page))
        };
        Show(text, choices);
    }

    private void Confirm(ItemInstance item, int page, bool paid)
    {
        if (!Live) { Close(); return; }
        var level = item.devourLevel;
        var quote = EquipmentDevourRules.Cost(level + 1);
        // Picked again from the current save, and this same list is what the confirm text shows
        // and what Upgrade sends.
        var materials = PickMaterials(item, quote.Materials, out var units);
        UnityAction back = () => Detail(item, page);
        // Materials are checked before money, so a screen that lacks both reports missing
        // materials.
        if (units < quote.Materials)
        {
            Info("材料不足：需要同名装备 " + quote.Materials + " 份，现有 " + units + " 份。", back);
            return;
        }
        if (!EquipmentDevourRules.CanAfford(Save, quote, paid))
        {
            Info("资源不足：需要金币 " + quote.Gold + "G、强化石 " + quote.Stones + "、传说因子 " + quote.Factors
                 + (paid ? "、钻石 " + quote.Diamonds : "") + "。\n" + Wallet(), back);
            return;
        }
        var text = "用以下装备作材料强化 " + Label(item) + " 到 +" + (level + 1) + "：\n"
                   + string.Join("\n", materials.Select(Label))
                   + (paid ? "\n钻石强化必定成功。" : "\n成功率 " + quote.Success + "%，失败时材料和费用同样消耗。");
        Show(text, new List<ChoiceItem>
        {
            new ChoiceItem("确定", () => Upgrade(item, page, materials, paid)),
            new ChoiceItem("返回", back)
        });
    }

    private async void Upgrade(ItemInstance item, int page, List<ItemInstance> materials, bool paid)
    {
        // A second tap while a request is pending, or a window that is no longer live, does
        // nothing.
        if (busy || !Live) return;
        busy = true;
        // Closing the choices removes all input until the reply arrives.
        ChoicePanel.GetInstance().Close();
        AsidePanel.GetInstance().OpenImmediate("强化中…");
        UnityAction back = () => Detail(item, page);
        try
        {
            var (ok, success, message) = await EquipmentDevourOnline.UpgradeAsync(Save, item, materials, paid);
            // Checked after the await, so a window closed in the meantime shows nothing; the
            // finally block still clears busy.
            if (closed) return;
            // A failed request goes back to Detail, or closes when refinement is no longer
            // available.
            if (!ok) Info(string.IsNullOrEmpty(message) ? "强化未完成，请稍后重试。" : message, Available ? back : (UnityAction)Close);
            else if (success) Info("强化成功！\n" + Label(item), back);
            else Info("强化失败……\n材料与费用已消耗。", back);
        }
        catch (Exception exception)
        {
            // Errors show their innermost message, and the window closes after it.
            if (!closed) Info(exception.GetBaseException().Message, Close);
        }
        finally
        {
            busy = false;
        }
    }

    private void Close()
    {
        // Later calls do nothing, so several choices may call Close.
        if (closed) return;
        closed = true;
        ChoicePanel.GetInstance().Close();
        AsidePanel.GetInstance().Close();
        if (returned != null)
        {
            returned();
            return;
        }
        // 从哪儿来回哪儿去：恢复原来的菜单焦点和暂停状态
        if (MenuPanel.GetInstance() != null) MenuPanel.GetInstance().activeUI = previousUI;
        var gm = GameManager.GetInstance();
        // Pause is restored only when the battle scene is not busy; otherwise the game stays
        // paused as Show left it.
        if (gm != null && !gm.BattleSceneBusy()) gm.isPause = previousPause;
    }
}
