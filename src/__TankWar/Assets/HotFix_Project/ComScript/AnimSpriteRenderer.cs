/*
 * Plays a one-shot frame animation on this object's SpriteRenderer after a delay, then makes the
 * sprite fully transparent and calls the finish callback. AnimStart can attach
 * WorldBossNuclearImpact and calls back at once when the object is inactive. Otherwise it plays
 * clip through the shared AudioSEManager and hides the renderer until the first frame. The
 * coroutine either samples frames from elapsed time, scaled by the replay presentation speed, or
 * steps through them with WaitForSeconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimSpriteRenderer : MonoBehaviour, I_Anim
{
    public AudioClip clip;

    public Sprite[] spriteArr;
    public float deltaTime = 0.1f;
    public float waitTime;

    /// <summary>Frames are sampled by elapsed replay time instead of waiting per frame.</summary>
    public bool sampleByReplayTime;

    /// <summary>Attaches the nuclear impact effect when the animation starts.</summary>
    public bool nuclearSkinImpact;

    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// Plays through this object's own AudioSource and skips the clip while that source is already
    /// playing, unlike the shared manager's overlapping PlayOneShot.
    /// </summary>
    internal void PlaySE(AudioClip audioClip)
    {
        if (audioClip == null) return;
        if (gameObject == null || !gameObject.activeInHierarchy) return;
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource.isPlaying) return;
        audioSource.clip = audioClip;
        audioSource.Play();
    }

    public void AnimStart(Action OnFinishAction)
    {
        if (nuclearSkinImpact && GetComponent<TorsaVia.WorldBoss.WorldBossNuclearImpact>() == null)
        {
            // Lazy attach of the impact effect.
            gameObject.AddComponent<TorsaVia.WorldBoss.WorldBossNuclearImpact>();
        }
        if (gameObject == null || !gameObject.activeInHierarchy)
        {
            // 动画物体已销毁或不在场时不播动画，直接执行回调。
            UnityEngine.Debug.LogWarning("[Anim] " + (gameObject == null ? "(对象已销毁)" : name) + " 不在场 → 动画不播、直接接回调（绝不把调用方挂在这里）");
            if (OnFinishAction != null) OnFinishAction.Invoke();
            return;
        }
        AudioSEManager.GetInstance().PlaySE(clip);
        spriteRenderer = transform.GetComponent<SpriteRenderer>();
        spriteRenderer.enabled = false;
        StartCoroutine(PlayAnimCoroutine(OnFinishAction));
    }

    private IEnumerator PlayAnimCoroutine(Action OnFinishAction)
    {
        if (sampleByReplayTime)
        {
            float elapsed = 0f;
            float frameTime = Mathf.Max(0.01f, deltaTime);
            // Example: waitTime 0.5, deltaTime 0.1 and eight sprites give a duration of 1.3; at
            // elapsed 0.72 the frame is floor(0.22 / 0.1) = 2, and during the first 0.5 the frame
            // is negative, so the renderer stays hidden.
            float duration = Mathf.Max(0f, waitTime) + ((spriteArr == null ? 0 : spriteArr.Length) * frameTime);
            while (elapsed < duration)
            {
                int frame = Mathf.FloorToInt((elapsed - Mathf.Max(0f, waitTime)) / frameTime);
                spriteRenderer.enabled = frame >= 0;
                if (frame >= 0 && spriteArr != null && frame < spriteArr.Length)
                {
                    spriteRenderer.sprite = spriteArr[frame];
                }
                yield return null;
                // Scaling by at least 1 means the replay never runs slower than real time.
                elapsed += Time.deltaTime * Mathf.Max(1f, BattleFxReplay.PresentationSpeed);
            }
            spriteRenderer.color = new Color(0, 0, 0, 0);
            OnFinishAction?.Invoke();
            yield break;
        }
        yield return new WaitForSeconds(waitTime);
        spriteRenderer.enabled = true;
        for (int i = 0; i < spriteArr.Length; i++)
        {
            spriteRenderer.sprite = spriteArr[i];
            yield return new WaitForSeconds(deltaTime);
        }
        spriteRenderer.color = new Color(0, 0, 0, 0);
        OnFinishAction();
    }
}
