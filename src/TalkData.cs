/*
 * Turns a hot-loaded story script into TalkItems for TalkBase to play, following each line's next
 * reference through lines, other stories and conditional branches. OnTalkInit loads the story and
 * resolves either startNext or the first line. Enter, Resolve and Proceed call one another,
 * passing a shared depth count, until they reach a line that shows text or choices. They return
 * that line's id, or an empty string to end the talk. A line with a battle action ends the talk,
 * defers its actions to OnTalkEnd and records the story and next in static fields. After a won
 * battle, ResumeAfterBattle reads them once and starts a fresh TalkData at that point.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 热更剧情台本的对话组件（通用 TalkData prefab / 代码里 AddComponent）：
/// 按 storyId 从 HotStoryRegistry 取 StoryDto，把台词、选项、条件行翻成 TalkItem 交给 TalkBase 播放，
/// 台词/选项上挂的动作交给 HotStoryRegistry.Run 执行。
/// next 写法：同剧情的行 id / 剧情id.行id / story.剧情id / release（结束）；空 = 结束。
/// 带 battle 动作的一句：先结束对话再开战，打赢后由 ResumeAfterBattle 从该句的 next 接着播。
/// </summary>
public class TalkData : TalkBase
{
    // 剧情 id（StoryDto.id）
    public string storyId;

    // 从哪里开始播（next 写法）；空 = 剧情第一句
    internal string startNext;

    /// <summary>
    /// Holds the currently loaded story; Load replaces it when a next reference jumps to another
    /// story, so later IndexOf lookups search that story.
    /// </summary>
    private StoryDto story;

    // 对话结束后才执行的动作（开战要等对话面板关掉、解除暂停）
    private List<StoryActionDto> afterEnd;

    // 战后接续：开战时登记，战斗结束时取走
    private static string resumeStoryId;
    /// <summary>
    /// These statics are shared by every TalkData, so only one pending resume exists at a time and
    /// a later battle line overwrites it.
    /// </summary>
    private static string resumeNext;

    public override string OnTalkInit()
    {
        talkDic = new Dictionary<string, TalkItem>();
        afterEnd = null;
        if (!Load(storyId))
        {
            return string.Empty;
        }
        if (!string.IsNullOrEmpty(startNext))
        {
            return Resolve(startNext, 0);
        }
        return Enter(0, 0);
    }

    public override void OnTalkEnd()
    {
        // Taken and cleared before base.OnTalkEnd, so the deferred actions run once, after the
        // dialog has been torn down.
        List<StoryActionDto> actions = afterEnd;
        afterEnd = null;
        base.OnTalkEnd();
        if (actions == null)
        {
            return;
        }
        HotStoryRegistry.Run(actions);
        // 没开成（敌群缺失等）就不留接续，免得下一场无关的战斗把剧情接上
        GameManager gm = GameManager.GetInstance();
        // If running the actions left no battle in progress, the pending resume is dropped here.
        if (resumeStoryId != null && (gm == null || !gm.BattleSceneBusy()))
        {
            resumeStoryId = null;
            resumeNext = null;
        }
    }

    /// <summary>
    /// 战斗结束（GameManager.OnBattleEnd）：开战前登记过接续且打赢了，就从那句的 next 接着播；
    /// 输了（全灭已回明奇）或这场没登记，只清登记不动。
    /// </summary>
    public static void ResumeAfterBattle(bool isWin)
    {
        string id = resumeStoryId;
        string next = resumeNext;
        resumeStoryId = null;
        resumeNext = null;
        if (id == null || !isWin || TalkManager.GetInstance() == null)
        {
            return;
        }
        // A new GameObject named after the story carries the resumed talk and is destroyed by the
        // end callback, so it does not depend on the object that started the first talk.
        GameObject holder = new GameObject(id);
        TalkData data = holder.AddComponent<TalkData>();
        data.storyId = id;
        data.startNext = next;
        TalkManager.GetInstance().StartTalkNotInstantiate(holder, () => Destroy(holder));
    }

    private bool Load(string id)
    {
        StoryDto s = HotStoryRegistry.Get(id);
        if (s == null || s.lines == null || s.lines.Count == 0)
        {
            Debug.LogWarning("[Story] 剧情不存在或没有台词：" + id);
            return false;
        }
        story = s;
        storyId = s.id;
        return true;
    }

    // next → 要播的那一句的 id（返回空串 = 结束对话）
    private string Resolve(string next, int depth)
    {
        // The depth cap of 64 stops a chain of skipped or action-only lines, or a cycle of next
        // references, from recursing forever; past it the talk just ends.
        if (string.IsNullOrEmpty(next) || next == "release" || depth > 64)
        {
            return string.Empty;
        }
        if (next.StartsWith("story."))
        {
            return Load(next.Substring("story.".Length)) ? Enter(0, depth + 1) : string.Empty;
        }
        int index = IndexOf(next);
        if (index < 0)
        {
            // Fallback for "storyId.lineId": it splits at the last dot, so "a.b.c" loads story
            // "a.b" and looks for line "c". If that story loads but the line is missing, the story
            // stays switched and the warning below names the new story.
            int dot = next.LastIndexOf('.');
            if (dot > 0 && Load(next.Substring(0, dot)))
            {
                index = IndexOf(next.Substring(dot + 1));
            }
        }
        if (index < 0)
        {
            Debug.LogWarning("[Story] 剧情 " + storyId + " 找不到 next：" + next);
            return string.Empty;
        }
        return Enter(index, depth + 1);
    }

    private int IndexOf(string lineId)
    {
        for (int i = 0; i < story.lines.Count; i++)
        {
            if (story.lines[i] != null && story.lines[i].id == lineId)
            {
                return i;
            }
        }
        return -1;
    }

    // 进入第 index 句：条件不满足落到下一句；没字没选项的条件/动作行执行后直接走 next；其余登记成 TalkItem
    private string Enter(int index, int depth)
    {
        if (index >= story.lines.Count || depth > 64)
        {
            return string.Empty;
        }
        StoryLineDto line = story.lines[index];
        // A null line, a line without an id or a failed condition falls through to the following
        // line in order, not to its next.
        if (line == null || string.IsNullOrEmpty(line.id) || !HotStoryRegistry.Check(line.cond))
        {
            return Enter(index + 1, depth + 1);
        }
        bool hasChoices = line.choices != null && line.choices.Count > 0;
        if (string.IsNullOrEmpty(line.text) && !hasChoices)
        {
            return Proceed(line.actions, line.next, depth);
        }
        string speaker = !string.IsNullOrEmpty(line.speaker) ? line.speaker : story.speaker;
        // Portrait priority is line speaker, line head, story speaker, then story head. The shown
        // name uses only the two speakers, so a line can have a portrait but an empty name.
        string head = !string.IsNullOrEmpty(line.speaker) ? line.speaker
            : !string.IsNullOrEmpty(line.head) ? line.head
            : !string.IsNullOrEmpty(story.speaker) ? story.speaker : story.head;
        string talkName = SpeakerName(speaker);
        Sprite sprite = string.IsNullOrEmpty(head) ? null : SpriteUtil.GetHeadSprite(head);
        string text = line.text ?? "";
        if (hasChoices)
        {
            // 选项行：进入时执行本句动作，选中后执行选项动作再走选项的 next
            HotStoryRegistry.Run(line.actions);
            List<ChoiceItem> choiceList = new List<ChoiceItem>();
            foreach (StoryChoiceDto choice in line.choices)
            {
                if (choice == null || !HotStoryRegistry.Check(choice.cond))
                {
                    continue;
                }
                StoryChoiceDto picked = choice;
                // The lambda captures picked; when chosen, it closes the choice panel and resolves
                // the choice's next from depth 0, because it runs later as a fresh step.
                choiceList.Add(new ChoiceItem(picked.text, () =>
                {
                    ChoicePanel.GetInstance().Close();
                    HandleTalk(Proceed(picked.actions, picked.next, 0));
                }));
            }
            if (choiceList.Count > 0)
            {
                talkDic[line.id] = new TalkItem(line.id, talkName, text, sprite, choiceList);
                return line.id;
            }
            // If conditions filtered out every choice, a line without text is skipped via next. A
            // line with text becomes a plain line whose next is resolved without running its
            // actions again, since they already ran on entry.
            if (string.IsNullOrEmpty(line.text))
            {
                return Resolve(line.next, depth + 1);
            }
            talkDic[line.id] = new TalkItem(line.id, talkName, text, sprite, () => HandleTalk(Resolve(line.next, 0)));
            return line.id;
        }
        // 台词行：说完再执行本句动作，然后走 next
        talkDic[line.id] = new TalkItem(line.id, talkName, text, sprite, () => HandleTalk(Proceed(line.actions, line.next, 0)));
        return line.id;
    }

    // 执行动作后去 next；有 battle 动作就登记战后接续、结束对话，动作留到对话结束后执行
    private string Proceed(List<StoryActionDto> actions, string next, int depth)
    {
        // A battle action is spotted by its trimmed type, and then the whole action list is
        // deferred, not just the battle entry; an empty or "release" next records no resume.
        if (actions != null && actions.Exists(a => a != null && a.type != null && a.type.Trim() == "battle"))
        {
            bool resume = !string.IsNullOrEmpty(next) && next != "release";
            resumeStoryId = resume ? storyId : null;
            resumeNext = resume ? next : null;
            afterEnd = actions;
            return string.Empty;
        }
        HotStoryRegistry.Run(actions);
        return Resolve(next, depth + 1);
    }

    // 说话人：存档里起过名的（主角/战车）用存档名，其次名字表，都没有就原样显示
    private static string SpeakerName(string speaker)
    {
        if (string.IsNullOrEmpty(speaker))
        {
            return "";
        }
        SavePlayer save = SaveManager.GetSavePlayer();
        if (save != null && save.nameDic != null && save.nameDic.TryGetValue(speaker, out string name) && !string.IsNullOrEmpty(name))
        {
            return name;
        }
        return StringUtil.GetNameById(speaker);
    }
}
