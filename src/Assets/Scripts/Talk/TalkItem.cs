/*
 * Holds one dialogue line: speaker name, text, optional portrait, and how the talk continues. Each
 * constructor sets just one of a next id, a choice list or an action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TalkItem
{
    public string talkId;
    public string talkName;
    public string talkText;
    public Sprite sprite;
    public string nextTalkId;
    public List<ChoiceItem> choiceList;
    public UnityAction handleAction;
    // 旧版写法（只给 id/名字/文本[/头像]）：播完接着播下一句（编号 +1），没有下一句就结束对话。
    public TalkItem(string talkId, string talkName, string talkText, Sprite sprite = null)
        : this(talkId, talkName, talkText, sprite, NextId(talkId))
    {
    }

    /// <summary>
    /// Raises the trailing digits by one and keeps their width: "t0009" gives "t0010" and "t9999"
    /// gives "t10000". An id with no trailing digits gives null.
    /// </summary>
    private static string NextId(string id)
    {
        int i = id.Length;
        while (i > 0 && char.IsDigit(id[i - 1])) i--;
        if (i == id.Length) return null;
        string digits = id.Substring(i);
        // The digit run is parsed as a long, so leading zeros come back only through PadLeft to
        // the original width.
        return id.Substring(0, i) + (long.Parse(digits) + 1).ToString().PadLeft(digits.Length, '0');
    }

    public TalkItem(string talkId, string talkName, string talkText, Sprite sprite, string nextTalkId)
    {
        this.talkId = talkId;
        this.talkName = talkName;
        this.talkText = talkText;
        this.sprite = sprite;
        this.nextTalkId = nextTalkId;
    }

    public TalkItem(string talkId, string talkName, string talkText, Sprite sprite, List<ChoiceItem> choiceList)
    {
        this.talkId = talkId;
        this.talkName = talkName;
        this.talkText = talkText;
        this.sprite = sprite;
        this.choiceList = choiceList;
    }

    public TalkItem(string talkId, string talkName, string talkText, Sprite sprite, UnityAction handleAction)
    {
        this.talkId = talkId;
        this.talkName = talkName;
        this.talkText = talkText;
        this.sprite = sprite;
        this.handleAction = handleAction;
    }
}
