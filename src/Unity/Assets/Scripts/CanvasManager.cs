using System;
using System.Collections;
using JsonData = Newtonsoft.Json.Linq.JObject;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
#endif
public class CanvasManager : MonoBehaviour
{
    static CanvasManager instance;
    public static CanvasManager GetInstance()
    {
        return instance;
    }
    public GameObject FlashBattlePanel;
    public GameObject StartBattleMask;
    public Material[] flashMatArr;
    private bool _mirrorEntryRunning;   // 预演入场演出在跑
    private bool _mirrorEntryCovered;   // 预演演出已拉到终态，正在等主机 setup
    private bool _mirrorEntryAbort;     // 真入场开始（PlayBattleFlash 进来）→ 请预演协程立刻收尾
    private Coroutine _mirrorEntryCo;
    const float MirrorEntryHoldSec = 25f;  // 终态等主机 setup 的最长时间
    UnityEngine.UI.Image _battleIntroFade;
    void Awake()
    {
        instance = this;
        transform.Find("LiftPanel").gameObject.SetActive(true);
        transform.Find("DipanBasePanel").gameObject.SetActive(true);
        transform.Find("FlashPanel").gameObject.SetActive(true);
        transform.Find("MenuPanel").gameObject.SetActive(true);
        transform.Find("LegendDecomposePanel").gameObject.SetActive(true);
        transform.Find("LegendSmithPanel").gameObject.SetActive(true);
        transform.Find("LegendComposePanel").gameObject.SetActive(true);
        transform.Find("TankEquipListPanel").gameObject.SetActive(true);
        transform.Find("UpgradeEnginePanel").gameObject.SetActive(true);
        transform.Find("RenownPanel").gameObject.SetActive(true);
        transform.Find("DipanXuePanel").gameObject.SetActive(true);
        transform.Find("GameTujianPanel").gameObject.SetActive(true);
        transform.Find("GameStatPanel").gameObject.SetActive(true);
        transform.Find("ActorSelectPanel").gameObject.SetActive(true);
        transform.Find("TankSelectPanel").gameObject.SetActive(true);
        transform.Find("ItemToWeaponPanel").gameObject.SetActive(true);
        transform.Find("ItemToFangjuPanel").gameObject.SetActive(true);
        transform.Find("AsidePanel").gameObject.SetActive(true);
        transform.Find("TaskRewardMsgPanel").gameObject.SetActive(true);
        transform.Find("ItemToTankAPanel").gameObject.SetActive(true);
        transform.Find("ItemToTankBPanel").gameObject.SetActive(true);
        transform.Find("ItemDetailPanel").gameObject.SetActive(true);
        transform.Find("TalkPanel").gameObject.SetActive(true);
        transform.Find("ChoicePanel").gameObject.SetActive(true);
        transform.Find("YesNoPanel").gameObject.SetActive(true);
        transform.Find("HumanEquipPanel").gameObject.SetActive(true);
        transform.Find("ItemMenuPanel").gameObject.SetActive(true);
        transform.Find("TankEquipPanel").gameObject.SetActive(true);
        transform.Find("SkillListPanel").gameObject.SetActive(true);
        transform.Find("HumanStatPanel").gameObject.SetActive(true);
        transform.Find("TankStatPanel").gameObject.SetActive(true);

        //Shop
        transform.Find("TankAmmoPanel").gameObject.SetActive(true);
        transform.Find("TaskPanel").gameObject.SetActive(true);
        transform.Find("WarehouseSavePanel").gameObject.SetActive(true);
        transform.Find("WarehouseLoadPanel").gameObject.SetActive(true);
        transform.Find("TankItemSellPanel").gameObject.SetActive(true);
        transform.Find("GetnamePanel").gameObject.SetActive(true);
        transform.Find("HumanShopBuyPanel").gameObject.SetActive(true);
        transform.Find("SelectNumPanel").gameObject.SetActive(true);
        transform.Find("TankShopBuyPanel").gameObject.SetActive(true);
        transform.Find("HumanItemSellPanel").gameObject.SetActive(true);
        transform.Find("WantedPanel").gameObject.SetActive(true);
        transform.Find("TeleportPanel").gameObject.SetActive(true);
        transform.Find("TankRecyclePanel").gameObject.SetActive(true);
        transform.Find("AutoSellPanel").gameObject.SetActive(true);
        transform.Find("TankAmmoBuyPanel").gameObject.SetActive(true);
        transform.Find("TankAmmoSellPanel").gameObject.SetActive(true);
    }
    void Start()
    {
        InputManager.GetInstance().myJoystickController = transform.Find("MyJoystick").GetComponent<MyJoystickController>();
        transform.Find("MenuPanel").gameObject.SetActive(true);
        transform.Find("MenuPanel").gameObject.SetActive(false);
    }
    public void ShowMoney(bool show)
    {
        var moneyPanel = transform.Find("MoneyPanel");
        moneyPanel.gameObject.SetActive(show);
        if (show)
        {
            moneyPanel.GetChild(1).GetComponent<Text>().text = SaveManager.GetSavePlayer().gold.ToString();
        }
    }
   
    
    public void PlayBattleFlash(GameObject sceneObj, bool isBoss, UnityAction onFinsih, bool skipIntro = false)
    {
        // 真入场要开始演了 → 让正在跑的「预演入场演出」立刻让位
        CancelMirrorEntryFx("真入场开始播遇敌演出");
        if (gameObject == null || !gameObject.activeInHierarchy)
        {
            // Canvas 没激活 → 协程起不来。跳过演出直接开战，避免入场中断
            Debug.LogWarning("[Canvas] 遇敌演出跳过：Canvas 未激活（直接开战，避免入场中断）");
            // 仍把入场演出请求交给热更层
            if (!skipIntro) {
                try {
                    TorsaVia.HotfixBridge.RequestUi("battleIntro", "{\"boss\":" + (isBoss ? "true" : "false") + ",\"introTime\":0.7}");
                } catch { }
            }
            try { if (onFinsih != null) onFinsih.Invoke(); }
            catch (System.Exception e) { Debug.LogWarning("[Canvas] 遇敌演出回调异常：" + e.Message); }
            return;
        }
        StartCoroutine(PlayBattleFlashCoroutine(sceneObj, isBoss, onFinsih, skipIntro));
    }
    IEnumerator PlayBattleFlashCoroutine(GameObject sceneObj, bool isBoss, UnityAction onFinsih, bool skipIntro = false)
    {
        float introTime = isBoss ? 1.634f : 0.7f;
        bool handled = false;
        if (skipIntro)
        {
            // 回房入场：跳过遇敌演出
            Debug.Log("[Canvas] 回房入场：跳过遇敌演出（保留进场过渡）");
        }
        else
        {
            try { handled = TorsaVia.HotfixBridge.RequestUi("battleIntro", "{\"boss\":" + (isBoss ? "true" : "false") + ",\"introTime\":" + introTime.ToString("0.###") + "}"); }
            catch { handled = false; }
        }
        UnityEngine.UI.Image fade = null;
        float spent = 0f;
        if (!skipIntro && handled)
        {
            // 等两帧，看热更层是否真的吃掉了这个请求
            yield return null; yield return null;
            spent += Time.deltaTime * 2f;
            try { handled = TorsaVia.HotfixBridge.UiRequestTaken; } catch { handled = false; }
        }
        if (!skipIntro && !handled)
        {
            // 热更层没接管时的底层黑场过渡
            fade = GetBattleIntroFade();
            yield return FadeIntro(fade, 0f, 0.8f, 0.1f);
            spent += 0.1f;
            float rest = Mathf.Max(0.15f, introTime * 0.65f - 0.1f);
            yield return FadeIntro(fade, 0.8f, 1f, rest);
            spent += rest;
        }
        float remaining = skipIntro ? 0f : introTime - spent;
        if (remaining > 0f)
        {
            yield return new WaitForSeconds(remaining);
        }
        RenderMaskMenu();
        StartBattleMask.gameObject.SetActive(true);
        if (fade != null) fade.color = new Color(0, 0, 0, 0);
        RectTransform rectTransform = StartBattleMask.GetComponent<RectTransform>();
        Transform cameraTrans = GameManager.GetInstance().gameSceneCamera.transform;
        cameraTrans.GetComponent<CameraFollow>().enabled = false;
        Vector3 startpos = cameraTrans.position;
        if (skipIntro)
        {
            // 遇敌演出已在受邀时预演过 → 遮罩/镜头直接写到终态，不再重播
            rectTransform.anchoredPosition = new Vector2(0, 0);
            cameraTrans.position = startpos + new Vector3(0, 14, 0);
            Debug.Log("[Canvas] 镜像入场：遇敌演出+拉屏**已在受邀时预演过** → 同一场不重播（直接写终态）");
            onFinsih();
            yield break;
        }
        float fli = 0f;
        while (fli < 1)
        {
            rectTransform.anchoredPosition = new Vector2(0, 1120 * (1 - fli));
            cameraTrans.position = startpos + new Vector3(0, 14 * fli);
            yield return new WaitForFixedUpdate();
            fli += Time.fixedDeltaTime * 2f;
        }

        rectTransform.anchoredPosition = new Vector2(0, 0);
        onFinsih();
    }

