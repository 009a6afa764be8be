/*
 * Toggles a two-state switch that shows or hides a list of scene objects. ExcuteEvent pauses and
 * offers one toggle button labelled with the text of the state it leads to, plus a leave button.
 * OnClickBtn flips the objects and calls the caller's onFinish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Event_SwitchComputer : MonoBehaviour, I_Event
{
    public bool isOpen;
    [TextArea(2, 3)]
    public string title;
    public string yesText;
    public string noText;
    public List<GameObject> objs = new List<GameObject>();
    private UnityAction onFinish;
    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;
        GameManager.GetInstance().isPause = true;


        List<ChoiceItem> choiceList = new List<ChoiceItem>();
        // While open, the only toggle offered is labelled noText, because pressing it leads to the
        // closed state, and yesText works the same way in reverse.
        if (isOpen)
        {
            choiceList.Add(new ChoiceItem(noText, () =>
            {
                isOpen = !isOpen;
                OnClickBtn();
            }));
        }
        else
        {
            choiceList.Add(new ChoiceItem(yesText, () =>
            {
                isOpen = !isOpen;
                OnClickBtn();
            }));
        }
        choiceList.Add(new ChoiceItem("离开", () =>
        {
            AsidePanel.GetInstance().Close();
            YesNoPanel.GetInstance().Close();
            GameManager.GetInstance().isPause = false;
        }));
        YesNoPanel.GetInstance().Open(choiceList, 0, -160);
        // The status line shows yesText when isOpen is true and noText otherwise.
        AsidePanel.GetInstance().Open(title + "\n当前状态：" + (isOpen ? yesText : noText), () =>
        {


        }, () =>
        {

        }, false);
    }
    private void OnClickBtn()
    {
        AsidePanel.GetInstance().Close();
        YesNoPanel.GetInstance().Close();
        GameManager.GetInstance().isPause = false;

        AudioSEManager.GetInstance().OnUpdownTank();

        if (objs != null)
        {
            foreach (var item in objs)
            {
                // Objects are active only while the switch is closed, so isOpen true hides them
                // all.
                item.gameObject.SetActive(!isOpen);
            }
        }

        // onFinish runs only after a toggle, because the leave button closes the panels without
        // calling it.
        onFinish.Invoke();
    }
}
