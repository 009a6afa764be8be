/*
 * Holds an NPC's dialogue settings and sprite set, and runs the interaction when the player talks
 * to it. OnStartTalk first lets two prelude hooks claim the interaction. Otherwise it picks one
 * dialogue source in priority order: a TalkBase component, an I_Event component, a talkId, or an
 * inline talkName with talkList. While the dialogue runs, an NpcStep component on the same object
 * is disabled, and each completion callback re-enables it. OnValidate keeps the editor view
 * aligned: it shows the default-direction sprite, snaps the position to half-unit steps and warns
 * about whole-number coordinates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 非战斗单位NPC
/// </summary>
public class NpcControl : MonoBehaviour {

    [Header("============ 对话部分 start ============")]
    [Header("1.此物体的TalkBase、I_Event")]
    [Header("2.填写talkId")]
    public string talkId;
    [Header("3.填写talkInfo")]
    public string talkName;

    [TextArea(2, 3)]
    public List<string> talkList = new List<string>();
    [Header("============ 对话部分 end============")]

    [Header("自动对齐")]
    public bool enableAutoPos = true;

    [Header("自动更换图片")]
    public bool enableAutoChangeSprite = true;
    /// <summary>
    /// Four-direction sprite arrays; frame 0 of each is the standing pose.
    /// </summary>
    public ActorMoveSpriteSO spriteArr;
    public Direction defaultDirection = Direction.Down;
    /// <summary>
    /// Cached from the first child in Start. GetSpriteRenderer looks it up again on each call, so
    /// other components can use it before this Start has run.
    /// </summary>
    private SpriteRenderer spriteRender;
    private NpcStep npcStep;
    private NpcShopList npcShopList;

    [Header("对话朝向玩家")]
    public bool facePlayerOnTalk = true;

    /// <summary>
    /// Static and shared by all NPCs. It is overwritten when a TalkBase dialogue starts and when a
    /// TalkBase or talkId dialogue ends, with an empty list when the NPC has no NpcShopList.
    /// </summary>
    public static List<string> shopList = new List<string>();

    // Use this for initialization
    void Start () {
        spriteRender = transform.GetChild(0).GetComponent<SpriteRenderer>();
        npcStep = GetComponent<NpcStep>();
        npcShopList = GetComponent<NpcShopList>();
    }

    public SpriteRenderer GetSpriteRenderer() {
        return transform.GetChild(0).GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Shows the standing frame for the given direction; relies on the renderer cached in Start.
    /// </summary>
    public void SetDirection(Direction direction) {
        switch (direction) {
            case Direction.Up:
                spriteRender.sprite = spriteArr.spriteArrUp[0];
                break;
            case Direction.Down:
                spriteRender.sprite = spriteArr.spriteArrDown[0];
                break;
            case Direction.Left:
                spriteRender.sprite = spriteArr.spriteArrLeft[0];
                break;
            case Direction.Right:
                spriteRender.sprite = spriteArr.spriteArrRight[0];
                break;
        }
    }

    /// <summary>
    /// 交互触发
    /// </summary>
    public void OnStartTalk() {
        // When either prelude hook returns true, the interaction is handled and nothing below
        // runs.
        if (TorsaVia.WorldBoss.WorldBossPreludeScene.TryTalk(this)) return;
        if (WugeVillageStory.ServicePrelude(this)) return;
        TalkBase talkBase = gameObject.GetComponent<TalkBase>();
        I_Event iEvent = gameObject.GetComponent<I_Event>();
        // With no dialogue source, the interaction is ignored before NpcStep is touched, so the
        // NPC keeps stepping.
        if (talkBase == null && iEvent == null && string.IsNullOrEmpty(talkId) && (string.IsNullOrEmpty(talkName) || talkList == null || talkList.Count == 0)) {
            return;
        }
        if (npcStep != null) {
            npcStep.enabled = false;
        }

        if (facePlayerOnTalk) {
            Vector2 playerPos = (Vector2)GameManager.GetInstance().player.transform.position;
            Vector2 npcPos = (Vector2)transform.position;
            Vector2 dir = (playerPos - npcPos).normalized;
            // Turns only when the unit direction is within about 37 degrees of an axis (a
            // component of at least 0.8), testing y first. E.g. (0.6, 0.8) turns Up, while a
            // diagonal (0.71, 0.71) leaves the sprite unchanged.
            const float eightDirOffset = 0.8f;
            if (dir.y >= eightDirOffset) spriteRender.sprite = spriteArr.spriteArrUp[0];
            else if (dir.y <= -eightDirOffset) spriteRender.sprite = spriteArr.spriteArrDown[0];
            else if (dir.x <= -eightDirOffset) spriteRender.sprite = spriteArr.spriteArrLeft[0];
            else if (dir.x >= eightDirOffset) spriteRender.sprite = spriteArr.spriteArrRight[0];
        }

        if (talkBase != null) {
            // The shop list is set before the dialogue starts and set again in the completion
            // callback.
            shopList = npcShopList != null ? npcShopList.GetItemList() : new List<string>();
            TalkManager.GetInstance().StartTalkNotInstantiate(gameObject, () => {
                if (npcStep != null) {
                    npcStep.enabled = true;
                }
                if (npcShopList != null) {
                    shopList = npcShopList.GetItemList();
                } else {
                    shopList = new List<string>();
                }
            });
        } else if (iEvent != null) {
            // The I_Event path re-enables NpcStep but leaves shopList as it was.
            iEvent.ExcuteEvent(() => {
                if (npcStep != null) {
                    npcStep.enabled = true;
                }
            });
        } else if (!string.IsNullOrEmpty(talkId)) {
            TalkManager.GetInstance().StartTalk(talkId, () => {
                if (npcStep != null) {
                    npcStep.enabled = true;
                }
                if (npcShopList != null) {
                    shopList = npcShopList.GetItemList();
                } else {
                    shopList = new List<string>();
                }
            });
        } else if (!string.IsNullOrEmpty(talkName) && talkList != null && talkList.Count > 0) {

            // Inline dialogue: a TalkCommon prefab is loaded and given this NPC's name and lines.
            GameObject go = HotRes.LoadPrefab("Prefab/Talk", "TalkCommon");
            TalkCommon talkCommon = go.GetComponent<TalkCommon>();
            talkCommon.talkName = talkName;
            talkCommon.talkList = talkList;

            TalkManager.GetInstance().StartTalk(go, () => {
                if (npcStep != null) {
                    npcStep.enabled = true;
                }
            });
        }
    }

    /// <summary>
    /// Runs in the editor whenever inspector values change or the script reloads.
    /// </summary>
    public void OnValidate() {
        //自动更换图片
        if (enableAutoChangeSprite && spriteArr != null) {
            // Down is the fallback frame before the switch applies the default direction.
            Sprite sprite = this.spriteArr.spriteArrDown[0];
            switch (this.defaultDirection) {
                case Direction.Left:
                    sprite = this.spriteArr.spriteArrLeft[0];
                    break;
                case Direction.Right:
                    sprite = this.spriteArr.spriteArrRight[0];
                    break;
                case Direction.Up:
                    sprite = this.spriteArr.spriteArrUp[0];
                    break;
                case Direction.Down:
                    sprite = this.spriteArr.spriteArrDown[0];
                    break;
            }
            transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = sprite;
        }
        //自动对齐
        if (enableAutoPos) {
            Vector3 pos = transform.position;
            float x = pos.x;
            float y = pos.y;

            // Snaps to the nearest multiple of 0.5; e.g. x = 5.3 gives round(10.6) = 11, so 5.5. z
            // is forced to 0, and the child sprite is placed at local (0, 0.0625, 1).
            int offsetX = (int)Mathf.Round(x / 0.5f);
            int offsetY = (int)Mathf.Round(y / 0.5f);

            transform.position = new Vector3(offsetX * 0.5f, offsetY * 0.5f, 0);
            transform.GetChild(0).transform.localPosition = new Vector3(0, 0.0625f, 1);
        }
        Vector3 p = transform.position;
        // Snapping can still land on a whole number (x = 5.1 gives round(10.2) = 10, so 5.0). Any
        // coordinate within 0.01 of an integer therefore logs a warning. Per its message, the
        // player's interaction ray only probes k + 0.5 cell centres, so both axes should be k +
        // 0.5.
        if (Mathf.Abs(p.x - Mathf.Round(p.x)) < 0.01f || Mathf.Abs(p.y - Mathf.Round(p.y)) < 0.01f) {
            Debug.LogWarning("[NpcControl] " + name + " 的坐标在整格上（" + p.x + "," + p.y + "）：玩家按 A 的射线点只在 k+0.5 格心上，会点不到这个 NPC（也能从它身上穿过去）。请把 x/y 都改成 k+0.5（例：(5.5,-2.5)）。");
        }
    }
}
