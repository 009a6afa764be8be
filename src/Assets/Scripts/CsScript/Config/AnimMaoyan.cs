/*
 * Plays a looping frame animation on its SpriteRenderer from Update alone, with no start call:
 * every deltaTime seconds the next sprite in spriteArr is shown, wrapping at the end. The renderer
 * is fetched on the first active frame.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.XR;

public class AnimMaoyan : MonoBehaviour
{

    public float deltaTime = 0.1f;
    public Sprite[] spriteArr;
    private SpriteRenderer spriteRenderer;
    private float timer;//计时器
    private int index = 0;//遍历图片数组的索引

    //帧动画 直接在Update()方法里面执行 
    void Update()
    {
         if (!gameObject.activeInHierarchy) { 
            return;
        }
        if (this.spriteRenderer == null)
        {
            this.spriteRenderer = transform.GetComponent<SpriteRenderer>();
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
