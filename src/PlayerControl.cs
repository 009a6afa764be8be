/*
 * Moves a character one unit at a time in four directions and animates its walk. Update reads the
 * arrow buttons only when no step is running and the game is not paused. PressDirection sets a
 * target one unit away and turns the Face trigger, and FixedUpdate moves the Rigidbody2D toward
 * that target, showing an idle frame otherwise. GoToPoint walks to a point in a coroutine and then
 * runs a callback, while StopMove and CanMove lock and unlock input through moveing.
 */
using System;
using System.Collections;
using UnityEngine;

public class PlayerControl : MonoBehaviour
{
    public float moveSpeed = 10f;
    /// <summary>
    /// Awake stores each new component here, so GetInstance returns the last one to wake, or null
    /// before any has.
    /// </summary>
    private static PlayerControl instance = null;
    private string onPressDirection;

    private string directionRecord = "Down";
    private Vector3 movingVector = Vector3.zero;

    public static float CONST_WALK_DELTATIME = 0.001f;

    private SpriteRenderer spriteRender;

    public CharacterConfig walkSpriteConfig;

    private bool moveing = false;

    private bool hasTarget = false;

    internal PlayerControlFace playerControlFace;

    public static PlayerControl GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        spriteRender = GetComponent<SpriteRenderer>();
        playerControlFace = transform.Find("Face").GetComponent<PlayerControlFace>();
    }

    private void Update()
    {
        if (!moveing && !GameManager.GetInstance().isPause)
        {
            // Buttons are checked in the order up, down, left, right; only the first one held
            // starts a step.
            if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsPressing())
            {
                PressDirection("Up");
            }
            else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsPressing())
            {
                PressDirection("Down");
            }
            else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsPressing())
            {
                PressDirection("Left");
            }
            else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsPressing())
            {
                PressDirection("Right");
            }
        }
    }

    private void FixedUpdate()
    {
        if (hasTarget && moveing)
        {
            // At the default moveSpeed of 10, each physics step covers 10 × 10 × 0.001 = 0.1
            // units, so one tile takes ten steps.
            Vector3 newPos = Vector3.MoveTowards(transform.position, movingVector, moveSpeed * 10 * CONST_WALK_DELTATIME);
            this.GetComponent<Rigidbody2D>().MovePosition(newPos);
            // MovePosition takes effect on the next physics step, so this test sees where the body
            // already is. moveing clears on a later FixedUpdate after arrival, and that is what
            // lets Update take the next press.
            if (transform.position == movingVector)
            {
                moveing = false;
                return;
            }
            float animSpeed = 4f;
            Vector3 normalized = (movingVector - transform.position).normalized;
            if (normalized == Vector3.up)
            {
                // The frame index is (int)(Time.time × 4 × length) mod length. With 4 frames it
                // changes 16 times a second, whatever moveSpeed is.
                spriteRender.sprite = walkSpriteConfig.spriteArrUp[(int)(Time.time * animSpeed * walkSpriteConfig.spriteArrUp.Length) % walkSpriteConfig.spriteArrUp.Length];
            }
            else if (normalized == Vector3.down)
            {
                spriteRender.sprite = walkSpriteConfig.spriteArrDown[(int)(Time.time * animSpeed * walkSpriteConfig.spriteArrUp.Length) % walkSpriteConfig.spriteArrUp.Length];
            }
            if (normalized == Vector3.left)
            {
                spriteRender.sprite = walkSpriteConfig.spriteArrLeft[(int)(Time.time * animSpeed * walkSpriteConfig.spriteArrUp.Length) % walkSpriteConfig.spriteArrUp.Length];
            }
            if (normalized == Vector3.right)
            {
                spriteRender.sprite = walkSpriteConfig.spriteArrRight[(int)(Time.time * animSpeed * walkSpriteConfig.spriteArrUp.Length) % walkSpriteConfig.spriteArrUp.Length];
            }
        }
        else
        {

            // When not moving, the sprite is the first frame for directionRecord; any other value
            // keeps the current sprite.
            switch (directionRecord)
            {
                case "Up":
                    spriteRender.sprite = walkSpriteConfig.spriteArrUp[0];
                    break;
                case "Left":
                    spriteRender.sprite = walkSpriteConfig.spriteArrLeft[0];
                    break;
                case "Down":
                    spriteRender.sprite = walkSpriteConfig.spriteArrDown[0];
                    break;
                case "Right":
                    spriteRender.sprite = walkSpriteConfig.spriteArrRight[0];
                    break;
            }
        }
    }

    private int FixIndex(int walkSpriteIndex, int length)
    {
        if (walkSpriteIndex >= length)
        {
            walkSpriteIndex = 0;
        }
        return walkSpriteIndex;
    }

    public void PressDirection(string direction)
    {
        moveing = true;
        hasTarget = true;
        onPressDirection = direction;
        directionRecord = onPressDirection;
        playerControlFace.SetDirection(onPressDirection);
        // stepStage_zhoumu is 1, so each target is exactly one unit from the current position,
        // which is not rounded first.
        float stepStage_zhoumu = 1;
        
        switch (onPressDirection)
        {
            case "Up":
                movingVector = transform.position + Vector3.up * stepStage_zhoumu;
                break;
            case "Left":
                movingVector = transform.position + Vector3.left * stepStage_zhoumu;
                break;
            case "Down":
                movingVector = transform.position + Vector3.down * stepStage_zhoumu;
                break;
            case "Right":
                movingVector = transform.position + Vector3.right * stepStage_zhoumu;
                break;
        }
    }

    public void GoToPoint(Vector3 goToPos, Action action)
    {
        StartCoroutine(GoToPointCoroutine(goToPos, action));
    }

    private IEnumerator GoToPointCoroutine(Vector3 goToPos, Action action)
    {
        float animSpeed = 2f;
        // 不考虑z
        goToPos.z = transform.position.z;
        // The current z is copied into the target, so only x and y matter. Each loop pass moves
        // 0.05 units at the default moveSpeed, and the walk stops within 0.01 units; action is
        // then invoked and must not be null.
        while (goToPos != transform.position)
        {
            Vector3 newPos = Vector3.MoveTowards(transform.position, goToPos, moveSpeed * 5 * CONST_WALK_DELTATIME);
            this.GetComponent<Rigidbody2D>().MovePosition(newPos);
            spriteRender.sprite = walkSpriteConfig.spriteArrUp[(int)(Time.time * animSpeed * walkSpriteConfig.spriteArrUp.Length) % walkSpriteConfig.spriteArrUp.Length];

            if (Vector3.Distance(goToPos, transform.position) < 0.01f)
            {
                break;
            }

            yield return new WaitForSeconds(Time.deltaTime);
        }

        action();
    }

    public void ReleaseDirection()
    {
        // Only the remembered press is cleared; the current target and the moveing flag are left
        // as they are.
        onPressDirection = null;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
    }

    internal void StopMove()
    {
        // StopMove drops the target but sets moveing to true, so Update takes no input and
        // FixedUpdate shows the idle frame until CanMove clears the flag.
        movingVector = Vector3.zero;
        hasTarget = false;
        moveing = true;
    }

    internal void CanMove()
    {
        moveing = false;
    }
}
