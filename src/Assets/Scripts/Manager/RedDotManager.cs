/*
 * Keeps red-dot counts in a static key tree that stores only each key's own count and sums branch
 * totals whenever they are read. Register links child keys to a parent. Add, Set and Clear write a
 * key's own count, and each write raises OnChanged for that key and then for each ancestor up the
 * chain, with totals recomputed.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 全局红点管理器（模块级 key 树）。
///   - 叶子节点由各模块自己 Add/Clear
///   - 父节点 key 的计数自动 = 自身 + 所有子节点之和（Get 时现算）
///   - 数值变化会广播 OnChanged，红点显示组件订阅即可
///
/// 约定 key：模块前缀.点，如 chat.world / chat.whisper / mail.unread
/// 没有任何红点的模块不订阅也不调用，零开销、零事件、零调试 UI。
/// </summary>
public static class RedDotManager
{
    /// <summary>
    /// Own counts only; a key that was never set reads as 0.
    /// </summary>
    private static readonly Dictionary<string, int> _own = new Dictionary<string, int>();
    private static readonly Dictionary<string, List<string>> _children = new Dictionary<string, List<string>>();
    /// <summary>
    /// Reverse map used by Notify to walk upward; Register does no duplicate check, so registering
    /// a child twice makes Get add its total twice.
    /// </summary>
    private static readonly Dictionary<string, string> _parentOf = new Dictionary<string, string>();

    /// <summary>任意节点数值变化时触发（key, 自身+子孙总数）</summary>
    public static event Action<string, int> OnChanged;

    static RedDotManager()
    {
        Register("chat", "chat.world", "chat.zone", "chat.team", "chat.legion", "chat.whisper");
    }

    /// <summary>注册父子关系（可在模块初始化时补充）</summary>
    public static void Register(string parent, params string[] childKeys)
    {
        List<string> list;
        if (!_children.TryGetValue(parent, out list))
        {
            list = new List<string>();
            _children[parent] = list;
        }
        foreach (var c in childKeys)
        {
            list.Add(c);
            _parentOf[c] = parent;
        }
    }

    public static int Add(string key, int delta = 1)
    {
        // Get includes descendants, so on a parent this folds them into its own count: with chat
        // own 0 and chat.world 2, Add("chat") stores 3 and Get("chat") then returns 5.
        return Set(key, Get(key) + delta);
    }

    public static int Clear(string key)
    {
        return Set(key, 0);
    }

    public static int Set(string key, int value)
    {
        // Negative results clamp to 0, so Add(key, -5) on a count of 2 stores 0.
        if (value < 0) value = 0;
        _own[key] = value;
        Notify(key);
        return value;
    }

    /// <summary>节点及全部子孙计数之和（叶子节点即自身计数）</summary>
    public static int Get(string key)
    {
        int total = _own.TryGetValue(key, out int v) ? v : 0;
        if (_children.TryGetValue(key, out var list))
        {
            foreach (var c in list)
                total += Get(c);
        }
        return total;
    }

    /// <summary>清除某分支下全部红点（一键已读）</summary>
    public static void ClearTree(string key)
    {
        if (_children.TryGetValue(key, out var list))
        {
            foreach (var c in list)
                ClearTree(c);
        }
        Clear(key);
    }

    private static void Notify(string key)
    {
        // Listeners get the changed key first, then each ancestor in turn up to the root.
        OnChanged?.Invoke(key, Get(key));
        if (_parentOf.TryGetValue(key, out var parent))
            Notify(parent);
    }
}
