/*
 * Opening scene. After the first shout, the player object turns left, up, then right, and the
 * dialogue moves to t0002 only after that movement finishes. The remaining lines alternate between
 * the father and the player, using the player's name and head sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Talk_GameStart : TalkBase {
    Sprite headPlayer;
    string namePlayer;

    public override string OnTalkInit() {

        base.OnTalkInit();
        headPlayer = SpriteUtil.GetHeadSprite("main1");
        SavePlayer savePlayer = SaveManager.instance.savePlayer;
        namePlayer = savePlayer.nameDic["main1"];
        // Captured before the lines are built, so the movement callback turns this same player
        // object.
        GameObject playerobj = GameManager.GetInstance().player;
        List<TalkItem> talkItems = new List<TalkItem>();

        // This item ends with a delegate instead of a next id, so the move to t0002 is driven by
        // the movement's completion callback.
        talkItems.Add(new TalkItem("t0001", "？？", namePlayer + "!\n" + namePlayer + "!\n你个小兔崽子，给我醒醒！", null, delegate () {
            StoryHelper.HandleMovement(playerobj,
                                delegate () {
                                    HandleTalk("t0002");
                                },
                                new List<MovementType> {
                                    MovementType.FaceLeft,
                                    MovementType.FaceUp,
                                    MovementType.FaceRight
                                }
                               );
        }));
        talkItems.Add(new TalkItem("t0002", namePlayer, "我刚才明明在驾驶一辆\n油光锃亮的虎式坦克\n我就打个盹怎么就在这里了", headPlayer, "t0003"));
        talkItems.Add(new TalkItem("t0003", "爸爸", "你还开虎式坦克，\n你晓不晓得太阳都要晒屁股了！\n能不能找点正事干！", null, "t0004"));
        talkItems.Add(new TalkItem("t0004", namePlayer, "等我哪天当上了猎人，\n就有干不完的正事了！", headPlayer, "t0005"));
        talkItems.Add(new TalkItem("t0005", "爸爸", "气死我了——", null, "t0006"));
        talkItems.Add(new TalkItem("t0006", "爸爸", "这本《机械师的自我修养》,\n你给我好好拿去读一百遍,\n背不完今晚没饭吃！", null, "t0007"));

        foreach (TalkItem ti in talkItems) {
            talkDic.Add(ti.talkId, ti);
        }
        return "t0001";
    }


    public override void OnTalkEnd() {
        base.OnTalkEnd();
    }


}
