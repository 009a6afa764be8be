/*
 * Flies a sprite along a quadratic Bezier curve from startPos to targetPos, turning it to face its
 * direction of travel each fixed step, then calls the finish callback. Init builds the control
 * point from the angle field, so angle must be set before Init. The coroutine first places the
 * sprite at the start behind other sprites, waits one fixed step, then raises its sorting order
 * while it flies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

public class AnimParabola : MonoBehaviour, I_Anim
{
    [HideInInspector]
    public Vector3 startPos;
    [HideInInspector]
    public Vector3 targetPos;
    private Vector3 handlePos;

    private float speednum; // 飞行过程的速度，值越大越快
    public float angle;

    public void Init(Vector3 startPos, Vector3 targetPos, float speednum = 2f)
    {
        this.startPos = startPos;
        this.targetPos = targetPos;
        this.handlePos = GetHandlePos();
        this.speednum = speednum;
    }

    private Vector3 GetHandlePos()
    {
        // The control point sits at half the start-to-target distance from startPos, in the
        // direction given by angle.
        float distance = Vector3.Distance(startPos, targetPos) / 2;
        Vector2 v = MathUtil.GetVectorFromAngle(angle, distance);
        Vector3 v3 = new Vector3(v.x, v.y);
        return startPos + v3;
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
        Vector3 lastpos = startPos;
        while (true)
        {

            if (process >= 1)
            {
                this.transform.position = targetPos;
                break;
            }
            else
            {
                process += speed;
                this.transform.position = GetPoint(startPos, handlePos, targetPos, process);
                Vector3 deltapos = (this.transform.position - lastpos);
                deltapos.Normalize();
                this.transform.GetComponent<SpriteRenderer>().sortingOrder = 5;
                // Vector2.Angle is unsigned, from 0 to 180, so the sign comes from the height
                // change: moving right and up at 45 degrees gives -45.
                float angle = Vector2.Angle(Vector2.right, deltapos);
                if (this.transform.position.y > lastpos.y)
                {
                    angle = -angle;
                }
                this.transform.localEulerAngles = new Vector3(0, this.transform.localEulerAngles.y, angle);
                lastpos = this.transform.position;
                yield return new WaitForFixedUpdate();
            }
        }

        OnFinishAction();
    }

    /// <summary>
    /// Nested Lerp is a quadratic Bezier: with p0 (0,0), p1 (0,4), p2 (8,0) and t 0.5 the inner
    /// points are (0,2) and (4,2), giving (2,2); z is dropped.
    /// </summary>
    public Vector2 GetPoint(Vector2 p0, Vector2 p1, Vector2 p2, float t)
    {
        return Vector2.Lerp(Vector2.Lerp(p0, p1, t), Vector2.Lerp(p1, p2, t), t);
    }
}
