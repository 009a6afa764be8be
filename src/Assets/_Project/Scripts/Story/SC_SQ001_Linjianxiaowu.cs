/*
 * Drives a side quest's scene objects from quest state and plays its closing scene. Start shows
 * exactly one of three object groups according to the SQ001 status code, or none once the maindog1
 * actor has joined. HandleEvent fades to black, switches from the second group to the third, moves
 * the player and plays a dialogue exchange. It then sets the quest code to 0003, the code Start
 * maps to the third group.
 */
using System.Collections.Generic;
using UnityEngine;

public class SC_SQ001_Linjianxiaowu : MonoBehaviour
{
    public List<GameObject> list01;
    public List<GameObject> list2;
    public List<GameObject> list3;

    private void Start()
    {
        // Checked first, so once the actor has joined, all three groups stay hidden whatever the
        // quest code is.
        if (SaveManager.GetSavePlayer().HasActor("maindog1"))
        {
            TransformUtil.SetActive(list01, false);
            TransformUtil.SetActive(list2, false);
            TransformUtil.SetActive(list3, false);
            return;
        }

        string taskStatCode = TaskHelper.GetTaskStatCode(TaskID.SQ001);
        // A quest with no code yet shows the same first group as code 0001.
        if (string.IsNullOrEmpty(taskStatCode))
        {
            TransformUtil.SetActive(list01, true);
            TransformUtil.SetActive(list2, false);
            TransformUtil.SetActive(list3, false);
            return;
        }

        if ("0001".Equals(taskStatCode))
        {
            TransformUtil.SetActive(list01, true);
            TransformUtil.SetActive(list2, false);
            TransformUtil.SetActive(list3, false);
            return;
        }

        if ("0002".Equals(taskStatCode))
        {
            TransformUtil.SetActive(list01, false);
            TransformUtil.SetActive(list2, true);
            TransformUtil.SetActive(list3, false);
            return;
        }

        // Codes other than those handled here change nothing, leaving each object in its
        // scene-authored state.
        if ("0003".Equals(taskStatCode))
        {
            TransformUtil.SetActive(list01, false);
            TransformUtil.SetActive(list2, false);
            TransformUtil.SetActive(list3, true);
            return;
        }
    }

    internal void HandleEvent()
    {
        StoryHelper.OnStart();
        // Head sprite and display name are read before the fade so every dialogue line below
        // reuses them.
        Sprite spritePlayer = SpriteUtil.GetHeadSprite("main1");
        string namePlayer = SaveManager.GetSavePlayer().nameDic["main1"];
        var playerObj = GameManager.GetInstance().player;
        // The group swap and teleport happen while the screen is black, so the change is not seen.
        BlackPanel.GetInstance().FadeIn(() =>
        {
            TransformUtil.SetActive(list2, false);
            TransformUtil.SetActive(list3, true);
            GameManager.GetInstance().OnTPSameScene(new Vector3(-4.5f, 10.5f), null);
            StoryHelper.Wait(0.5f, () =>
            {
                BlackPanel.GetInstance().FadeOut(() =>
                {
                    TalkPanel.GetInstance().Open(spritePlayer, namePlayer, "呼呼~终于干完了！,\n好了，老猎人，你就在这里长眠吧", () =>
                    {
                    },
                    () =>
                    {
                        TalkPanel.GetInstance().Open(null, "狗", "汪！汪汪！", () =>
                        {
                        },
                        () =>
                        {
                            TalkPanel.GetInstance().Open(spritePlayer, namePlayer, "（你把吊坠挂在了老猎人墓碑上）\n那么，我要走了...", () =>
                            {
                            },
                            () =>
                            {
                                TalkPanel.GetInstance().Open(null, "狗", "汪！汪！汪！", () =>
                                {
                                },
                                () =>
                                {
                                    TalkPanel.GetInstance().Open(spritePlayer, namePlayer, "啥意思？不想我走？\n难不成你还想陪我去冒险？", () =>
                                    {
                                    },
                                    () =>
                                    {
                                        TalkPanel.GetInstance().Open(null, "狗", "汪汪汪！", () =>
                                        {
                                        },
                                        () =>
                                        {
                                            TalkPanel.GetInstance().Close();
                                            // Saving 0003 keeps the scene consistent on reload,
                                            // since Start then shows the third group, the same one
                                            // this scene switched to.
                                            TaskHelper.OnTask(TaskID.SQ001, "0003", null);
                                            StoryHelper.GetInstance().isStorying = false;
                                        });
                                    });
                                });
                            });
                        });
                    });
                });
            });
        });
    }
}
