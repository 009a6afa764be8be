/*
 * Typewriter dialog box: Open shows the panel and types content into the Main/Content text one
 * character per fixed update. A or B first cuts the typing short and later confirms. onFinishAnim
 * runs once per typing run, either on a press or when the last character appears, and onFinishTalk
 * runs on a press after typing ends. The Tip marker is hidden while typing and shown afterwards
 * only when needTip is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SkillAsidePanel : MonoBehaviour
{
    private bool isAniming = false;
    private Text textAniming;
    private string contetnAniming;
    private UnityAction onFinishTalk;
    private UnityAction onFinishAnim;

    private bool needTip = false;

    // Update is called once per frame
    public void Update() {
        if (this.gameObject.activeSelf) {
            if (InputManager.GetInstance().myJoystickController.aBtn.IsClick()) {
                PressEnter();
                return;
            }
            if (InputManager.GetInstance().myJoystickController.bBtn.IsClick()) {
                PressEnter();
                return;
            }
        }
    }

    public void PressEnter() {
        AudioSEManager.GetInstance().OnCursorOK();
        // While typing, a press only ends the animation; the coroutine sees isAniming cleared,
        // breaks out and shows the full text.
        if (isAniming) {
            isAniming = false;
            onFinishAnim();
        } else {
            onFinishTalk();
        }
    }

    /// <summary>
    /// 打开对话框
    /// </summary>
    public void Open(string content, UnityAction onFinishAnim, UnityAction onFinishTalk, bool needTip = true) {
        this.gameObject.SetActive(true);
        this.needTip = needTip;
        this.onFinishTalk = onFinishTalk;
        this.onFinishAnim = onFinishAnim;
        foreach (Transform t in transform) {
            if (t.name.Equals("Main")) {
                foreach (Transform tt in t) {
                    if (tt.name.Equals("Content")) {
                        tt.GetChild(0).GetComponent<Text>().text = "";
                        StartCoroutine(HandleTextAnim(tt.GetChild(0).GetComponent<Text>(), content));
                    }
                }
            }
        }
    }

    IEnumerator HandleTextAnim(Text text, string content) {
        //设置为长对话框
        RectTransform rectTransform = text.transform.parent.GetComponent<RectTransform>();
        // Sets the content box height to 370 each time.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 370);

        EnableTip(false);
        isAniming = true;
        textAniming = text;
        contetnAniming = content;
        char[] chars = content.ToCharArray();
        string str = "";
        for (int i = 0; i < chars.Length; i++) {
            if (!isAniming) {        //如果isAniming改变了 说明禁止掉了
                break;
            }
            str += chars[i];
            text.text = str;
            // One fixed update per character, so a 30-character line takes 30 physics steps.
            yield return new WaitForFixedUpdate();
        }
        text.text = content;
        // Checked again so that onFinishAnim is not called a second time when a press already
        // ended the typing.
        if (isAniming) {
            isAniming = false;
            onFinishAnim();
        }
        textAniming = null;
        contetnAniming = null;
        EnableTip(true);
    }

    private void EnableTip(bool v) {
        // With needTip false, the tip stays hidden even after typing ends.
        if (needTip) {
            transform.Find("Main").Find("Tip").gameObject.SetActive(v);
        }else {
            transform.Find("Main").Find("Tip").gameObject.SetActive(false);
        }
    }

    public void Close() {
        this.gameObject.SetActive(false);
    }
}
