/*
 * Keeps a character's overhead name plate matched to its text. A TMP text node is found on this
 * object, below it, or below its parent, and a background sprite is stretched horizontally in
 * proportion to the number of visible characters. Awake finds the text and raises the background's
 * sorting order. SetName refits at once, while Update polls the text every 0.2 s of unscaled time
 * and refits only when it changed. SetTitle adds an optional badge just above the text, and the
 * static AssignLocalTeam pushes names and titles from the save data to the local player and each
 * follower.
 */
using System;
using System.Collections.Generic;
using TorsaVia.WorldBoss;
using TMPro;
using UnityEngine;

/// <summary>
/// 角色头顶名字牌。
/// </summary>
public class HeadNamePlate : MonoBehaviour
{
    /// <summary>你手动调好的背景宽度 = 几个汉字？（默认 2：先把背景调到正好包住两个字的宽度）</summary>
    [Tooltip("你手动调好的背景宽度 = 几个汉字？（默认 2：先把背景调到正好包住两个字的宽度）")]
    public float calibChars = 2f;

    /// <summary>名字背景（SpriteRenderer）—— 必须手动拖进来！脚本挂在 Player 上时自动查找会先撞到角色本体</summary>
    [Tooltip("名字背景（SpriteRenderer）—— 必须手动拖进来！脚本挂在 Player 上时自动查找会先撞到角色本体")]
    public SpriteRenderer background;

    /// <summary>额外宽度微调（在算出的宽度上直接加/减，用于补偿背景自带的边距；先填 0）</summary>
    [Tooltip("额外宽度微调（在算出的宽度上直接加/减，用于补偿背景自带的边距；先填 0）")]
    public float extraWidth;

    /// <summary>
    /// Cached text component; ResolveText searches only while this is null, so once found it is
    /// reused.
    /// </summary>
    TMP_Text _text;
    string _lastName = "";
    /// <summary>
    /// Background's x scale captured on the first successful fit; -1 means it has not been captured
    /// yet.
    /// </summary>
    float _baseScaleX = -1f;
    /// <summary>
    /// Unscaled time before which Update skips its text check.
    /// </summary>
    float _lastCheck;
    /// <summary>
    /// Badge renderer created lazily on the first SetTitle that has a known id and a loadable
    /// sprite.
    /// </summary>
    SpriteRenderer _title;

    /// <summary>名字背景的排序层级，抬高以免被别的角色挡住。</summary>
    const int NameBgSortingOrder = 99;

    void Awake()
    {
        ResolveText();
        EnforceSorting();
    }

