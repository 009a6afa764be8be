/*
 * Plays a scripted revival scene. HandleAllDeadEvent pauses the game, moves the player to deadPos
 * and chains three dialogue lines, each opened from the previous line's second callback. After the
 * last line, DianjiCoroutine loops a shock animation with sounds until a growing random chance
 * ends it. DianjiAfterCoroutine then restores every actor's hp, turns the player through four
 * facings, steps it down and unpauses behind a fast fade. The game stays paused from the start of
 * the event until that final fade-out callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static UnityEngine.GraphicsBuffer;

public class NpcMingqi : MonoBehaviour
{
    public Sprite[] animArr;
    public AudioClip[] audioClips;
    public GameObject deadBody;
    public Vector2 deadPos=new Vector2(1.5f,-3.5f);
    void Start()
    {
        deadBody.gameObject.SetActive(false);
    }
    internal void PlaySE(AudioClip audioClip)
    {
        if (audioClip == null) return;

        // 检查对象是否已被销毁
        if (this.gameObject == null || !this.gameObject.activeInHierarchy)
        {
            return;
        }

        // Uses the AudioSource on this object. A clip requested while another is still playing is
        // dropped, not queued, so the second sound in DianjiCoroutine is lost if the first has not
        // finished.
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource.isPlaying)
        {
            return;
        }
        audioSource.clip = audioClip;
        audioSource.Play();
    }

    public void HandleAllDeadEvent()
    {
        GameManager.GetInstance().isPause = true;
        GameManager.GetInstance().player.transform.position = deadPos;
        string name = "明奇";
        TalkPanel.GetInstance().Open(null, name, "哦哦！这下又有新鲜的实验材料了！", () =>
        {

        }, () =>
        {
            TalkPanel.GetInstance().Open(null, name, "这样一来一定能成功！\n噫嘻嘻嘻嘻！", () =>
            {

            }, () =>
            {
                TalkPanel.GetInstance().Open(null, name, "那么！复苏吧！用这个电击！", () =>
                {

                }, () =>
                {
                    TalkPanel.GetInstance().Close();
                    StartCoroutine(DianjiCoroutine(() =>
                    {
                        StartCoroutine(DianjiAfterCoroutine());
                    }));
                });
            });
        });
    }
    IEnumerator DianjiAfterCoroutine()
    {
        // Each actor at 0 hp or below adds one to mingqiTimes before it is restored. Living actors
        // are also topped up to GetHpMax.
        foreach (ActorStat m in SaveManager.GetSavePlayer().actors)
        {
            if (m.hp <= 0)
            {
                SaveManager.GetSavePlayer().mingqiTimes++;
            }
            m.hp = m.GetHpMax();
        }
        PlayerContorlNew player = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
        // Rebuilds the player from the first actor in the save, after hp has been restored.
        player.Init(SaveManager.GetSavePlayer().actors[0]);
        string[] drArr = new string[] { "Left", "Up", "Right", "Down" };
        // Turns the player through Left, Up, Right, Down at 0.3 s each, 1.2 s in total.
        for (int k = 0; k < 4; k++)
        {
            player.directionRecord = drArr[k];
            player.UpdateSprite();
            yield return new WaitForSeconds(0.3f);
        }
        ActorConfig mainActor = DataUtil.actorConfigDic["main1"];

        StoryHelper.GetInstance().MoveStep(GameManager.GetInstance().player, "Down", () =>
        {
            BlackPanel.GetInstance().FadeInFast(() =>
            {
                GameManager.GetInstance().OnPlayerCreate();
                BlackPanel.GetInstance().FadeOutFast(() =>
                {
                    // Control returns only here, after the fade-out finishes: pause, the story
                    // flag and movement are released together.
                    GameManager.GetInstance().isPause = false;
                    StoryHelper.GetInstance().isStorying = false;
                    GameManager.GetInstance().player.GetComponent<PlayerContorlNew>().SwitchMoveable(true);
                });
            });
        });
    }
    public IEnumerator DianjiCoroutine(UnityAction onfinsih)
    {
        // Animates the first child's SpriteRenderer. The last entry of animArr is the held end
        // frame, shown for 1 s after the others play at 0.17 s each.
        var s = transform.GetChild(0).GetComponent<SpriteRenderer>();
        int animCount =0;
        do
        {
            PlaySE(audioClips[0]);
            for(int k=0;k< animArr.Length - 1; k++)
            {
                s.sprite = animArr[k];
                yield return new WaitForSeconds(0.17f);
            }
            PlaySE(audioClips[1]);
            s.sprite = animArr[animArr.Length - 1];
            yield return new WaitForSeconds(1f);
            animCount++;
        }
        while (!(UnityEngine.Random.Range(0f, 1f) < 0.4f + animCount * 0.1f));

        // Restores the NPC's first down-facing frame before handing off to onfinsih.
        s.sprite = GetComponent<NpcControl>().spriteArr.spriteArrDown[0];
        onfinsih();
    }
}
