/*
 * Title-screen save menu with two cursors: a 2x2 command grid at the bottom and a list of three
 * save slots at the top. topMenuIndex -1 means the grid holds the cursor. Picking continue, clear
 * or copy stores the choice in topMenuType and moves the cursor to slot 0, where A runs the action
 * on the chosen slot and B returns to the grid. New game finds an empty slot and passes control to
 * the name entry panel. Slot labels come from SaveManager.LoadList and are rebuilt after each
 * delete or copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SavePanel : MonoBehaviour {

    /// <summary>
    /// Set in Awake; GetInstance returns the panel that woke most recently.
    /// </summary>
    private static SavePanel instance;

    private int topMenuIndex = -1;
    private Vector2Int cursorPosBottom = new Vector2Int(0, 0);
    /// <summary>
    /// The grid is 2 wide and 2 high, and the cursor wraps within it on both axes.
    /// </summary>
    private Vector2Int mapSizeBottom = new Vector2Int(2, 2);
    private string topMenuType = "";        //当前菜单类型 有continue clear copy

    public static SavePanel GetInstance() {
        return instance;
    }

    void Awake() {
        instance = this;
        // Starts hidden until Open is called.
        this.gameObject.SetActive(false);
    }

    public void Open() {
        topMenuIndex = -1;
        // Opens with the grid cursor on 01, the continue command.
        cursorPosBottom = new Vector2Int(0, 1);
        InitTop();
        InitBottom();
        topMenuType = "";
        RefreshCursor();
        RfreshTitle();
        this.gameObject.SetActive(true);
    }

    private void InitBottom() {
        Transform bottom = transform.Find("BottomMenu");
        int index = 0;
        foreach (Transform t in bottom) {
            t.GetChild(0).gameObject.SetActive(false);
            index++;
        }
    }

    private void RefreshCursor() {
        Transform top = transform.Find("TopMenu");
        int index = 0;
        foreach (Transform t in top) {
            t.GetChild(0).gameObject.SetActive(topMenuIndex == index);
            index++;
        }

        foreach (Transform t in transform.Find("BottomMenu")) {
            if (topMenuIndex >= 0) {
                t.GetChild(0).gameObject.SetActive(false);
            } else {
                // Bottom children are matched by name as x then y: cursor (1,0) lights the marker
                // on the child named "10".
                t.GetChild(0).gameObject.SetActive(t.gameObject.name.Equals(cursorPosBottom.x.ToString() + cursorPosBottom.y.ToString()));
            }
        }
    }

    private void InitTop() {
        Transform top = transform.Find("TopMenu");

        // Needs at least as many entries as TopMenu has children; each tuple fills the slot's two
        // text labels.
        List<(string , string)> valueTuples = SaveManager.LoadList();
        int index = 0;
        foreach (Transform t in top) {
            t.GetChild(0).gameObject.SetActive(false);
            t.GetChild(1).GetComponent<Text>().text = valueTuples[index].Item1;
            t.GetChild(2).GetComponent<Text>().text = valueTuples[index].Item2;
            index++;
        }
    }

    public void Close() {
        this.gameObject.SetActive(false);
    }

    void Update() {
        if(!this.gameObject.activeInHierarchy) {
            return;
        }
        // Handles one input per frame, in the order A, B, up, down, left, right; each branch
        // returns after acting.
        if(InputManager.GetInstance().myJoystickController.aBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressA();
            return;
        }
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorCancel();
            OnPressB();
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorMove();
            // In the slot list, up moves to the previous slot and wraps from 0 to 2.
            if(topMenuIndex >= 0) {
                topMenuIndex--;
                if (topMenuIndex < 0) {
                    topMenuIndex = 2;
                }
            } else {
                // In the grid, up raises y and wraps from 1 to 0; down does the reverse.
                Vector2Int newPos = new Vector2Int(cursorPosBottom.x, cursorPosBottom.y);
                newPos.y += 1;
                if (newPos.y >= mapSizeBottom.y) {
                    newPos.y = 0;
                }
                cursorPosBottom = newPos;
            }
            RefreshCursor();
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorMove();
            if (topMenuIndex >= 0) {
                topMenuIndex++;
                if (topMenuIndex >= 3) {
                    topMenuIndex = 0;
                }
            } else {
                Vector2Int newPos = new Vector2Int(cursorPosBottom.x, cursorPosBottom.y);
                newPos.y -= 1;
                if (newPos.y < 0) {
                    newPos.y = mapSizeBottom.y - 1;
                }
                cursorPosBottom = newPos;
            }
            RefreshCursor();
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorMove();
            // Left and right move only the grid cursor; in the slot list they just play the sound
            // and refresh.
            if (topMenuIndex < 0) {
                Vector2Int newPos = new Vector2Int(cursorPosBottom.x, cursorPosBottom.y);
                newPos.x -= 1;
                if (newPos.x < 0) {
                    newPos.x = mapSizeBottom.x - 1;
                }
                cursorPosBottom = newPos;
            }
            RefreshCursor();
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorMove();
            if (topMenuIndex < 0) {
                Vector2Int newPos = new Vector2Int(cursorPosBottom.x, cursorPosBottom.y);
                newPos.x += 1;
                if (newPos.x >= mapSizeBottom.x) {
                    newPos.x = 0;
                }
                cursorPosBottom = newPos;
            }
            RefreshCursor();
            return;
        }
    }

    /// <summary>
    /// Only leaves the slot list; in the grid, B has no effect.
    /// </summary>
    private void OnPressB() {
        if (topMenuIndex >= 0) {    //从操作菜单退出
            topMenuIndex = -1;
            RefreshCursor();
        }
    }

    /// <summary>
    /// 更新标题
    /// </summary>
    private void RfreshTitle(string title = null, string subtitle = null) {
        // With neither text given, the default title pair is restored; SaveVersionLimitTip relies
        // on this to clear its message.
        if(string.IsNullOrEmpty(title) && string.IsNullOrEmpty(subtitle)) {
            title = "重装机兵：沉默";
            subtitle = "METAL MAX MUTE";
        }
        Text subtitleT = transform.Find("Title").GetComponent<Text>();
        subtitleT.text = title;
        Text subtitle2T = transform.Find("Title").GetChild(0).GetComponent<Text>();
        subtitle2T.text = subtitle;
    }

    private void OnPressA() {
        if(topMenuIndex >= 0) {
            // An action on a slot with no save file does nothing and leaves the cursor where it
            // is.
            if ("continue".Equals(topMenuType)) {
                if (SaveManager.IsSaveFileExist(topMenuIndex)) {
                    SaveManager.Load(topMenuIndex);
                    // Only a save whose version equals SAVE_VERSION_LIMIT starts the Game scene;
                    // any other shows the incompatibility title for one second.
                    if (SaveManager.GetSavePlayer().saveVersion == ConstantSet.SAVE_VERSION_LIMIT) {
                        SceneManager.LoadScene(SceneID.Game);
                    } else {
                        StartCoroutine(SaveVersionLimitTip());
                    }
                }
            } else if ("clear".Equals(topMenuType)) {
                if (SaveManager.IsSaveFileExist(topMenuIndex)) {
                    SaveManager.Delete(topMenuIndex);
                    InitTop();
                    RefreshCursor();
                }
            } else if ("copy".Equals(topMenuType)) {
                if (SaveManager.IsSaveFileExist(topMenuIndex)) {
                    // A negative index means no slot is empty, so the copy is skipped.
                    int newIndex = SaveManager.FindFirstEmptySaveIndex();
                    if (newIndex >= 0) {
                        SaveManager.Copy(topMenuIndex, newIndex);
                        InitTop();
                        RefreshCursor();
                    }
                }
            }
            return;
        } else {
            // x then y: 00 new game, 01 continue, 10 clear, 11 copy.
            string key = cursorPosBottom.x.ToString() + cursorPosBottom.y.ToString();
            if ("00".Equals(key)) {
                // With no empty slot, new game does nothing.
                int index = SaveManager.FindFirstEmptySaveIndex();
                if (index >= 0) {
                    this.Close();
                    // The entered name and the chosen slot go to TitleManager.OnStartGame, and the
                    // title music switches to audioClip right away.
                    GetnamePanel.GetInstance().Open("main1", delegate (string inputName) {
                        TitleManager.GetInstance().OnStartGame(inputName, index);
                    });
                    TitleManager.GetInstance().GetComponent<AudioSource>().clip = TitleManager.GetInstance().audioClip;
                    TitleManager.GetInstance().GetComponent<AudioSource>().Play();
                }
            } else if ("01".Equals(key)) {
                topMenuType = "continue";
                topMenuIndex = 0;
                RefreshCursor();
            } else if ("10".Equals(key)) {
                topMenuType = "clear";
                topMenuIndex = 0;
                RefreshCursor();
            } else if ("11".Equals(key)) {
                topMenuType = "copy";
                topMenuIndex = 0;
                RefreshCursor();
            }
        }
    }

    /// <summary>
    /// Shows the incompatibility message for one second, then restores the default title.
    /// </summary>
    IEnumerator SaveVersionLimitTip() {
        RfreshTitle("存档不兼容", "SAVE NOT SUPPORT");
        yield return new WaitForSeconds(1f);
        RfreshTitle();
    }
}
