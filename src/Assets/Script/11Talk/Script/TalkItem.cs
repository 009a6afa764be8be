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
