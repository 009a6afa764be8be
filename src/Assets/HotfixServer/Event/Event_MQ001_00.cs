/*
 * Drives a one-time talk through a three-state stat. At 0 the object is shown and ExcuteEvent
 * starts the talk. Stat 1 is set before the talk begins. After the talk, or on the next Start,
 * RefreshEvent moves 1 to 2 while keeping the object visible, and 2 or more hides it.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_MQ001_00 : MonoBehaviour, I_Event
{
    int eventStat;
    string eventId;
    UnityAction onFinish;

    // Start is called before the first frame update
    void Start()
    {
        RefreshEvent();
    }

    void RefreshEvent()
    {
        eventId = GameManager.GetInstance().GetEventId(gameObject);
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);

        if (eventStat == 0)
        {
            gameObject.SetActive(true);
        }
        else
        {
            if (eventStat == 1)
            {
                gameObject.SetActive(true);
                // The cached eventStat stays 1, so ExcuteEvent does nothing more until the object
                // is reloaded.
                SaveManager.GetSavePlayer().UpdateEventStat(eventId, 2);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;

        if (eventStat == 0)
        {
            SaveManager.GetSavePlayer().UpdateEventStat(eventId, 1);
            TalkManager.GetInstance().StartTalk("Talk_MQ001_01", () =>
            {
                RefreshEvent();
            });
        }
    }
}
