/*
 * Moves an object in a straight line from startPos to targetPos while its first child plays
 * shellArr once as an overlay and then hides, and calls the finish callback after arrival. Init
 * must run before AnimStart, which caches the child's SpriteRenderer and starts the coroutine. The
 * body and child sprites are flipped together to face the target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimMoveWithShell : MonoBehaviour, I_Anim
{
    public AudioClip animAC;

    public Vector3 startPos;
    public Vector3 targetPos;
    public float deltaTime = 0.1f;

    private float speednum; // 飞行过程的速度，值越大越快

    public Sprite[] shellArr;
    private SpriteRenderer shellSR;

    public void Init(Vector3 startPos, Vector3 targetPos, float speednum = 2f)
    {
        this.startPos = startPos;
        this.targetPos = targetPos;
        this.speednum = speednum;
    }


    public void AnimStart(Action OnFinishAction)
    {
        shellSR = transform.GetChild(0).GetComponent<SpriteRenderer>();
        StartCoroutine(PlayAnimCoroutine(OnFinishAction));
    }

    private IEnumerator PlayAnimCoroutine(Action OnFinishAction)
    {
        // 控制角色朝向

        if (targetPos.x > startPos.x)
        {
            this.transform.GetComponent<SpriteRenderer>().flipX = true;
            shellSR.flipX = true;
        }
        else
        {
            this.transform.GetComponent<SpriteRenderer>().flipX = false;
            shellSR.flipX = false;

        }

        float speed = ConstantSet.deltaTime * speednum; // 最大为1，值越大速度越快
        float timer = 0;
        float process = 0;
        int moveSpriteIndex = 0;
        while (true)
        {
            // Shell frames advance only while the child is active; after the last frame the next
            // tick deactivates it, so with four sprites the shell shows frames 0 to 3 and
            // disappears on the fifth tick.
            if (shellSR.gameObject.activeInHierarchy)
            {
                timer += Time.deltaTime;
                if (timer >= this.deltaTime)
                {
                    timer = 0;
                    if (moveSpriteIndex < this.shellArr.Length)
                    {
                        shellSR.sprite = this.shellArr[moveSpriteIndex];
                        moveSpriteIndex++;
                    }
                    else
                    {
                        shellSR.gameObject.SetActive(false);
                    }
                }
            }

            if (process >= 1)
            {
                this.transform.position = targetPos;
                break;
            }
            else
            {
                // process grows by ConstantSet.deltaTime times speednum each fixed step, and
                // Vector3.Lerp clamps it, so the last step lands on targetPos before the snap.
                process += speed;
                this.transform.position = Vector3.Lerp(startPos, targetPos, process);
                yield return new WaitForFixedUpdate();
            }
        }


        yield return new WaitForFixedUpdate();
        OnFinishAction();
    }
}
