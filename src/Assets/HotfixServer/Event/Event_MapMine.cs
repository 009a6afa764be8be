/*
 * Implements a mine: touching it spawns animObj at the player, plays this object's AudioSource,
 * and after the animation removes both objects and applies damage through OnGetMapDamage. With
 * eventControl on, Start reads the event stat and hides a mine that was already triggered.
 * Otherwise no stat is read or written.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_MapMine : MonoBehaviour, I_Event
{
    public bool eventControl;
    public int damage = 100;
    public GameObject animObj;

    UnityAction onFinish;
    int eventStat;
    string eventId;

    // Start is called before the first frame update
    void Start()
    {
        if (eventControl)
        {
            eventId = GameManager.GetInstance().GetEventId(gameObject);
            eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
            gameObject.SetActive(eventStat == 0);
        }
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        GameManager.GetInstance().isPause = true;
        this.onFinish = onFinish;

        // animObj's first child must carry an I_Anim component, which is started below.
        GameObject newobj = GameObject.Instantiate(animObj);
        GameObject player = GameManager.GetInstance().player;
        newobj.transform.position = player.transform.position;

        GetComponent<AudioSource>().Play();

        if (eventControl)
        {
            // Written before the animation runs, so the mine counts as triggered even if play
            // stops mid-animation.
            eventStat = 1;
            SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
        }

        newobj.transform.GetChild(0).GetComponent<I_Anim>().AnimStart(() =>
        {
            newobj.gameObject.SetActive(false);
            GameObject.Destroy(newobj);
            gameObject.SetActive(false);
            GameObject.Destroy(gameObject);

            // The game is unpaused here only when OnGetMapDamage returns true; on false it stays
            // paused.
            if (GameManager.GetInstance().OnGetMapDamage(damage))
            {
                GameManager.GetInstance().isPause = false;
            }
        });
    }
}
