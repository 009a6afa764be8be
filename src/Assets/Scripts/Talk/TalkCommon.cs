/*
 * Turns the talkList lines into a straight chain of lines. Each line has "<br>" replaced by a
 * newline and points to the next line's id, and the talk always starts at "t0001".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TalkCommon : TalkBase
{
    public string talkName;
    public List<string> talkList = new List<string>();

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        
        List<TalkItem> list = new List<TalkItem>();

        int i = 1;
        foreach(string text in talkList)
        {
            string text2 = text.Replace("<br>", "\n");

            // Ids are "t000" plus a counter that starts at 1, so the first two lines get "t0001"
            // and "t0002", and the first points to the second.
            list.Add(new TalkItem("t000" + i, talkName, text2, null, "t000" + (i+1)));
            i++;
        }

        foreach (TalkItem item in list)
        {
            talkDic.Add(item.talkId, item);
        }
        return "t0001";
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();
    }
}
