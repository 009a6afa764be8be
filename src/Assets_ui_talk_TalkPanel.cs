/*
 * Types a line of dialogue one character per physics step and reports progress through two
 * callbacks. onFinishAnim fires when the whole text is on screen, and onFinishTalk fires when A or
 * B is pressed after that. Open resets state, fills the name, picks one of two content layouts
 * depending on whether a portrait sprite is given, and starts the typing coroutine. A press during
 * typing jumps to the full text instead of advancing. Every Open and Close increments
 * dialogueGeneration, so leftover work from an earlier line does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TalkPanel : MonoBehaviour
{
    static TalkPanel instance;
    static public TalkPanel GetInstance()
    {
        return instance;
    }
    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }
    private bool isAniming = false;
    private Text textAniming = null;
    private string contetnAniming = null;
    private Coroutine typing = null;
    /// <summary>
    /// The coroutine and FinishAnimation compare their captured value with this one and stop when
    /// it has changed.
    /// </summary>
    private int dialogueGeneration = 0;
    private UnityAction onFinishTalk = null;
    private UnityAction onFinishAnim = null;

    // Update is called once per frame
    public void Update()
    {
        if (gameObject.activeSelf)
        {
            if (InputManager.GetInstance().myJoystickController.aBtn.IsClick() || InputManager.GetInstance().myJoystickController.bBtn.IsClick())
            {
                PressEnter();
            }
        }
    }
    public void PressEnter()
    {
        if (!gameObject.activeInHierarchy) return;
        if (isAniming)
        {
            // The first press while typing stops the coroutine and shows the full text, which also
            // fires onFinishAnim; a second press is needed to fire onFinishTalk.
            if (typing != null) StopCoroutine(typing);
            typing = null;
            FinishAnimation(dialogueGeneration);
            return;
        }
        // The callback is cleared before it runs, so it fires at most once. A callback that calls
        // Open for the next line also keeps the new onFinishTalk that Open stores.
        var cb = onFinishTalk;
        onFinishTalk = null;
        cb?.Invoke();
    }
    private void FinishAnimation(int generation)
    {
        // A call for an older line after Open has moved on leaves the new line untouched.
        if (generation != dialogueGeneration) return;

        if (textAniming != null)
            textAniming.text = contetnAniming;

        isAniming = false;
        textAniming = null;
        contetnAniming = null;
        EnableTip(true);
        var cb = onFinishAnim;
        onFinishAnim = null;
        cb?.Invoke();
    }
    public void Open(Sprite sprite, string name, string content, UnityAction onFinishAnim, UnityAction onFinishTalk)
    {
        // Stopping coroutines and bumping the generation first keeps an unfinished line from
        // writing into the new one.
        StopAllCoroutines();
        typing = null;
        dialogueGeneration++;
        isAniming = false;

        enabled = true;
        gameObject.SetActive(true);

        this.onFinishTalk = onFinishTalk;
        this.onFinishAnim = onFinishAnim;
        foreach (Transform child in transform)
        {
            if (child.name.Equals("Main"))
            {
                foreach (Transform child1 in child)
                {

                    if (child1.name.Equals("Name"))
                    {
                        child1.GetChild(0).GetComponent<Text>().text = name;
                    }
                    else if (child1.name.Equals("Content"))
                    {
                        // Without a sprite, the text goes to content child 1 and the Look portrait
                        // is hidden; with one, child 0 is used and the portrait is shown.
                        if (sprite == null)
                        {
                            child1.GetChild(0).gameObject.SetActive(false);
                            child1.GetChild(1).gameObject.SetActive(true);
                            child1.GetChild(1).GetComponent<Text>().text = "";
                            typing = StartCoroutine(HandleTextAnim(child1.GetChild(1).GetComponent<Text>(), content, dialogueGeneration));
                        }
                        else
                        {
                            child1.GetChild(0).gameObject.SetActive(true);
                            child1.GetChild(1).gameObject.SetActive(false);
                            child1.GetChild(0).GetComponent<Text>().text = "";
                            typing = StartCoroutine(HandleTextAnim(child1.GetChild(0).GetComponent<Text>(), content, dialogueGeneration));
                        }
                    }
                    else if (child1.name.Equals("Look"))
                    {
                        if (sprite == null)
                        {
                            child1.gameObject.SetActive(false);
                        }
                        else
                        {
                            child1.gameObject.SetActive(true);
                            child1.GetComponent<Image>().sprite = sprite;
                        }
                    }
                }
            }
        }
    }
    private IEnumerator HandleTextAnim(Text text, string content, int generation)
    {
        EnableTip(false);
        // StartCoroutine runs this body up to its first yield, so for non-empty content isAniming
        // is already true when Open returns. The tip stays hidden until the line is finished.
        isAniming = true;
        textAniming = text;
        contetnAniming = content;
        string shown = "";
        foreach (char c in content)
        {
            if (generation != dialogueGeneration || !isAniming)
                yield break;
            shown += c;
            text.text = shown;
            // One character per fixed update, so a five-character line takes five fixed steps to
            // type.
            yield return new WaitForFixedUpdate();
        }
        typing = null;
        FinishAnimation(generation);
    }
    private void EnableTip(bool v)
    {
        transform.Find("Main").Find("Tip").gameObject.SetActive(v);
    }

    public void Close()
    {
        StopAllCoroutines();
        typing = null;
        dialogueGeneration++;
        isAniming = false;

        // Both callbacks are dropped without being invoked, and the generation bump above means no
        // pending animation can fire them later.
        onFinishTalk = null;
        onFinishAnim = null;
        textAniming = null;
        contetnAniming = null;

        gameObject.SetActive(false);
    }
}
