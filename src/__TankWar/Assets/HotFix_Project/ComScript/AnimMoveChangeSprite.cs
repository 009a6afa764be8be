/*
 * Moves a sprite from startPos to targetPos in a coroutine, looping spriteMoveArr as a walk
 * animation, then calls the finish callback. Init sets the endpoints and speed and clears any rear
 * rise. RiseFromRear, called after Init, switches the motion to the arc from RearLaunchPath and
 * tilts the sprite along its travel direction. AnimStart caches the SpriteRenderer and starts the
 * coroutine, which flips the sprite toward the target before it moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimMoveChangeSprite : MonoBehaviour, I_Anim
{
    public Sprite[] spriteMoveArr;
    internal Vector3 startPos;
    internal Vector3 targetPos;
    public float deltaTime = 0.1f;

    private SpriteRenderer spriteRenderer;
    private float speednum; // 飞行过程的速度，值越大越快
    private float rearRise = 0f;
    private Vector3 rearDirection;
    /// <summary>
    /// Stores the clearance and launch direction; a positive clearance makes the coroutine follow
    /// RearLaunchPath instead of a straight line. Init sets rearRise back to 0, so call this after
    /// Init.
    /// </summary>
    internal void RiseFromRear(float clearance, Vector3 direction)
    {
        rearRise = clearance;
        rearDirection = direction;
    }

    public void Init(Vector3 startPos, Vector3 targetPos, float speednum = 2f)
    {
        this.startPos = startPos;
        this.targetPos = targetPos;
        this.speednum = speednum;
        rearRise = 0f;
    }

    public void AnimStart(Action OnFinishAction)
    {
        spriteRenderer = transform.GetComponent<SpriteRenderer>();
        StartCoroutine(PlayAnimCoroutine(OnFinishAction));
    }

    private IEnumerator PlayAnimCoroutine(Action OnFinishAction)
    {
        // 控制角色朝向
        if (targetPos.x > startPos.x)
        {
            this.transform.GetComponent<SpriteRenderer>().flipX = true;
        }
        else
        {
            this.transform.GetComponent<SpriteRenderer>().flipX = false;
        }

        if (rearRise > 0f)
        {
            // SignedAngle from the sprite's facing (right when flipped, left otherwise) to the
            // launch direction gives the z rotation, so the sprite starts pointed along
            // rearDirection and is shown in that pose for one frame before moving.
            float rearAngle = UnityEngine.Vector2.SignedAngle(spriteRenderer.flipX ? UnityEngine.Vector2.right : UnityEngine.Vector2.left, rearDirection);
            this.transform.SetPositionAndRotation(startPos, UnityEngine.Quaternion.Euler(0f, 0f, rearAngle));
            yield return null;
        }

        float speed = ConstantSet.deltaTime * speednum; // 最大为1，值越大速度越快
        float timer = 0;
        float process = 0;
        int moveSpriteIndex = 0;
        while (true)
        {
            timer += Time.deltaTime;
            if (timer >= this.deltaTime)
            {
                timer = 0;
                // Wrapping the index loops the frames: with three sprites they run 0, 1, 2, 0 and
                // so on, one step per deltaTime seconds.
                moveSpriteIndex = moveSpriteIndex % this.spriteMoveArr.Length;
                spriteRenderer.sprite = this.spriteMoveArr[moveSpriteIndex++];
            }

            if (process >= 1)
            {
                this.transform.position = targetPos;
                break;
            }
            else
            {
                process += speed;
                if (rearRise > 0f)
                {
                    (Vector3 arcPos, Vector3 moveDirection) = TorsaVia.WorldBoss.ApprovedVehicleVisual.RearLaunchPath(
                        startPos,
                        targetPos,
                        rearRise,
                        process,
                        rearDirection);
                    float arcAngle = UnityEngine.Vector2.SignedAngle(spriteRenderer.flipX ? UnityEngine.Vector2.right : UnityEngine.Vector2.left, moveDirection);
                    this.transform.SetPositionAndRotation(arcPos, UnityEngine.Quaternion.Euler(0f, 0f, arcAngle));
                }
                else
                {
                    // Vector2.Lerp drops z, so the sprite moves at z 0 until the final snap to
                    // targetPos.
                    this.transform.position = Vector2.Lerp(startPos, targetPos, process);
                }
                yield return new WaitForFixedUpdate();
            }
        }


        yield return new WaitForFixedUpdate();
        OnFinishAction();
    }
}
