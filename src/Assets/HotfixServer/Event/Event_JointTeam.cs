/*
 * Adds actorId to the party once. The event id is built from actorId rather than from the object,
 * so the flag belongs to the actor. Start hides the object once it is set, and ExcuteEvent returns
 * early if the actor is already in the save.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_JointTeam : MonoBehaviour, I_Event
{
    public string actorId;

    UnityAction onFinish;
    int eventStat;
    string eventId;

    void Start()
    {
        eventId = "JoinTeam_" + actorId;
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
        gameObject.SetActive(eventStat == 0);
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;
        foreach (var item in SaveManager.GetSavePlayer().actors)
        {
            if (item.id.Equals(actorId))
            {
                return;
            }
        }

        GameManager.GetInstance().HandleNewHumanJoin(actorId, gameObject, () => { });
        // Set right after the join call, without waiting for its callback.
        SaveManager.GetSavePlayer().UpdateEventStat(eventId, 1);
    }
}
