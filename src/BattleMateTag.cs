/*
 * Shows a floating name label above one player-side battler: the highest unit that is not owned by
 * the local account. Refresh calls FindNameTagUnit, which collects player-team battlers with their
 * owner accounts and heights and passes plain arrays to IndexOfNameTagUnit for the choice. Refresh
 * then strips labels from the other player battlers, keeps a label whose text already matches, and
 * otherwise has CreateTag build a TextMeshPro child scaled to a fixed world height. The font is
 * loaded on first use and cached in a static field.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// 组队战斗：在我方某辆坦克上方显示其所属玩家账号的昵称标签。
/// </summary>
public static class BattleMateTag
{
    /// <summary>
    /// Refresh finds existing labels by this child name, so CreateTag must use the same name for a
    /// label to be reused or removed.
    /// </summary>
    private const string TagName = "MateNameTag";

    /// <summary>名字条在世界空间里的目标高度（Unity 单位），用于让不同模型/不同缩放下的坦克头顶标签看起来一致大。</summary>
    private const float TargetHeight = 0.38f;

    /// <summary>名字文字颜色：黄色。</summary>
    private static readonly Color TagColor = new Color(1f, 1f, 0.35f, 1f);

    private static TMP_FontAsset _font;

    private static TMP_FontAsset GetFont()
    {
        // A null load result is not remembered as a failure, so a missing asset is looked up again
        // on each call, and CreateTag keeps the component's default font.
        if (_font == null)
        {
            try { _font = Resources.Load<TMP_FontAsset>("Fonts/FMM1_凤凰点阵体 SDF"); }
            catch { _font = null; }
        }
        return _font;
    }

    /// <summary>
    /// 刷新我方单位的名字标签。只在选中的那一辆坦克头顶显示，其余坦克上的标签被移除。
    /// </summary>
    public static void Refresh(BattleManager bm)
    {
        if (bm == null || bm.battlers == null) return;
        long myAcc = TorsaVia.NetSession.AccountId;
        // With no account id (zero or negative), nothing is refreshed, so labels already on
        // battlers stay.
        if (myAcc <= 0) return;

        // 找到应显示名字标签的坦克
        Battler lastOfMe = FindNameTagUnit(bm.battlers, myAcc);

        // Despite the variable name, this is the display name of the chosen unit's owner, who is
        // never the local account; an empty string removes every label below.
        string myName = (lastOfMe != null)
            ? TeamBattleClient.AccountDisplayName(TeamBattleClient.OwnerOf(lastOfMe)) : "";

        foreach (var b in bm.battlers)
        {
            if (b == null || b.battlerTeam != BattlerTeam.Player) continue;
            Transform bt = b.transform;
            if (bt == null) continue;

            Transform existing = bt.Find(TagName);
            bool shouldShow = (b == lastOfMe) && !string.IsNullOrEmpty(myName);

            if (!shouldShow)
            {
                if (existing != null) Object.Destroy(existing.gameObject);
                continue;
            }

            if (existing != null)
            {
                // 已有标签：如果名字没变，保持原样；变了就重建
                TMP_Text t = existing.GetComponentInChildren<TMP_Text>(true);
                // A matching text keeps the label, which avoids rebuilding and rescaling it on
                // every refresh.
                if (t != null && t.text == myName) continue;
                Object.Destroy(existing.gameObject);
            }
            CreateTag(b, myName);
        }
    }

    /// <summary>
    /// 决定谁显示名字标签：我方坦克中不属于本玩家、位置最高的一辆（高度相同取更早出现者）。
    /// </summary>
    private static Battler FindNameTagUnit(List<Battler> list, long myAcc)
    {
        var mine = new List<Battler>();
        var owners = new List<long>();
        var posY = new List<float>();
        for (int i = 0; i < list.Count; i++)
        {
            var b = list[i];
            if (b == null || b.battlerTeam != BattlerTeam.Player) continue;
            if (b.transform == null) continue;
            mine.Add(b);
            owners.Add(TeamBattleClient.OwnerOf(b));
            posY.Add(b.transform.position.y);
        }
        int idx = IndexOfNameTagUnit(owners.ToArray(), posY.ToArray(), mine.Count, myAcc);
        return idx >= 0 ? mine[idx] : null;
    }

    /// <summary>
    /// (纯判定) 返回应显示名字标签的下标：跳过本玩家的单位，取 posY 最大者
    /// （相同取更早出现者；数组长度不足时按较短者截断），-1 表示无人显示。
    /// </summary>
    public static int IndexOfNameTagUnit(long[] ownerAccounts, float[] posY, int count, long myAccountId)
    {
        if (ownerAccounts == null || posY == null || count <= 0) return -1;
        // The count is clamped to the shorter array: a count of 5 with arrays of length 3 and 2
        // examines only indices 0 and 1.
        if (count > ownerAccounts.Length) count = ownerAccounts.Length;
        if (count > posY.Length) count = posY.Length;
        int bestOwnerIdx = -1;
        // The start value never wins, because the first candidate is always taken while
        // bestOwnerIdx is negative, so negative heights work.
        float bestY = 0f;
        for (int i = 0; i < count; i++)
        {
            if (ownerAccounts[i] == myAccountId) continue;
            // Strict greater-than keeps the earlier unit on ties: owners {me, A, B} with heights
            // {5, 2, 2} skip index 0, take 1, and keep 1 over 2.
            if (bestOwnerIdx < 0 || posY[i] > bestY)
            {
                bestY = posY[i];
                bestOwnerIdx = i;
            }
        }
        return bestOwnerIdx;
    }

    /// <summary>(纯判定) 该队友下标是否应当显示名字标签。</summary>
    public static bool ShouldShowNameTag(long[] ownerAccounts, float[] posY, int count, long myAccountId, int index)
    {
        // Without this check, a "no unit" result of -1 would match index -1.
        if (index < 0) return false;
        return IndexOfNameTagUnit(ownerAccounts, posY, count, myAccountId) == index;
    }

    private static void CreateTag(Battler b, string name)
    {
        Transform bt = b.transform;
        GameObject go = new GameObject(TagName);
        go.layer = bt.gameObject.layer;
        go.transform.SetParent(bt, false);
        // Both offsets are local, so they grow with the battler's own scale.
        bool isDoublet = bt.Find("TankInstance") != null;
        // 有 TankInstance 子节点时标签放得更高
        go.transform.localPosition = isDoublet ? new Vector3(0f, 3.1f, -0.1f) : new Vector3(0f, 2.2f, -0.1f);

        TMP_FontAsset font = GetFont();
        TextMeshPro tmpText = go.AddComponent<TextMeshPro>();
        if (font != null) tmpText.font = font;
        tmpText.text = name;
        tmpText.fontSize = 10f;
        tmpText.color = TagColor;
        tmpText.alignment = TextAlignmentOptions.Center;
        tmpText.enableWordWrapping = false;
        tmpText.overflowMode = TextOverflowModes.Overflow;
        tmpText.raycastTarget = false;

        MeshRenderer mr = go.GetComponent<MeshRenderer>();
        if (mr != null)
        {
            mr.sortingLayerName = "Default";
            mr.sortingOrder = 200;
        }

        // 重要：名字条的大小（世界单位）必须模型无关，否则不同模型/不同缩放下标签时大时小。
        // 测量文字实际世界高度，再按统一的 TargetHeight 反算 localScale，使任何模型/缩放下标签等高。
        try
        {
            // This builds the text mesh now, so the renderer bounds measure the text before it is
            // first drawn.
            tmpText.ForceMeshUpdate();
            Bounds tb = (mr != null) ? mr.bounds : new Bounds();
            float worldH = tb.size.y;
            if (worldH > 0.0001f && !float.IsNaN(worldH))
            {
                // Bounds are measured at unit local scale, so a world height of 7.6 gives s = 0.38
                // / 7.6 = 0.05, and the label ends 0.38 units tall whatever the parent's uniform
                // scale.
                float s = TargetHeight / worldH;
                go.transform.localScale = new Vector3(s, s, s);
            }
            else
            {
                // 兜底
                go.transform.localScale = new Vector3(0.045f, 0.045f, 0.045f);
            }
        }
        catch
        {
            // This is the same fixed scale as when the height can't be measured, so a failed
            // measurement still leaves a usable label.
            go.transform.localScale = new Vector3(0.045f, 0.045f, 0.045f);
        }
    }
}
