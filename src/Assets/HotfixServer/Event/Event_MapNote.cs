/*
 * Implements a readable note that blinks a star until it is read. Start loads the stat, and
 * Refresh enables the SpriteRenderer only while it is 0. FixedUpdate cycles spriteArr every 0.3 s
 * while shown. ExcuteEvent stores stat 1 and starts this object's talk, then hides the star when
 * the talk ends. The object stays active, so the note can be read again.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_MapNote : MonoBehaviour, I_Event
{
    UnityAction onFinish;
    public Sprite[] spriteArr;
    int spriteIndex = 0;
    bool showStar;
    int eventStat;
    string eventId;

    // Start is called before the first frame update
    void Start()
    {
        eventId = GameManager.GetInstance().GetEventId(gameObject);
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
        Refresh();
    }

    void Refresh()
    {
        showStar = eventStat == 0;
        GetComponent<SpriteRenderer>().enabled = showStar;
    }

    float timer = 0;

    void FixedUpdate()
    {
        if (showStar)
        {
            // In FixedUpdate Unity returns the fixed timestep here, so the timer counts physics
            // steps.
            timer += Time.deltaTime;
            if (timer > 0.3f)
            {
                timer = 0;
                spriteIndex++;
                // Wraps the index; with four sprites, 3 becomes 4 and then 0.
                spriteIndex %= spriteArr.Length;
                GetComponent<SpriteRenderer>().sprite = spriteArr[spriteIndex];
            }
        }
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        eventStat = 1;
        SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
        TalkManager.GetInstance().StartTalk(gameObject, () =>
        {
            Refresh();
        });
    }
}
