/*
 * Plays a delayed one-shot frame animation and fires two stage callbacks when chosen frames
 * appear, then makes the sprite transparent and calls the finish callback. Init must supply both
 * stage callbacks before AnimStart runs. AnimStart plays clip through the shared AudioSEManager
 * and hides the renderer until the delay ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimZhupao : MonoBehaviour, I_Anim
{
    public AudioClip clip;
    public Sprite[] spriteArr;
    public float deltaTime = 0.1f;
    public float waitTime;

    public int stage1Index = 1;
    public int stage2Index = 2;

    private SpriteRenderer spriteRenderer;
    private Action onfinishStage1;
    private Action onfinishStage2;

    internal void PlaySE(AudioClip audioClip)
    {
        if (audioClip == null) return;
        if (gameObject == null || !gameObject.activeInHierarchy) return;
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource.isPlaying) return;
        audioSource.clip = audioClip;
        audioSource.Play();
    }

    public void Init(Action onfinishStage1, Action onfinishStage2)
    {
        this.onfinishStage1 = onfinishStage1;
        this.onfinishStage2 = onfinishStage2;
    }

    public void AnimStart(Action OnFinishAction)
    {
        AudioSEManager.GetInstance().PlaySE(clip);
        spriteRenderer = transform.GetComponent<SpriteRenderer>();
        spriteRenderer.enabled = false;
        StartCoroutine(PlayAnimCoroutine(OnFinishAction));
    }

    private IEnumerator PlayAnimCoroutine(Action OnFinishAction)
    {
        yield return new WaitForSeconds(waitTime);
        spriteRenderer.enabled = true;
        for (int i = 0; i < spriteArr.Length; i++)
        {
            spriteRenderer.sprite = spriteArr[i];
            // Each stage callback fires as its frame is shown, before that frame's wait; if both
            // indices are equal only stage 1 fires, and an index at or past the array length never
            // fires.
            if (i == stage1Index)
            {
                onfinishStage1();
            }
            else if (i == stage2Index)
            {
                onfinishStage2();
            }
            yield return new WaitForSeconds(deltaTime);
        }
        spriteRenderer.color = new Color(0, 0, 0, 0);
        OnFinishAction();
    }
}
