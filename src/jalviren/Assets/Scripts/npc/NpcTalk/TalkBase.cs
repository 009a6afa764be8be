/*
 * Base for NPC conversations. StartTalk pauses the game, lets the subclass build its id-to-node
 * table in OnTalkInit, and plays the first node it returns. HandleTalk shows a node, then opens
 * its choices, runs its action or follows its next id; any id missing from the table ends the
 * talk. OnTalkEnd lifts the pause, closes the panel, may destroy the object, and calls the finish
 * callback last.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class TalkBase : MonoBehaviour {
    // 当前正在进行的 talk
    public static TalkBase Current { get; private set; }

    //保存当前talkData
    internal Dictionary<string, TalkItem> talkDic = new Dictionary<string, TalkItem>();

    private string startTalkId;
    private UnityEngine.Events.UnityAction onfinish; //结束对话时回调

    public virtual string OnTalkInit() {
        // Subclasses call this first so each talk starts with an empty table; adding the same ids
        // to an old table would throw on duplicate keys.
        talkDic = new Dictionary<string, TalkItem>();
        return "t0001";
    }

    public virtual void OnTalkEnd() {
        // Clears Current only if no other talk has replaced it.
        if (Current == this) Current = null;
        TorsaVia.WorldBoss.WorldBossPreludeScene.ClearPendingNpcChoices();
        GameManager.GetInstance().isPause = false;
        TalkPanel.GetInstance().Close();
        // When the talk object was instantiated for this talk it is destroyed here; onfinish still
        // runs afterwards within this call.
        if (TalkManager.GetInstance().isInstantiate) {
            this.gameObject.SetActive(false);
            Destroy(this.gameObject);
        }
        /* No-op if not specified */
        if (onfinish != null) onfinish();
    }

    internal void StartTalk(UnityEngine.Events.UnityAction onfinish = null) {
        Current = this;
        this.onfinish = onfinish;
        // The pause is set before the nodes are built and stays on until OnTalkEnd.
        GameManager.GetInstance().isPause = true;
        var firstTalkId = OnTalkInit();
        TorsaVia.WorldBoss.WorldBossPreludeScene.PrepareNativeTalk(this, firstTalkId);
        HandleTalk(firstTalkId);
    }

    /// <summary>
    /// 跳转对话
    /// </summary>
    public void HandleTalk(string id) {
        //如果对话data 存在这个对话
        if (talkDic.ContainsKey(id)) {
            TalkItem talkItem = talkDic[id];

            //开启并播放这个对话框
            TalkPanel.GetInstance().Open(talkItem.sprite, talkItem.talkName, talkItem.talkText, () => {
                //打开选项栏
                if (talkItem.choiceList != null) {
                    ChoicePanel.GetInstance().Open(talkItem.choiceList);
                }
            }, () => {
                // 对话结束回调
                if (talkItem.nextTalkId != null && talkItem.choiceList == null && talkItem.handleAction == null) {
                    // A plain next id is followed only when the node has neither choices nor an
                    // action; a node with choices waits for a choice lambda to call HandleTalk.
                    this.HandleTalk(talkItem.nextTalkId);
                    return;
                }

                if (talkItem.handleAction != null) {
                    // The panel is closed before the action runs, so the action can open its own
                    // panel, fade or talk.
                    TalkPanel.GetInstance().Close();
                    talkItem.handleAction();
                }
            });
        } else {
            /* If the talk is not found, close the talk panel */
            OnTalkEnd();
        }
    }
}