    /// <summary>无论背景怎么找到的，一律抬到固定排序层级，避免被别的角色/地面遮住。</summary>
    void EnforceSorting()
    {
        try
        {
            SpriteRenderer sr = background;
            // Falls back to the first SpriteRenderer below this object and then below the parent,
            // including inactive ones, so the one picked depends on hierarchy order.
            if (sr == null) { sr = GetComponentInChildren<SpriteRenderer>(true); }
            if (sr == null && transform.parent != null)
            {
                sr = transform.parent.GetComponentInChildren<SpriteRenderer>(true);
            }
            if (sr != null && sr.sortingOrder != NameBgSortingOrder)
            {
                sr.sortingOrder = NameBgSortingOrder;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("[名字图层] 抬排序失败（不影响显示，只是可能被别的玩家挡住）：" + e.Message);
        }
    }

    // ================= 头衔 =================
    //
    // 头衔是名字上方的一张小徽章。

    /// <param name="titleId">佩戴的头衔（无 = 隐藏）。WorldBossActivityRewards.TitleFor 给出的 id。</param>
    public void SetTitle(string titleId)
    {
        if (string.IsNullOrEmpty(titleId))
        {
            if (_title != null) { _title.gameObject.SetActive(false); }
            return;
        }
        // Only these three ids map to a sprite name; any other non-empty id returns early and
        // leaves an existing badge unchanged.
        string key = titleId == "wb_title_fisher" ? "Fisher"
            : titleId == "wb_title_final_hit" ? "FinalHit"
            : titleId == "wb_title_disaster" ? "Disaster" : null;
        if (key == null) { return; }
        Sprite sprite = Resources.Load<Sprite>("WorldBoss/Titles/" + key);
        if (sprite == null)
        {
            return;
        }
        if (_title == null)
        {
            GameObject go = new GameObject("TitleArt");
            go.transform.SetParent(transform, false);
            _title = go.AddComponent<SpriteRenderer>();
            // Two above the name background so the badge draws over it.
            _title.sortingOrder = NameBgSortingOrder + 2;
        }
        // 与名字牌本体放在同一层
        _title.gameObject.layer = this.gameObject.layer;
        _title.sprite = sprite;
        // 统一缩放到固定宽度
        float targetWidth = 2.6f;
        // Uniform scale from the sprite's own width: a sprite 1.3 units wide gets scale 2 and ends
        // up 2.6 units wide.
        float scale = targetWidth / sprite.bounds.size.x;
        _title.transform.localScale = new Vector3(scale, scale, scale);
        // 贴在名字正上方，留一点缝、不压着名字
        ResolveText();
        // Rebuilds the text mesh so the renderer bounds reflect the current text before they are
        // used for placement.
        _text.ForceMeshUpdate();
        Bounds tb = _text.GetComponent<Renderer>().bounds;
        // Centre y is the text top plus a 0.1 gap plus half the scaled sprite height, so the
        // badge's bottom edge sits 0.1 above the text; z is shifted by -0.02.
        _title.transform.position = new Vector3(tb.center.x, tb.max.y + 0.1f + sprite.bounds.size.y * scale * 0.5f, tb.center.z - 0.02f);
        _title.gameObject.SetActive(true);
    }

    /// <summary>找到挂 TMP_Text 的那个节点（脚本可能挂在 Player、背景 prefab 或同级的 Canvas 上）</summary>
    void ResolveText()
    {
        if (_text == null) { _text = GetComponent<TMP_Text>(); }
        if (_text == null) { _text = GetComponentInChildren<TMP_Text>(true); }       // 自己、背景子节点、或 Canvas 子节点
        if (_text == null && transform.parent != null)
        {
            _text = transform.parent.GetComponentInChildren<TMP_Text>(true);          // 脚本挂在 Player 上时的同级 Canvas
        }
    }

    /// <summary>外部直接设定名字（如换人后重新分段）</summary>
    public void SetName(string name)
    {
        ResolveText();
        if (_text != null) { _text.text = name; }
        // Recording the name here stops the next Update poll from refitting the same text again.
        _lastName = name;
        FitBackground();                   // 名字改了立刻分段（别等 Update）
    }

    void Update()
    {
        if (Time.unscaledTime < _lastCheck) { return; }
        _lastCheck = Time.unscaledTime + 0.2f;
        string now = _text != null ? _text.text : "";
        if (now != _lastName)
        {
            _lastName = now;
            FitBackground();
        }
    }

    /// <summary>背景跟随文字分段：背景条按名字的可见长度缩放宽度</summary>
    void FitBackground()
    {
        if (background == null)
        {
            // Warns only when the frame count is a multiple of 120, so most calls return silently.
            if (Time.frameCount % 120 == 0) { Debug.LogWarning("[HeadNamePlate] 未指定 background（名字背景），请在 Inspector 拖入", this); }
            return;
        }
        ResolveText();
        if (_text == null) { return; }

        // 记下 prefab 原始宽度（第一次：以当前背景宽度为校准字数的基准）
        if (_baseScaleX <= 0) { _baseScaleX = background.transform.localScale.x; if (_baseScaleX <= 0) { _baseScaleX = 1f; } }

        // 名字不超过校准字数时保持原宽度，更长时按字数加宽
        float units = Mathf.Max(VisibleLen(_text.text), calibChars);       // 下限 = 校准宽度
        // Example: base scale 1, calibChars 2, text "<b>张三丰</b>" gives 3 visible characters, so
        // want = 1 / 2 * 3 + extraWidth = 1.5 + extraWidth; a one-character name is raised to 2
        // units and keeps width 1.
        float want = _baseScaleX / calibChars * units + extraWidth;        // 线性：按字数等比例缩
        Vector3 s = background.transform.localScale;
        // The 0.05 floor keeps the scale positive when extraWidth is negative.
        s.x = Mathf.Max(want, 0.05f);
        background.transform.localScale = s;
    }

    /// <summary>
    /// Counts characters outside &lt;...&gt; tags so rich-text markup adds no width; an unclosed
    /// '&lt;' hides the rest of the string, and each UTF-16 char counts as one.
    /// </summary>
    static int VisibleLen(string s)
    {
        if (string.IsNullOrEmpty(s)) { return 0; }
        int custom = 0;
        bool inTag = false;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '<') { inTag = true; continue; }
            if (c == '>') { inTag = false; continue; }
            if (!inTag) { custom++; }
        }
        return custom;
    }

    // ================= 换人后重新给名字 =================

    /// <summary>
    /// 换角色/顺位后调用：按当前 teamOrderList 给本机主角和所有队友重新设名字和头衔
    /// </summary>
    public static void AssignLocalTeam()
    {
        GameManager gm = GameManager.GetInstance();
        if (gm == null || gm.player == null) { return; }
        SavePlayer sp = SaveManager.GetSavePlayer();
        if (sp == null) { return; }

        // The local player's plate always uses actor id "main1".
        HeadNamePlate main = gm.player.GetComponentInChildren<HeadNamePlate>(true);
        if (main != null)
        {
            main.SetName(NameOf(sp, "main1"));
            main.SetTitle(WorldBossActivityRewards.TitleFor("main1"));
        }

        if (gm.teamFollower == null) { return; }
        for (int i = 0; i < gm.teamFollower.Count; i++)
        {
            GameObject go = gm.teamFollower[i];
            if (go == null) { continue; }
            HeadNamePlate hnp = go.GetComponentInChildren<HeadNamePlate>(true);
            if (hnp == null) { continue; }
            // Entry 0 of the team order is skipped, so follower i reads entry i + 1; a follower
            // with no such entry keeps its current name and title.
            List<ActorStat> order = sp.GetTeamOrderList();
            if (order != null && (i + 1) < order.Count)
            {
                hnp.SetName(NameOf(sp, order[i + 1].id));
                hnp.SetTitle(WorldBossActivityRewards.TitleFor(order[i + 1].id));
            }
        }
    }

    static string NameOf(SavePlayer sp, string actorId)
    {
        string n;
        // Falls back to the actor id when no non-empty custom name is stored.
        if (sp.nameDic != null && sp.nameDic.TryGetValue(actorId, out n) && !string.IsNullOrEmpty(n))
        {
            return n;
        }
        return actorId;
    }
}
