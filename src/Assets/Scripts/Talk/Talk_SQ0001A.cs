/*
 * Plays a two-line pendant pickup in which t0001 points to t0002 by id. t0002 closes the talk,
 * hides this object and sets SQ001 to "0001", the stage code Talk_SQ0001 checks for its idle-line
 * branch.
 */
using System.Collections.Generic;
using UnityEngine;

public class Talk_SQ0001A : TalkBase
{
    private Sprite headPlayer;
    private string namePlayer;

    public override string OnTalkInit()
    {
        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");

        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];

        var lst = new List<TalkItem>();
        lst.Add(new TalkItem("t0001"
            , namePlayer
            , "这是...一个吊坠...",
            headPlayer
            , "t0002"));
        lst.Add(new TalkItem("t0002"
            , namePlayer
            , "难道这就是老猎人提到的？\n带回去问问吧...",
            headPlayer,
            () =>
            {
                HandleTalk("t9999");
                this.gameObject.SetActive(false);
                // Runs after the object is deactivated, and the stage it writes is what the old
                // hunter's talk reads next time.
                TaskHelper.OnTask(TaskID.SQ001, "0001");
            }));
        foreach (TalkItem item in lst)
        {
            this.talkDic.Add(item.talkId, item);
        }

        return "t0001";
    }

    public override void OnTalkEnd()
    {
        base.OnTalkEnd();

    }
}
