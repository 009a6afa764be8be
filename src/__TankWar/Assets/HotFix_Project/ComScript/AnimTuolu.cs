/*
 * Shows a sprite sequence at startPos and, once enough frames have played, launches the object in
 * a straight line to targetPos, tilted along that line, then calls the finish callback. Init
 * computes the tilt angle from the endpoints. The coroutine sets the facing rotation, plays
 * spriteMoveArr once and holds its last frame, and moves only after waitIndex + 1 frames have
 * shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimTuolu : MonoBehaviour, I_Anim
{
    public Sprite[] spriteMoveArr;
    internal Vector3 startPos;
    internal Vector3 targetPos;

    public float deltaTime = 0.1f;
    public int waitIndex = 5;

    private SpriteRenderer spriteRenderer;
    private float speednum; // 飞行过程的速度，值越大越快
    private float angle; // 角度

    public void Init(Vector3 startPos, Vector3 targetPos, float speednum = 2f)
    {
        this.startPos = startPos;
        this.targetPos = targetPos;
        this.speednum = speednum;

        // Example: start (0,0) and target (10,10) give an angle of 135, kept positive; start
        // (10,0) and target (0,10) give 45, which the x test negates to -45.
        Vector3 deltapos = (startPos - targetPos);
        deltapos.Normalize();
        angle = Vector2.Angle(Vector2.right, deltapos);
        if (startPos.y > targetPos.y)
        {
            angle = -angle;
        }

        if (startPos.x > targetPos.x)
        {
            angle = -angle;
        }
    }

    public void AnimStart(Action OnFinishAction)
    {
        spriteRenderer = transform.GetComponent<SpriteRenderer>();
        StartCoroutine(PlayAnimCoroutine(OnFinishAction));
    }

    private IEnumerator PlayAnimCoroutine(Action OnFinishAction)
    {


        // 控制角色朝向
        float rotationY = 0;
        if (targetPos.x > startPos.x)
        {
            rotationY = 360;
            this.transform.rotation = Quaternion.Euler(180, rotationY, 180);
        }
        else
        {
            rotationY = 180;
            this.transform.rotation = Quaternion.Euler(180, rotationY, 180);
        }
        this.transform.position = startPos;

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

                if (moveSpriteIndex < this.spriteMoveArr.Length)
                {
                    spriteRenderer.sprite = this.spriteMoveArr[moveSpriteIndex];
                    moveSpriteIndex++;
                }
            }

            // With the default waitIndex of 5 the object stays put until the sixth frame is shown;
            // spriteMoveArr must hold more than waitIndex sprites, or this branch never ends.
            if (moveSpriteIndex < waitIndex + 1)
            {
                yield return new WaitForFixedUpdate();
            }
            else
            {
                if (targetPos.x > startPos.x)
                {
                    this.transform.GetComponent<SpriteRenderer>().flipX = true;
                };
                this.transform.rotation = Quaternion.Euler(180, rotationY, angle + 180);
                if (process >= 1)
                {
                    this.transform.position = targetPos;
                    break;
                }
                else
                {
                    process += speed;
                    // Vector2.Lerp drops z, so the object flies at z 0 until the final snap to
                    // targetPos.
                    this.transform.position = Vector2.Lerp(startPos, targetPos, process);
                    yield return new WaitForFixedUpdate();
                }
            }


        }


        yield return new WaitForFixedUpdate();
        OnFinishAction();
    }
}
