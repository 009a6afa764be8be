/*
 * Runs the first-room talk once per save, keyed on gameStartTalk. When the event is 0, Awake
 * enters story mode and starts the talk. The talk's completion sets the event to 1 and, behind a
 * fade, swaps cunzhangStroy out for cunzhang. Start sets the same pair from the event, so either
 * state is correct when the scene loads.
 */
using UnityEngine;

public class SC_MQ001_BaduoRoom2 : MonoBehaviour
{
    public GameObject cunzhangStroy;
    public GameObject cunzhang;

    private void Awake()
    {
        int status = EventHelper.GetEventStat("gameStartTalk");
        if (status == 0)
        {
            StoryHelper.OnStart();
            Sprite spriteNpc = SpriteUtil.GetHeadSprite("main1");
            string nameNpc = SaveManager.GetSavePlayer().nameDic["main1"];
            GameObject playerObj = GameManager.GetInstance().player;
            TalkManager.GetInstance().StartTalk("Talk_MQ001_00", () =>
            {
                StoryHelper.OnStart();

                // Marking the event before the fade means a reload goes straight to the
                // cunzhang-visible state.
                EventHelper.UpdateEventStat("gameStartTalk", 1);
                BlackPanel.GetInstance().FadeIn(() =>
                {
                    cunzhangStroy.SetActive(false);
                    cunzhang.SetActive(true);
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

    private void Start()
    {
        int status = EventHelper.GetEventStat("gameStartTalk");
        if (status == 0)
        {
            cunzhangStroy.SetActive(true);
            cunzhang.SetActive(false);
        }
        else
        {
            cunzhangStroy.SetActive(false);
            cunzhang.SetActive(true);
        }
    }
}