    // ───────── 预演镜像入场演出 ─────────
    // 受邀时就在当前场景里先播遇敌演出（黑场 + 底栏遮罩滑入 + 镜头拉近），然后停在终态等主机 setup。
    internal bool MirrorEntryCovered { get { return _mirrorEntryRunning && _mirrorEntryCovered; } }

    internal void PlayMirrorEntryFx(string why)
    {
        if (_mirrorEntryRunning)
        {
            Debug.Log("[Canvas] 预演入战演出跳过（已经在演了）：" + why);
            return;
        }
        if (gameObject == null || !gameObject.activeInHierarchy)
        {
            // Canvas 没激活 → 协程起不来
            Debug.Log("[Canvas] 预演入战演出跳过（Canvas 未激活）：" + why);
            return;
        }
        // 本机已在战斗里或正在进战斗 → 不演
        GameManager gmSp = GameManager.GetInstance();
        if (gmSp == null || gmSp.BattleSceneBusy())
        {
            Debug.Log("[Canvas] 预演入战演出跳过（本机已在战斗里/正在进战斗）：" + why);
            return;
        }
        // 游戏世界还没就绪 → 不演
        if (!TeamBattleRemote.IsWorldReady())
        {
            Debug.Log("[Canvas] 预演入战演出跳过（游戏世界还没就绪）：" + why);
            return;
        }
        _mirrorEntryCo = StartCoroutine(MirrorEntryFxCoroutine(why));
    }

