/*
 * Singleton panel showing one bounty notice, built from a WantedConfig, from text, or from a
 * cropped portrait. Each open path pauses the game, registers the panel as MenuPanel's active UI,
 * and refills LookRoot. The B button or Close hides it. Only a picture notice restores the earlier
 * pause state and then invokes its callback.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 悬赏布告面板。
/// </summary>
public class WantedPanel : MonoBehaviour
{
    private static WantedPanel instance;
    private bool initialized;
    private UnityAction noticeReturned;
    private bool noticeWasPaused;

    /// <summary>
    /// Searches inactive objects too, since Initialize hides the panel.
    /// </summary>
    public static WantedPanel GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<WantedPanel>(true);
            if (instance != null)
                instance.Initialize();
        }
        return instance;
    }

    private void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Runs once, whichever of Awake or GetInstance comes first.
    /// </summary>
    private void Initialize()
    {
        if (initialized)
            return;

        initialized = true;
        instance = this;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 打开指定悬赏。
    /// </summary>
    public void Open(string wantedId)
    {
        Initialize();
        // Clears any pending picture callback so this notice's close does not invoke it.
        noticeReturned = null;
        MenuPanel.GetInstance().activeUI = gameObject;
        GameManager.GetInstance().isPause = true;
        WantedConfig wantedConfig = DataUtil.wantedConfigDic[wantedId];
        Transform root = transform.Find("LookRoot");
        foreach (Transform child in root)
        {
            child.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(child.gameObject);
        }
        GameObject look = UnityEngine.Object.Instantiate(wantedConfig.gameObject);
        look.gameObject.transform.SetParent(root);
        look.transform.localPosition = Vector3.zero;
        look.transform.localScale = Vector3.one;
        transform.Find("Text").GetComponent<Text>().text = $"{StringUtil.GetNameById(wantedId)}\n{wantedConfig.gold}G";
        bool done = SaveManager.GetSavePlayer().IsFinishWanted(wantedId);
        transform.Find("Mark").gameObject.SetActive(done);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// 通用悬赏详情：无布告美术时显示说明文字。
    /// </summary>
    public void OpenNotice(string title, string description, int gold, string artId = null)
    {
        Initialize();
        noticeReturned = null;
        MenuPanel.GetInstance().activeUI = gameObject;
        GameManager.GetInstance().isPause = true;
        RectTransform root = (RectTransform)transform.Find("LookRoot");
        foreach (Transform child in root)
        {
            child.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(child.gameObject);
        }

        GameObject artPrefab = string.IsNullOrEmpty(artId)
            ? null
            : HotRes.LoadPrefab("Prefab/WantedNotice", artId, false);
        if (artPrefab != null)
        {
            UnityEngine.Object.Instantiate(artPrefab, root, false);
        }
        else
        {
            // Without art, builds a text object styled like the panel's Text, stretched over
            // LookRoot with a 24 pixel inset.
            GameObject textObject = new GameObject("NoticeText",
                typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
            textObject.transform.SetParent(root, false);
            Text notice = textObject.GetComponent<Text>();
            Text fallback = transform.Find("Text").GetComponent<Text>();
            notice.font = fallback.font;
            notice.fontSize = fallback.fontSize;
            notice.color = fallback.color;
            notice.alignment = TextAnchor.MiddleCenter;
            notice.raycastTarget = false;
            notice.text = description;
            notice.rectTransform.anchorMin = Vector2.zero;
            notice.rectTransform.anchorMax = Vector2.one;
            notice.rectTransform.offsetMin = new Vector2(24f, 24f);
            notice.rectTransform.offsetMax = new Vector2(-24f, -24f);
        }

        transform.Find("Text").GetComponent<Text>().text = $"{title}\n{gold}G";
        transform.Find("Mark").gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// 图片悬赏通知；关闭时恢复打开前的暂停状态并调用回调。
    /// </summary>
    public void OpenPictureNotice(string title, int gold, Texture portrait, Rect crop,
        UnityAction returned)
    {
        // Read before OpenNotice, which forces pause on. The callback is stored afterwards because
        // OpenNotice clears it.
        bool wasPaused = GameManager.GetInstance().isPause;
        OpenNotice(title, "", gold, null);
        noticeWasPaused = wasPaused;
        noticeReturned = returned;
        // Destroy is deferred, so the text object OpenNotice just made must be hidden here before
        // the portrait replaces it.
        RectTransform root = (RectTransform)transform.Find("LookRoot");
        foreach (Transform child in root)
        {
            child.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(child.gameObject);
        }
        GameObject portraitObject = new GameObject("NoticePortrait",
            typeof(RectTransform), typeof(RawImage)) { layer = gameObject.layer };
        portraitObject.transform.SetParent(root, false);
        RawImage portraitImage = portraitObject.GetComponent<RawImage>();
        portraitImage.texture = portrait;
        portraitImage.uvRect = crop;
        portraitImage.raycastTarget = false;
        RectTransform portraitRect = portraitImage.rectTransform;
        {
            Vector2 corner;
            portraitRect.pivot = corner = new Vector2(.5f, 1f);
            portraitRect.anchorMax = corner;
            portraitRect.anchorMin = corner;
            portraitRect.anchoredPosition = new Vector2(0f, -16f);
            float aspect = portrait.width * crop.width / (portrait.height * crop.height);
            Vector2 available = root.rect.size - new Vector2(32f, 232f);
            // Fits the crop inside LookRoot less 32 by 232 pixels. With available 368 by 368 and a
            // 512 by 256 full crop, aspect 2 is wider, so the size is 368 by 184.
            portraitRect.sizeDelta = aspect > available.x / available.y
                ? new Vector2(available.x, available.x / aspect)
                : new Vector2(available.y * aspect, available.y);
        }
    }

    public void Update()
    {
        if (gameObject.activeSelf && InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            InputManager.GetInstance().myJoystickController.bBtn.Release();
            Close();
        }
    }

    public void Close()
    {
        // A pending callback still runs even when the panel is already hidden.
        if (!gameObject.activeSelf && noticeReturned == null)
            return;

        UnityAction returned = noticeReturned;
        noticeReturned = null;
        MenuPanel panel = MenuPanel.GetInstance();
        if (panel != null && panel.activeUI == gameObject)
            panel.activeUI = null;
        // Unpauses, except after a picture notice opened while already paused. The callback runs
        // last, after the field is cleared, so re-entry cannot run it twice.
        GameManager.GetInstance().isPause = returned != null && noticeWasPaused;
        gameObject.SetActive(false);
        returned?.Invoke();
    }
}
