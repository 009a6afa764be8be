/*
 * Shows a pickup that cycles through its sprites and grants an item once. The state is read from
 * the save at start, and the object is hidden if the item was already taken. On trigger the state
 * is saved as 1 and ItemUtil.GrantEquipment is called with source "gather". Success adds every
 * granted instance to the bag and hides the object. Failure appends a network error, and when that
 * message closes the state goes back to 0, so the pickup stays and can be tried again.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_GatherItem : MonoBehaviour, I_Event
{
    public string gatherItemId;
    public int gatherItemNum=1;
    private UnityAction onFinish;
    public Sprite[] spriteArr;
    private int spriteIndex;

    private int eventStat;
    string eventId;

    private float timer = 0;
    private const float fps = 0.3f;

    void Start()
    {
        eventId = GameManager.GetInstance().GetEventId(this.gameObject);
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
        if (eventStat == 1)
        {
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Moves to the next sprite each time more than 0.3 seconds have built up, wrapping with
    /// modulo: with 4 sprites the order is 1, 2, 3, 0, and so on. Inside FixedUpdate,
    /// Time.deltaTime gives the fixed step.
    /// </summary>
    void FixedUpdate()
    {
        timer += Time.deltaTime;
        if (timer > fps)
        {
            timer = 0;
            spriteIndex += 1;
            spriteIndex = (spriteIndex % spriteArr.Length);
            this.GetComponent<SpriteRenderer>().sprite = spriteArr[spriteIndex];
        }
    }

    private string GetItemName()
    {
        string res = StringUtil.GetNameById(this.gatherItemId);
        if (gatherItemNum > 1)
        {
            res += "x" + gatherItemNum.ToString();
        }
        return res;
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        // Both callbacks capture eventDes, so the bag line or the failure line is appended to the
        // found text.
        GameManager.GetInstance().isPause = true;

        eventStat = 1;
        SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
        string itemName = GetItemName();
        string eventDes = "：看了看脚下";
        eventDes += "\n：找到了" + itemName + "！";
        ItemData item = DataUtil.itemDataDic[this.gatherItemId];
        ItemUtil.GrantEquipment("gather", new ItemInstance(item.id, gatherItemNum, false),
            granted =>
            {
                foreach (var it in granted) ItemUtil.AddItemInstanceToPlayer(it);
                eventDes += "\n放进了包裹！";
                AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                }, true);
                this.gameObject.SetActive(false);
            },
            () =>
            {
                string fail = eventDes + "\n网络异常，未能取得物品，请稍后再试。";
                AsidePanel.GetInstance().Open(fail, () => { }, () =>
                {
                    eventStat = 0;
                    SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                }, true);
            });
    }
}
