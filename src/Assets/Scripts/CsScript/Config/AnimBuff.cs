/*
 * Loops spriteArr on the attached SpriteRenderer, moving one frame every deltaTime seconds once
 * AnimStart has run. AnimStart calls its finish callback at once, so the caller continues while
 * the loop keeps playing, and nothing here stops it. The first frame it sets is index 1, because
 * the index is incremented before use.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.XR;

public class AnimBuff : MonoBehaviour, I_Anim
{
    public float deltaTime = 0.1f;
    public Sprite[] spriteArr;
    private SpriteRenderer spriteRenderer;
    private bool isactive;

    private float timer;//计时器
    private int index = 0;//遍历图片数组的索引


    public void AnimStart(Action OnFinishAction)
    {
        spriteRenderer = transform.GetComponent<SpriteRenderer>();
        isactive = true;
        OnFinishAction();
    }
    private void Update()
    {

        if (!isactive)
        {
            return;
        }
        timer += Time.deltaTime;
        if (timer >= deltaTime)
        {
            timer = 0;
            index++;
            index %= spriteArr.Length;//让索引保持在图片数组的长度范围内
            spriteRenderer.sprite = spriteArr[index];
        }
    }
}
