/*
 * Drives the player avatar on a one-unit grid. FixedUpdate glides the transform toward
 * targetPosition; once it arrives, it reads the on-screen joystick arrows and calls Move, which
 * checks the floor and colliders, may push an object, and sets the next targetPosition. Update
 * reads the A, L and R buttons only while isMovingFlag is false. Each arrival passes through
 * SwithStep to OnStepFinish, which acts on the triggers gathered by OnTriggerEnter2D and
 * OnTriggerExit2D: an interaction event, a teleport, or filling the encounter meter. Init or
 * InitWithNoPos must set actorStat before sprites load, and SwitchMoveable(true) must be called
 * before either update loop does anything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;

public class PlayerContorlNew : MonoBehaviour
{
    /// <summary>
    /// Cell size used by Move to offset both the player's target and a pushed object's target.
    /// </summary>
    private int gridSize = 1;
    /// <summary>
    /// FixedUpdate moves at moveSpeed; SetMoveSpeed rescales it from moveSpeedOrigin, for example
    /// to 7.5 or 2.5 when the base is 5.
    /// </summary>
    internal float moveSpeedOrigin = 5f,moveSpeed = 5f;
    /// <summary>
    /// Expected to be "Up", "Down", "Left" or "Right". It picks the sprite array and the facing
    /// used by the A key; other values fall back to Down sprites but give a zero facing.
    /// </summary>
    internal string directionRecord = "Down";
    /// <summary>
    /// FixedUpdate cycles the frame index modulo 4, so each array needs at least four sprites.
    /// </summary>
    internal Sprite[] spriteArrUp, spriteArrDown, spriteArrLeft, spriteArrRight;
    private float spriteSwitchTime = 0.1f;
    /// <summary>
    /// The cell being walked to. Arrival is detected by exact equality with transform.position,
    /// which MoveTowards reaches without overshooting.
    /// </summary>
    internal Vector3 targetPosition;
    private SpriteRenderer spriteRender;
    private int currentSpriteIndex = 0;
    /// <summary>
    /// Gates both the buttons in Update and the arrows in FixedUpdate. OnStepFinish clears it while
    /// the expired-item panel is open.
    /// </summary>
    internal bool canOperate = true;
    /// <summary>
    /// Objects whose triggers the avatar currently overlaps. Destroyed entries can remain, so
    /// readers skip null.
    /// </summary>
    internal List<GameObject> stayTriggerObj = new List<GameObject>();
    /// <summary>
    /// Counts completed steps; OnStepFinish calls OnTriggerZhongsuan on the fourth step and resets
    /// it to 0.
    /// </summary>
    internal int zhongsuanStep = 0;
    /// <summary>
    /// Master switch, set through SwitchMoveable; while false, neither update loop runs.
    /// </summary>
    private bool moveable = false;
    /// <summary>
    /// Cleared only when Move succeeds with checkIceEnd true, which the arrow moves pass.
    /// </summary>
    internal bool iceEndFlag = false;
    internal ActorStat actorStat;
    internal AreaConfig nowAreaConfig;
    /// <summary>
    /// Encounter meter that gains a random amount for each step inside a trigger area; reaching 1
    /// starts an encounter.
    /// </summary>
    private float stepForEnemy = 0f;
    /// <summary>
    /// Set by InitOnNewGameSceneLoad; while it is null, Move skips the tank-wall handling.
    /// </summary>
    private GameSceneControl gameSceneConfig;

    // ---- 虚拟摇杆防御缓存 ----
    private bool _joyWarned;
    /// <summary>
    /// Cached controller that Joy() replaces once it has been destroyed.
    /// </summary>
    private MyJoystickController _joy;
    /// <summary>
    /// Cached arrow buttons, refreshed by the ArrowXxxBtn accessors.
    /// </summary>
    private ButtonExtension _joyArrowUp, _joyArrowDown, _joyArrowLeft, _joyArrowRight;

    // 取"当前世界"的摇杆控制器：实例已死 / 找不到 → 现取 + 再不行自愈
    private MyJoystickController Joy()
    {
        // Unity's overloaded == is also true for a destroyed controller, and it short-circuits
        // before gameObject is read.
        if (_joy == null || _joy.gameObject == null)
        {
            // A missing InputManager yields null, which makes callers skip input for this frame.
            var im = InputManager.GetInstance();
            _joy = im != null ? im.myJoystickController : null;
            if (_joy != null && _joy.gameObject == null) _joy = null;
        }
        return _joy;
    }

    // 返回 cached（若仍活）；否则从当前摇杆实例按名重新解析。全取不到 → null（本帧跳过输入）。
    private ButtonExtension LiveButton(ButtonExtension cached, string path, string label)
    {
        // A still-alive cached button is returned without any lookup.
        if (cached != null && cached.gameObject != null) return cached;

        var joy = Joy();
        // Without a joystick, null is returned silently; only a failed path lookup reaches the
        // one-time warning.
        if (joy == null || joy.transform == null) return null;

        // 从当前这只摇杆的子树按 "/" 分段向下找
        try
        {
            Transform t = joy.transform;
            // A path such as "Dire/Up" is split into "Dire" and "Up", and each segment is resolved
            // as a direct child through Transform.Find.
            string[] segs = path.Split('/');
            foreach (string seg in segs)
            {
                // A missing segment ends the search early with null.
                if (t == null) return null;
                t = t.Find(seg);
            }
            // The ButtonExtension must be on the final transform itself, not on a child of it.
            var found = t != null ? t.GetComponent<ButtonExtension>() : null;
            if (found != null)
            {
                Debug.Log("[Joystick] 摇杆按钮已失效（世界重建）→ 自愈重新取到：" + label);
                return found;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[Joystick] 自愈取按钮失败 " + label + "：" + e.Message);
        }

        // _joyWarned is only set here, so this warning is logged at most once for each component.
        if (!_joyWarned)
        {
            _joyWarned = true;
            Debug.LogWarning("[Joystick] 摇杆按钮已失效且取不回来（" + label + "）→ 本帧跳过输入；若一直如此请检查场景里 MyJoystick 是否被移除");
        }
        return null;
    }

    // 方向箭头（点击移动）：每帧现取有效引用再用
    private ButtonExtension ArrowUpBtn()    { ButtonExtension b = LiveButton(_joyArrowUp,    "Dire/Up",    "Dire/Up");    if (b != null) _joyArrowUp = b;    return b; }
    /// <summary>
    /// Each accessor writes a freshly resolved button back into its cache. A null result leaves the
    /// dead reference in place, so the lookup is retried on the next call.
    /// </summary>
    private ButtonExtension ArrowDownBtn()  { ButtonExtension b = LiveButton(_joyArrowDown,  "Dire/Down",  "Dire/Down");  if (b != null) _joyArrowDown = b;  return b; }
    private ButtonExtension ArrowLeftBtn()  { ButtonExtension b = LiveButton(_joyArrowLeft,  "Dire/Left",  "Dire/Left");  if (b != null) _joyArrowLeft = b;  return b; }
    private ButtonExtension ArrowRightBtn() { ButtonExtension b = LiveButton(_joyArrowRight, "Dire/Right", "Dire/Right"); if (b != null) _joyArrowRight = b; return b; }

    /// <summary>
    /// Any direction other than the four names yields false.
    /// </summary>
    private bool ArrowPress(string dir)
    {
        ButtonExtension b = null;
        switch (dir)
        {
            case "Up":    b = ArrowUpBtn();    break;
            case "Down":  b = ArrowDownBtn();  break;
            case "Left":  b = ArrowLeftBtn();  break;
            case "Right": b = ArrowRightBtn(); break;
        }
        // IsPressing checks for a held button, so keeping an arrow down makes FixedUpdate start a
        // new cell each time the avatar arrives.
        return b != null && b.IsPressing();
    }
    void Awake()
    {
        // The SpriteRenderer is expected on the first child, not on this object.
        spriteRender = transform.GetChild(0).GetComponent<SpriteRenderer>();
    }

    // Use this for initialization
    void Start()
    {

    }
    /// <summary>
    /// Leaves targetPosition unchanged, so if it differs from the current position, FixedUpdate
    /// walks there once moveable is set.
    /// </summary>
    public void InitWithNoPos(ActorStat actorStat)
    {
        this.actorStat = actorStat;
        UpdateWalkImage();
    }
    /// <summary>
    /// Snapping the target to the current position keeps the avatar still until input arrives.
    /// </summary>
    public void Init(ActorStat actorStat)
    {
        this.actorStat = actorStat;
        targetPosition = transform.position;
        UpdateWalkImage();
    }
    /// <summary>
    /// Called on every FixedUpdate but acts only when the moving state changes. A step is counted
    /// on each moving-to-stopped edge, so a two-cell MoveToPos counts as one step.
    /// </summary>
    void SwithStep(bool isMoving)
    {
        if(isMoving == isMovingFlag)
        {
            return;
        }
        //开始移动
        if(isMoving == true)
        {
            isMovingFlag = true;
        }
        //完成移动
        else
        {
            // Incrementing before OnStepFinish makes the fourth stop reach the threshold check
            // inside it.
            zhongsuanStep++;
            OnStepFinish();
            isMovingFlag = false;
        }
    }
    /// <summary>
    /// At most one button is handled per frame, checked in the order A, L, R.
    /// </summary>
    void Update()
    {
        if (!moveable) return;
        if (actorStat == null || actorStat.hp <= 0)
        {
            return;
        }
        if (!canOperate) return;
        if (GameManager.GetInstance().WorldInputBlocked) return;
        if (TeamBattleClient.WorldMoveLocked) return;

        // Buttons are ignored while gliding between cells.
        if (isMovingFlag)
        {
            return;
        }
        // 传送确认层开着时不响应热键
        if (TeleportPanel.GetInstance().gameObject.activeInHierarchy)
        {
            return;
        }

        MyJoystickController joy = Joy();
        if (joy == null) return; // 本帧取不到摇杆 → 不读热键、不访问已销毁引用

        if (joy.aBtn != null && joy.aBtn.IsClick())
        {
            OnPressKeyA();
            return;
        }
        if (joy.lBtn != null && joy.lBtn.IsClick())
        {
            OnPressKeyL();
            return;
        }
        // 战车传真（R）
        if (joy.rBtn != null && joy.rBtn.IsClick())
        {
            OnPressKeyR();
            return;
        }
    }

    /// <summary>
    /// Time.deltaTime returns the fixed timestep when read inside FixedUpdate.
    /// </summary>
    void FixedUpdate()
    {
        if (!moveable) return;
        if (actorStat == null || actorStat.hp <= 0)
        {
            return;
        }
        if (GameManager.GetInstance().WorldInputBlocked) return;
        if (TeamBattleClient.WorldMoveLocked) return;

        // The timer also grows while standing, so the first frame of a new walk usually flips the
        // sprite at once and resets it.
        timer += Time.deltaTime;
        if (transform.position == targetPosition)
        {
            // Both notifications run on every idle tick; SwithStep acts only on the first of them.
            GameManager.GetInstance().SwitchPlayerMove(false);
            SwithStep(false);
            // Checked again because SwithStep has just run step handling that calls into
            // GameManager.
            if (GameManager.GetInstance().WorldInputBlocked) return;
            if (GameManager.GetInstance().BattleSceneBusy()) return;

            // Up takes priority over Down, then Left, then Right. If CheckTankMoveLimit fails,
            // there is no move and the idle branch with OnPlayerMoveEnd is skipped too.
            if (canOperate && ArrowPress("Up"))
            {
                if (GameManager.GetInstance().CheckTankMoveLimit())
                {
                    directionRecord = "Up";
                    Move(Vector3.up, false, true);
                }
            }
            else if (canOperate && ArrowPress("Down"))
            {
                if (GameManager.GetInstance().CheckTankMoveLimit())
                {
                    directionRecord = "Down";
                    Move(Vector3.down, false, true);
                }
            }
            else if (canOperate && ArrowPress("Left"))
            {
                if (GameManager.GetInstance().CheckTankMoveLimit())
                {
                    directionRecord = "Left";
                    Move(Vector3.left, false, true);
                }
            }
            else if (canOperate && ArrowPress("Right"))
            {
                if (GameManager.GetInstance().CheckTankMoveLimit())
                {
                    directionRecord = "Right";
                    Move(Vector3.right, false, true);
                }
            }
            else
            {
                // 静止时显示当前朝向的首帧
                switch (directionRecord)
                {
                    case "Up":
                        spriteRender.sprite = spriteArrUp[0];
                        break;
                    case "Left":
                        spriteRender.sprite = spriteArrLeft[0];
                        break;
                    case "Down":
                        spriteRender.sprite = spriteArrDown[0];
                        break;
                    case "Right":
                        spriteRender.sprite = spriteArrRight[0];
                        break;
                }
                // Called on every idle tick in which no arrow is pressed.
                GameManager.GetInstance().OnPlayerMoveEnd();
            }
        }
        else
        {
            // Moving branch, taken on each tick until the position equals targetPosition.
            GameManager.GetInstance().SwitchPlayerMove(true);
            SwithStep(true);

            //    精灵移动
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, moveSpeed * Time.deltaTime);

            if (timer >= spriteSwitchTime)
            {
                timer = 0f;
                // Frames run 0, 1, 2, 3, 0; with a 0.1 s switch time, a full walk cycle takes 0.4
                // s.
                currentSpriteIndex = (currentSpriteIndex + 1) % 4;
                UpdateSprite();
            }
        }
    }
    /// <summary>
    /// isPause is set first. Each refusal clears it only when its panel is closed, and the success
    /// path leaves it to OnUseTankTeleport.
    /// </summary>
    void OnPressKeyR()
    {
        GameManager.GetInstance().isPause = true;
        if (SaveManager.GetSavePlayer().GetOnTankHumanNum() <= 0)
        {
            AsidePanel.GetInstance().Open("没有乘坐战车,\n无法使用传真！",
            new UnityAction(() => {}), () =>
            {
                AsidePanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            },true);
            return;
        }
        bool haveItem = false;
        // Searches the tank of each actor that has one for an item with id "tt_0001", stopping at
        // the first match.
        foreach (ActorStat actorStat in SaveManager.GetSavePlayer().actors)
        {
            if(haveItem) break;
            if (!string.IsNullOrEmpty(actorStat.tankId))
            {
                TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId);
                foreach (ItemInstance itemInstance in tankStat.items)
                {
                    if (itemInstance.id.Equals("tt_0001"))
                    {
                        haveItem = true;
                        break;
                    }
                }
            }
        }
        // Only when no actor tank holds the item is the qianyinTankId tank searched.
        if (! haveItem)
        {
            var qianyinId = SaveManager.GetSavePlayer().qianyinTankId;
            if (!string.IsNullOrEmpty(qianyinId))
            {
                foreach (ItemInstance itemInstance in SaveManager.GetSavePlayer().GetTankStatById(qianyinId).items)
                {
                    if (itemInstance.id.Equals("tt_0001"))
                    {
                        haveItem = true;
                        break;
                    }
                }
            }
        }
        if (!haveItem)
        {
            AsidePanel.GetInstance().Open("没有战车携带传真",
            new UnityAction(() => { }), () =>
            {
                AsidePanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }, true);
            return;
        }

        GameManager.GetInstance().OnUseTankTeleport();
    }
    void OnPressKeyL()
    {
        // Opens the menu at cell (1,3) and then jumps straight to that entry.
        MenuPanel.GetInstance().Open(new Vector2Int(1, 3));
        MenuPanel.GetInstance().OnDirectlyToUI(new Vector2Int(1, 3));
    }
    /// <summary>
    /// Whatever lies underfoot takes priority. Any object there ends the handler, even when its
    /// layer is neither 13 nor 17.
    /// </summary>
    void OnPressKeyA()
    {

        // 获取朝向的方向
        Vector3 faceDire = Vector3.zero;
        // An unrecognised directionRecord leaves the facing at zero, so the facing lookup then
        // probes the player's own cell.
        switch (directionRecord)
        {
            case "Up":
                faceDire = Vector3.up;
                break;
            case "Left":
                faceDire = Vector3.left;
                break;
            case "Down":
                faceDire = Vector3.down;
                break;
            case "Right":
                faceDire = Vector3.right;
                break;
        }

        // 检查脚下是否有可称重物体或其他交互物体
        GameObject keyA_step_gameObj = TransformUtil.GetKeyAStepObj(transform.position);
        if (keyA_step_gameObj != null)
        {
            if (keyA_step_gameObj.layer == 13)
            {
                // 处理可称重物体
                GameManager.GetInstance().OnPressAOnStopTank(keyA_step_gameObj);
            }
            else if (keyA_step_gameObj.layer == 17)
            {
                // 处理交互物体
                if (GameManager.GetInstance().isPause == false)
                {
                    // The layer 17 event runs only when the game is not paused; layer 13 has no
                    // such check.
                    keyA_step_gameObj.GetComponent<I_Event>().ExcuteEvent(()=> { });
                }
            }
            return;
        }

        // 检查面前是否有物体
        Vector3 pos = transform.position + faceDire;
        GameObject keyA_face_gameObj = TransformUtil.GetKeyAFaceObj(pos);
        if (keyA_face_gameObj != null) {
            if(keyA_face_gameObj.layer == 7)
            {
                keyA_face_gameObj.GetComponent<NpcControl>().OnStartTalk();
                return;
            }
            if(keyA_face_gameObj.layer == 12)
            {
                keyA_face_gameObj.GetComponent<I_Event>().ExcuteEvent(() => { });
                return;
            }
            // For layer 20, the lookup goes one cell further, and only a layer 7 object there
            // starts a talk. Other layers in front are ignored.
            if(keyA_face_gameObj.layer == 20)
            {
                Vector3 pos2 = transform.position + faceDire + faceDire;
                GameObject keyA_face_gameObj2 = TransformUtil.GetKeyAFaceObj(pos2);
                if(keyA_face_gameObj2 != null && keyA_face_gameObj2.layer == 7)
                {
                    keyA_face_gameObj2.GetComponent<NpcControl>().OnStartTalk();
                }
                return;
            }

        }
    }
    /// <summary>
    /// Uses the frame index advanced by FixedUpdate. While isFrozenStep is set, the index is forced
    /// to 0 and stays there.
    /// </summary>
    internal void UpdateSprite()
    {
        //如果不动，统一回到第一帧
        if (GameManager.GetInstance().isFrozenStep)
        {
            currentSpriteIndex = 0;
        }
        switch (directionRecord)
        {
            case "Up":
                spriteRender.sprite = spriteArrUp[currentSpriteIndex];
                break;
            case "Left":
                spriteRender.sprite = spriteArrLeft[currentSpriteIndex];
                break;
            case "Down":
                spriteRender.sprite = spriteArrDown[currentSpriteIndex];
                break;
            case "Right":
                spriteRender.sprite = spriteArrRight[currentSpriteIndex];
                break;
            default:
                spriteRender.sprite = spriteArrDown[currentSpriteIndex];
                break;
        }
    }
    // The visible ground is the Tiled Floor layer.
    internal static bool IsAuthoredFloor(Vector3 position)
    {
        // Returns true, meaning no restriction, when there is no manager or scene root, or for any
        // scene id other than "琉球村". In that scene, the first Tilemap named "Floor" decides, and
        // having no such map returns false.
        var gm = GameManager.GetInstance();
        if (gm == null || gm.gameSceneRoot == null)
        {
            return true; // legacy scenes may predate the authored Tiled contract
        }
        if (gm.activeGameSceneId != "琉球村") return true;
        foreach (Tilemap map in gm.gameSceneRoot.GetComponentsInChildren<Tilemap>())
        {
            if (map.name != "Floor") continue;
            // z is zeroed so the lookup hits the 2D tile layer whatever the world z is.
            var cell = map.WorldToCell(position);
            cell.z = 0;
            // Returns on the first Floor map; any later map with the same name is never consulted.
            return map.HasTile(cell);
        }
        return false;
    }

    /// <summary>
    /// Accepts only straight moves of one or two cells, within a 0.02 tolerance. For example, a
    /// delta of (2, 0.01) passes and steps through (1, 0.005) twice, while a delta of (1.5, 0)
    /// rounds to 2 steps but is rejected because 0.5 exceeds the tolerance.
    /// </summary>
    internal void MoveToPos(Vector3 pos)
    {
        var to = pos;
        var delta = to - transform.position;
        float distance = Mathf.Abs(delta.x) + Mathf.Abs(delta.y);
        if (Mathf.Abs(delta.x) > 0.02f && Mathf.Abs(delta.y) > 0.02f)
        {
            return;
        }

        int steps = Mathf.RoundToInt(distance);
        if (steps < 1 || steps > 2 || Mathf.Abs(distance - steps) > 0.02f)
        {
            return;
        }

        // The per-cell offset; every intermediate cell and the final cell must be floor and
        // passable.
        Vector3 direction = delta / steps;
        for (int step = 1; step <= steps; step++)
        {
            var next = transform.position + direction * step;
            if (!IsAuthoredFloor(next) || !TransformUtil.CanMove(next, direction, 3, 5))
            {
                return;
            }
        }
        // The target is set only after every cell passes. Unlike Move, this leaves directionRecord
        // and iceEndFlag untouched.
        targetPosition = to;
        GameManager.GetInstance().OnPlayerMove(transform.position);
    }

    /// <summary>
    /// The target cell is walkable only if IsAuthoredFloor accepts it and any YierTownMap in the
    /// scene reports it walkable. ignoreCollider bypasses both checks and the collider test, but
    /// not the push fallback.
    /// </summary>
    internal void Move(Vector3 direction, bool ignoreCollider = false, bool checkIceEnd = false)
    {
        Vector3 targetPositionNew = new Vector3(transform.position.x + direction.x * gridSize, transform.position.y + direction.y * gridSize, transform.position.z);
        var gameRoot = GameManager.GetInstance().gameSceneRoot;
        var authoredMap = gameRoot != null ? gameRoot.GetComponentInChildren<YierTownMap>() : null;
        bool authoredFloor = IsAuthoredFloor(targetPositionNew) &&
            (authoredMap == null || authoredMap.IsWalkableWorld(targetPositionNew));
        // A true result from DismountBeforeHumanDoor consumes the move, and the player stays put.
        if (!ignoreCollider && authoredFloor &&
            SoluChapterRuntime.DismountBeforeHumanDoor(targetPositionNew))
        {
            return;
        }
        if (ignoreCollider || (authoredFloor && TransformUtil.CanMove(targetPositionNew, direction, 3, 5)))
        {
            if (checkIceEnd)
            {
                iceEndFlag = false;
            }

            targetPosition = targetPositionNew;
            // OnPlayerMove receives the starting position, not the target.
            GameManager.GetInstance().OnPlayerMove(transform.position);
        }
        else
        {
            // Only in a scene with a townId: bumping a tank wall makes everyone dismount if
            // someone is aboard; otherwise the sprite is just refreshed to show the facing.
            if (gameSceneConfig != null &&
                !string.IsNullOrEmpty(gameSceneConfig.townId) &&
                TransformUtil.IsMoveToTankWall(transform.position + direction))
            {
                if (SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0)
                {
                    GameManager.GetInstance().DoAllActorDownTank();
                }
                else
                {
                    UpdateSprite();
                }
            }
            else
            {
                UpdateSprite();
            }
            // 移动撞上可推动物体
            GameObject moved_gameObj = TransformUtil.GetMovePushEvent(transform.position + direction);
            if (moved_gameObj != null)
            {
                // The cell one step beyond the object, which is where the object will be sent.
                Vector3 pos = new Vector3(moved_gameObj.transform.position.x + direction.x * gridSize, moved_gameObj.transform.position.y + direction.y * gridSize, moved_gameObj.transform.position.z);
                // If that cell is free, the player takes the object's old cell and OnObjMove sends
                // the object on. The player's own target is not re-checked here.
                if (ignoreCollider || TransformUtil.CanMove(moved_gameObj.transform.position + direction, direction, 3, 5))
                {
                    targetPosition = targetPositionNew;
                    GameManager.GetInstance().OnPlayerMove(transform.position);

                    GameManager.GetInstance().OnObjMove(moved_gameObj, pos);
                }
            }
        }
    }
    /// <summary>
    /// The zhongsuan counter is handled first on every step. Among the triggers, the last
    /// overlapping object of each layer wins, and priority runs interaction trigger, then teleport
    /// site, then encounter area.
    /// </summary>
    void OnStepFinish()
    {
        if (zhongsuanStep >= 4)
        {
            zhongsuanStep = 0;
            GameManager.GetInstance().OnTriggerZhongsuan();
        }

        GameObject gameObjTp = null;
        GameObject gameObjTriggerObj = null;
        GameObject gameObjInteractionTrigger = null;
        foreach (GameObject gameObj in stayTriggerObj)
        {
            if (gameObj == null) continue;
            if (gameObj.layer == LayerMask.NameToLayer("TpSite"))
            {
                gameObjTp = gameObj;
            }
            else if (gameObj.layer == LayerMask.NameToLayer("TriggerObj"))
            {
                gameObjTriggerObj = gameObj;
            }
            else if (gameObj.layer == LayerMask.NameToLayer("InteractionTrigger"))
            {
                gameObjInteractionTrigger = gameObj;
            }
        }
        // 踩上交互触发器 → 自动执行对象上绑定的 I_Event
        if (gameObjInteractionTrigger != null)
        {
            // Returning here means the step adds nothing to the encounter meter.
            gameObjInteractionTrigger.GetComponent<I_Event>().ExcuteEvent(()=> { });
            return;
        }
        if (gameObjTp != null)
        {
            // isFrozenStep is cleared before the teleport starts.
            GameManager.GetInstance().isFrozenStep = false;
            GameManager.GetInstance().OnTP(gameObjTp.GetComponent<TpsiteControl>());
        }
        else if (gameObjTriggerObj != null)
        {
            nowAreaConfig = GameManager.GetInstance().GetAreaConfigNow();
            // Random.Range with float arguments includes both ends.
            float stepForEnemyCur = UnityEngine.Random.Range(GameSetting.STEP_ENEMY_X, GameSetting.STEP_ENEMY_Y);
            // RuntimeTuning.EncounterRateScale 有效时乘入逐步遇敌概率
            if (RuntimeTuning.EncounterRateScaleEnabled)
            {
                stepForEnemyCur *= RuntimeTuning.EncounterRateScale;
            }
            string expiredItemId = null;
            var save = SaveManager.GetSavePlayer();
            if (!string.IsNullOrEmpty(save.penwuId))
            {
                // "penwu_bidi" halves the gain and "penwu_suodi" doubles it; for example, 0.2
                // becomes 0.1 or 0.4. Any other id still uses up a charge without changing the
                // rate.
                if ("penwu_bidi".Equals(save.penwuId))
                    stepForEnemyCur *= 0.5f;
                else if ("penwu_suodi".Equals(save.penwuId))
                    stepForEnemyCur *= 2f;
                // A charge is spent only on steps taken inside an encounter area.
                save.penwuNum--;
                if (save.penwuNum <= 0)
                {
                    save.penwuNum = 0;
                    expiredItemId = save.penwuId;
                    save.penwuId = null;
                }
            }
            // When the item runs out, input is locked, and the meter update waits until the player
            // closes the notice.
            if (!string.IsNullOrEmpty(expiredItemId))
            {
                canOperate = false;
                AsidePanel.GetInstance().Open(
                    StringUtil.GetNameById(expiredItemId) + "的效果结束了！",
                    new UnityAction(() => { }),
                    () =>
                    {
                        AsidePanel.GetInstance().Close();
                        HandleStepForEnemyCommon(stepForEnemyCur);
                        canOperate = true;
                    }, true);
                return;
            }
            HandleStepForEnemyCommon(stepForEnemyCur);
        }
        else
        {
            // Leaving the area resets the meter, so progress does not carry into the next area.
            nowAreaConfig = null;
            stepForEnemy = 0f;
        }
    }

    /// <summary>
    /// For example, gains of 0.3, 0.4 and 0.35 reach 1.05 on the third step. That fires the
    /// encounter and resets the meter to 0, dropping the 0.05 excess.
    /// </summary>
    void HandleStepForEnemyCommon(float sfe)
    {
        stepForEnemy += sfe;
        if (stepForEnemy >= 1f)
        {
            stepForEnemy = 0f;
            GameManager.GetInstance().OnStepForEnemy(nowAreaConfig);
        }
    }

    //2d碰撞 加进触发器列表
    public void OnTriggerEnter2D(Collider2D collision)
    {

        // Only the enter handler guards against a null collider.
        if (collision == null) return;
        stayTriggerObj.Add(collision.gameObject);
    }
    public void OnTriggerExit2D(Collider2D collision)
    {
        stayTriggerObj.Remove(collision.gameObject);
    }
    /// <summary>
    /// Setting both to the same point makes the next FixedUpdate treat the avatar as already
    /// arrived.
    /// </summary>
    public void OnNewScene(Vector3 pos)
    {
        targetPosition = pos;
        transform.position = targetPosition;
    }
    internal void SwitchMoveable(bool v)
    {
        moveable = v;
    }
    internal bool MoveableNow
    {
        get { return moveable; }
    }
    public void InitStepForEnemy()
    {
        stepForEnemy = 0f;
    }
    /// <summary>
    /// actorStat must be set. A living actor on a tank uses the sprites of the config found through
    /// GetDipanIdByTankId; a downed actor gets one sprite repeated four times, so the modulo-4
    /// cycle still works.
    /// </summary>
    internal void UpdateWalkImage()
    {
        if (actorStat.hp > 0)
        {
            string tankId = actorStat.tankId;
            if (string.IsNullOrEmpty(tankId))
            {
                // 行走图与头像走同一解析口
                ActorAppearance skin = ActorSkinResolver.Of(actorStat.id);
                spriteArrUp = skin.Up;
                spriteArrDown = skin.Down;
                spriteArrLeft = skin.Left;
                spriteArrRight = skin.Right;
            }
            else
            {
                TankConfig tankConfigCur = DataUtil.tankConfigDic[StringUtil.GetDipanIdByTankId(tankId)];
                spriteArrUp = tankConfigCur.spriteArrUp;
                spriteArrDown = tankConfigCur.spriteArrDown;
                spriteArrLeft = tankConfigCur.spriteArrLeft;
                spriteArrRight = tankConfigCur.spriteArrRight;
            }
        }
        else
        {
            // 倒地四向同一张图
            Sprite dead = ActorSkinResolver.Of(actorStat.id).DeadWalk;
            spriteArrUp = new[] { dead, dead, dead, dead };
            spriteArrDown = new[] { dead, dead, dead, dead };
            spriteArrLeft = new[] { dead, dead, dead, dead };
            spriteArrRight = new[] { dead, dead, dead, dead };
        }
        UpdateSprite();
    }
    /// <summary>
    /// Returns a new list without destroyed or inactive objects; the stored list itself is left
    /// unchanged.
    /// </summary>
    internal List<GameObject> GetStayTriggerObj()
    {
        List<GameObject> result = new List<GameObject>();
        foreach(var obj in stayTriggerObj)
        {
            if (obj != null && obj.activeInHierarchy)
            {
                result.Add(obj);
            }
        }
        return result;
    }
    /// <summary>
    /// The snapped coordinates always go to BattleParam. The transform moves only if that cell
    /// centre is floor and passable, and clearing isMovingFlag then stops the next arrival from
    /// counting as a step.
    /// </summary>
    internal void UpdateBattleParam(string activeGameSceneId)
    {
        float posX = SnapCellCenter(targetPosition.x);
        float posY = SnapCellCenter(targetPosition.y);
        targetPosition = new Vector3(posX, posY, targetPosition.z);
        var authoredPos = new Vector3(posX, posY, transform.position.z);
        if (IsAuthoredFloor(authoredPos) && TransformUtil.CanMove(authoredPos, Vector2.zero, 3, 5))
        {
            transform.position = authoredPos;
            targetPosition = authoredPos;
            isMovingFlag = false;
        }
        BattleParam.UpdatePos(activeGameSceneId, posX, posY);
    }

    /// <summary>
    /// Returns the centre of the cell that contains v, not the nearest centre: 3.2 and 3.9 both
    /// give 3.5, and -0.2 gives -0.5.
    /// </summary>
    internal static float SnapCellCenter(float v)
    {
        float nearestCenter = Mathf.Floor(v) + 0.5f;
        return nearestCenter;
    }
    internal void InitOnNewGameSceneLoad(GameObject sceneobj)
    {
        gameSceneConfig = sceneobj.GetComponent<GameSceneControl>();
    }
    /// <summary>
    /// Facing is always updated. The move keeps the collider checks and passes checkIceEnd false,
    /// and an unknown direction moves nothing.
    /// </summary>
    internal void MoveWithConveyer(string moveDire)
    {
        directionRecord = moveDire;
        switch (directionRecord)
        {
            case "Up":
                Move(Vector3.up);
                break;
            case "Left":
                Move(Vector3.left);
                break;
            case "Down":
                Move(Vector3.down);
                break;
            case "Right":
                Move(Vector3.right);
                break;
        }
    }

    /// <summary>
    /// An empty moveDire or a perpendicular pair gives the base speed; moving with the current
    /// gives 1.5x and against it gives 0.5x. Every path also passes the new speed to the following
    /// team.
    /// </summary>
    internal void SetMoveSpeed(string moveDire,string pressDire)
    {
        if (string.IsNullOrEmpty(moveDire))
        {
            moveSpeed = moveSpeedOrigin;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        if (moveDire.Equals(pressDire))
        {
            moveSpeed = moveSpeedOrigin * 1.5f;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        if(moveDire.Equals("Up") && pressDire.Equals("Down"))
        {
            moveSpeed = moveSpeedOrigin * 0.5f;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        if(moveDire.Equals("Down") && pressDire.Equals("Up"))
        {
            moveSpeed = moveSpeedOrigin * 0.5f;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        if(moveDire.Equals("Left") && pressDire.Equals("Right"))
        {
            moveSpeed = moveSpeedOrigin * 0.5f;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        if(moveDire.Equals("Right") && pressDire.Equals("Left"))
        {
            moveSpeed = moveSpeedOrigin * 0.5f;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
            return;
        }
        moveSpeed = moveSpeedOrigin;
        GameManager.GetInstance().UpdateTeamFollowMoveSpeed(moveSpeed);
    }

    /// <summary>
    /// Set and cleared by SwithStep; UpdateBattleParam also clears it after a snap.
    /// </summary>
    internal bool isMovingFlag = false; 
    /// <summary>
    /// Time since the last walk-frame change, reset only when a frame advances.
    /// </summary>
    private float timer;
}
