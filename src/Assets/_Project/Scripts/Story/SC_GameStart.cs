/*
 * Runs the opening talk once per save. When gameStartTalk is 0, Awake enters story mode and starts
 * the talk. The talk's completion grants an item, sets the event to 1, and hides babaStory behind
 * a fade. Start sets babaStory's initial visibility from the same event value.
 */
using UnityEngine;

public class SC_GameStart : MonoBehaviour
{
    public GameObject babaStory;

    private void Awake()
    {
        int status = EventHelper.GetEventStat("gameStartTalk");
        if (status == 0)
        {
            {
                StoryHelper.OnStart();
                TalkManager.GetInstance().StartTalk("Talk_GameStart", () =>
                {
                    StoryHelper.OnStart();
                    SaveManager.GetSavePlayer().items.Add(new ItemInstance("book_jixieshi", 1, false,0, 0));
                    // Setting 1 here makes both the Awake check and Start skip this sequence on
                    // later loads.
                    EventHelper.UpdateEventStat("gameStartTalk", 1);
                    BlackPanel.GetInstance().FadeIn(() =>
                    {
                        babaStory.SetActive(false);
                        StoryHelper.Wait(0.5f, () =>
                        {
                            BlackPanel.GetInstance().FadeOut(() =>
                            {
                                StoryHelper.OnEnd();
                            });
                        });
                    });
                });
            }
        }
    }

    private void Start()
    {
        int status = EventHelper.GetEventStat("gameStartTalk");
        if (status == 0)
        {
            babaStory.SetActive(true);
        }
        else
        {
            babaStory.SetActive(false);
        }
    }
}
