/*
 * A dig spot that can be tilled once per save, but only while a chanzi item is held. Start reads
 * the spot's event id and stored state. ExcuteEvent either reports that the spot is done or asks
 * for confirmation. On yes it checks for chanzi, may use one up, stores state 1 and adds one to
 * the maijiwadi counter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Event_Wadi : MonoBehaviour, I_Event
{
    int eventStat;
    string eventId;
    UnityAction onFinish;

    private void Start()
    {
        eventId = GameManager.GetInstance().GetEventId(gameObject);

        // The state is read once here. After that only this object's own update keeps the local
        // copy in step with the save.
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        GameManager.GetInstance().isPause = true;

        // State 1 means already tilled. Any other value, including 0 for a spot with no record,
        // offers the dig.
        if (eventStat == 1)
        {
            AsidePanel.GetInstance().Open("这块地已经松过土了。", () =>
            {
                ;
            },
           () =>
           {
               AsidePanel.GetInstance().Close();
               GameManager.GetInstance().isPause = false;
           }, true);
        }
        else
        {
            var closeTips = "这块地没有松过？\n动手松一下吗？";
            List<ChoiceItem> choiceList = new List<ChoiceItem>();
            choiceList.Add(new ChoiceItem("是", () =>
            {
                YesNoPanel.GetInstance().Close();
                // 判断有没有铲子
                List<ItemInstance> chanziItems = SaveManager.GetSavePlayer().items.Where(a => a.id.Equals("chanzi")).ToList();
                if (chanziItems.Count > 0)
                {
                    string tips = "嘿哟—\n嘿哟—\n总算松好土了——";
                    // Range(0f, 1f) < 0.5f gives roughly even odds that one chanzi is used up, and
                    // the tilling succeeds either way, with only the message changing.
                    if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
                    {
                        chanziItems[0].num -= 1;
                        SaveManager.GetSavePlayer().AfterUseItem(chanziItems[0]);
                        tips = "咔擦—\n铲子坏掉了—\n还好松完土了——";
                    }
                    // The local field and the saved stat are set together, so a second interaction
                    // sees the spot as done without reloading.
                    eventStat = 1;
                    SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
                    // maijiwadi is a shared counter that gains one per spot tilled, separate from
                    // this spot's own state.
                    SaveManager.GetSavePlayer().PlusEventStat("maijiwadi", 1);
                    AsidePanel.GetInstance().Open(tips, () =>
                    {


                    }, () =>
                    {
                        AsidePanel.GetInstance().Close();
                        GameManager.GetInstance().isPause = false;
                    }, true);
                }
                else
                {
                    //无法松土
                    AsidePanel.GetInstance().Open("没有铲子，无法松土", () =>
                    {


                    }, () =>
                    {
                        AsidePanel.GetInstance().Close();
                        GameManager.GetInstance().isPause = false;
                    }, true);
                }
            }));
            // Declining closes both panels and unpauses without changing any state.
            choiceList.Add(new ChoiceItem("不是", () =>
            {
                AsidePanel.GetInstance().Close();
                YesNoPanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }));
            YesNoPanel.GetInstance().Open(choiceList, 0, -160);
            AsidePanel.GetInstance().Open(closeTips, () =>
            {
            }, () =>
            {

            }, false);
        }
    }
}