    internal void CancelMirrorEntryFx(string why)
    {
        if (!_mirrorEntryRunning) return;
        _mirrorEntryAbort = true;
        if (_mirrorEntryCo != null) { try { StopCoroutine(_mirrorEntryCo); } catch { } _mirrorEntryCo = null; }
        ClearMirrorEntryState();   // 黑场当场收掉，真入场从干净状态开演
        Debug.Log("[Canvas] 预演入战演出让位（黑场已当场收掉）：" + why);
    }

    void ClearMirrorEntryState()
    {
        _mirrorEntryRunning = false;
        _mirrorEntryCovered = false;
        _mirrorEntryAbort = false;
        if (_battleIntroFade != null) _battleIntroFade.color = new Color(0, 0, 0, 0);
    }

    /// <summary>预演还在跑或黑场还没归零时，强制停掉预演并把黑场归零</summary>
    internal void ResetEntryOverlay(string why)
    {
        if (!_mirrorEntryRunning && (_battleIntroFade == null || _battleIntroFade.color.a <= 0.001f)) return;
        if (_mirrorEntryCo != null) { try { StopCoroutine(_mirrorEntryCo); } catch { } _mirrorEntryCo = null; }
        ClearMirrorEntryState();
        Debug.LogWarning("[Canvas] 入场遗留画面已强制收掉（" + why + "）→ 黑场归零，避免回到世界后全屏黑");
    }

