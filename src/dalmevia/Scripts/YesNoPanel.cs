/*
 * Shows a vertical list of choices built from a hidden template button and runs the chosen
 * ChoiceItem action. Open clones the template once per choice, Update moves the marker with
 * up/down and fires an action on A or B, and after either press input stays off until the next
 * Open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class YesNoPanel : MonoBehaviour
{

    private static YesNoPanel instance;
    private GameObject buttonObj;
    private Transform choicePanel;
    private int curCursorIndex;
    private int choiceCount;
    private bool enable = true;
    private List<ChoiceItem> choiceList;

    public static YesNoPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
        // The template is the child named "Button"; it stays inactive, which is how ClearOld tells
        // it apart from its clones.
        choicePanel = transform.GetChild(0);
        foreach (Transform child in choicePanel)
        {
            if (child.name.Equals("Button"))
            {
                buttonObj = child.gameObject;
                buttonObj.SetActive(false);
            }
        }
    }

    public void Open(List<ChoiceItem> list, int cursorIndex = 0, float ypos = -160f)
    {
        // A null or empty list leaves the panel as it was.
        if (list == null || list.Count == 0)
        {
            return;
        }
        // The x position is fixed; only the vertical position can be set.
        transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(645, ypos);
        this.choiceList = list;
        ClearOld();
        choiceCount = list.Count;
        curCursorIndex = cursorIndex;
        int i = 0;
        foreach (ChoiceItem item in list)
        {
            GameObject btn = GameObject.Instantiate(buttonObj);
            btn.SetActive(true);
            btn.transform.SetParent(choicePanel);
            btn.transform.localScale = Vector3.one;
            // Child 0 of each clone is the cursor marker, shown only on the starting index.
            btn.transform.GetChild(0).gameObject.SetActive(i == curCursorIndex);
            btn.transform.GetChild(1).GetComponent<Text>().text = item.text;
            i++;
        }
        enable = true;
        gameObject.SetActive(true);
    }

    private void RefreshCursor()
    {
        int i = 0;
        foreach (Transform child in transform.GetChild(0))
        {
            // Clones removed by ClearOld stay inactive until Destroy takes effect at frame end, so
            // counting only active children keeps i aligned with the current choices.
            if (child.gameObject.activeInHierarchy)
            {
                child.GetChild(0).gameObject.SetActive(i == curCursorIndex);
                i++;
            }

        }
    }

    // Update is called once per frame
    void Update()
    {
        // Set to false after a press so one choice cannot fire twice; only Open sets it back.
        if (!enable)
        {
            return;
        }
            if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
            {
                AudioSEManager.GetInstance().OnCursorMove();
                curCursorIndex--;
                if (curCursorIndex < 0)
                {
                    curCursorIndex = choiceCount - 1;
                }
                RefreshCursor();
            }
            else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
            {
                AudioSEManager.GetInstance().OnCursorMove();
                curCursorIndex++;
                if (curCursorIndex >= choiceCount)
                {
                    curCursorIndex = 0;
                }
                RefreshCursor();
            }
            else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
            {
                OnPressEnter();
            }
            else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
            {
                OnPressCancel();
            }
        

    }

    private void OnPressCancel()
    {
        AudioSEManager.GetInstance().OnCursorCancel();
        enable = false;
        // B always runs the second choice's action, whatever the cursor position.
        choiceList[1].action();
    }

    private void OnPressEnter()
    {
        AudioSEManager.GetInstance().OnCursorOK();
        enable = false;
        choiceList[curCursorIndex].action();
    }

    private void ClearOld()
    {
        foreach (Transform child in choicePanel)
        {
            if (child.gameObject.activeSelf)
            {
                child.gameObject.SetActive(false);
                GameObject.Destroy(child.gameObject);
            }

        }
    }

    public void Close()
    {
        // Only hides the panel; the clones are removed on the next Open.
        gameObject.SetActive(false);
    }

}
