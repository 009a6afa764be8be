/*
 * Runs scripted story actions as coroutines on one scene instance: single-tile walks and turns for
 * player, NPC or follower objects, timed waits, and the pause and story flags around a scene.
 * HandleMovement plays a list of moves one at a time, with each step's finish callback starting
 * the next, and calls onfinish once the list is used up. The static helpers reach the instance set
 * in Awake, so a StoryHelper must be in the scene and awake before any of them run; otherwise
 * GetInstance returns null and the call throws. OnStart and OnEnd bracket a scene by setting
 * GameManager.isPause and isStorying together.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoryHelper : MonoBehaviour
{
    private static StoryHelper instance;

    /// <summary>
    /// Units per second; a one-unit step therefore takes about 0.25 s.
    /// </summary>
    private float moveSpeed = 4f;

    /// <summary>
    /// True while a story scene runs; set by OnStart, cleared by OnEnd, and also written directly
    /// by other story scripts.
    /// </summary>
    internal bool isStorying = false;

    public static StoryHelper GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
    }
    

    /// <summary>
    /// Turns mover to a direction without moving it. It picks that direction's sprite array from
    /// the first control found, checking player, then NPC, then follower, and hands it to the
    /// coroutine. Callers here pass only Up, Left, Down or Right.
    /// </summary>
    private void FaceDire(GameObject mover, string directionRecord, UnityEngine.Events.UnityAction onfinish)
    {
        PlayerContorlNew playerControl = mover.GetComponent<PlayerContorlNew>();
        NpcControl npcControl = mover.GetComponent<NpcControl>();
        TeamFollowerControl teamControl = mover.GetComponent<TeamFollowerControl>();
        Sprite[] spriteArray = null;
        Vector3 direDir = Vector3.zero;
        switch (directionRecord)
        {
            case "Up":
                direDir = Vector3.up;
                if (playerControl != null)
                {
                    spriteArray = playerControl.spriteArrUp;
                }
                else if (npcControl != null)
                {
                    spriteArray = npcControl.spriteArr.spriteArrUp;
                }
                else if (teamControl != null)
                {
                    spriteArray = teamControl.spriteArrUp;
                }

                break;

            case "Left":
                direDir = Vector3.left;
                if (playerControl != null)
                {
                    spriteArray = playerControl.spriteArrLeft;
                }
                else if (npcControl != null)
                {
                    spriteArray = npcControl.spriteArr.spriteArrLeft;
                }
                else if (teamControl != null)
                {
                    spriteArray = teamControl.spriteArrLeft;
                }

                break;

            case "Down":
                direDir = Vector3.down;
                if (playerControl != null)
                {
                    spriteArray = playerControl.spriteArrDown;
                }
                else if (npcControl != null)
                {
                    spriteArray = npcControl.spriteArr.spriteArrDown;
                }
                else if (teamControl != null)
                {
                    spriteArray = teamControl.spriteArrDown;
                }

                break;

            case "Right":
                direDir = Vector3.right;
                if (playerControl != null)
                {
                    spriteArray = playerControl.spriteArrRight;
                }
                else if (npcControl != null)
                {
                    spriteArray = npcControl.spriteArr.spriteArrRight;
                }
                else if (teamControl != null)
                {
                    spriteArray = teamControl.spriteArrRight;
                }

                break;
        }

        StartCoroutine(FaceDireCoroutine(mover, spriteArray, onfinish));
    }

    /// <summary>
    /// Shows the array's first frame on the SpriteRenderer of mover's first child, then holds 0.3 s
    /// before continuing, so a turn inside a move list takes that long.
    /// </summary>
    private System.Collections.IEnumerator FaceDireCoroutine(GameObject mover, Sprite[] spriteArr, UnityEngine.Events.UnityAction onfinish)
    {
        mover.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = spriteArr[0];
        yield return new WaitForSeconds(0.3f);
        onfinish.Invoke();
    }

    /// <summary>
    /// Walks mover exactly one unit in a direction. The sprite array is chosen as in FaceDire. The
    /// target is the current position plus the unit vector with z kept, e.g. (-2.5, -8.5, 0) with
    /// Left gives (-3.5, -8.5, 0), and it is written to a player or follower control before the
    /// coroutine moves the object.
    /// </summary>
    public void MoveStep(GameObject mover, string directionRecord, UnityEngine.Events.UnityAction onfinish)
    {
        PlayerContorlNew playerControl = mover.GetComponent<PlayerContorlNew>();
        NpcControl npcControl = mover.GetComponent<NpcControl>();
        TeamFollowerControl teamControl = mover.GetComponent<TeamFollowerControl>();
        Sprite[] spriteArray = null;
        Vector3 direDir = Vector3.zero;
        switch (directionRecord)
        {
            case "Up":
                direDir = Vector3.up;
                if (playerControl != null)
                {
                    spriteArray = playerControl.spriteArrUp;
                }
                else if (npcControl != null)
                {
                    spriteArray = npcControl.spriteArr.spriteArrUp;
                }
                else if (teamControl != null)
                {
                    spriteArray = teamControl.spriteArrUp;
                }

                break;

            case "Left":
                direDir = Vector3.left;
                if (playerControl != null)
                {
                    spriteArray = playerControl.spriteArrLeft;
                }
                else if (npcControl != null)
                {
                    spriteArray = npcControl.spriteArr.spriteArrLeft;
                }
                else if (teamControl != null)
                {
                    spriteArray = teamControl.spriteArrLeft;
                }

                break;

            case "Down":
                direDir = Vector3.down;
                if (playerControl != null)
                {
                    spriteArray = playerControl.spriteArrDown;
                }
                else if (npcControl != null)
                {
                    spriteArray = npcControl.spriteArr.spriteArrDown;
                }
                else if (teamControl != null)
                {
                    spriteArray = teamControl.spriteArrDown;
                }

                break;

            case "Right":
                direDir = Vector3.right;
                if (playerControl != null)
                {
                    spriteArray = playerControl.spriteArrRight;
                }
                else if (npcControl != null)
                {
                    spriteArray = npcControl.spriteArr.spriteArrRight;
                }
                else if (teamControl != null)
                {
                    spriteArray = teamControl.spriteArrRight;
                }

                break;
        }

        Vector3 targetPosition = new Vector3(mover.transform.position.x + direDir.x * 1, mover.transform.position.y + direDir.y * 1, mover.transform.position.z);
        // NpcControl gets no target written; for NPCs only the transform moves.
        if (playerControl != null)
        {
            playerControl.targetPosition = targetPosition;
        }

        if (teamControl != null)
        {
            teamControl.targetPosition = targetPosition;
        }

        StartCoroutine(MoveStepCoroutine(mover, targetPosition, directionRecord, spriteArray, onfinish));
    }

    /// <summary>
    /// Steps the transform toward the target once per fixed update at moveSpeed and swaps walk
    /// frames every 0.1 s of accumulated delta time, then calls onfinish once the position equals
    /// the target.
    /// </summary>
    private System.Collections.IEnumerator MoveStepCoroutine(GameObject mover, Vector3 targetPosition, string directionRecord, Sprite[] spriteArr, UnityEngine.Events.UnityAction onfinish)
    {
        var timer = 0f;
        var currentSpriteIndex = 0;

        while (true)
        {
            timer += Time.deltaTime;

            // Checked before moving, so a zero offset, as for an unrecognised direction, finishes
            // at once without touching the null sprite array.
            if (mover.transform.position == targetPosition)
            {
                break;
            }

            // MoveTowards never overshoots and lands exactly on the target on the last step, which
            // lets the equality check end the loop.
            mover.transform.position = Vector3.MoveTowards(mover.transform.position, targetPosition, moveSpeed * Time.deltaTime);
            if (timer >= 0.1f)
            {
                timer = 0;
                // Cycles 1, 2, 3, 0, so the array needs at least four sprites and the first walk
                // frame shown is index 1.
                currentSpriteIndex = (currentSpriteIndex + 1) % 4;
                UpdateSprite(mover, directionRecord, spriteArr, currentSpriteIndex);
            }

            yield return new WaitForFixedUpdate();
        }

        onfinish.Invoke();
    }

    /// <summary>
    /// Sets one walk frame on mover's first child; while GameManager.isFrozenStep is true every
    /// call shows frame 0, so the object slides without animating.
    /// </summary>
    internal void UpdateSprite(GameObject mover, string directionRecord, Sprite[] spriteArr, int currentSpriteIndex)
    {
        SpriteRenderer spriteRenderer = mover.transform.GetChild(0).GetComponent<SpriteRenderer>();
        if(GameManager.GetInstance().isFrozenStep)
        {
            currentSpriteIndex = 0;
        }

        spriteRenderer.sprite = spriteArr[currentSpriteIndex];
    }

    /// <summary>
    /// Same as the other overload with the last two parameters swapped.
    /// </summary>
    public static void HandleMovement(GameObject obj, List<MovementType> movementList, UnityEngine.Events.UnityAction onfinish)
    {
        HandleMovement(obj, onfinish, movementList);
    }

    /// <summary>
    /// Consumes movementList from the front, so the caller's list is emptied as the moves run. Each
    /// move's finish callback re-enters this method with the shrinking list, and a null or empty
    /// list calls onfinish straight away, which ends the chain. For example, [MoveLeft, FaceUp]
    /// walks one tile left, turns up for 0.3 s, then calls onfinish.
    /// </summary>
    public static void HandleMovement(GameObject obj, UnityEngine.Events.UnityAction onfinish, List<MovementType> movementList)
    {
        GetInstance().InitData();
        if (movementList == null)
        {
            onfinish.Invoke();
            return;
        }

        if (movementList.Count <= 0)
        {
            onfinish.Invoke();
            return;
        }

        MovementType move = movementList[0];
        movementList.RemoveAt(0);
        switch (move)
        {
            case MovementType.MoveUp:
                GetInstance().MoveStep(obj, "Up", () =>
                {
                    HandleMovement(obj, onfinish, movementList);
                });
                break;

            case MovementType.MoveLeft:
                GetInstance().MoveStep(obj, "Left", () =>
                {
                    HandleMovement(obj, onfinish, movementList);
                });
                break;

            case MovementType.MoveRight:
                GetInstance().MoveStep(obj, "Right", () =>
                {
                    HandleMovement(obj, onfinish, movementList);
                });
                break;

            case MovementType.MoveDown:
                GetInstance().MoveStep(obj, "Down", () =>
                {
                    HandleMovement(obj, onfinish, movementList);
                });
                break;

            case MovementType.FaceUp:
                GetInstance().FaceDire(obj, "Up", () =>
                {
                    HandleMovement(obj, onfinish, movementList);
                });
                break;

            case MovementType.FaceLeft:
                GetInstance().FaceDire(obj, "Left", () =>
                {
                    HandleMovement(obj, onfinish, movementList);
                });
                break;

            case MovementType.FaceRight:
                GetInstance().FaceDire(obj, "Right", () =>
                {
                    HandleMovement(obj, onfinish, movementList);
                });
                break;

            case MovementType.FaceDown:
                GetInstance().FaceDire(obj, "Down", () =>
                {
                    HandleMovement(obj, onfinish, movementList);
                });
                break;
        }
    }

    private void InitData()
    {
    }

    /// <summary>
    /// Sets flags rather than counting calls, so two OnStart calls in a row are undone by a single
    /// OnEnd.
    /// </summary>
    internal static void OnStart()
    {
        GameManager.GetInstance().isPause = true;
        GetInstance().isStorying = true;
    }

    internal static void OnEnd()
    {
        GameManager.GetInstance().isPause = false;
        GetInstance().isStorying = false;
    }

    /// <summary>
    /// Calls onfinish after the given seconds; the coroutine runs on this helper's GameObject, so
    /// deactivating or destroying it drops pending callbacks.
    /// </summary>
    internal static void Wait(float time, UnityEngine.Events.UnityAction onfinish)
    {
        GetInstance().WaitCommon(time, onfinish);
    }

    private void WaitCommon(float time, UnityEngine.Events.UnityAction onfinish)
    {
        StartCoroutine(WaitCoroutine(time, onfinish));
    }

    private System.Collections.IEnumerator WaitCoroutine(float time, UnityEngine.Events.UnityAction onfinish)
    {
        yield return new WaitForSeconds(time);
        onfinish.Invoke();
    }

    /// <summary>
    /// Maps an exact unit direction to its Move type; any other vector, such as zero, a diagonal or
    /// (0, 2), falls through to FaceUp.
    /// </summary>
    internal static MovementType GetMovementType(Vector2 dire)
    {
        if (dire == Vector2.up)
        {
            return MovementType.MoveUp;
        }

        if (dire == Vector2.down)
        {
            return MovementType.MoveDown;
        }

        if (dire == Vector2.left)
        {
            return MovementType.MoveLeft;
        }

        if (dire == Vector2.right)
        {
            return MovementType.MoveRight;
        }

        return MovementType.FaceUp;
    }
}