    IEnumerator MirrorEntryFxCoroutine(string why)
    {
        _mirrorEntryRunning = true;
        _mirrorEntryCovered = false;
        _mirrorEntryAbort = false;
        float startAt = Time.unscaledTime;
        GameManager gm = GameManager.GetInstance();
        Transform cameraTrans = (gm != null && gm.gameSceneCamera != null) ? gm.gameSceneCamera.transform : null;
        if (cameraTrans == null || StartBattleMask == null)
        {
            _mirrorEntryRunning = false;
            Debug.LogWarning("[Canvas] 预演入战演出无法开演（缺战斗相机或遮罩）：" + why);
            yield break;
        }
        var follow = cameraTrans.GetComponent<CameraFollow>();
        Vector3 startpos = cameraTrans.position;
        bool keepVisuals = false;   // 让位给真入场：镜头/遮罩/跟随留着，交给真入场播
        try
        {
            // ① 先黑一下
            var fade = GetBattleIntroFade();
            yield return FadeIntro(fade, 0f, 0.8f, 0.1f);
            if (_mirrorEntryAbort) { keepVisuals = true; yield break; }

            // ② 黑场再留一拍
            yield return FadeIntro(fade, 0.8f, 1f, 0.6f);
            if (_mirrorEntryAbort) { keepVisuals = true; yield break; }

            // ③ 底栏队伍遮罩滑入 + 镜头拉近
            RenderMaskMenu();
            StartBattleMask.gameObject.SetActive(true);
            fade.color = new Color(0, 0, 0, 0);
            RectTransform rectTransform = StartBattleMask.GetComponent<RectTransform>();
            if (follow != null) follow.enabled = false;
            for (float i = 0; i < 1; i += Time.fixedDeltaTime * 2f)
            {
                rectTransform.anchoredPosition = new Vector2(0, 1120 * (1 - i));
                cameraTrans.position = startpos + new Vector3(0, 14 * i);
                yield return new WaitForFixedUpdate();
                if (_mirrorEntryAbort) { keepVisuals = true; yield break; }   // 真入场接管：镜头/遮罩留着，直接开演
            }
            rectTransform.anchoredPosition = new Vector2(0, 0);
            cameraTrans.position = startpos + new Vector3(0, 14, 0);
            _mirrorEntryCovered = true;
            Debug.Log("[Canvas] 预演入战演出已就位（等主机 setup）：" + why + " [入战耗时] 演出用了 " + (Time.unscaledTime - startAt).ToString("0.00") + "s");
            yield return FadeIntro(fade, 0f, 1f, 0.25f);
            // 停在终态等主机 setup
            float holdAt = Time.unscaledTime;
            while (Time.unscaledTime - holdAt < MirrorEntryHoldSec)
            {
                if (_mirrorEntryAbort) { keepVisuals = true; break; }   // 真入场要开演了 → 留着演出状态给它
                // 真入场已经开起来了：镜头/遮罩留着
                if (gm.BattleSceneBusy()) { keepVisuals = true; Debug.Log("[Canvas] 预演让位：真入场已经开起来了，黑场等了 " + (Time.unscaledTime - holdAt).ToString("0.00") + "s"); break; }
                // 世界移动锁被撤 = 这场邀请作废了
                if (!TeamBattleClient.WorldMoveLocked) { Debug.LogWarning("[Canvas] 预演收尾：邀请已作废（世界移动锁被解除 = 超时/TNoJoin/房间解散） → 还原世界镜头，黑场等了 " + (Time.unscaledTime - holdAt).ToString("0.00") + "s"); break; }
                yield return null;
            }
            if (!_mirrorEntryAbort && !gm.BattleSceneBusy() && TeamBattleClient.WorldMoveLocked)
                Debug.LogWarning("[Canvas] 预演等主机 setup 超时（>" + MirrorEntryHoldSec + "s）→ 还原世界镜头（本场若还能进得去，走正常入场重播演出）");
        }
        finally
        {
            _mirrorEntryCo = null;
            ClearMirrorEntryState();
            if (!keepVisuals)
            {
                cameraTrans.position = startpos;
                if (follow != null) follow.enabled = true;
                if (StartBattleMask != null) StartBattleMask.gameObject.SetActive(false);
                Debug.Log("[Canvas] 预演入战演出收尾（镜头+黑场+遮罩已还原），共 " + (Time.unscaledTime - startAt).ToString("0.00") + "s");
            }
        }
    }

