/*
 * Flies a sprite from startPos to targetPos and back, cycling through spriteMoveArr on the way.
 * Init must run before AnimStart to set both ends, the arrival callback and the speed factor. The
 * coroutine advances along the path by ConstantSet.deltaTime * speednum of its length per fixed
 * update and calls onArriveEnemyPos at the far end. It then returns, waits one more fixed step and
 * calls the finish callback.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;
using UnityEngine.XR;

//回旋镖动画
public class AnimHuixuanbiao : MonoBehaviour, I_Anim
{
    public float deltaTime = 0.1f;
    public Sprite[] spriteMoveArr;

    internal Vector3 startPos;//开始坐标
    internal Vector3 targetPos; //结束坐标
    private SpriteRenderer spriteRenderer;
    private float speednum;
    private UnityAction onArriveEnemyPos;
    public void Init(Vector3 startPos, Vector3 targetPos, UnityAction onArriveEnemyPos , float speednum = 2)
    {
        this.onArriveEnemyPos = onArriveEnemyPos;
        this.startPos = startPos;
        this.targetPos = targetPos;
        this.speednum = speednum;

    }

    public void AnimStart(Action OnFinishAction)
    {
        spriteRenderer = transform.GetComponent<SpriteRenderer>();
        StartCoroutine(this.PlayAnimCoroutine(OnFinishAction));
    }

    IEnumerator PlayAnimCoroutine(Action OnFinishAction)
    {
        //动画开始时，检测水平移动方向，修改并将对应的Flip值
        if (this.targetPos.x > this.startPos.x)
        {
            // The sprite is flipped when the outward trip goes right and kept unflipped otherwise;
            // the facing stays the same on the way back.
            this.transform.GetComponent<SpriteRenderer>().flipX = true;
        }
        else
        {
            this.transform.GetComponent<SpriteRenderer>().flipX = false;
        }

        //移动
        float speed = ConstantSet.deltaTime * this.speednum;
        float timer = 0f;//计时器
        float process = 0;//当前过程

        int moveSpriteIndex = 0;//移动的图片索引
        while (true)
        {
            //计时器遍历
            timer += Time.deltaTime;
            if (timer >= deltaTime)
            {
                timer = 0;
                //让索引保持在图片数组的长度范围内
                moveSpriteIndex %= this.spriteMoveArr.Length;
                spriteRenderer.sprite = this.spriteMoveArr[moveSpriteIndex]; 
                moveSpriteIndex++;
            }
            // This is checked before advancing, so the position ends exactly on the target even
            // when process overshoots 1.
            if (process >= 1)
            {
                this.transform.position = this.targetPos;
                break;
            }
            process += speed;
            this.transform.position = Vector2.Lerp(this.startPos, this.targetPos, process);
            yield return new WaitForFixedUpdate();
        }
        // Called once at the far end, before the return leg starts.
        onArriveEnemyPos();
        timer = 0f;
        process=0;
        //回移
        while (true)
        {
            //计时器遍历
            timer += Time.deltaTime;
            if (timer >= deltaTime)
            {
                timer = 0;
                //让索引保持在图片数组的长度范围内
                moveSpriteIndex %= this.spriteMoveArr.Length;
                spriteRenderer.sprite = this.spriteMoveArr[moveSpriteIndex];
                moveSpriteIndex++;
            }
            if (process >= 1)
            {
                this.transform.position = this.startPos;
                break;
            }
            process += speed;
            this.transform.position = Vector2.Lerp(this.targetPos, this.startPos, process);
            yield return new WaitForFixedUpdate();
        }
        yield return new WaitForFixedUpdate();
        OnFinishAction();
    }
}
