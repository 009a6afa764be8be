/*
 * Plays a scripted encounter that is started from outside through GetInstance and StartStory.
 * StartStory enters story mode, places the player with the NPC one unit below, locks player
 * control and, after 0.3 s, runs three chained steps. The first is a yes/no question whose two
 * answers both lead on. The second walks the NPC three tiles left and two up. The third plays
 * closing lines, fades to hide the NPC, shows narration, then fades back, restoring control and
 * ending the story. Each dialogue continues from the second callback passed to TalkPanel.Open.
 */
using System.Collections.Generic;
using UnityEngine;

public class SC_HonglangGiveCar : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; GetInstance returns null until this component has awoken.
    /// </summary>
    private static SC_HonglangGiveCar instance;

    public GameObject honglangObj;

    public Sprite spriteNpc;
    private string nameNpc = "红狼";

    private GameObject playerObj;

    public static SC_HonglangGiveCar GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // The NPC stays hidden until StartStory places and shows it.
        honglangObj.gameObject.SetActive(false);
    }

    public void StartStory()
    {
        StoryHelper.OnStart();
        playerObj = GameManager.GetInstance().player;
        playerObj.transform.position = new Vector3(-2.5f, -8.5f, 0);
        honglangObj.transform.position = new Vector3(-2.5f, -9.5f, 0);
        honglangObj.gameObject.SetActive(true);
        // Turns the player down toward the NPC placed one unit below and blocks input; the final
        // fade-out re-enables it.
        playerObj.GetComponent<PlayerContorlNew>().directionRecord = "Down";
        playerObj.GetComponent<PlayerContorlNew>().canOperate = false;
        StoryHelper.Wait(0.3f, () =>
        {
            Stroy00();
        });
    }

    private void Stroy00()
    {
        TalkPanel.GetInstance().Open(spriteNpc, nameNpc, "小孩儿？\n你一个人到这儿来的吗？", () =>
        {
        },
        () =>
        {
            YesNoPanel.GetInstance().Open(new List<ChoiceItem>()
            {
                new ChoiceItem("是", ()=>{
                    YesNoPanel.GetInstance().Close();
                    TalkPanel.GetInstance().Open(spriteNpc, nameNpc, "真是莽撞的家伙", () =>
                    {
                    },
                    () =>
                    {
                        Stroy01();
                    });
                }),
                new ChoiceItem("不是", ()=>{
                    YesNoPanel.GetInstance().Close();
                    TalkPanel.GetInstance().Open(spriteNpc, nameNpc, "年纪轻轻还不老实", () =>
                    {
                    },
                    () =>
                    {
                        Stroy01();
                    });
                })
            }, 0, -160f);
        });
        
    }

    private void Stroy01()
    {
        TalkPanel.GetInstance().Open(spriteNpc, nameNpc, "顺路帮忙，\n没有理由把战车让给你。\n赶紧回家吧，小孩儿！", () =>
        {
        },
        () =>
        {
            TalkPanel.GetInstance().Close();
            // A fresh list is built here because HandleMovement removes entries as it runs; the
            // five steps take the NPC from (-2.5, -9.5) to (-5.5, -7.5).
            StoryHelper.HandleMovement(honglangObj, () =>
            {
                AudioSEManager.GetInstance().OnTankSecondWeapon();
                Stroy02();
            }, new List<MovementType>()
            {
                MovementType.MoveLeft,
                MovementType.MoveLeft,
                MovementType.MoveLeft,
                MovementType.MoveUp,
                MovementType.MoveUp,
            });
        });
        
    }

    private void Stroy02()
    {
        TalkPanel.GetInstance().Open(spriteNpc, nameNpc, "哎！\n真是没想到，\n是辆破车！", () =>
        {
        },
        () =>
        {
            TalkPanel.GetInstance().Open(spriteNpc, nameNpc, "嗯？\n副炮我拿走了，\n战车随你处置吧。", () =>
            {
            },
            () =>
            {
                TalkPanel.GetInstance().Close();
                BlackPanel.GetInstance().FadeIn(() =>
                {
                    // Hidden while the screen is black, so the NPC vanishes without being seen.
                    honglangObj.gameObject.SetActive(false);
                    TalkPanel.GetInstance().Open(null, "（旁白）", "只一瞬间，\n红色战车，\n就被传送走了！", () =>
                    {
                    },
                    () =>
                    {
                        TalkPanel.GetInstance().Close();
                        BlackPanel.GetInstance().FadeOut(() =>
                        {
                             playerObj.GetComponent<PlayerContorlNew>().canOperate = true;
                            StoryHelper.OnEnd();
                        });
                    });
                });
            });
        });
    }
}