    UnityEngine.UI.Image GetBattleIntroFade()
    {
        if (_battleIntroFade == null)
        {
            var go = new GameObject("BattleIntroFade", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            rt.SetAsLastSibling();
            _battleIntroFade = go.AddComponent<UnityEngine.UI.Image>();
            _battleIntroFade.raycastTarget = false;
        }
        _battleIntroFade.gameObject.SetActive(true);
        _battleIntroFade.color = new Color(0, 0, 0, 0);
        return _battleIntroFade;
    }

    IEnumerator FadeIntro(UnityEngine.UI.Image img, float from, float to, float dur)
    {
        if (img == null) yield break;
        if (dur <= 0.001f) { img.color = new Color(0, 0, 0, to); yield break; }
        float t = 0f;
        while (t < dur) { t += Time.deltaTime; img.color = new Color(0, 0, 0, Mathf.Lerp(from, to, Mathf.Clamp01(t / dur))); yield return null; }
        img.color = new Color(0, 0, 0, to);
    }

    void RenderMaskMenu()
    {
        var layerTrans = StartBattleMask.transform.Find("BattleMenuPanel").Find("Bottom");
        if (layerTrans == null) { Debug.LogWarning("[遇敌演出] 找不到 StartBattleMask/BattleMenuPanel/Bottom，跳过队伍条渲染"); return; }
        foreach (Transform t in layerTrans) t.gameObject.SetActive(false);   // 先藏光，下面按 GetSavePlayer().actors 重画

        var savePlayer = SaveManager.GetSavePlayer();
        if (savePlayer == null || savePlayer.actors == null) return;        // 没有存档 → 保持"全藏"= 底栏空着

        GameManager.WarnIfDuplicateActors(savePlayer, "遇敌演出RenderMaskMenu");
        int slotCount = layerTrans.childCount;      // 底栏槽数量以 prefab 为准
        int rendered = 0;
        int slot = 0;
        for (int i = 0; i < savePlayer.actors.Count; ++i)
        {
            var teamInfo = savePlayer.actors[i];
            if (teamInfo == null) { slot++; continue; }                     // null 槽留空。**不 break**：后面的队员照样渲染

            if (slot >= slotCount)                                         // 底栏只有 slotCount 行 → 队伍超员就截断且打出来
            {
                Debug.LogWarning("[遇敌演出] 队伍 " + savePlayer.actors.Count + " 人 > 底栏 " + slotCount + " 行，多出的同伴本次不显示（[队伍]" + GameManager.DumpActorIds(savePlayer) + "）");
                break;
            }
            //Name
            layerTrans.GetChild(slot).gameObject.SetActive(true);
            layerTrans.GetChild(slot).Find("Stat").gameObject.SetActive(false);
            if (savePlayer.nameDic == null || !savePlayer.nameDic.TryGetValue(teamInfo.id, out var teamName) || string.IsNullOrEmpty(teamName))
                teamName = teamInfo.id;
            layerTrans.GetChild(slot).Find("Name").GetComponent<Text>().text = teamName;

            //HPSP
            if (!string.IsNullOrEmpty(teamInfo.tankId))
            {
                var tankInfo = savePlayer.GetTankStatById(teamInfo.tankId);
                if (tankInfo == null)   // tankId 在存档里找不到对应战车 → 按步行显示
                {
                    Debug.LogWarning("[遇敌演出] 同伴 " + teamInfo.id + " 的 tankId=" + teamInfo.tankId + " 在存档里找不到对应战车，按步行显示");
                    layerTrans.GetChild(slot).Find("TitleHP").gameObject.SetActive(false);
                    layerTrans.GetChild(slot).Find("ValueHP").gameObject.SetActive(false);
                    layerTrans.GetChild(slot).Find("TitleSP").GetComponent<Text>().text = "HP";
                    layerTrans.GetChild(slot).Find("ValueSP").GetComponent<Text>().text = teamInfo.hp.ToString();
                }
                else
                {
                    layerTrans.GetChild(slot).Find("TitleHP").gameObject.SetActive(true);
                    layerTrans.GetChild(slot).Find("ValueHP").gameObject.SetActive(true);
                    layerTrans.GetChild(slot).Find("TitleHP").GetComponent<Text>().text = "SP";
                    layerTrans.GetChild(slot).Find("ValueHP").GetComponent<Text>().text = tankInfo.sp.ToString();
                    layerTrans.GetChild(slot).Find("TitleSP").GetComponent<Text>().text = "HP";
                    layerTrans.GetChild(slot).Find("ValueSP").GetComponent<Text>().text = teamInfo.hp.ToString();
                }
            }
            else
            {
                layerTrans.GetChild(slot).Find("TitleHP").gameObject.SetActive(false);
                layerTrans.GetChild(slot).Find("ValueHP").gameObject.SetActive(false);
                layerTrans.GetChild(slot).Find("TitleSP").GetComponent<Text>().text = "HP";
                layerTrans.GetChild(slot).Find("ValueSP").GetComponent<Text>().text = teamInfo.hp.ToString();
            }
            slot++;
            rendered++;
        }
        if (rendered == 0) Debug.LogWarning("[遇敌演出] 队伍条一行都没渲染（队伍 " + savePlayer.actors.Count + " 人）");
    }

    internal void OnBattleEnd()
    {
        StartBattleMask.gameObject.SetActive(false);
        InputManager.GetInstance().myJoystickController = transform.Find("MyJoystick").GetComponent<MyJoystickController>();
    }

    
}
