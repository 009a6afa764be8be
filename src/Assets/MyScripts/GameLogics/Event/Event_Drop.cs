/*
 * Plays a drop transition. The sprite starts hidden; on trigger, story mode starts, the sprite is
 * shown if needShow is set, the sound plays and the player is hidden. Each team follower gets its
 * own coroutine that moves it onto this object and hides it on arrival. When the last follower
 * arrives, FinishEvent ends story mode and teleports to locId/tpId. With no followers it finishes
 * at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Event_Drop : MonoBehaviour, I_Event
{
    public bool needShow=true;
    public string locId;
    public string tpId;

    private UnityAction onFinish;
    void Start()
    {
        base.GetComponent<SpriteRenderer>().enabled = false;
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;

        StoryHelper.OnStart();
        if (needShow)
        {
            this.GetComponent<SpriteRenderer>().enabled = true;
        }
        this.GetComponent<AudioSource>().Play();
        GameManager.GetInstance().player.gameObject.SetActive(false);

        var maxCount = GameManager.GetInstance().teamFollower.Count;
        var index = 0;
        if(maxCount == 0)
        {
            FinishEvent();
            return;
        }
        // index counts arrivals. After the increment, index+1 > maxCount holds only when index
        // reaches maxCount, so with 3 followers the third arrival finishes the event.
        foreach (GameObject tf in GameManager.GetInstance().teamFollower)
        {
            StartCoroutine(HandleCoroutine(tf, () =>
            {
                index += 1;
                if(index+1 > maxCount)
                {
                    FinishEvent();
                }
            }));
        }
    }

    private IEnumerator HandleCoroutine(GameObject tf,UnityAction onfinish)
    {
        // Each fixed update moves the follower 0.1 units, so one 2 units away arrives after 20
        // steps. MoveTowards lands exactly on the target, which ends the loop.
        while (tf.transform.position != this.transform.position)
        {
            Vector3 curPos = tf.transform.position;
            Vector3 endPos = this.transform.position;
            Vector3 newPos = Vector3.MoveTowards(curPos, endPos, 0.1f);
            tf.transform.position = newPos;
            yield return new WaitForFixedUpdate();
        }
        tf.gameObject.SetActive(false);
        onfinish();
    }
    private void FinishEvent()
    {
        StoryHelper.OnEnd();
        GameManager.GetInstance().OnTP(locId, tpId, true);
    }
}
