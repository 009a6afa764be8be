/*
 * Implements a door that blocks the path until the player uses the item whose id is needItemId.
 * Start hides it when its event stat is already 1. ExcuteEvent pauses the game, shows the
 * description in AsidePanel and opens a ChoicePanel with two choices. A use choice is offered only
 * when the item is found, and a leave choice is always offered. Using it stores stat 1, then hides
 * the door and unpauses once the message is closed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Event_ICDoor : MonoBehaviour, I_Event
{
    public string needItemId;
    public string doorName;

    int eventStat;
    string eventId;
    UnityAction onFinish;

    // Start is called before the first frame update
    void Start()
    {
        eventId = GameManager.GetInstance().GetEventId(gameObject);
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
        if (eventStat == 1)
        {
            gameObject.SetActive(false);
        }
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        GameManager.GetInstance().isPause = true;
        string content = "前方" + doorName + "挡住了路。";
        var list = new System.Collections.Generic.List<ChoiceItem>();
        var items = new System.Collections.Generic.List<ItemInstance>();
        if (!string.IsNullOrEmpty(needItemId))
        {
            // An empty needItemId leaves this list empty, so only the leave choice appears.
            items = SaveManager.GetSavePlayer().items.Where(b => b.id.Equals(needItemId)).ToList();
        }

        if (items.Count > 0)
        {
            list.Add(new ChoiceItem("使用" + StringUtil.GetNameById(items[0].id), () =>
            {
                ChoicePanel.GetInstance().Close();
                string text = "使用" + StringUtil.GetNameById(items[0].id) + "" + "\n" + doorName + "被打开了！";
                // Stat 1 is the value Start checks to keep the door hidden on later loads.
                eventStat = 1;
                SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                AsidePanel.GetInstance().Open(text, () => { }, () =>
                {
                    AsidePanel.GetInstance().Close();
                    gameObject.SetActive(false);
                    GameManager.GetInstance().isPause = false;
                }, true);
            }));
        }

        // Closes both panels, because the description panel below stays open while the player
        // chooses.
        list.Add(new ChoiceItem("离开", () =>
        {
            AsidePanel.GetInstance().Close();
            ChoicePanel.GetInstance().Close();
            GameManager.GetInstance().isPause = false;
        }));

        ChoicePanel.GetInstance().Open(list, 0);

        // Opened after the choices with empty callbacks, so it only shows the text.
        AsidePanel.GetInstance().Open(content, () => { }, () => { }, false);
    }
}
