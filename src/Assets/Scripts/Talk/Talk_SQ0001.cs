/*
 * Chooses the old hunter's dialogue from the SQ001 task stage code. With no code yet, it plays the
 * introduction that ends by adding the task. With "0001" it plays a single idle line, and with
 * "0002" it plays the burial scene that advances the task and triggers the scene's event. Only the
 * chosen branch is registered in talkDic, and every branch starts at t0001, so the same id stands
 * for a different line at each stage.
 */
using System.Collections.Generic;
using UnityEngine;

public class Talk_SQ0001 : TalkBase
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
        // A null or empty code means SQ001 has not been added yet; any code other than "0001" or
        // "0002" adds nothing to lst.
        string taskCode = TaskHelper.GetTaskStatCode(TaskID.SQ001);

        if (string.IsNullOrEmpty(taskCode))
        {
            lst.Add(new TalkItem("t0001"
                , "老人"
                , "这位年轻人，\n我没猜错的话，\n你是猎人吧！"));
            lst.Add(new TalkItem("t0002"
                , namePlayer
                , "是的"
                , headPlayer));
            lst.Add(new TalkItem("t0003"
                , "老人"
                , "想当年，我和我的战友,\n也就是旁边这位，\n也是叱咤风云的猎人。"));
            lst.Add(new TalkItem("t0004"
                , namePlayer
                , "（你看了看老人旁边的坟墓）"
                , headPlayer));
            lst.Add(new TalkItem("t0005"
                , "老猎人"
                , "只可惜，我俩被一群怪物包围,\n浴血奋战后，\n就只剩我一个人了"));
            lst.Add(new TalkItem("t0006"
                , "老猎人"
                , "要是可以的话，\n你帮我找回我战友丢失的吊坠吧"));
            lst.Add(new TalkItem("t0007"
                , namePlayer
                , "没问题，我应该去哪里找呢？"
                , headPlayer));
            lst.Add(new TalkItem("t0008"
                , "老猎人"
                , "已经过去很久了，我只记得在帕特港..."));
            lst.Add(new TalkItem("t0009"
                , namePlayer
                , "好吧...我去看看..."
                , headPlayer
                , () =>
                {
                    HandleTalk("t9999");
                    TaskHelper.AddTask(TaskID.SQ001);
                }));
        }
        else if ("0001".Equals(taskCode))
        {
            lst.Add(new TalkItem("t0001"
                , "老猎人"
                , "他的归宿在这里...\n我的归宿在他在的这里...\n你的归宿呢？"));
        }
        else if ("0002".Equals(taskCode))
        {
            // Burial branch, reached after the pendant stage; its final step is what advances
            // SQ001 to "0002".
            lst.Add(new TalkItem("t0001"
                , namePlayer
                , "你没事吧！"
                , headPlayer));
            lst.Add(new TalkItem("t0002"
                , "狗"
                , "汪汪！汪汪！"
                ));
            lst.Add(new TalkItem("t0003"
                , namePlayer
                , "（你检查了一下老猎人的脉搏和呼吸）"
                , headPlayer));
            lst.Add(new TalkItem("t0004"
                , namePlayer
                , "看来已经走了，\n这是什么时候的事情？"
                , headPlayer));
            lst.Add(new TalkItem("t0005"
                , "狗"
                , "咕呜~咕呜~"
                ));
            lst.Add(new TalkItem("t0006"
                , namePlayer
                , "哎，先把他埋了吧！"
                , headPlayer));
            lst.Add(new TalkItem("t0007"
                , "狗"
                , "汪汪！"
                , null
                , () =>
                {
                    HandleTalk("t9999");
                    TaskHelper.OnTask(TaskID.SQ001, "0002");

                    // Expects the scene root's first child to carry SC_SQ001_Linjianxiaowu;
                    // HandleEvent is called only after the task has been advanced.
                    var sceneObj = GameManager.GetInstance().gameSceneRoot.transform.GetChild(0);
                    var cmp = sceneObj.GetComponent<SC_SQ001_Linjianxiaowu>();
                    cmp.HandleEvent();
                }));

        }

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
