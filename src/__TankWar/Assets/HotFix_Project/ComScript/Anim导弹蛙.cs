/*
 * Flies a sprite from startPos up to the fixed world point (0, 10, 0) during the first half of the
 * progress, then from there to targetPos during the second half, switching to sprite on the way
 * down, and then calls the finish callback. The sprite sits behind others for one fixed step and
 * is raised to sorting order 5 once it moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Anim导弹蛙 : MonoBehaviour, I_Anim
{
    [HideInInspector]
    public Vector3 startPos;
    [HideInInspector]
    public Vector3 targetPos;

    public Sprite sprite;

    private Vector3 handlePos;

    private float speednum; // 飞行过程的速度，值越大越快
    public float angle; // 角度

    public void Init(Vector3 startPos, Vector3 targetPos, float speednum = 2f)
    {
        this.startPos = startPos;
        this.targetPos = targetPos;
        this.handlePos = GetHandlePos();
        this.speednum = speednum;
    }

    private Vector3 GetHandlePos()
    {
        return new Vector3(0, 10, 0);
    }

    public void AnimStart(Action OnFinishAction)
    {
        StartCoroutine(PlayAnimCoroutine(OnFinishAction));
    }

    private IEnumerator PlayAnimCoroutine(Action OnFinishAction)
    {
        this.transform.GetComponent<SpriteRenderer>().sortingOrder = -5;
        this.transform.position = startPos;

        yield return new WaitForFixedUpdate();

        float speed = ConstantSet.deltaTime * speednum; // 最大为1，值越大速度越快
        float process = 0;
        while (true)
        {

            if (process >= 1)
            {
                this.transform.position = targetPos;
                break;
            }
            else if (process <= 0.5f)
            {
                // Example with speed 0.25: process goes to 0.25, then to 0.5 at the top. At 0.5
                // this branch still runs because the test comes before the increment, so process
                // becomes 0.75 and Lerp clamps t 1.5 to the top. At 1.0 the sprite reaches
                // targetPos with the new sprite.
                process += speed;
                this.transform.position = Vector3.Lerp(startPos, handlePos, process * 2);
                this.transform.GetComponent<SpriteRenderer>().sortingOrder = 5;
                yield return new WaitForFixedUpdate();
            }
            else
            {
                process += speed;
                this.transform.position = Vector3.Lerp(handlePos, targetPos, (process - 0.5f) * 2);
                this.transform.GetComponent<SpriteRenderer>().sortingOrder = 5;
                this.transform.GetComponent<SpriteRenderer>().sprite = sprite;
                yield return new WaitForFixedUpdate();
            }
        }

        OnFinishAction();
    }
}
