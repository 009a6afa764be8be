/*
 * Moves the object in a straight line from startPos to targetPos, advancing by the same fraction
 * every FixedUpdate, then reports completion. Init sets both ends and the speed factor before
 * AnimStart, and the sprite flips to face the way it travels. Progress grows by
 * ConstantSet.deltaTime * speednum per fixed step, so travel time does not depend on distance. The
 * end is snapped exactly onto targetPos, and one more fixed step passes before the finish
 * callback.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using UnityEngine.XR;

// I_Anim is declared once, in ILRuntimeScript/Assets/HotUpdateScripts/BaseSystem/Common/Interfaces.cs.

public class AnimMove : MonoBehaviour, I_Anim
{
    //匀速直线运动
    public AudioClip animAC;//音乐
    public Vector3 startPos;//开始坐标
    public Vector3 targetPos;//结束坐标
    private float speednum;

    public void Init(Vector3 startPos,Vector3 targetPos,float speednum = 2)
    {
        this.startPos = startPos;
        this.targetPos = targetPos;
        this.speednum = speednum;
    }

    public void AnimStart(Action OnFinishAction) {

        StartCoroutine(this.PlayAnimCoroutine(OnFinishAction));
    }
    IEnumerator PlayAnimCoroutine(Action OnFinishAction)
    {
        //动画开始时，检测水平移动方向，修改并将对应的Flip值
        if (this.targetPos.x > this.startPos.x)
        {
            this.transform.GetComponent<SpriteRenderer>().flipX = true;
        }
        else
        {
            this.transform.GetComponent<SpriteRenderer>().flipX = false;
        }
        //移动速度
        float speed = ConstantSet.deltaTime * this.speednum;
        float process = 0;//当前过程
        while (true)
        {
            if (process >= 1)
            {
                this.transform.position = this.targetPos;
                break;
            }
            process += speed;
            this.transform.position = Vector3.Lerp(this.startPos, this.targetPos, process);
            yield return new WaitForFixedUpdate();
        }
        yield return new WaitForFixedUpdate();

        OnFinishAction();
    }


}
