/*
 * Plays the teleport tunnel animation and sends the player to the target that the teleport
 * computer set. ExcuteEvent does nothing until locId and tpId are both set. Otherwise it faces the
 * player down, gathers any followers, and FinishEvent plays the in-animation before calling
 * GameManager.OnTP. The static TELEPORTING flag makes any site whose Start runs while the flag is
 * set play the out-animation and then clear the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Event_TpComputerSite : MonoBehaviour, I_Event
{
    public static bool TELEPORTING = false;//传送中
    internal string locId;
    internal string tpId;

    public Sprite[] tpInArr;
    public Sprite[] tpOutArr;

    void Start()
    {
        // The sprite stays hidden until one of the two animations shows it.
        GetComponent<SpriteRenderer>().enabled = false;

        if (TELEPORTING)
        {
            // StoryHelper.OnStart and OnEnd bracket both animations, with OnEnd called only after
            // the frames finish.
            StoryHelper.OnStart();
            StartCoroutine(TpOutCoroutine(() =>
            {
                StoryHelper.OnEnd();
                TELEPORTING = false;
            }));
        }
    }
    public void ExcuteEvent(UnityAction onFinish)
    {
        if (string.IsNullOrEmpty(locId) || string.IsNullOrEmpty(tpId))
        {
            return;
        }
        StoryHelper.OnStart();
        var playerContorl = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
        playerContorl.directionRecord = "Down";
        playerContorl.UpdateSprite();


        // With no followers there is nothing to gather, so the animation starts at once.
        if (GameManager.GetInstance().teamFollower.Count == 0)
        {
            FinishEvent();
            return;
        }
        GameManager.GetInstance().HandleTeamGather(false, () =>
        {
            FinishEvent();
        });
    }
    private void FinishEvent()
    {

        StartCoroutine(TpInCoroutine(() =>
        {
            StoryHelper.OnEnd();
            GameManager.GetInstance().OnTP(locId, tpId, true);
        }));
    }

    private IEnumerator TpInCoroutine(UnityAction onfinish)
    {
        // The flag is set before the first frame and is cleared only by the out-animation's
        // callback.
        TELEPORTING = true;
        AudioSEManager.GetInstance().OnTpIn();
        GetComponent<SpriteRenderer>().enabled = true;
        for (int i = 0; i < tpInArr.Length; i++)
        {
            GetComponent<SpriteRenderer>().sprite = tpInArr[i];
            // Each frame lasts 0.1 s, so eight frames take 0.8 s before onfinish runs.
            yield return new WaitForSeconds(0.1f);
        }
        onfinish.Invoke();

    }

    private IEnumerator TpOutCoroutine(UnityAction onfinish)
    {
        AudioSEManager.GetInstance().OnTpOut();
        GetComponent<SpriteRenderer>().enabled = true;
        // The out-animation plays the same kind of sprite array from last to first, and then the
        // sprite is hidden again.
        for (int i = tpOutArr.Length - 1; i >= 0; i--)
        {
            GetComponent<SpriteRenderer>().sprite = tpOutArr[i];
            yield return new WaitForSeconds(0.1f);
        }
        GetComponent<SpriteRenderer>().enabled = false;
        onfinish.Invoke();
    }
}
