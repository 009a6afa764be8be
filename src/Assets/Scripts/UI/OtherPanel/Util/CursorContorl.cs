/*
 * Moves a UI cursor over a grid of target Transforms with the joystick arrows, wrapping at the
 * edges. It slides between cells and plays move and OK sounds from a sibling AudioSource. Init
 * must run before Active, because Update relies on the grid, the callbacks and the AudioSource
 * that Init sets. Pressing A reports the current cell to the OK callback.
 */
using UnityEngine;
using UnityEngine.Events;

public class CursorContorl : MonoBehaviour
{
    public AudioClip moveAC;
    public AudioClip okAC;

    AudioSource audioSource;

    bool active;
    Transform[][] cursorMap;

    Vector2Int cursorPos = Vector2Int.zero;
    Vector2Int mapSize = Vector2Int.zero;

    UnityAction<Vector2Int> onOkClickAction;
    UnityAction<Vector2Int> onMoveAction;

    public void Init(Transform[][] cursorMap, UnityAction<Vector2Int> onOkClickAction, UnityAction<Vector2Int> onMoveAction)
    {
        this.onOkClickAction = onOkClickAction;
        this.onMoveAction = onMoveAction;

        audioSource = GetComponent<AudioSource>();
        this.cursorMap = cursorMap;
        // x is the number of outer arrays and y the length of the first one, so every inner array
        // needs at least that many entries.
        mapSize = new Vector2Int(cursorMap.Length, cursorMap[0].Length);
        RefreshCursor();
    }

    public void Active()
    {
        gameObject.SetActive(true);
        active = true;
    }
    public void DisActive()
    {
        gameObject.SetActive(false);
        active = false;
    }


    void Update()
    {
        if (!active) return;

        // Only one input is handled per frame, checked in the order up, down, left, right, then A.
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            newpos.y -= 1;
            // Wrap-around: moving up from row 0 goes to the last row.
            if (newpos.y < 0)
            {
                newpos.y = mapSize.y - 1;
            }
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            newpos.y += 1;
            if (newpos.y >= mapSize.y)
            {
                newpos.y = 0;
            }
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            newpos.x -= 1;
            if (newpos.x < 0)
            {
                newpos.x = mapSize.x - 1;
            }
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            Vector2Int newpos = new Vector2Int(cursorPos.x, cursorPos.y);
            newpos.x += 1;
            if (newpos.x >= mapSize.x)
            {
                newpos.x = 0;
            }
            OnMoveCursor(newpos);
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            OnPressOK();
        }
    }

    void OnPressOK()
    {
        PlaySE(okAC);
        onOkClickAction.Invoke(cursorPos);
    }

    /// <summary>
    /// The move callback gets the target cell at once, but cursorPos changes only when the
    /// animation ends. A press during the slide starts from the old cell, and A reports the old
    /// cell.
    /// </summary>
    void OnMoveCursor(Vector2Int newpos)
    {
        onMoveAction.Invoke(newpos);
        PlaySE(moveAC);
        StartCoroutine(CursorAnim(newpos));
    }

    void PlaySE(AudioClip ac)
    {
        // Assigning a new clip and playing restarts the source, so a new sound cuts off the
        // previous one.
        audioSource.clip = ac;
        audioSource.Play();
    }

    void RefreshCursor()
    {
        Transform t = cursorMap[cursorPos.x][cursorPos.y];
        transform.localPosition = TransformUtil.GetUICursorPos(t);
    }

    /// <summary>
    /// Slides about 0.2 s, as i grows by 5 per second, stepping once per fixed update. Then it
    /// snaps exactly onto the target cell. Moving to the same cell just snaps.
    /// </summary>
    System.Collections.IEnumerator CursorAnim(Vector2Int newpos)
    {
        if (newpos != cursorPos)
        {
            Transform oldpostf = cursorMap[cursorPos.x][cursorPos.y];
            Transform newpostf = cursorMap[newpos.x][newpos.y];
            Vector3 startpos = TransformUtil.GetUICursorPos(oldpostf);
            Vector3 endpos = TransformUtil.GetUICursorPos(newpostf);
            float i = 0;
            while (i < 1)
            {
                // Writing a Vector2 to localPosition sets z to 0 during the slide.
                Vector2 curpos = Vector2.Lerp(startpos, endpos, i);
                transform.localPosition = curpos;
                i += Time.deltaTime * 5;
                yield return new WaitForFixedUpdate();
            }
        }
        cursorPos = newpos;
        RefreshCursor();
    }
}
