/*
 * Blocks the way with an NPC who asks for a set number of one item. A yes answer runs TrySubmit,
 * which takes the items from the save, marks the event, saves and sets leaving. OnTalkEnd reads
 * that flag to step the NPC aside and hide it. Start hides the NPC at once when the saved event is
 * already set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 交给孤独的美食家足够数量的章鱼烧，他就会让开道路离去。
/// </summary>
public class TalkWanderingGourmet : TalkBase
{
    /// <summary>事件标记，非零表示已经交过章鱼烧</summary>
    public string eventId = "sunken_gourmet_passed";
    /// <summary>他点名要的那种章鱼烧（分几份也认，只要是这一种）</summary>
    public string requiredItemId = "hf_zhangyushao";
    public int requiredCount = 10;

    /// <summary>
    /// True from a successful hand-over until the next OnTalkEnd; it blocks a second hand-over and
    /// triggers the walk-away.
    /// </summary>
    bool leaving;

    private void Start() {
        // 已经交过（比如读了存档）就直接让这个人不在这里。
        if (SaveManager.GetSavePlayer().GetEventStat(eventId) != 0) {
            gameObject.SetActive(false);
        }
    }


    public override string OnTalkInit() {
        base.OnTalkInit();

        leaving = false;

        talkDic.Add("t0001", new TalkItem("t0001", "孤独的美食家", "好想吃章鱼烧呀，\n你有章鱼烧么", null,
            new List<ChoiceItem> {
                new ChoiceItem("是", delegate {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk(TrySubmit() ? "thanks" : "short");
                }),
                new ChoiceItem("否", delegate {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk("no");
                })
            }));

        talkDic.Add("thanks", new TalkItem("thanks", "孤独的美食家", "你裤兜里居然有章鱼烧", null, "end"));
        talkDic.Add("no", new TalkItem("no", "孤独的美食家", "走不动道了，\n想吃章鱼烧！", null, "end"));
        talkDic.Add("short", new TalkItem("short", "孤独的美食家", "需要" + requiredCount + "个章鱼烧。", null, "end"));

        return "t0001";
    }


    /// <summary>数量够就扣掉章鱼烧并记下事件，返回是否交付成功。</summary>
    bool TrySubmit() {
        SavePlayer save = SaveManager.GetSavePlayer();
        // Fails with no change when there is no save, a hand-over is pending or recorded, or
        // requiredCount is not positive.
        if (save == null || leaving || save.GetEventStat(eventId) != 0 || requiredCount <= 0) {
            return false;
        }

        ItemInstance[] stocks = save.items
            .Where(i => i != null && i.id == requiredItemId && i.num > 0)
            .ToArray();
        // Stacks of the same item are pooled; for example, stacks of 4, 3 and 5 give 12, which is
        // enough for 10.
        if (stocks.Sum(i => i.num) < requiredCount) {
            return false;
        }

        int left = requiredCount;
        // Takes greedily in save order: with 4, 3 and 5, the first two stacks are emptied, the
        // third drops to 2, and the loop stops; AfterUseItem is called for each stack touched.
        foreach (ItemInstance potato in stocks) {
            int used = Mathf.Min(potato.num, left);
            potato.num -= used;
            left -= used;
            save.AfterUseItem(potato);
            if (left == 0) {
                break;
            }
        }

        save.UpdateEventStat(eventId, 1);
        // 等说完话再走开。
        leaving = true;

        SaveManager.Save();
        return true;
    }


    /// <summary>交付成功后，对话结束时朝一个能走的方向挪开一步，然后消失。</summary>
    public override void OnTalkEnd() {
        if (!leaving) {
            base.OnTalkEnd();
            return;
        }
        leaving = false;

        // Tries right, left, up and down and takes the first free tile; ending the talk and hiding
        // wait for that step to finish.
        foreach (Vector2 direction in new[] { Vector2.right, Vector2.left, Vector2.up, Vector2.down }) {
            if (TransformUtil.CanMoveForMoveArround(transform.position + (Vector3)direction, direction, null)) {
                StoryHelper.HandleMovement(gameObject, new List<MovementType> {
                    StoryHelper.GetMovementType(direction)
                }, delegate {
                    base.OnTalkEnd();
                    gameObject.SetActive(false);
                });
                return;
            }
        }

        // With no free side, the NPC ends the talk and hides in place.
        base.OnTalkEnd();
        gameObject.SetActive(false);
    }
}
