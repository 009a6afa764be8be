/*
 * Runs the overworld from one MonoBehaviour singleton. On Start it spawns the player and the saved
 * or handed-over map prefab. On each teleport it rebuilds the player, and the map when it changes.
 * It starts battles in an additively loaded Battle scene and restores the world when they end. The
 * GameObjects in teamFollower mirror the save's team order plus an optional qianyinTankId link,
 * and the tank, walk and damage routines address them as team index minus one. The flags isPause,
 * _tpBusy, battleSceneRequested and worldMoveGateArmed gate input, repeated teleports and
 * overlapping battles, and panel and coroutine callbacks clear isPause again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using TorsaVia;
using UnityEngine.Events;
using TorsaVia.WorldBoss;
public class GameManager : MonoBehaviour {
    /// <summary>
    /// Singleton slot filled in Awake. GetInstance returns null before Awake has run, which is why
    /// Update checks the result before touching input.
    /// </summary>
    static GameManager instance;
    public GameObject gameSceneCamera;

    /// <summary>
    /// Objects switched together by EnableGameScene. They are turned off while a battle runs and
    /// back on when OnBattleEnd returns to the world.
    /// </summary>
    public List<GameObject> sceneObj;
    /// <summary>
    /// Parent of the live map instance. GetSceneActive treats its first active child as the current
    /// map, while GetGameSceneContorl and the town queries read child 0 directly.
    /// </summary>
    public GameObject gameSceneRoot;
    public GameObject player;
    public GameObject teamFollowerPrefab;
    /// <summary>
    /// Holds per-map temporary objects such as parked tanks, dropped items and mines. Everything
    /// under it is destroyed on a map change, so objects that must survive a teleport cannot live
    /// here.
    /// </summary>
    public Transform tempGameObjRoot;
    /// <summary>
    /// The locId of the map prefab instantiated last. That instance is also named after it, so the
    /// name comparison in HandleTpCommon and the keys from GetEventId rely on the two staying
    /// equal.
    /// </summary>
    internal string activeGameSceneId;
    /// <summary>
    /// Shared pause flag. Encounters, panels and the join flow set it and release it in their close
    /// callbacks; WorldInputBlocked and EnsureTeamFollowers both read it.
    /// </summary>
    internal bool isPause;
    /// <summary>
    /// Cached result of UpdateTankMoveLimit. CheckTankMoveLimit only walks the tanks again, to
    /// explain the reason, when this is true.
    /// </summary>
    internal bool isTankMoveLimit;
    internal bool isFrozenStep;

    // TP 的 FadeInFast 黑屏窗口期（回调侧 HandleTpCommon 跑完即清）
    private bool _tpBusy;
    /// <summary>
    /// The "locId/tpId" of the teleport currently holding _tpBusy; it is used only in the rejection
    /// log.
    /// </summary>
    private string _tpBusyTarget = "";
    /// <summary>
    /// Uses realtimeSinceStartup, so the 3 second busy window is not stretched or shortened by the
    /// Time.timeScale set in ApplyGameSpeed.
    /// </summary>
    private float _tpBusyAt;
    private const float TpBusyTimeoutSec = 3f;

    public AudioClip newTankAC;

    internal int lianzhanLegendBoss;

    // [移动门] 入场黑场期间置真；黑场结束或战斗收尾时复位。
    bool worldMoveGateArmed;
    /// <summary>
    /// realtimeSinceStartup of the last play-time tick in Update. It starts at 0, so the first
    /// minute is counted 60 real seconds after startup.
    /// </summary>
    float lastTime;

    public static GameManager GetInstance() {
        return instance;
    }

    /// <summary>
    /// Awake runs before Start on scene objects, so other components can call GetInstance from
    /// their Start. The frame rate is capped at 60 here as well.
    /// </summary>
    void Awake() {
        instance = this;
        Application.targetFrameRate = 60;
    }
    /// <summary>
    /// Follower objects in chain order: entry k follows entry k−1, and entry 0 follows the player.
    /// Entries 0..n−2 are team members 1..n−1 from GetTeamOrderList, and a final entry with an
    /// empty actorId stands for the qianyinTankId tank.
    /// </summary>
    internal List<GameObject> teamFollower = new List<GameObject>();

    /// <summary>真正阻断世界输入：战场公告板打开或 isPause 时，世界收不到摇杆。</summary>
    internal bool WorldInputBlocked {
        get {
            // 战场公告板（HunterArenaPreview）打开时：世界输入必须锁死
            if (HunterArenaPreview.BlocksWorldInput) return true;
            return isPause;
        }
    }

    public void Start() {
        // 旧局 camp 节点/完成标记清一遍，再按当前 SaveData 重挂
        LoginSanityCheck.ResetForWorldEntry();
        StartCoroutine(HotContentRegistry.ApplyWhenReady());
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        GameManager.ApplyGameSpeed(savePlayer.gameSpeed);
        GameManager.ApplyGameVolume(savePlayer.gameVolume);
        // A set BattleParam.locId overrides the saved position and is cleared at once, so it
        // applies to one world entry only. Otherwise the save's locId, locX and locY are used.
        string locId = null;
        float locX = 0;
        float locY = 0;
        if (string.IsNullOrEmpty(BattleParam.locId)) {
            locId = savePlayer.locId;
            locX = savePlayer.locX;
            locY = savePlayer.locY;
        }
        else {
            locId = BattleParam.locId;
            locX = BattleParam.locX;
            locY = BattleParam.locY;
            BattleParam.locId = null;
            BattleParam.locX = 0;
            BattleParam.locY = 0;
        }
        // The player is created inactive and immobile. It is activated only after the map exists
        // and Init has run with the team leader. z is fixed at -1 for every player placement in
        // this class.
        var playerprefab = PrefabUtil.GetPlayerObj();
        player = Instantiate(playerprefab);
        player.gameObject.transform.position = new Vector3(locX, locY, -1);
        gameSceneCamera.GetComponent<CameraFollow>().target = player;
        player.SetActive(false);
        player.GetComponent<PlayerContorlNew>().SwitchMoveable(false);

        // The map prefab comes from PrefabUtil by locId, and the four entrance helpers attach
        // their extra objects to the new instance before it is parented. The same Ensure calls
        // repeat in HandleTpCommon and HandleAllDeadToMingqi.
        var gamesceneprefab = PrefabUtil.GetGameSceneObj(locId);
        var scenetemp = Instantiate(gamesceneprefab);
        GuanghuanWorldEntrance.Ensure(scenetemp);
        YierWorldEntrance.Ensure(scenetemp);
        CreatorSquareScene.EnsureReturnAnchor(scenetemp);
        CreatorSquareScene.EnsureSouthExit(scenetemp);
        ChangeBgmOnChangeGameScene(gamesceneprefab, false);
        activeGameSceneId = locId;
        scenetemp.name = locId;
        scenetemp.transform.SetParent(gameSceneRoot.transform);
        
        // Parked tanks are placed after activeGameSceneId is set, because
        // OnChangeGameSceneCreateStopTank matches each tank's saved locId against it.
        OnChangeGameSceneCreateStopTank();
        UpdateTankWall();

        // Element 0 of the team order list drives the player object. Followers for the remaining
        // members are built later, in OnPlayerCreate.
        var teamorderlist = SaveManager.GetSavePlayer().GetTeamOrderList();
        player.GetComponent<PlayerContorlNew>().Init(teamorderlist[0]);
        player.SetActive(true);
        OnPlayerCreate();
        player.GetComponent<PlayerContorlNew>().InitOnNewGameSceneLoad(scenetemp);
        SoluChapterAccess.RecordTownArrival(savePlayer, activeGameSceneId);
        UpdateTankMoveLimit();
        StartCoroutine(InputPlatform.HideJoystickForPcRoutine());
        // The gate stays armed until the entry fade-out finishes. OnBattleForEnemyGroup logs when
        // a battle starts inside that window, and OnBattleEnd disarms the gate as well.
        worldMoveGateArmed = true;
        BlackPanel.GetInstance().FadeOut(() => {
            worldMoveGateArmed = false;
            GameManager.GetInstance().EnsureWorldMoveable("进入世界黑场结束");
        });
    }

    /// <summary>[移动门] 只在 Moveable 真为假时才放开，已经正常能走不碰它（不会无缘无故扰动移动状态）。</summary>
    internal void EnsureWorldMoveable(string why) {
        // Returns quietly when there is no player or controller. Otherwise it switches on only a
        // player that is currently immobile, so callers can run it after every fade or battle
        // without disturbing working movement. Any exception is logged and swallowed so the
        // caller's cleanup continues.
        try {
            if (player == null) return;
            var pcn = player.GetComponent<PlayerContorlNew>();
            if (pcn == null) return;
            if (pcn.MoveableNow) return;
            pcn.SwitchMoveable(true);
            Debug.Log($"[移动门] 世界里移动被锁着（{why}）→ 已放开（否则玩家只能重启游戏）");
        } catch (System.Exception e) {
            Debug.LogWarning($"[移动门] 放开移动失败（已忽略，不影响收尾）：{e.Message}");
        }
    }
    internal void OnFaceItem(GameObject other) {
    }
    /// <summary>
    /// Performs the actual map switch, normally inside the FadeInFast callback from OnTP. The
    /// target prefab is fetched before anything is destroyed, so a failed lookup leaves the player
    /// where they are. Next the player is rebuilt, and the map is replaced only if it differs or
    /// SoluChapterRuntime asks for a reload. The player is then placed on the TP_END named tpId and
    /// followers are rebuilt. Movement resumes only when the fade-out ends.
    /// </summary>
    private void HandleTpCommon(string locId, string tpId, string dr) {
        // 切图安检：取图失败就不动玩家
        var locObj = PrefabUtil.GetGameSceneObj(locId);
        // hasHotAddr only feeds the log lines; the map is used whenever PrefabUtil returns an
        // object for locId.
        bool hasHotAddr = HunterRes.AssetService.IsLocationValidSafe(locId);
        Debug.Log($"[地图] 切图 locId={locId} tp={tpId} 资源就绪={HunterRes.AssetService.Ready} 热更地址存在={hasHotAddr} 版本={HunterRes.AssetService.PackageVersion} 取到={(locObj == null ? "null" : locObj.name)}");
        if (locObj == null) {
            Debug.LogError($"[地图] 取不到地图 prefab：{locId}（热更地址存在={hasHotAddr} 资源就绪={HunterRes.AssetService.Ready}）⇒ **保持当前地图不动**，先别切（查：资源包是否就绪 / 这张图有没有被打进包）");
            GameManager.GetInstance().EnsureWorldMoveable($"切图失败（取不到地图 prefab）");
            return;
        }
        // 资源就绪却没这个地址 ⇒ 用的是内置那份
        if (HunterRes.AssetService.Ready && !hasHotAddr)
            Debug.LogWarning($"[地图] {locId} 在热更包里**没有这个地址** ⇒ 这次用的是**内置**那份；若这张图本来有热更覆盖件（拉多/大地图/帕特港C/猎人协会/村庄/琉球村/拉多明奇），玩家看到的就是旧版地图 —— 多半是资源包没发全/版本对不上 ✗");

        // The old player is deactivated before Destroy because Destroy takes effect at the end of
        // the frame. The new instance becomes the camera target and keeps the facing passed in as
        // dr.
        player.SetActive(false);
        Destroy(player);
        var playerprefab = PrefabUtil.GetPlayerObj();
        player = Instantiate(playerprefab);
        gameSceneCamera.GetComponent<CameraFollow>().target = player;
        player.SetActive(false);
        player.GetComponent<PlayerContorlNew>().directionRecord = dr;
        player.GetComponent<PlayerContorlNew>().iceEndFlag = true;
        // iceEndFlag is set and isFrozenStep cleared on each teleport, so the step state of the
        // previous map is not carried into the new one.
        GameManager.GetInstance().isFrozenStep = false;
        player.GetComponent<PlayerContorlNew>().SwitchMoveable(false);

        // When the map name matches and no reload is required, the existing instance is kept and
        // only the new player is bound to it.
        var sceneActive = GetSceneActive();
        if (sceneActive != null) {
            if (locId != sceneActive.name
                || SoluChapterRuntime.RequiresSceneReload(sceneActive, locId)) {
                // Temporary objects and the old map are deactivated before Destroy because
                // destruction is deferred to the end of the frame. Without this, GetSceneActive
                // and the TP_END search below, where FindGameObjectsWithTag returns only active
                // objects, would still see the old map.
                OnChangeGameSceneDeleteTempObj();
                sceneActive.SetActive(false);
                Destroy(sceneActive);
                var tempprefab = Instantiate(locObj);
                GuanghuanWorldEntrance.Ensure(tempprefab);
                YierWorldEntrance.Ensure(tempprefab);
                CreatorSquareScene.EnsureReturnAnchor(tempprefab);
                CreatorSquareScene.EnsureSouthExit(tempprefab);
                tempprefab.name = locId;
                activeGameSceneId = locId;
                tempprefab.transform.SetParent(gameSceneRoot.transform);
                player.GetComponent<PlayerContorlNew>().InitOnNewGameSceneLoad(tempprefab);
                var data = tempprefab.GetComponent<GameSceneControl>();
                // Arrival is recorded from the new map's GameSceneControl.townId. BGM, parked
                // tanks and tank walls are then refreshed, all after activeGameSceneId has
                // changed.
                SaveManager.GetSavePlayer().OnArriveTown(data.townId);
                
                ChangeBgmOnChangeGameScene(locObj, false);
                OnChangeGameSceneCreateStopTank();
                UpdateTankWall();
            } else player.GetComponent<PlayerContorlNew>().InitOnNewGameSceneLoad(sceneActive);
        }
        // Markers under the active map are searched first, so a marker with the same name
        // elsewhere cannot win. The fallback accepts any active marker with that name. If none
        // exists, an exception is thrown after the old player has already been replaced.
        var tp_end = GameObject.FindGameObjectsWithTag("TP_END");
        GameObject tobj = null;
        var tempActive = GetSceneActive();
        if (tempActive != null) {
            foreach (var i in tp_end) {
                if (i != null && i.name.Equals(tpId)
                    && i.transform.IsChildOf(tempActive.transform)) {
                    tobj = i;
                    break;
                }
            }
        }
        if (tobj == null) {
            foreach (var i in tp_end) {
                if (i.name.Equals(tpId)) {
                    tobj = i;
                    break;
                }
            }
        }
        if (tobj == null) {
            throw new Exception("TP_END not found!  tpId：" + tpId);
        }
        player.gameObject.transform.position = new Vector3(tobj.transform.position.x, tobj.transform.position.y, -1f);
        var teamorderlist = SaveManager.GetSavePlayer().GetTeamOrderList();
        player.GetComponent<PlayerContorlNew>().Init(teamorderlist[0]);
        player.SetActive(true);
        // Old followers are dropped before OnPlayerCreate, so the chain is rebuilt from the save
        // at the new position instead of trailing in from the old map.
        foreach (var i in teamFollower) {
            if (i == null) continue;
            i.gameObject.SetActive(false);
            Destroy(i);
        }
        teamFollower.Clear();
        OnPlayerCreate();
        SoluChapterAccess.RecordTownArrival(SaveManager.GetSavePlayer(), activeGameSceneId);
        SoluChapterRuntime.OnPlayerArrived(player.transform.position);

        // Movement comes back only in the fade-out callback, so the player cannot walk while the
        // screen is still black.
        BlackPanel.GetInstance().FadeOutFast(() => {
            player.GetComponent<PlayerContorlNew>().SwitchMoveable(true);
        });
    }
    /// <summary>
    /// Rebuilds the player and followers in place on the active map, with no fade and no map
    /// reload; dr defaults to the current facing. OnNewHumanJoin uses it so the chain matches the
    /// new team order. Unlike HandleTpCommon, movement is re-enabled immediately at the end.
    /// </summary>
    internal void OnTPSameScene(Vector3 targetPos, string dr = null) {
        if (string.IsNullOrEmpty(dr)) {
            dr = player.GetComponent<PlayerContorlNew>().directionRecord;
        }

        player.SetActive(false);
        Destroy(player);

        var playerprefab = PrefabUtil.GetPlayerObj();
        player = Instantiate(playerprefab);
        gameSceneCamera.GetComponent<CameraFollow>().target = player;
        player.SetActive(false);
        player.GetComponent<PlayerContorlNew>().directionRecord = dr;
        player.GetComponent<PlayerContorlNew>().SwitchMoveable(false);
        player.GetComponent<PlayerContorlNew>().InitOnNewGameSceneLoad(GetSceneActive());

        player.gameObject.transform.position = new Vector3(targetPos.x, targetPos.y, -1f);
        var teamorderlist = SaveManager.GetSavePlayer().GetTeamOrderList();
        player.GetComponent<PlayerContorlNew>().Init(teamorderlist[0]);

        player.SetActive(true);
        foreach (var i in teamFollower) {
            if (i == null) continue;
            i.gameObject.SetActive(false);
            Destroy(i);
        }
        teamFollower.Clear();
        OnPlayerCreate();
        SoluChapterRuntime.OnPlayerArrived(player.transform.position);
        // 原地重建同场景：跟随/玩家对象都新建了（旧实例带着上次缓存的格坐标），
        // 清缓存让下一格移动一定补报 hello，避免 hello 补报被 key 去重吞掉、附近玩家看到原地不动的影子
        SameScreenAgent.ResetReportedCell();
        player.GetComponent<PlayerContorlNew>().SwitchMoveable(true);
    }
    /// <summary>
    /// Entry point for map teleports. Chapter access, the busy window and the target's YierTownMap
    /// spawn validation are all checked before any state changes. A rejection leaves both the
    /// player and _tpBusy untouched.
    /// </summary>
    internal void OnTP(string locId, string tpId, bool needFadeIn = true) {
        if (!SoluChapterAccess.AllowsMap(locId)) {
            Debug.Log($"[地图] 该区域暂未开放：{locId}");
            return;
        }
        // TP 黑屏窗口期收口：FadeInFast 回调里的 HandleTpCommon 跑完前（或 3s 内）再来的 TP 直接丢弃，并在 Console 记下拒绝原因
        if (_tpBusy && Time.realtimeSinceStartup - _tpBusyAt < TpBusyTimeoutSec) {
            Debug.LogWarning($"[地图] 上一次切图还没走完（{_tpBusyTarget}），忽略这次重复请求：{locId}/{tpId}");
            return;
        }
        var preLocObj = PrefabUtil.GetGameSceneObj(locId);
        var preTown = preLocObj == null ? null : preLocObj.GetComponent<YierTownMap>();
        try {
            // 先校验目标 spawn，避免 prefab 上缺 TP 时黑屏后停在旧图。
            if (preTown != null) preTown.ValidateForArrival(tpId);
        } catch (System.Exception e) {
            Debug.LogError($"[地图] 入口校验失败，保留当前地图：{e.Message}");
            return;
        }
        // Busy is set only after validation, so a rejected request cannot block later ones. dr is
        // read now and captured for the callback because HandleTpCommon destroys the current
        // player.
        _tpBusy = true;
        _tpBusyAt = Time.realtimeSinceStartup;
        _tpBusyTarget = locId + "/" + tpId;
        var dr = player.GetComponent<PlayerContorlNew>().directionRecord;
        player.GetComponent<PlayerContorlNew>().SwitchMoveable(false);
        // With needFadeIn the switch runs in the FadeInFast callback, and its finally clears
        // _tpBusy even if HandleTpCommon throws. Without a fade it runs synchronously. The outer
        // catch covers exceptions thrown while scheduling or in the synchronous path; it clears
        // the flag and rethrows.
        try {
            if (needFadeIn) {
                BlackPanel.GetInstance().FadeInFast(() => {
                    try { HandleTpCommon(locId, tpId, dr); } finally { _tpBusy = false; }
                });
            }
            else {
                HandleTpCommon(locId, tpId, dr);
                _tpBusy = false;
            }
        }
        catch {
            _tpBusy = false;
            throw;
        }
    }
    /// <summary>
    /// Teleport triggered by a TpsiteControl. CreatorSquareScene can veto the step based on the
    /// player's position, and then neither the sound nor the teleport happens.
    /// </summary>
    internal void OnTP(TpsiteControl tpsiteControl) {
        if (!CreatorSquareScene.IsExitStepAllowed(tpsiteControl, player.transform.position))
            return;
        AudioSEManager.GetInstance().OnPlayerTp();
        this.OnTP(tpsiteControl.locId, tpsiteControl.tpId);
    }
    /// <summary>
    /// Chooses the tank BGM when the map has one and at least one member rides a tank, otherwise
    /// the map's normal BGM. A clip that is already assigned keeps playing. restart=true clears the
    /// comparison value, so the chosen clip is reassigned and played from the start.
    /// </summary>
    internal void ChangeBgmOnChangeGameScene(GameObject sceneobj, bool restart = false) {
        var gametemp = sceneobj.GetComponent<GameSceneControl>();
        // 有车 → 车场景背景；
        // 已经在播这首就放着不动 —— 旧版一切图就 Stop()+重头 Play()，玩家一路上听到反复从开头重播。
        AudioClip current = restart ? null : GetComponent<AudioSource>().clip;
        bool playedTankBgm = gametemp.bgmIfOnTank != null
            && SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0;
        // playedTankBgm stays true when the tank clip is already current, so the normal bgm is not
        // swapped in. Example: when riding with bgmIfOnTank already playing, neither block runs
        // and playback continues.
        if (playedTankBgm
            && gametemp.bgmIfOnTank != current) {
            GetComponent<AudioSource>().clip = gametemp.bgmIfOnTank;
            GetComponent<AudioSource>().Play();
            playedTankBgm = true;
        }
        if (!playedTankBgm && gametemp.bgm != null && gametemp.bgm != current) {
            GetComponent<AudioSource>().clip = gametemp.bgm;
            GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// Spawns a parked-tank object at the saved locX, locY and facing for each saved tank whose
    /// locId equals activeGameSceneId. Tanks with an empty locId are skipped.
    /// </summary>
    internal void OnChangeGameSceneCreateStopTank() {
        foreach (TankStat info in SaveManager.GetSavePlayer().tanks) {
            if (!string.IsNullOrEmpty(info.locId)) {
                if (info.locId.Equals(activeGameSceneId)) {
                    OnDownFromTank(new Vector3(info.locX, info.locY, 0), info.id, info.dipanId, info.directionRecord);
                }
            }
        }
    }

    /// <summary>
    /// Destroy is deferred, so iterating tempGameObjRoot's children while destroying them does not
    /// disturb the loop. SetActive(false) hides each object at once.
    /// </summary>
    internal void OnChangeGameSceneDeleteTempObj() {
        foreach (Transform info in tempGameObjRoot) {
            var go = info.gameObject;
            go.SetActive(false);
            Destroy(go);
        }
    }

    IEnumerator OnTPCoroutine(TpsiteControl tpsiteControl, UnityAction<Vector3> onfinish) {
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Returns the first active child of gameSceneRoot, or null. Callers deactivate an old map
    /// before destroying it so that this method cannot return it during the same frame.
    /// </summary>
    private GameObject GetSceneActive() {
        foreach (Transform i in gameSceneRoot.transform) {
            if (i.gameObject.activeInHierarchy) {
                return i.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds an event key as "&lt;map name&gt;-&lt;object name&gt;". The map name equals
    /// activeGameSceneId because map instances are named after their locId.
    /// </summary>
    internal string GetEventId(GameObject eventObj) {
        return GetSceneActive().name + "-" + eventObj.name;
    }

    /// <summary>
    /// The save, battle and network ticks run before the input checks, so they keep running while
    /// the world is paused. Play time is counted in whole real minutes. The X button opens the menu
    /// unless world input is blocked, the joystick or its button is missing, or the player is
    /// mid-step.
    /// </summary>
    void Update() {
        CloudSaveManager.TryFlushDeferredCombatSave();
        // 镜面战的管道驱动：人在世界走动也要跑（脚本常驻，和在不在这个地图无关）
        MirrorBattleProduct.Tick();

        GameManager gameManager = GameManager.GetInstance();
        if (gameManager == null) return;
        BattleSnapshotFeature.Tick();
        // 队伍战会话驱动：等对手 ready 超时重发
        TeamBattleClient.ReadyResendTick();
        RealtimeUdpClient.Tick();

        // Example: with lastTime at 120.0 and the time now 180.3, a minute is added and lastTime
        // becomes 180.3. Leftover seconds are dropped, not carried over.
        if (Time.realtimeSinceStartup - lastTime >= 60) {
            lastTime = Time.realtimeSinceStartup;
            SavePlayer savePlayer = SaveManager.GetSavePlayer();
            if(savePlayer != null){ savePlayer.gamePastMinutes++; }
        }
        if (gameManager.WorldInputBlocked) {
            return;
        }
        var im = InputManager.GetInstance();
        var joystick = im != null ? im.myJoystickController : null;
        if (joystick == null || joystick.xBtn == null) return;
        if (!joystick.xBtn.IsClick()) {
            return;
        }
        if (player == null) return;
        var contorl = player.GetComponent<PlayerContorlNew>();
        if (contorl == null || contorl.isMovingFlag) {
            return;
        }

        AudioSEManager.GetInstance().OnCursorOK();
        MenuPanel.GetInstance().Open(new Vector2Int(0, 3));
    }
    internal string GetMenuAddress() {
        // 有城镇就显示城镇名，否则显示当前所在区域名
        var act = GetSceneActive();
        var data = act == null ? null : act.GetComponent<GameSceneControl>();
        if (data != null && !string.IsNullOrEmpty(data.townId)) {
            return StringUtil.GetNameById(data.townId);
        }
        var areaconfig = GameManager.GetInstance().GetAreaConfigNow();
        if (areaconfig != null) {
            return areaconfig.areaName;
        }
        return "";
    }
    /// <summary>
    /// Collects each active AreaConfig whose layer 15 collider covers the player's position;
    /// Distinct collapses several colliders belonging to one config. When areas overlap, the
    /// highest sort wins, and ties keep the OverlapPointAll order because OrderByDescending is
    /// stable. Example: areas with sort 1 and 3 both cover the point, so the sort 3 area is
    /// returned.
    /// </summary>
    public AreaConfig GetAreaConfigNow() {
        if (player == null) return null;
        var colliders2D = Physics2D.OverlapPointAll(player.transform.position);
        var configs = colliders2D
            .Where(c => c.gameObject.layer == 15 && c.gameObject.activeInHierarchy) // AreaZone = 15
            .Select(c => c.GetComponent<AreaConfig>())
            .Where(a => a != null)
            .Distinct()
            .ToList();
        if (configs.Count == 1) {
            return configs[0];
        }else if (configs.Count > 1) {
            configs = configs.OrderByDescending(x => x.sort).ToList();
            return configs[0];
        }
        return null;
    }

    /// <summary>
    /// Called after each player rebuild. It rebuilds followers from the save and then runs the
    /// sanity check.
    /// </summary>
    internal void OnPlayerCreate() {
        RebuildTeamFollowers();
        // 进世界（初始化/读档）体检：跑一遍重复 ID 检查
        LoginSanityCheck.RunOnce();
    }

    /// <summary>按队伍数据重建跟随链。</summary>
    private void RebuildTeamFollowers() {
        // Each follower follows the previous object, the player for the first one, and is spawned
        // on the player's position. sortingOrder falls by one per link so later links draw beneath
        // earlier ones. Example: 3 members plus a qianyin tank give orders 28, 27 and 26.
        foreach (var i in teamFollower) {
            if (i == null) continue;
            i.SetActive(false);
            Destroy(i);
        }
        teamFollower.Clear();
        var lastmemberobj = player.gameObject;
        int sortingOrder = 28;
        var teamorderlist = SaveManager.GetSavePlayer().GetTeamOrderList();
        for (int i = 1; i < teamorderlist.Count; i++) {
            var prefab = Instantiate(teamFollowerPrefab);
            prefab.transform.position = player.transform.position;
            // A tankId is passed only when the member rides a tank; otherwise null is passed.
            if (!string.IsNullOrEmpty(teamorderlist[i].tankId)) {
                prefab.transform.GetComponent<TeamFollowerControl>().Init(lastmemberobj, teamorderlist[i].id, teamorderlist[i].tankId);
            }
            else {
                prefab.transform.GetComponent<TeamFollowerControl>().Init(lastmemberobj, teamorderlist[i].id, null);
            }
            lastmemberobj = prefab;
            prefab.transform.position = player.transform.position;
            prefab.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
            sortingOrder--;
            teamFollower.Add(prefab);
        }
        // The qianyin tank, when set, is added as the last link with a null actor id.
        // EnsureTeamFollowers, QianyinOn and QianyinOff find it by that empty actorId.
        if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId)) {
            var prefab = Instantiate(teamFollowerPrefab);
            prefab.transform.position = player.transform.position;
            prefab.transform.GetComponent<TeamFollowerControl>().Init(lastmemberobj, null, SaveManager.GetSavePlayer().qianyinTankId);
            lastmemberobj = prefab;
            prefab.transform.position = player.transform.position;
            prefab.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
            sortingOrder--;
            teamFollower.Add(prefab);
        }
        // 头顶名条：依据队伍数据挂本机队员
        HeadNamePlate.AssignLocalTeam();
    }

    /// <summary>跟随链体检：按队伍数据 + 牵引状态对齐。
    /// 重建条件：队伍增删 / 驾驶换车 / 牵引开关 / 对象残缺。
    /// 返回是否做了重建。</summary>
    internal bool EnsureTeamFollowers() {
        // 暂停中、战斗场景在途或剧情中不动跟随链
        if (isPause || BattleSceneBusy() || (StoryHelper.GetInstance() != null && StoryHelper.GetInstance().isStorying)) {
            return false;
        }
        // Any mismatch in count, actor, tank or the qianyin link, or a destroyed or inactive
        // follower, triggers a full rebuild. Nothing changes while paused, while a battle is
        // requested or loaded, or during a story.
        var sp = SaveManager.GetSavePlayer();
        if (player == null || teamFollowerPrefab == null || sp == null) return false;
        var team = sp.GetTeamOrderList();
        if (team.Count == 0) return false;
        // Example: a 4-member team with qianyinTankId set expects 3 + 1 = 4 followers. Followers
        // 0–2 must match team[1]–team[3], and follower 3 must have an empty actorId and that tank
        // id. Null and empty tank ids count as equal.
        int expected = team.Count - 1 + (string.IsNullOrEmpty(sp.qianyinTankId) ? 0 : 1);
        bool match = teamFollower.Count == expected;
        for (int i = 0; match && i < expected; i++) {
            var go = teamFollower[i];
            var tc = go == null ? null : go.GetComponent<TeamFollowerControl>();
            match = tc != null && go.activeSelf;
            if (match && i < team.Count - 1) {
                match = tc.actorId == team[i + 1].id && (tc.tankId ?? "") == (team[i + 1].tankId ?? "");
            } else if (match) {
                // 牵引车（actorId 为空）
                match = string.IsNullOrEmpty(tc.actorId) && tc.tankId == sp.qianyinTankId;
            }
        }
        if (match) return false;
        RebuildTeamFollowers();
        return true;
    }

    /// <summary>
    /// Each follower steps to the position handed down the chain and returns its own previous
    /// position. Example: the player left A, follower 0 moves to A and returns B, then follower 1
    /// moves to B. After a rebuild this frame's step is skipped, since new followers start on the
    /// player.
    /// </summary>
    internal void OnPlayerMove(Vector3 oldPos) {
        // 移动帧体检：跟随链不对才重建，重建后这一步不再挪动跟随体
        if (EnsureTeamFollowers()) return;
        foreach (var i in teamFollower) {
            if (i == null) continue;
            oldPos = i.GetComponent<TeamFollowerControl>().MoveToPos(oldPos);
        }
    }

    /// <summary>
    /// Passes the moveable flag to every live follower; the player's own flag is switched
    /// separately through PlayerContorlNew.
    /// </summary>
    internal void SwitchPlayerMove(bool v) {
        foreach (var i in teamFollower) {
            if (i == null) continue;
            i.GetComponent<TeamFollowerControl>().SwitchMoveable(v);
        }
    }

    internal void OnPlayerMoveEnd() {
        foreach (var i in teamFollower) {
            if (i == null) continue;
            i.GetComponent<TeamFollowerControl>().OnPlayerMoveEnd();
        }
    }

    /// <summary>
    /// Applies one member's vehicle change. i is the team order index, and a tankId of "no" means
    /// getting off; an unchanged id does nothing. Index 0 is the player object and also notifies
    /// SameScreenAgent, while i &gt; 0 uses teamFollower[i − 1]. Getting off parks the tank at the
    /// member's position, getting on removes the parked object, and BGM is re-evaluated at the end.
    /// </summary>
    internal void OnUpdownTank(int i, string tankId, string tankIdOld) {
        if (tankId.Equals(tankIdOld)) {
            return;
        }
        if (i == 0) {
            SameScreenAgent.NotifyVehicleChange(tankId, tankIdOld);
        }
        var teamorderlist = SaveManager.GetSavePlayer().GetTeamOrderList();
        if (i == 0) {
            //先手动update主角贴图
            player.GetComponent<PlayerContorlNew>().UpdateWalkImage();

            //主角步骤
            if (tankId.Equals("no")) {//表示目前驾驶的返回成员
                var dr = player.GetComponent<PlayerContorlNew>().directionRecord;
                //战车
                var dipanId = StringUtil.GetDipanIdByTankId(tankIdOld);
                // StringUtil gives the dipanId for the old tank; OnDownFromTank uses it to pick
                // the tank config that supplies the parked sprite.
                OnDownFromTank(player.transform.position, tankIdOld, dipanId, dr);
                //存档
                SaveManager.GetSavePlayer().OnDownFromTank(tankIdOld, activeGameSceneId, player.transform.position, dr);
            }
            else {
                //删除场景内停车
                DeleteStopTank(tankId);
                //存档
                SaveManager.GetSavePlayer().OnUpToTank(tankId);
            }
        }
        else {
            //队伍其余成员
            if (tankId.Equals("no")) {//表示目前所在战车的要解除，返回自己战车

                //队员驾驶改变
                teamFollower[i - 1].GetComponent<TeamFollowerControl>().UpdateTankIdActorId(null, teamorderlist[i].id);//解除骑战车状态
                var dr = teamFollower[i - 1].GetComponent<TeamFollowerControl>().directionRecord;
                //自己战车
                var dipanId = StringUtil.GetDipanIdByTankId(tankIdOld);
                OnDownFromTank(teamFollower[i - 1].transform.position, tankIdOld, dipanId, dr);
                //存档
                SaveManager.GetSavePlayer().OnDownFromTank(tankIdOld, activeGameSceneId, teamFollower[i - 1].transform.position, dr);
            }
            else {//改变其他战车
                //队员驾驶改变
                teamFollower[i - 1].GetComponent<TeamFollowerControl>().UpdateTankIdActorId(tankId, teamorderlist[i].id);

                //删除场景内停车
                DeleteStopTank(tankId);
                //存档
                SaveManager.GetSavePlayer().OnUpToTank(tankId);
            }
        }

        var nowobj = PrefabUtil.GetGameSceneObj(GameManager.GetInstance().activeGameSceneId);
        ChangeBgmOnChangeGameScene(nowobj);
    }

    /// <summary>按战车 id 删掉地图上的停车体；没找到不动。</summary>
    private void DeleteStopTank(string tankId) {
        // Removes every parked object carrying that id, not only the first one.
        if (string.IsNullOrEmpty(tankId)) return;
        foreach (Transform info in tempGameObjRoot) {
            var ct = info.GetComponent<StopTankContorl>();
            if (ct != null && ct.tankId == tankId) {
                info.gameObject.SetActive(false);
                Destroy(info.gameObject);
            }
        }
    }

    /// <summary>
    /// Any existing parked object for this tank is cleared first, so one tank never appears twice.
    /// The new one is parented under tempGameObjRoot so a map change removes it. The sprite is
    /// frame 0 of the array for the facing, and an unknown or null facing uses Down. tankConfigDic
    /// must contain dipanId or the indexer throws.
    /// </summary>
    internal void OnDownFromTank(Vector3 newpos, string tankId, string dipanId, string directionRecord) {
        DeleteStopTank(tankId);
        var stopTankObj = PrefabUtil.GetStopTankObj();
        var tankConfig = DataUtil.tankConfigDic[dipanId];
        var temojb = Instantiate(stopTankObj);
        temojb.transform.position = newpos;
        temojb.transform.SetParent(tempGameObjRoot);
        temojb.GetComponent<StopTankContorl>().tankId = tankId;
        var sRenderer = temojb.transform.GetChild(0).GetComponent<SpriteRenderer>();
        var index = 0;
        switch (directionRecord) {
            case "Up":
                sRenderer.sprite = tankConfig.spriteArrUp[index];
                break;
            case "Left":
                sRenderer.sprite = tankConfig.spriteArrLeft[index];
                break;
            case "Down":
                sRenderer.sprite = tankConfig.spriteArrDown[index];
                break;
            case "Right":
                sRenderer.sprite = tankConfig.spriteArrRight[index];
                break;
            default:
                sRenderer.sprite = tankConfig.spriteArrDown[index];
                break;
        }
    }
    /// <summary>
    /// If any actor rides a tank, every TankWall collider becomes solid. With nobody riding they
    /// are triggers and can be walked through. Example: one of three actors with a tankId sets
    /// isTrigger to false on all walls.
    /// </summary>
    internal void UpdateTankWall() {
        bool hasFaceFullTank = false;
        foreach (var i in SaveManager.GetSavePlayer().actors) {
            if (!string.IsNullOrEmpty(i.tankId)) {
                hasFaceFullTank = true;
                break;
            }
        }
        var walls = GameObject.FindGameObjectsWithTag("TankWall");
        if (walls == null) {
            return;
        }
        foreach (var i in walls) {
            i.GetComponent<Collider2D>().isTrigger = !hasFaceFullTank;
        }
    }
    /// <summary>
    /// Tests each team member's position, skipping the Xiong and Dog races, for a layer 14
    /// collider. RaycastAll with a zero direction returns the colliders overlapping that point. The
    /// method returns true at the first hit, and member i &gt; 0 is read from teamFollower[i − 1].
    /// </summary>
    internal bool IsOnTankWall() {
        bool isOnTankWall = false;
        var teamorderlist = SaveManager.GetSavePlayer().GetTeamOrderList();
        for (var i = 0; i < teamorderlist.Count; i++) {
            var actor = teamorderlist[i];
            var ac = DataUtil.actorConfigDic[actor.id];
            if (ac.race != ActorRace.Xiong && ac.race != ActorRace.Dog) {
                Vector3 objpos = Vector3.zero;
                if (i == 0) {
                    objpos = player.transform.position;
                }
                else {
                    objpos = teamFollower[i - 1].gameObject.transform.position;
                }
                var list = Physics2D.RaycastAll(objpos, Vector2.zero);
                if (list != null) {
                    foreach (var j in list) {
                        if (j.collider != null && j.collider.gameObject.layer == 14) {//TankWall
                            isOnTankWall = true;
                            break;
                        }
                    }
                    if (isOnTankWall) {
                        break;
                    }
                }
            }
        }
        return isOnTankWall;
    }
    /// <summary>
    /// Lists the tank ids of parked tanks on layer 13 under member i's position, using the same
    /// index mapping as IsOnTankWall. An empty list means there is nothing to board.
    /// </summary>
    internal List<string> GetActorStepTank(int i) {
        List<string> tankIds = new List<string>();
        Vector3 objpos = Vector3.zero;
        if (i == 0) {
            objpos = player.transform.position;
        }
        else {
            objpos = teamFollower[i - 1].gameObject.transform.position;
        }
        var list = Physics2D.RaycastAll(objpos, Vector2.zero);
        if (list != null) {
            foreach (var j in list) {
                if (j.collider != null && j.collider.gameObject.layer == 13) {//StopTankLayer
                    tankIds.Add(j.collider.gameObject.GetComponent<StopTankContorl>().tankId);
                }
            }
        }
        return tankIds;
    }
    /// <summary>
    /// Pauses first; every later step ends the pause in its own callback. An id missing from
    /// nameDic that does not start with "taxi" goes to the naming flow for a new tank. Otherwise,
    /// with nobody on a tank a notice is shown, and with someone riding the qianyin question is
    /// asked.
    /// </summary>
    internal void OnPressAOnStopTank(GameObject obj) {
        GameManager.GetInstance().isPause = true;
        var tankId = obj.GetComponent<StopTankContorl>().tankId;
        if (!string.IsNullOrEmpty(tankId)) {
            if (!SaveManager.GetSavePlayer().nameDic.ContainsKey(tankId)
                && !tankId.StartsWith("taxi")) {
                HandleNewTank(tankId);
                return;
            }
            var tankOnface = SaveManager.GetSavePlayer().GetOnTankHumanNum();
            if (tankOnface <= 0) {
                string tips = string.Format("有 {0} ", StringUtil.GetTankName(tankId));
                AsidePanel.GetInstance().Open(tips, () => {
                }, () => {
                    // 明确 isPause 收尾
                    AsidePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                }, true);
            }
            else {
                StartCoroutine(AskQianyinCoroutine(tankId));
            }
        }
    }

    /// <summary>
    /// Stores the chosen name, overwriting any existing one, and adds the actor unless already
    /// present. Actors are then re-sorted by config teamSort. Finally the player and followers are
    /// rebuilt in place and the pause is released before onfinish runs.
    /// </summary>
    internal void OnNewHumanJoin(string inputName, string actorId, UnityAction onfinish) {
        var savePlayer = SaveManager.GetSavePlayer();
        bool existedBefore = savePlayer.HasActor(actorId);
        // 同一可招募角色被重复入队 → 只警告并跳过添加
        if (existedBefore)
            Debug.LogWarning($"[队伍] 重复发放同伴已拦下：actorId={actorId} 已在队伍里（队伍 {savePlayer.actors.Count} 人：{DumpActorIds(savePlayer)}）；本次跳过添加。请查剧情/任务是否被重复触发（重复做同一段剧情，或上一场战斗（全灭/闪退/断线）没走完收尾）。");
        if (savePlayer.nameDic.ContainsKey(actorId)) savePlayer.nameDic[actorId] = inputName;
        else savePlayer.nameDic.Add(actorId, inputName);
        if (!existedBefore) {
            var config = DataUtil.actorConfigDic[actorId];
            if (savePlayer.initActorStatDic.ContainsKey(actorId)) {
                savePlayer.actors.Add(savePlayer.initActorStatDic[actorId]);
            }
            else {
                // Without a preset stat, the newcomer starts at the leader's level capped at
                // config.initLevel. Example: leader 12 with initLevel 8 gives 8; leader 5 with
                // initLevel 8 gives 5.
                int level = savePlayer.actors[0].level;
                if (level > config.initLevel) {
                    level = config.initLevel;
                }
                savePlayer.actors.Add(new ActorStat(actorId, level));
            }
        }
        // This is an inner join with actorConfigList, so an actor whose id has no entry there is
        // dropped from the list. The result is ordered by teamSort, so actors[0] can change after
        // a join.
        SaveManager.GetSavePlayer().actors = SaveManager.GetSavePlayer().actors
            .Join(DataUtil.actorConfigList, actor => actor.id, config => config.id, (actor, config) => new { Actor = actor, Config = config })
            .OrderBy(x => x.Config.teamSort)
            .Select(x => x.Actor)
            .ToList();
        WarnIfDuplicateActors(SaveManager.GetSavePlayer(), "OnNewHumanJoin");
        OnTPSameScene(player.transform.position);
        GameManager.GetInstance().isPause = false;
        onfinish();
    }

    /// <summary>队伍里一串单位 id（体检日志用）。</summary>
    internal static string DumpActorIds(SavePlayer sp) {
        // Example: actors A, null and B produce "A,?,B".
        if (sp == null || sp.actors == null) return "(无队伍)";
        var sb = new System.Text.StringBuilder();
        for (var i = 0; i < sp.actors.Count; i++) {
            if (i > 0) sb.Append(',');
            sb.Append(sp.actors[i] == null ? "?" : sp.actors[i].id);
        }
        return sb.ToString();
    }

    /// <summary>存档体检：有没有重复 id / 没在 nameDic 注册名字的成员。
    /// 异常只警告不阻断，目的是让下一次定位重复来源时不再从头猜。</summary>
    internal static void WarnIfDuplicateActors(SavePlayer sp, string where) {
        // Counts ids to list duplicates as "id xN", then lists members whose nameDic name is
        // missing or empty. One warning is logged only when either list is non-empty, and null
        // entries or empty ids are skipped in both passes. Example: [A, A, B] with no name for B
        // gives "A x2" and "B".
        if (sp == null || sp.actors == null) return;
        try {
            var count = new Dictionary<string, int>();
            for (var i = 0; i < sp.actors.Count; i++) {
                var m = sp.actors[i];
                if (m == null || string.IsNullOrEmpty(m.id)) continue;
                count[m.id] = count.ContainsKey(m.id) ? count[m.id] + 1 : 1;
            }
            var dup = new System.Text.StringBuilder();
            foreach (var kv in count) {
                if (kv.Value <= 1) continue;
                if (dup.Length > 0) dup.Append(',');
                dup.Append(kv.Key).Append(" x").Append(kv.Value);
            }
            // 没在 nameDic 注册过名字的成员
            var noName = new System.Text.StringBuilder();
            for (var i = 0; i < sp.actors.Count; i++) {
                var m = sp.actors[i];
                if (m == null || string.IsNullOrEmpty(m.id)) continue;
                string n;
                if (sp.nameDic == null || !sp.nameDic.TryGetValue(m.id, out n) || string.IsNullOrEmpty(n)) {
                    if (noName.Length > 0) noName.Append(',');
                    noName.Append(m.id);
                }
            }
            if (dup.Length > 0 || noName.Length > 0) {
                Debug.LogWarning($"[存档体检] 队伍数据异常（来源 {where}）：队伍 {sp.actors.Count} 人 [{DumpActorIds(sp)}]"
                    + (dup.Length > 0 ? "；重复单位 id = " + dup : "")
                    + (noName.Length > 0 ? "；nameDic 里没名字的同伴 = " + noName : "")
                    + "。遇敌演出/战斗可能报错，处理办法见 docs/2026-09-15-main3重复同伴与遇敌黑屏.md");
            }
        } catch (System.Exception e) {
            Debug.LogWarning($"[存档体检] 跳过（异常）：{e.Message}");
        }
    }

    /// <summary>
    /// The name is registered with Add, so a repeated id throws; OnPressAOnStopTank only routes
    /// here when nameDic lacks the id. Each non-null entry in holes, computer and engine goes to
    /// OnTujianItem. Then the map BGM restarts with restart=true and the pause ends.
    /// </summary>
    internal void OnNewTank(string inputName, string tankId) {
        SaveManager.GetSavePlayer().nameDic.Add(tankId, inputName);
        var tank = SaveManager.GetSavePlayer().GetTankStatById(tankId);
        for (int i = 0; i < tank.holes.Length; i++) {
            if (tank.holes[i] != null) SaveManager.GetSavePlayer().OnTujianItem(tank.holes[i]);
        }
        for (int i = 0; i < tank.computer.Length; i++) {
            if (tank.computer[i] != null) SaveManager.GetSavePlayer().OnTujianItem(tank.computer[i]);
        }
        for (int i = 0; i < tank.engine.Length; i++) {
            if (tank.engine[i] != null) SaveManager.GetSavePlayer().OnTujianItem(tank.engine[i]);
        }
        var nowobj = PrefabUtil.GetGameSceneObj(GameManager.GetInstance().activeGameSceneId);
        GameManager.GetInstance().ChangeBgmOnChangeGameScene(nowobj, true);
        GameManager.GetInstance().isPause = false;
    }

    /// <summary>
    /// The short wait lets the confirm sound play before the panels open. "Yes" shows a
    /// confirmation; when it closes, any attached qianyin tank is released and this one is
    /// attached. "No" closes both panels and unpauses.
    /// </summary>
    IEnumerator AskQianyinCoroutine(string tankId) {
        AudioSEManager.GetInstance().OnCursorOK();
        yield return new WaitForSeconds(0.1f);
        string contentstr = string.Format("有 {0} \n要牵引 {0} 吗？", StringUtil.GetTankName(tankId));
        var ciList = new List<ChoiceItem>();
        ciList.Add(
            new ChoiceItem("是",
            () => {
                AsidePanel.GetInstance().Close();
                YesNoPanel.GetInstance().Close();
                AsidePanel.GetInstance().Open($"{StringUtil.GetTankName(tankId)} 被牵引了", () => { }, () => {
                    AsidePanel.GetInstance().Close();
                    if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId)) {
                        GetInstance().QianyinOff(SaveManager.GetSavePlayer().qianyinTankId);
                    }
                    GetInstance().QianyinOn(tankId);
                    AudioSEManager.GetInstance().OnQianyin();
                }, true);
            }));
        ciList.Add(new ChoiceItem("不是", () => {
            YesNoPanel.GetInstance().Close();
            AsidePanel.GetInstance().Close();
            GameManager.GetInstance().isPause = false;
        }));
        YesNoPanel.GetInstance().Open(ciList, 0, -160);
        AsidePanel.GetInstance().Open(contentstr, () => { }, () => {
        }, false);
    }
    /// <summary>
    /// An empty id, an unknown tank or a tank some actor is riding cannot be attached, and the
    /// pause is released on that path as well.
    /// </summary>
    public void QianyinOn(string tankId) {
        var sp = SaveManager.GetSavePlayer();
        // 防御：战车不存在或已有人驾驶 → 提前返回时也要解除 isPause
        if (string.IsNullOrEmpty(tankId) || sp.GetTankStatById(tankId) == null || sp.actors.Any(a => a.tankId == tankId)) {
            isPause = false;
            return;
        }
        var qFollower = teamFollower.Where(g => g != null && g.activeSelf
            && string.IsNullOrEmpty(g.GetComponent<TeamFollowerControl>().actorId)
            && g.GetComponent<TeamFollowerControl>().tankId == tankId).ToArray();
        // If the tank is already attached and its link exists, extra duplicate links after the
        // first are removed. The parked object and save state are then refreshed without spawning
        // a new link.
        if (sp.qianyinTankId == tankId && qFollower.Length > 0) {
            foreach (var i in qFollower.Skip(1)) {
                teamFollower.Remove(i);
                i.SetActive(false);
                Destroy(i);
            }
            DeleteStopTank(tankId);
            sp.OnUpToTank(tankId, false);
            isPause = false;
            return;
        }
        // A different tank that is already attached is released first, which parks it where its
        // link stood.
        if (!string.IsNullOrEmpty(sp.qianyinTankId) && sp.qianyinTankId != tankId) {
            QianyinOff(sp.qianyinTankId);
        }
        SaveManager.GetSavePlayer().qianyinTankId = tankId;
        SaveManager.GetSavePlayer().qianyinTankRecordId = tankId;
        SaveManager.GetSavePlayer().UpdateQianyinTankOriginIds();
        // The new link goes after the current last link, one sortingOrder below it. It spawns on
        // the player's position and is tweened to the last member's position, and the coroutine
        // ends the pause.
        var newteamobj = Instantiate(teamFollowerPrefab);
        var lastmember = GetTeamFollowerLastMember();
        newteamobj.transform.position = player.transform.position;
        newteamobj.transform.GetComponent<TeamFollowerControl>().Init(lastmember.obj, null, SaveManager.GetSavePlayer().qianyinTankId);
        newteamobj.transform.position = player.transform.position;
        newteamobj.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = lastmember.order - 1;
        teamFollower.Add(newteamobj);
        StartCoroutine(OnAddTeamFollowerToMoveLastCoroutine(lastmember.obj, lastmember.direct));
        //删除场景内停车
        DeleteStopTank(tankId);
        //存档
        SaveManager.GetSavePlayer().OnUpToTank(tankId, false);
    }
    public void QianyinOff(string tankIdOld) {
        var sp = SaveManager.GetSavePlayer();
        if (string.IsNullOrEmpty(tankIdOld) || sp.qianyinTankId != tankIdOld) return;
        var oldtankstatus = sp.GetTankStatById(tankIdOld);
        if (oldtankstatus == null) { sp.qianyinTankId = null; return; }
        var oldqianyin = teamFollower.Where(g => g != null && g.activeSelf
            && string.IsNullOrEmpty(g.GetComponent<TeamFollowerControl>().actorId)
            && g.GetComponent<TeamFollowerControl>().tankId == tankIdOld).ToArray();
        var pos = oldqianyin.Length > 0 ? oldqianyin[0].transform.position : player.transform.position;
        var dir = oldqianyin.Length > 0 ? oldqianyin[0].GetComponent<TeamFollowerControl>().directionRecord : player.GetComponent<PlayerContorlNew>().directionRecord;
        sp.qianyinTankId = null;
        foreach (var i in oldqianyin) {
            teamFollower.Remove(i);
            i.SetActive(false);
            Destroy(i);
        }
        var dipanId = oldtankstatus.dipanId;
        OnDownFromTank(pos, tankIdOld, dipanId, dir);
        SaveManager.GetSavePlayer().OnDownFromTank(tankIdOld, activeGameSceneId, pos, dir);
    }
    /// <summary>
    /// Interpolates the newest link toward faceteamer on fixed steps. t grows by 2 × fixedDeltaTime
    /// per step: with a 0.02 s step it rises by 0.04 and finishes after about 26 steps, roughly
    /// half a second. The loop stops early if either object disappears.
    /// </summary>
    private IEnumerator OnAddTeamFollowerToMoveLastCoroutine(GameObject faceteamer, string directionRecord) {
        GameObject tomoveobj = teamFollower[teamFollower.Count - 1];
        Vector3 movepos = faceteamer.transform.position;
        if (!TransformUtil.CanMove(movepos, Vector3.zero)) {
            movepos = faceteamer.transform.position;
        }
        tomoveobj.GetComponent<TeamFollowerControl>().directionRecord = directionRecord;
        tomoveobj.GetComponent<TeamFollowerControl>().UpdateSprite();
        Vector3 oldpos = tomoveobj.transform.position;

        float t = 0;
        while (t <= 1f) {
            if (tomoveobj == null || !tomoveobj.activeSelf || faceteamer == null) yield break; // 目标不见了就停
            Vector3 vector3 = Vector3.Lerp(oldpos, movepos, t);
            tomoveobj.transform.position = vector3;
            t += Time.fixedDeltaTime * 2; // 调整移动速度
            yield return new WaitForFixedUpdate();
        }
        if (tomoveobj == null || !tomoveobj.activeSelf) yield break;
        tomoveobj.transform.position = movepos;
        // 补间只动了 transform，把跟随的位置历史一起钉回终点
        tomoveobj.GetComponent<TeamFollowerControl>().ResetTrailPosition(movepos);
        GameManager.GetInstance().isPause = false;
    }
    /// <summary>
    /// Returns the object a new link should follow: the last follower, or the player when the chain
    /// is empty. Its child 0 sprite's sortingOrder and its facing are returned with it.
    /// </summary>
    private (GameObject obj, int order, string direct) GetTeamFollowerLastMember() {
        if (teamFollower.Count > 0) {
            var lastobj = teamFollower[teamFollower.Count - 1];
            var sortingOrder = lastobj.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder;
            var direct = lastobj.GetComponent<TeamFollowerControl>().directionRecord;
            return (lastobj, sortingOrder, direct);
        }
        else {
            var lastobj = player.gameObject;
            var sortingOrder = lastobj.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder;
            var direct = lastobj.GetComponent<PlayerContorlNew>().directionRecord;
            return (lastobj, sortingOrder, direct);
        }
    }
    /// <summary>
    /// First sets each listed member's tankId, turning "no" or empty into null, and runs
    /// OnUpdownTank for it. After waitTime the qianyin state is aligned with
    /// UpdownPanel.hasQianyin. Then tank walls and the move limit are recomputed, and
    /// qianyinTankRecordId is restored to the value the caller saved.
    /// </summary>
    public IEnumerator HandleUpdownResultCoroutine(List<(string tankId, string tankIdOld, int i)> toHandle, bool hasTankUpdown, string tempQianyinTankRecordId, float waitTime = 0.5f) {
        UpdownPanel.GetInstance().Close();
        MenuPanel.GetInstance().Close();
        var teamorderlist = SaveManager.GetSavePlayer().GetTeamOrderList();
        bool hasQianyinOnoff = false;
        foreach (var j in toHandle) {
            if (!string.IsNullOrEmpty(j.tankId) && !j.tankId.Equals("no")) {
                teamorderlist[j.i].tankId = j.tankId;
            }
            else {
                teamorderlist[j.i].tankId = null;
            }
            GameManager.GetInstance().OnUpdownTank(j.i, j.tankId, j.tankIdOld);
        }
        if (hasTankUpdown) {
            AudioSEManager.GetInstance().OnUpdownTank();
        }
        yield return new WaitForSeconds(waitTime);
        // hasQianyin with no attached tank re-attaches the tank stored in qianyinTankRecordId.
        // Without hasQianyin, an attached tank is released and the pause ends.
        if (UpdownPanel.GetInstance().hasQianyin) {
            if (string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId)) {
                SaveManager.GetSavePlayer().qianyinTankId = SaveManager.GetSavePlayer().qianyinTankRecordId;
                GameManager.GetInstance().QianyinOn(SaveManager.GetSavePlayer().qianyinTankId);
                hasQianyinOnoff = true;
            }
            else {
                GameManager.GetInstance().isPause = false;
            }
        }
        else {
            if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId)) {
                GameManager.GetInstance().QianyinOff(SaveManager.GetSavePlayer().qianyinTankId);
                hasQianyinOnoff = true;
            }
            GameManager.GetInstance().isPause = false;
        }
        if (hasQianyinOnoff) {
            AudioSEManager.GetInstance().OnQianyin();
        }
        GameManager.GetInstance().UpdateTankWall();
        //恢复临时变量
        SaveManager.GetSavePlayer().qianyinTankRecordId = tempQianyinTankRecordId;
        SaveManager.GetSavePlayer().UpdateQianyinTankOriginIds();
        GetInstance().UpdateTankMoveLimit();
    }
    internal void HandleUpdownResult(List<(string tankId, string tankIdOld, int i)> toHandle, bool hasTankUpdown, string tempQianyinTankRecordId, float waitTime = 0.5f) {
        StartCoroutine(HandleUpdownResultCoroutine(toHandle, hasTankUpdown, tempQianyinTankRecordId, waitTime));
    }
    /// <summary>
    /// True while a battle request is pending or the Battle scene is loaded. This covers the frames
    /// before the async load reports isLoaded.
    /// </summary>
    internal bool BattleSceneBusy() => SceneManager.GetSceneByName(SceneID.Battle).isLoaded || battleSceneRequested;

    /// <summary>开战请求发出后，等战斗场景加载完（最多 15 秒）再清掉请求标记。</summary>
    IEnumerator ClearBattleSceneRequestWhenLoaded() {
        // Polls every frame in unscaled time, so ApplyGameSpeed does not shorten the 15 s limit.
        // Once the scene loads or the limit passes, the flag clears and BattleSceneBusy falls back
        // to isLoaded alone.
        float waited = 0f;
        while (waited < 15f && !SceneManager.GetSceneByName(SceneID.Battle).isLoaded) {
            yield return null;
            waited += Time.unscaledDeltaTime;
        }
        battleSceneRequested = false;
    }

    /// <summary>
    /// Load handle for the current battle. Activation is held off until the entry flash finishes.
    /// </summary>
    AsyncOperation asyncLoadBattleScene;
    bool battleSceneRequested;
    /// <summary>预热的战斗场景，只加载不激活；由下一次 OnBattleForEnemyGroup 取走复用。</summary>
    AsyncOperation _preloadBattleScene;
    /// <summary>
    /// unscaledTime at which the preload started; it is used to log the preload's age when it is
    /// claimed.
    /// </summary>
    float _preloadAt;

    /// <summary>预热战斗场景。已经在战斗里/正在进战斗或已有一份预热时不重复加载。</summary>
    internal void PreloadBattleScene(string why) {
        if (_preloadBattleScene != null)
        {
            Debug.Log($"[Battle] 预加载跳过（已经有一份在等着认领）：{why}");
            return;
        }
        if (BattleSceneBusy())
        {
            Debug.Log($"[Battle] 预加载跳过（本机已在战斗里/正在进战斗）：{why}");
            return;
        }
        try
        {
            var asy = SceneManager.LoadSceneAsync(SceneID.Battle, LoadSceneMode.Additive);
            if (asy == null) return;
            // Holding activation keeps the loaded scene inactive. OnBattleForEnemyGroup later
            // turns allowSceneActivation on for this same handle.
            asy.allowSceneActivation = false;
            _preloadBattleScene = asy;
            _preloadAt = Time.unscaledTime;
            Debug.Log($"[Battle] 已发起 Battle 场景预加载（只加载不激活）：{why}");
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[Battle] Battle 场景预加载失败（不影响后续正常入场）：{e.Message}");
        }
    }

    /// <summary>
    /// Hands the preloaded handle over at most once. The field is cleared before returning, so a
    /// second claim gets null and the caller starts a fresh load.
    /// </summary>
    AsyncOperation TakePreloadedBattleScene()
    {
        var asy = _preloadBattleScene;
        _preloadBattleScene = null;
        if (asy == null) return null;
        Debug.Log($"[Battle] 认领 {Time.unscaledTime - _preloadAt:0.00} 秒前预加载的 Battle 场景（进度={(asy.isDone ? "1.00" : asy.progress.ToString("0.00"))}）");
        return asy;
    }
    internal void OnStepForEnemy(AreaConfig nowAreaConfig) {
        if (TeamBattleClient.WorldMoveLocked) return;   // 已发开战请求，等 startBattle（不再摇随机数开第二场）
        // The area passed in is replaced by a fresh lookup at the player's position. The weighted
        // pick may return null, meaning no encounter on this step. Otherwise the world pauses, the
        // joystick is released and the battle starts.
        nowAreaConfig = GetAreaConfigNow();
        if (nowAreaConfig == null) return;
        var areaenemyGoupConfig = AreaEnemyConfig.GetRandomByWeight(nowAreaConfig.enemyGroupList);
        if (areaenemyGoupConfig != null) {
            GameManager.GetInstance().isPause = true;
            InputManager.GetInstance().myJoystickController.Release();
            OnBattleForEnemyGroup(areaenemyGoupConfig.enemyGroup);
        }
    }

    /// <summary>
    /// Starts a battle after rejecting null groups, regional groups outside the Yier area, a busy
    /// battle scene, and groups SoluChapterStory refuses. It marks the request, mutes the world BGM
    /// and claims or starts the Battle load with activation held, then fixes the enemy pick,
    /// reports the start and plays the flash. The world root is hidden and the battle activated
    /// only in the flash callback.
    /// </summary>
    internal void OnBattleForEnemyGroup(GameObject enemyGroup) {
        if (enemyGroup == null) {
            Debug.LogWarning("[Battle] 开战请求缺敌群对象 → 忽略（避免空引用打断流程）");
            return;
        }
        bool regionOrigin = enemyGroup.GetComponentsInChildren<Battler>(true)
            .Any(b => b.id == "Enemy_REGION_HIPPO" || b.id == "Enemy_REGION_HIPPO_RAGE"
                || b.id == "Enemy_REGION_COMMANDER" || b.id == "Enemy_REGION_KAMIKAZE"
                || b.id == "Enemy_REGION_CANNON");
        // A group with any of the listed regional battler ids is accepted only while the player
        // stands inside the Yier area of the current map. Otherwise the pause is lifted, unless a
        // battle is already in progress.
        if (regionOrigin && (player == null || !TownRegionWorld.IsYierPosition(activeGameSceneId,
            (Vector2)player.transform.position))) {
            if (!BattleSceneBusy()) isPause = false;
            Debug.LogWarning("[YIER_REGION] Rejected regional enemy group outside Yier boundary.");
            return;
        }
        // 战斗场景已加载/正在加载就绝不能再开新的一场，否则两场叠在一起
        if (BattleSceneBusy()) {
            Debug.LogWarning($"[Battle] 战斗场景已加载/正在加载 → 忽略本次开战请求，避免战场叠加（enemyGroup={enemyGroup.name}）");
            return;
        }
        if (!SoluChapterStory.ConfigureBattle(enemyGroup)) {
            isPause = false;
            return;
        }
        // The request flag is set before loading, so encounter calls in the following frames are
        // turned away by BattleSceneBusy.
        battleSceneRequested = true;
        StartCoroutine(ClearBattleSceneRequestWhenLoaded());
        if (worldMoveGateArmed) {
            Debug.LogWarning("[移动门] 入场黑场还没播完就开战（本场收尾会自动放开移动，见 EnsureWorldMoveable）");
        }
        var enemyGroupConfig = enemyGroup.GetComponent<EnemyGroupConfig>();
        GameManager.GetInstance().CloseBgm();
        AudioSEManager.GetInstance().OnBattleStart(enemyGroupConfig.isBoss);
        // Uses the preloaded handle when one exists, or else starts a new additive load;
        // activation is held in both cases.
        asyncLoadBattleScene = TakePreloadedBattleScene() ?? SceneManager.LoadSceneAsync(SceneID.Battle, LoadSceneMode.Additive);
        asyncLoadBattleScene.allowSceneActivation = false;
        BattleParam.encounterEnemyGroup = enemyGroup;
        BattleParam.isBoss = enemyGroupConfig.isBoss;

        // 队伍战：询问队长要不要邀队友；seed 只在真要进会话时才掷，避免多掷一次随机数把预掷敌波整体偏移。
        int karamiSeed = 0;
        bool maybeTeam = !BattleRules.LocalArena && !WorldBossBattle.Active
                         && string.IsNullOrEmpty(BattleParam.storySoloActorId)
                         && !BattleManager.ViewerMode && !string.IsNullOrEmpty("");
        if (maybeTeam) karamiSeed = MirrorBattleProduct.MakeSeed();

        // seed 之后预掷本场敌方
        if (!TeamBattleClient.RemoteSyncMode) {
            // 世界boss：本地预掷走注入种子
            if (WorldBossBattle.Active) UnityEngine.Random.InitState(WorldBossBattle.StartData.battleSeed);
            if (karamiSeed != 0) { try { UnityEngine.Random.InitState(karamiSeed); } catch { } }
            // When the pick is made locally, the world boss seed and then the team seed, where
            // they apply, reseed UnityEngine.Random first, so DecideEnemyPick follows that seed.
            BattleManager.DecideEnemyPick(enemyGroup);
        }

        // Without a team session, the start is reported unless this is a solo story battle or a
        // world boss fight without a team ledger.
        if (maybeTeam) {
            MirrorBattleProduct.OnEncounterAskTeam(
                enemyGroup != null ? enemyGroup.name : "", karamiSeed, enemyGroupConfig.isBoss);
        } else if (string.IsNullOrEmpty(BattleParam.storySoloActorId)) {       // 独立剧情战不上报
            // 世界boss单人战：不建会话
            if (!WorldBossBattle.Active || WorldBossBattle.Ledger.Team)
                TeamBattleClient.ReportBattleStart();
        }

        // ConsumeSkipEntryFx is read once and passed to the flash. Inside the callback the
        // player's map data goes to BattleParam and gameSceneRoot is hidden. sceneObj is switched
        // off after a fixed update, and the Battle scene is allowed to activate.
        bool skipEntryFx = TeamBattleClient.ConsumeSkipEntryFx();
        CanvasManager.GetInstance().PlayBattleFlash(gameSceneRoot.transform.GetChild(0).gameObject, enemyGroupConfig.isBoss, () => {
            player.GetComponent<PlayerContorlNew>().UpdateBattleParam(activeGameSceneId);
            BattleParam.isBoss = enemyGroupConfig.isBoss;
            BattleParam.enemyGroupPrefab = enemyGroup;
            gameSceneRoot.SetActive(false);
            StartCoroutine(ChangeSceneToBattleCoroutine(false, () => { }));
            asyncLoadBattleScene.allowSceneActivation = true;
        }, skipEntryFx);
    }
    /// <summary>
    /// Waits one fixed update, then shows the world objects when v is true or hides them when v is
    /// false. On the way back, camera follow is re-enabled before onfinish runs.
    /// </summary>
    IEnumerator ChangeSceneToBattleCoroutine(bool v, UnityAction onfinish) {
        yield return new WaitForFixedUpdate();
        EnableGameScene(v);
        if (v) {
            gameSceneCamera.transform.GetComponent<CameraFollow>().enabled = true;
        }
        onfinish();
    }
    /// <summary>
    /// Turning the world back on also resets the entry overlay when a CanvasManager exists.
    /// </summary>
    private void EnableGameScene(bool v) {
        foreach (var obj in sceneObj) {
            obj.SetActive(v);
        }
        if (v) {
            var canvasManager = CanvasManager.GetInstance();
            if (canvasManager != null) canvasManager.ResetEntryOverlay("世界画面重新打开");
        }
    }

    /// <summary>
    /// Mutes instead of stopping, so the current clip keeps its place; OnBattleEnd unmutes it.
    /// </summary>
    private void CloseBgm() {
        GetComponent<AudioSource>().mute = true;
    }
    /// <summary>
    /// The win callback is taken off BattleParam first, so it runs at most once, and only after the
    /// fade-out when isWin is true. isAlive is combined with the save's living-leader check. A
    /// friendly battle returns to the same map even when the whole team fell.
    /// </summary>
    internal void OnBattleEnd(bool isAlive, bool isWin) {
        BattleParam.locId = null;   // 战斗现在是叠加场景：世界没重载，别让下次进游戏（新档/重登）落到这场战斗的格子上
        // 胜利后跨场景兑现的回调先摘走，回到世界后再决定是否调用
        var afterBattleReturn = BattleParam.onWinBattleActionAfterChangeScene;
        BattleParam.onWinBattleActionAfterChangeScene = null;
        isAlive = isAlive && IsAlive();
        battleSceneRequested = false;
        StartCoroutine(ChangeSceneToBattleCoroutine(true, () => {
            // Followers are checked and refreshed, with the player repositioned, before BGM and
            // the wipe handling run.
            UpdateTeamWalk(true);
            bool friendly = BattleManager.LastBattleFriendly;
            // Example: isAlive false and not friendly makes sceneid the fixed revival map, and
            // HandleAllDeadToMingqi replaces the current map. If that throws, ReviveTeamFallback
            // gives fallen members 1 hp so cleanup continues.
            string sceneid = isAlive || friendly ? activeGameSceneId : "拉多明奇";
            var sceneobj = PrefabUtil.GetGameSceneObj(sceneid);
            ChangeBgmOnChangeGameScene(sceneobj, true);
            if (!isAlive && friendly) {
                Debug.Log("[PVP] 友好对战：本方全灭但**不走明奇复活**（无惩罚）→ 照常回原图收尾 ✓");
            }
            else if (!isAlive) {
                try { HandleAllDeadToMingqi(sceneid, sceneobj); }
                catch (System.Exception e) {
                    Debug.LogWarning("[战斗收尾] 明奇复活流程失败（已兜底继续收尾）：" + e.Message);
                    try { ReviveTeamFallback(); } catch { }
                }
            }
            GetComponent<AudioSource>().mute = false;
            CanvasManager.GetInstance().OnBattleEnd();
            GameManager.GetInstance().UpdateTankMoveLimit();
            BlackPanel.GetInstance().FadeOut(() => {
                // [移动门] 战斗收尾放开世界移动；全灭时明奇的复活演出还在放（isStorying），由演出结束时放开，
                // 否则演出中主角能走出诊所，演出的收尾接不上，isStorying 一直为真（X、L 再也打不开菜单）
                if (isAlive || friendly || !StoryHelper.GetInstance().isStorying) {
                    GameManager.GetInstance().isPause = false;
                    GameManager.GetInstance().EnsureWorldMoveable($"战斗收尾（isAlive={isAlive} isWin={isWin}）");
                }
                // The gate is cleared whether or not movement was released in the line above.
                worldMoveGateArmed = false;
                // After a wipe, an attached rented tank is deleted. After a survived battle, an
                // attached tank is released when no member rides a tank.
                if (!isAlive) {//全灭：租来的牵引车退掉
                    if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId)) {
                        var tankStat = SaveManager.GetSavePlayer().GetTankStatById(SaveManager.GetSavePlayer().qianyinTankId);
                        if (tankStat.isRent) {
                            SaveManager.GetSavePlayer().OnDeleteRentTank(tankStat, false);
                            SaveManager.GetSavePlayer().qianyinTankId = null;
                        }
                    }
                }
                else {//没人驾驶战车时解除牵引
                    if (SaveManager.GetSavePlayer().GetOnTankHumanNum() == 0) {
                        if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId)) {
                            GetInstance().QianyinOff(SaveManager.GetSavePlayer().qianyinTankId);
                        }
                    }
                }
                if (isWin) {
                    afterBattleReturn?.Invoke();
                }
                try { TalkData.ResumeAfterBattle(isWin); }                // 战后接对话（胜/负；这场没挂回调就不动）
                catch (System.Exception e) { Debug.LogWarning("[Story] 接续对话失败（已忽略）：" + e.Message); }
                // 战后体检
                try { LoginSanityCheck.RunAfterBattle(); }
                catch (System.Exception e) { Debug.LogWarning("[战后体检] 异常（已忽略）：" + e.Message); }
            });
        }));
    }
    public bool IsAlive() {
        var savePlayer = SaveManager.GetSavePlayer();
        return savePlayer != null && savePlayer.HasLivingPartyLeader();
    }
    /// <summary>
    /// Refreshes the leader and each follower from the team order list. It returns whether at least
    /// one member of a people race is still alive. Example: leader hp 0, member 2 hp 30 of a people
    /// race, member 3 hp 50 but not a people race, so the count is 1 and it returns true.
    /// initPlayerPos=false keeps the player where it stands.
    /// </summary>
    internal bool UpdateTeamWalk(bool initPlayerPos = true) {
        // 补齐跟随体至队伍人数
        EnsureTeamFollowers();
        //角色
        int actorRealNum = 0;
        var teamorderlist = SaveManager.GetSavePlayer().GetTeamOrderList();
        for (var i = 0; i < teamorderlist.Count; i++) {
            var obj = teamorderlist[i];
            var id = obj.id;
            // hp>0 且是人类 ⇒ 计入存活
            if (obj.hp > 0 && DataUtil.actorConfigDic[id].IsPeopleRace()) {
                actorRealNum++;
            }
            if (i == 0) {
                //队长
                var playerContorl = player.GetComponent<PlayerContorlNew>();
                if (initPlayerPos) {
                    playerContorl.Init(obj);
                }
                else {
                    playerContorl.InitWithNoPos(obj);
                }
            }
            else {
                // 逐人守卫：跟随链可能还没建全，跳过这一个、不让整支队伍停摆
                if (i - 1 >= teamFollower.Count || teamFollower[i - 1] == null) {
                    Debug.LogWarning($"[队伍] 跟随对象缺失（队伍 {teamorderlist.Count} 人，跟随 {teamFollower.Count} 个），跳过 {teamorderlist[i].id} 的跟随刷新；队伍与跟随链不同步（常见于全灭复活流程被打断）");
                    continue;
                }
                teamFollower[i - 1].GetComponent<TeamFollowerControl>().UpdateTankIdActorId(obj.tankId, teamorderlist[i].id);
            }
        }
        if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId)) {
            // 牵引车的跟随体在队员之后；取不到就先跳过刷新
            if (teamFollower.Count == 0) {
                Debug.LogWarning("[队伍] 有牵引战车但跟随链是空的，跳过牵引刷新（队伍与跟随链不同步）");
                return actorRealNum > 0;
            }
            // The qianyin tank link is taken to be the last follower and is reset to that tank
            // with no actor.
            teamFollower[teamFollower.Count - 1].transform.GetComponent<TeamFollowerControl>().UpdateTankIdActorId(SaveManager.GetSavePlayer().qianyinTankId, null);
        }
        return actorRealNum > 0;
    }
    /// <summary>
    /// Parks tankId at the member carrying actorId: the player when the leader matches, then the
    /// first follower with that actorId, after which the method returns. The parked position and
    /// facing are saved together with activeGameSceneId.
    /// </summary>
    internal void OnSomeoneDropTank(string actorId, string tankId) {
        if (actorId.Equals(player.GetComponent<PlayerContorlNew>().actorStat.id)) {
            var dr = player.GetComponent<PlayerContorlNew>().directionRecord;
            var dipanId = StringUtil.GetDipanIdByTankId(tankId);
            OnDownFromTank(player.transform.position, tankId, dipanId, dr);
            SaveManager.GetSavePlayer().OnDownFromTank(tankId, activeGameSceneId, player.transform.position, dr);
        }
        foreach (var fol in teamFollower) {
            var aid = fol.GetComponent<TeamFollowerControl>().actorId;
            if (actorId.Equals(aid)) {
                fol.GetComponent<TeamFollowerControl>().UpdateTankIdActorId(null, aid);//解除骑战车状态
                var dr = fol.GetComponent<TeamFollowerControl>().directionRecord;
                //自己战车
                var dipanId = StringUtil.GetDipanIdByTankId(tankId);
                OnDownFromTank(fol.transform.position, tankId, dipanId, dr);
                //存档
                SaveManager.GetSavePlayer().OnDownFromTank(tankId, activeGameSceneId, fol.transform.position, dr);
                return;
            }
        }
    }

    /// <summary>
    /// The item is parented under tempGameObjRoot at the player's position, so it disappears on the
    /// next map change.
    /// </summary>
    internal void OnCreateMapItemAfterBattle(string getItemId, string affixId, int enemyLevel, int enemyLegend) {
        var item = Instantiate(PrefabUtil.GetSceneObj("MapItemAfterBattle"));
        item.transform.position = player.transform.position;
        item.transform.SetParent(tempGameObjRoot);
        item.GetComponent<Event_MapItemAfterBattle>().getItemId = getItemId;
        item.GetComponent<Event_MapItemAfterBattle>().affixId = affixId;
        item.GetComponent<Event_MapItemAfterBattle>().enemyLevel = enemyLevel;
        item.GetComponent<Event_MapItemAfterBattle>().enemyLegend = enemyLegend;
    }
    /// <summary>
    /// Sets isTankMoveLimit when any ridden tank meets one of these conditions: it is broken, it
    /// has no non-null computer or engine entry, one of those entries is broken, or it is over its
    /// weight. It stops at the first such tank. Overweight is rounded to two decimals: 10.004
    /// against a maximum of 10 rounds to 0.00 and is allowed, while 10.006 rounds to 0.01 and
    /// limits.
    /// </summary>
    internal void UpdateTankMoveLimit() {
        isTankMoveLimit = false;
        foreach (var actor in SaveManager.GetSavePlayer().actors) {
            if (!string.IsNullOrEmpty(actor.tankId)) {
                var tankstat = SaveManager.GetSavePlayer().GetTankStatById(actor.tankId);
                if (tankstat.tankSituation == TankEquipSituation.Broken) {
                    isTankMoveLimit = true;
                    return;
                }
                bool hasbreaked = false;
                int contextnum = 0;
                foreach (var item in tankstat.computer) {
                    if (item != null) {
                        contextnum++;
                        if (item.tankSituation == TankEquipSituation.Broken) {
                            hasbreaked = true;
                            break;
                        }
                    }
                }
                if (hasbreaked || contextnum == 0) {
                    isTankMoveLimit = true;
                    return;
                }
                hasbreaked = false;
                contextnum = 0;
                foreach (var item in tankstat.engine) {
                    if (item != null) {
                        contextnum++;
                        if (item.tankSituation == TankEquipSituation.Broken) {
                            hasbreaked = true;
                            break;
                        }
                    }
                }
                if (hasbreaked || contextnum == 0) {
                    isTankMoveLimit = true;
                    return;
                }
                float weight = tankstat.GetWeightNow();
                float weightmax = tankstat.GetWeightMax();
                float overweight = (float)Math.Round(weight - weightmax, 2);
                if (overweight > 0) {
                    isTankMoveLimit = true;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Returns true when movement may go ahead: always while a scene named "Battle" is loaded, and
    /// whenever the cached limit is off. With the limit on, it finds the first ridden tank with a
    /// problem, pauses, explains it in an AsidePanel and returns false. It also returns false when
    /// the cache is on but no tank reports a problem.
    /// </summary>
    internal bool CheckTankMoveLimit() {
        for (int i = 0; i < SceneManager.sceneCount; i++) {
            var scene = SceneManager.GetSceneAt(i);
            if (scene.isLoaded && scene.name == "Battle") {
                return true;
            }
        }
        if (isTankMoveLimit) {
            foreach (var actor in SaveManager.GetSavePlayer().actors) {
                if (!string.IsNullOrEmpty(actor.tankId)) {
                    var tankstat = SaveManager.GetSavePlayer().GetTankStatById(actor.tankId);
                    var name = StringUtil.GetTankName(tankstat.id);
                    if (tankstat.tankSituation == TankEquipSituation.Broken) {
                        GetInstance().isPause = true;
                        AsidePanel.GetInstance().Open(string.Format("{0} 底盘被破坏了，无法移动", name),
                            () => { },
                            () => {
                            GetInstance().isPause = false;
                            AsidePanel.GetInstance().Close();
                        },
                            true);
                        return false;
                    }
                    bool hasbreaked = false;
                    int contextnum = 0;
                    foreach (var item in tankstat.computer) {
                        if (item != null) {
                            contextnum++;
                            if (item.tankSituation == TankEquipSituation.Broken) {
                                hasbreaked = true;
                                break;
                            }
                        }
                    }
                    if (hasbreaked || contextnum == 0) {
                        GetInstance().isPause = true;
                        // A contextnum of 0 means no non-null entry at all, which the message
                        // reports as not installed rather than broken.
                        string s = contextnum == 0 ? "未安装" : "被破坏了";
                        AsidePanel.GetInstance().Open(string.Format("{0} C装置{1}，无法移动", name, s), () => { }, () => {
                            GetInstance().isPause = false;
                            AsidePanel.GetInstance().Close();
                        }, true);
                        return false;
                    }
                    hasbreaked = false;
                    contextnum = 0;
                    foreach (var item in tankstat.engine) {
                        if (item != null) {
                            contextnum++;
                            if (item.tankSituation == TankEquipSituation.Broken) {
                                hasbreaked = true;
                                break;
                            }
                        }
                    }
                    if (hasbreaked || contextnum == 0) {
                        GetInstance().isPause = true;
                        string s = contextnum == 0 ? "未安装" : "被破坏了";
                        AsidePanel.GetInstance().Open(string.Format("{0} 引擎{1}，无法移动", name, s), () => { }, () => {
                            GetInstance().isPause = false;
                            AsidePanel.GetInstance().Close();
                        }, true);
                        return false;
                    }
                    float weight = tankstat.GetWeightNow();
                    float weightmax = tankstat.GetWeightMax();
                    float overweight = (float)Math.Round(weight - weightmax, 2);
                    if (overweight > 0) {
                        GetInstance().isPause = true;
                        AsidePanel.GetInstance().Open(string.Format("{0} 超重了{1}t，无法移动", name, overweight.ToString("0.00")), () => { }, () => {
                            // Example: overweight 0.35 with sp 40 gives 0.40 ≥ 0.35, so removing
                            // overSP, derived from 0.35 × 100, is offered. Accepting lowers sp and
                            // recomputes the cached limit. With sp 20 the panel just closes and
                            // unpauses.
                            if (tankstat.sp / 100f >= overweight) {
                                int overSP = MathUtil.GetInt(overweight * 100);
                                var ciList = new List<ChoiceItem>();
                                ciList.Add(new ChoiceItem("是", () => {
                                    tankstat.sp -= overSP;
                                    UpdateTankMoveLimit();
                                    AsidePanel.GetInstance().Close();
                                    YesNoPanel.GetInstance().Close();
                                    GetInstance().isPause = false;
                                }));
                                ciList.Add(new ChoiceItem("不是", () => {
                                    AsidePanel.GetInstance().Close();
                                    YesNoPanel.GetInstance().Close();
                                    GetInstance().isPause = false;
                                }));
                                YesNoPanel.GetInstance().Open(ciList, 1, -160);
                                AsidePanel.GetInstance().Open(string.Format("移除装甲片{0}枚的话，\n就可以移动了\n要移除吗？", overSP), () => { }, () => {
                                }, false);
                            }
                            else {
                                GetInstance().isPause = false;
                                AsidePanel.GetInstance().Close();
                            }
                        }, true);
                        return false;
                    }
                }
            }
            return false; //有可能前面判定不应该限制的
        }
        return true;
    }

    /// <summary>
    /// Plays newTankAC while the naming panel is open and restores the previous clip once a name is
    /// entered. OnNewTank then restarts the map BGM.
    /// </summary>
    internal void HandleNewTank(string newTankId) {
        var temp = GetComponent<AudioSource>().clip;
        GetComponent<AudioSource>().clip = newTankAC;
        GetComponent<AudioSource>().Play();
        GetnamePanel.GetInstance().Open(newTankId, inputName => {
            GetnamePanel.GetInstance().Close();
            GetComponent<AudioSource>().clip = temp;
            GetComponent<AudioSource>().Play();
            OnNewTank(inputName, newTankId);
        });
    }

    /// <summary>
    /// Pauses, then runs the join through chained panel callbacks: the announcement, a 4.7 s wait
    /// with BGM muted under the join sound, and a name prompt with newTankAC playing.
    /// OnNewHumanJoin then rebuilds the team and unpauses. obj is hidden when naming starts.
    /// </summary>
    internal void HandleNewHumanJoin(string actorId, GameObject obj, UnityAction onfinish) {
        GameManager.GetInstance().isPause = true;
        AsidePanel.GetInstance().Open("新的伙伴加入了!", () => {
        }, () => {
            AsidePanel.GetInstance().Close();
            GetComponent<AudioSource>().mute = true;
            AudioSEManager.GetInstance().OnJoinTeam();
            StoryHelper.Wait(4.7f, () => {
                AsidePanel.GetInstance().Open("请确认伙伴名字！", () => { }, () => {
                    AsidePanel.GetInstance().Close();
                    GetComponent<AudioSource>().mute = false;
                    var temp = GetComponent<AudioSource>().clip;
                    GetComponent<AudioSource>().clip = newTankAC;
                    GetComponent<AudioSource>().Play();
                    if (obj != null) obj.SetActive(false);
                    GetnamePanel.GetInstance().Open(actorId, inputName => {
                        GetnamePanel.GetInstance().Close();
                        GetComponent<AudioSource>().clip = temp;
                        GetComponent<AudioSource>().Play();
                        OnNewHumanJoin(inputName, actorId, onfinish);
                    });
                }, true);
            });
        }, true);
    }
    /// <summary>
    /// Reads child 0 of gameSceneRoot, which holds the live map; returns null when the root is
    /// missing or empty.
    /// </summary>
    internal GameSceneControl GetGameSceneContorl() {
        if (gameSceneRoot == null || gameSceneRoot.transform.childCount <= 0) return null;
        return gameSceneRoot.transform.GetChild(0).GetComponent<GameSceneControl>();
    }
    /// <summary>
    /// Maps with a returnTpId offer a return to returnLocId and returnTpId. Other maps open the
    /// TeleportPanel, where a result with a non-empty Item1 teleports to Item2 and Item3 and
    /// unpauses 0.5 s later.
    /// </summary>
    internal void OnUseTankTeleport() {
        var gameSceneConfig = GameManager.GetInstance().GetGameSceneContorl();
        if (!string.IsNullOrEmpty(gameSceneConfig.returnTpId)) {
            string contentstr = "传真ON\n是否返回入口？";
            var ciList = new List<ChoiceItem>();
            ciList.Add(
                new ChoiceItem("是的",
                () => {
                    AsidePanel.GetInstance().Close();
                    ChoicePanel.GetInstance().Close();
                    GameManager.GetInstance().isPause = false;
                    GameManager.GetInstance().OnTP(gameSceneConfig.returnLocId, gameSceneConfig.returnTpId);
                }));
            ciList.Add(new ChoiceItem("算了", () => {
                AsidePanel.GetInstance().Close();
                ChoicePanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }));
            ChoicePanel.GetInstance().Open(ciList, 0);
            AsidePanel.GetInstance().Open(contentstr, () => { }, () => {
            }, false);
        }
        else {
            TeleportPanel.GetInstance().Open(true, ret => {
                TeleportPanel.GetInstance().Close(false);
                if (!string.IsNullOrEmpty(ret.Item1)) {
                    GameManager.GetInstance().OnTP(ret.Item2, ret.Item3);
                    StoryHelper.Wait(0.5f, () => {
                        GameManager.GetInstance().isPause = false;
                    });
                }
            }, () => {
                GameManager.GetInstance().isPause = false;
            });
        }
    }
    /// <summary>
    /// TransformUtil returns Vector3.zero when it finds no spot, and then no mine is created.
    /// Otherwise the mine carries the damage value and lives under tempGameObjRoot.
    /// </summary>
    internal void OnCreateMapMine(int damage, Vector3 originPos) {
        var randomPos = TransformUtil.GetRandomMapMinePos(originPos);
        if (randomPos != Vector3.zero) {
            var obj = Instantiate(PrefabUtil.GetSceneObj("MapMine"));
            obj.transform.position = randomPos;
            obj.transform.SetParent(tempGameObjRoot);
            obj.GetComponent<Event_MapMine>().damage = damage;
        }
    }

    /// <summary>
    /// Members on foot lose the full damage, with hp floored at 0. Each ridden tank, and an
    /// attached qianyin tank, loses 20% truncated to an int from sp. Example: damage 7 costs 7 hp
    /// on foot or 1 sp per tank, while damage 4 gives 0.8, which truncates to 0 and leaves tanks
    /// untouched. A change in the alive count triggers the wipe check.
    /// </summary>
    internal bool OnGetMapDamage(int damage) {
        int oldalivenum = GetAliveNum();
        int index = 0;
        foreach (var actor in SaveManager.GetSavePlayer().actors) {
            if (string.IsNullOrEmpty(actor.tankId)) { //没上战车受全额伤害
                int realdamage = damage;
                actor.hp -= realdamage;
                if (actor.hp <= 0) {
                    actor.hp = 0;
                }
            }
            else { //上战车受20%伤害
                int realdamage = (int)(damage * 0.2f);
                if (realdamage > 0) {
                    TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(actor.tankId);
                    tankStat.sp -= realdamage;
                    if (tankStat.sp <= 0) {
                        tankStat.sp = 0;
                    }
                }
            }
            index++;
        }
        if (!string.IsNullOrEmpty(SaveManager.GetSavePlayer().qianyinTankId)) {
            int realdamage = (int)(damage * 0.2f);
            if (realdamage > 0) {
                TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(SaveManager.GetSavePlayer().qianyinTankId);
                tankStat.sp -= realdamage;
                if (tankStat.sp <= 0) {
                    tankStat.sp = 0;
                }
            }
        }
        int newalivenum = GetAliveNum();
        if (newalivenum != oldalivenum) {
            OnGetMapDamageToDead();
        }
        return newalivenum > 0;
    }

    /// <summary>
    /// Counts team members with hp &gt; 0 regardless of race, unlike the people-race count in
    /// UpdateTeamWalk.
    /// </summary>
    private int GetAliveNum() {
        int aliveNum = 0;
        var teamorderlist = SaveManager.GetSavePlayer().GetTeamOrderList();
        for (var i = 0; i < teamorderlist.Count; i++) {
            if (teamorderlist[i].hp > 0) {
                aliveNum++;
            }
        }
        return aliveNum;
    }

    /// <summary>
    /// UpdateTeamWalk(false) refreshes members without moving the player. If no people-race member
    /// is alive, the world pauses and, once the notice closes, the party is sent to the fixed
    /// revival map.
    /// </summary>
    private bool OnGetMapDamageToDead() {
        if (!UpdateTeamWalk(false)) {
            GetInstance().isPause = true;
            AsidePanel.GetInstance().Open("全体阵亡！", () => { }, () => {
                AsidePanel.GetInstance().Close();
                string sceneid = "拉多明奇";
                var nowobj = PrefabUtil.GetGameSceneObj(sceneid);
                ChangeBgmOnChangeGameScene(nowobj, true);
                HandleAllDeadToMingqi(sceneid, nowobj);
            }, true);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Marks a story as running, rebuilds the player inactive and immobile, and clears temporary
    /// objects. It then replaces the active map with sceneobj, named sceneid. Among active "Npc"
    /// objects it looks for the revival NPC and, after placing the leader and clearing followers,
    /// hands the sequence to its HandleAllDeadEvent.
    /// </summary>
    private void HandleAllDeadToMingqi(string sceneid, GameObject sceneobj) {
        StoryHelper.GetInstance().isStorying = true;
        player.SetActive(false);
        Destroy(player);
        var playerprefab = PrefabUtil.GetPlayerObj();
        player = Instantiate(playerprefab);
        gameSceneCamera.GetComponent<CameraFollow>().target = player;
        player.SetActive(false);//必须false
        player.GetComponent<PlayerContorlNew>().SwitchMoveable(false);
        OnChangeGameSceneDeleteTempObj();
        var gameobj = GetSceneActive();
        if (gameobj != null) {
            gameobj.SetActive(false);
            Destroy(gameobj);
            var tempprefab = Instantiate(sceneobj);
            GuanghuanWorldEntrance.Ensure(tempprefab);
            YierWorldEntrance.Ensure(tempprefab);
            CreatorSquareScene.EnsureReturnAnchor(tempprefab);
            CreatorSquareScene.EnsureSouthExit(tempprefab);
            tempprefab.name = sceneid;
            activeGameSceneId = sceneid;
            tempprefab.transform.SetParent(gameSceneRoot.transform);
        }
        //查找明奇，执行全灭复活演出
        GameObject minji = null;
        var npcsGo = GameObject.FindGameObjectsWithTag("Npc");
        foreach (var i in npcsGo) {
            if ("Mingqi".Equals(i.gameObject.name)) {
                minji = i;
                break;
            }
        }

        // 明奇缺失时若直接 return，队伍会永久 hp=0 且世界僵住
        if (minji == null) {
            Debug.LogWarning("[明奇复活] 未找到明奇 GameObject → 跳过电击演出，直接兜底复活全队");
            player.GetComponent<PlayerContorlNew>().Init(SaveManager.GetSavePlayer().actors[0]);
            player.SetActive(true);
            ReviveTeamFallback();
            return;
        }

        // The player is activated with actors[0] before the event starts; followers are removed
        // and not rebuilt here.
        player.GetComponent<PlayerContorlNew>().Init(SaveManager.GetSavePlayer().actors[0]);
        player.SetActive(true);
        foreach (var i in teamFollower) {
            if (i == null) continue;
            i.gameObject.SetActive(false);
            Destroy(i);
        }
        teamFollower.Clear();
        minji.GetComponent<NpcMingqi>().HandleAllDeadEvent();
    }

    /// <summary>全队阵亡后的复活流程（明奇电击）；失败时兜底复活并解除暂停。</summary>
    public void ReviveAllDeadFlow()
    {
        // Any exception falls back to ReviveTeamFallback and then unpauses. Each of those steps
        // has its own try, so one failure does not skip the next.
        try
        {
            string sceneid = "拉多明奇";
            var nowobj = PrefabUtil.GetGameSceneObj(sceneid);
            ChangeBgmOnChangeGameScene(nowobj, true);
            HandleAllDeadToMingqi(sceneid, nowobj);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[体检] 复活动画失败（已兜底）：" + e.Message);
            try { ReviveTeamFallback(); } catch { }
            try { GetInstance().isPause = false; } catch { }
        }
    }

    /// <summary>未走到明奇复活演出时兜底：hp<=0 的成员各回复 1 hp，再体检跟随链。</summary>
    internal void ReviveTeamFallback()
    {
        // Clearing isStorying matters because OnBattleEnd releases pause and movement only when no
        // story is running. Example: team hp [0, 25, 0] becomes [1, 25, 1] and logs a count of 2.
        StoryHelper.GetInstance().isStorying = false;   // 没有演出：复活到此结束
        var sp = SaveManager.GetSavePlayer();
        if (sp == null) return;
        var teamOrderList = sp.GetTeamOrderList();
        if (teamOrderList == null) return;

        int cnt = 0;
        for (int i = 0; i < teamOrderList.Count; i++)
        {
            if (teamOrderList[i] != null && teamOrderList[i].hp <= 0)
            {
                teamOrderList[i].hp = 1;
                cnt++;
            }
        }
        if (cnt > 0)
            Debug.LogWarning($"[明奇复活] 兜底复活：{cnt} 人各 1 血（动画流程不可用）");

        EnsureTeamFollowers();
    }
    internal void DoAllActorDownTank() {
        // Resets the UpdownPanel data, then presses its confirm with a 0.1f argument.
        UpdownPanel.GetInstance().InitData();
        UpdownPanel.GetInstance().OnPressEnter(0.1f);
    }
    /// <summary>
    /// Plans are computed for every follower before any move starts. onfinish runs once every
    /// follower's callback has fired: with 3 followers, index reaches 3 on the third callback and 3
    /// + 1 &gt; 3. With isDownTwoStep, a plan starting with MoveDown gets one extra MoveDown. An
    /// empty chain finishes at once.
    /// </summary>
    internal void HandleTeamGather(bool isDownTwoStep, UnityAction onfinish) {
        if (GetInstance().teamFollower.Count == 0) {
            onfinish();
            return;
        }
        List<List<MovementType>> list = new List<List<MovementType>>();
        for (int i = 0; i < GetInstance().teamFollower.Count; i++) {
            List<MovementType> l = GetInstance().teamFollower[i].GetComponent<TeamFollowerControl>().CalcTeamGatherMovements(i);
            //MinDirectionDown需要两步
            if (isDownTwoStep && l[0] == MovementType.MoveDown) {
                l.Add(MovementType.MoveDown);
            }
            list.Add(l);
        }
        int index = 0;
        for (int i = 0; i < list.Count; i++) {
            GetInstance().teamFollower[i].GetComponent<TeamFollowerControl>().HandleTeamGather(list[i], () => {
                index++;
                if (index + 1 > GetInstance().teamFollower.Count) {
                    onfinish();
                }
            });
        }
    }
    internal void UpdateTeamFollowMoveSpeed(float moveSpeed) {
        foreach (var i in GetInstance().teamFollower) {
            i.GetComponent<TeamFollowerControl>().moveSpeed = moveSpeed;
        }
    }

    /// <summary>
    /// Only the parked object for the rented tank is removed here.
    /// </summary>
    internal void OnDeleteRentTank(string huanTankId) {
        DeleteStopTank(huanTankId);
    }

    /// <summary>设置里的「游戏速度」档位 → Time.timeScale；未解锁加速时只允许前两档。</summary>
    internal static void ApplyGameSpeed(int gameSpeed)
    {
        // Values out of range fall back to 0. Example: gameSpeed 2 with jiasu0 at 0 becomes 0
        // (timeScale 1), and with jiasu0 non-zero it stays 2 (timeScale 2). A value of 1 gives 1.5
        // either way, and negative values leave timeScale unchanged.
        if (SaveManager.GetPPValue("jiasu0") == 0) { if (gameSpeed > 1) gameSpeed = 0; }   // 未解锁：2 档无效
        else if (gameSpeed > 2) gameSpeed = 0;

        if (gameSpeed == 0) Time.timeScale = 1f;
        else if (gameSpeed == 1) Time.timeScale = 1.5f;
        else if (gameSpeed == 2) Time.timeScale = 2f;
    }

    /// <summary>
    /// 0, 1 and 2 map to silent, half and full AudioListener volume; any other value leaves the
    /// volume as it was.
    /// </summary>
    internal static void ApplyGameVolume(int gameVolume)
    {
        if (gameVolume == 0) AudioListener.volume = 0f;
        else if (gameVolume == 1) AudioListener.volume = 0.5f;
        else if (gameVolume == 2) AudioListener.volume = 1f;
    }
    /// <summary>
    /// Consume rate from town renown: 1.0 below half of maxValue, 0.9 from half up to just below
    /// full, and 0.8 at full or above. Maps without a townId or without a renown config return 1.
    /// Example: renown 60 of 100 gives 0.6, so the rate is 0.9.
    /// </summary>
    internal float GetActiveTownConsumeRate() {
        var gameSceneConfig = gameSceneRoot.transform.GetChild(0).GetComponent<GameSceneControl>();
        if (string.IsNullOrEmpty(gameSceneConfig.townId)) {
            return 1f;
        }
        if (!DataUtil.renownConfigDic.ContainsKey(gameSceneConfig.townId)) {
            return 1f;
        }
        int newRenown = SaveManager.GetSavePlayer().GetRenownValue(gameSceneConfig.townId);
        int maxRenown = DataUtil.renownConfigDic[gameSceneConfig.townId].maxValue;
        float current = ((float)newRenown / maxRenown);
        if (current < 0.5f) {
            return 1f;
        }
        else if (current < 1f) {
            return 0.9f;
        }
        else {
            return 0.8f;
        }
    }
    /// <summary>
    /// True once the town's renown reaches its maxValue, which is the same threshold that yields
    /// 0.8 in GetActiveTownConsumeRate.
    /// </summary>
    internal bool GetActiveTownIfUnlockHide() {
        var gameSceneConfig = gameSceneRoot.transform.GetChild(0).GetComponent<GameSceneControl>();
        if (string.IsNullOrEmpty(gameSceneConfig.townId)) {
            return false;
        }
        if (!DataUtil.renownConfigDic.ContainsKey(gameSceneConfig.townId)) {
            return false;
        }
        int newRenown = SaveManager.GetSavePlayer().GetRenownValue(gameSceneConfig.townId);
        int maxRenown = DataUtil.renownConfigDic[gameSceneConfig.townId].maxValue;
        return newRenown >= maxRenown;
    }
    /// <summary>
    /// Allowed only on maps with no townId and no return location or TP; elsewhere a notice
    /// explains this and unpauses. On "yes" the item is removed from the tank, restTimes rises, the
    /// penwu record clears and each actor gets OnInn(true) behind the black screen. The current map
    /// and position are then saved, so a later load resumes here through Start.
    /// </summary>
    internal void OnUseTankLuying(ItemInstance itemInstance, TankStat tankStat) {
        var gameSceneConfig = gameSceneRoot.transform.GetChild(0).GetComponent<GameSceneControl>();
        bool canUse = true;
        if (!string.IsNullOrEmpty(gameSceneConfig.townId)) {
            canUse = false;
        }
        if (!string.IsNullOrEmpty(gameSceneConfig.returnLocId) || !string.IsNullOrEmpty(gameSceneConfig.returnTpId)) {
            canUse = false;
        }
        if (!canUse) {
            AsidePanel.GetInstance().Open("只能在大地图使用" + itemInstance.GetShowName(), () => { }, () => {
                AsidePanel.GetInstance().Close();
                GetInstance().isPause = false;
            }, true);
            return;
        }
        string contentstr = string.Format("消耗{0}以更新存档，\n并使全体队员休息一次，\n可以吗？", itemInstance.GetShowName());
        var ciList = new List<ChoiceItem>();
        ciList.Add(
            new ChoiceItem("是",
            () => {
                AsidePanel.GetInstance().Close();
                YesNoPanel.GetInstance().Close();
                tankStat.items.Remove(itemInstance);
                TankItemListPanel.GetInstance().Close();
                StoryHelper.OnStart();
                // 休息次数 +1
                var saveplayer = SaveManager.GetSavePlayer();
                saveplayer.restTimes++;
                GetComponent<AudioSource>().mute = true;
                AudioSEManager.GetInstance().OnInn();
                // 地图内休息：清掉 penwu 记录
                saveplayer.penwuId = null;
                saveplayer.penwuNum = 0;
                BlackPanel.GetInstance().FadeInFast(() => {
                    foreach (var actor in SaveManager.GetSavePlayer().actors) {
                        actor.OnInn(true);
                    }
                    StoryHelper.Wait(1f, () => {
                        GetComponent<AudioSource>().mute = false;
                        saveplayer.locId = GetInstance().activeGameSceneId;
                        saveplayer.locX = GetInstance().player.transform.position.x;
                        saveplayer.locY = GetInstance().player.transform.position.y;
                        SaveManager.Save();
                        BlackPanel.GetInstance().FadeOutFast(() => {
                            StoryHelper.OnEnd();
                            GetInstance().isPause = false;
                        });
                    });
                });
            }));
        ciList.Add(new ChoiceItem("不是", () => {
            AsidePanel.GetInstance().Close();
            YesNoPanel.GetInstance().Close();
            GetInstance().isPause = false;
        }));
        YesNoPanel.GetInstance().Open(ciList, 1, -160);
        AsidePanel.GetInstance().Open(contentstr, () => { }, () => {
        }, false);
    }
    /// <summary>
    /// Subtracts each actor's and each ridden tank's zhongsuan value. Tank sp is floored at 0 and
    /// actor hp at 1, so no actor ends at 0 hp. Example: hp 5 with zhongsuan 8 leaves 1. Nothing
    /// flashes when neither an actor nor a ridden tank has a positive value.
    /// </summary>
    internal void OnTriggerZhongsuan() {
        List<TankStat> tanklist = new List<TankStat>();
        List<ActorStat> actors = new List<ActorStat>();
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        foreach (var i in savePlayer.actors) {
            if (i.zhongsuan > 0) {
                actors.Add(i);
            }
            if (!string.IsNullOrEmpty(i.tankId)) {
                var v = savePlayer.GetTankStatById(i.tankId);
                if (v.zhongsuan > 0) {
                    tanklist.Add(v);
                }
            }
        }
        if (tanklist.Count == 0 && actors.Count == 0) {
            return;
        }
        FlashPanel.GetInstance().OnFlash();
        //战车
        foreach (var i in tanklist) {
            i.sp -= i.zhongsuan;
            if (i.sp < 0) {
                i.sp = 0;
            }
        }
        //角色
        foreach (var i in actors) {
            i.hp -= i.zhongsuan;
            if (i.hp < 1) {
                i.hp = 1;
            }
        }
    }
    internal void SetCameraFollow(GameObject target) {
        gameSceneCamera.GetComponent<CameraFollow>().target = target;
    }
    /// <summary>
    /// Ignores the request while another push is moving, so pushes never overlap; SmoothMove clears
    /// isMoving on arrival.
    /// </summary>
    internal void OnObjMove(GameObject movePushObj, Vector3 targetPosition) {
        if (movePushObj == null || isMoving) return;
        StartCoroutine(SmoothMove(movePushObj, targetPosition));
    }
    /// <summary>
    /// Moves at 5 units per second toward the target and exits when the position equals it exactly.
    /// MoveTowards reaches that exact position by snapping once the remaining distance fits within
    /// one step.
    /// </summary>
    private IEnumerator SmoothMove(GameObject obj, Vector3 targetPos) {
        isMoving = true;
        float moveSpeed = 5f;
        while (true) {
            if (obj.transform.position == targetPos) {
                break;
            }
            obj.transform.position = Vector3.MoveTowards(obj.transform.position, targetPos, moveSpeed * Time.deltaTime);
            yield return new WaitForFixedUpdate();
        }
        obj.transform.position = targetPos;
        isMoving = false;
    }
    /// <summary>
    /// Shared by OnObjMove and SmoothMove, so only one pushed object moves at a time.
    /// </summary>
    bool isMoving = false;
}
