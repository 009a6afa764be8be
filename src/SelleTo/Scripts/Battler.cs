/*
 * Models one combatant in a turn-based battle: a local player character, a remote player character
 * or an enemy, each shown as a SpriteRenderer that may carry a child tank model named
 * "TankInstance". One of InitForPlayer, InitForRemotePlayer or InitForEnemy fills in stats,
 * sprites, the optional tank clone, colliders and fire points, then applies start-of-battle buffs
 * into battleBuffDic. During the fight, the AddBuff variants, ReduceBuff, RemoveBuff and
 * OnTirggerBuff change that dictionary, and each change except those from GetBattleBuffCommon is
 * passed to TeamBattleClient.BroadcastBuff. Stat getters (def, hit, miss, res, crit, name, hp)
 * choose between ActorStat rules and EnemyConfig rules through UsesActorBattleRules, and between
 * tank and on-foot values by whether tankStat is set. Animation methods run coroutines that report
 * completion through an onfinish callback, and they invoke that callback even when the unit is
 * inactive, so the caller's turn chain still advances.
 */
using TorsaVia.WorldBoss;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Relies on a SpriteRenderer and an AudioSource on the same GameObject: UpdateSprite,
/// FlashCoroutine, PlaySE and StopSE fetch them with GetComponent and use them without a null
/// check.
/// </summary>
public class Battler : MonoBehaviour
{
    /// <summary>
    /// Decides the side this unit fights on. Enemy-side units are mirrored after remote init, are
    /// the only ones UpdateSpriteForIndex changes, and in local arena mode have their Offset x
    /// flipped. Player side always counts as using actor rules.
    /// </summary>
    public BattlerTeam battlerTeam;
    //配置
    public string id;

    //战斗current变量
    public int battleSeq;
    /// <summary>
    /// Public flag separate from the isSummon parameter of InitForEnemy; only that parameter
    /// controls the child cleanup during enemy init.
    /// </summary>
    public bool isSummon;

    internal int sort;
    /// <summary>
    /// Null for enemies. GetHp and GetHpMax check this field, not battlerTeam, to pick actor values
    /// over enemyHp.
    /// </summary>
    internal ActorStat actorStat = null;
    /// <summary>
    /// Non-null means the unit currently fights mounted: damage goes to tankStat.sp, and def, hit,
    /// miss and res use tank values. It is cleared when the tank is broken, when no tank config is
    /// found, or on dismount.
    /// </summary>
    internal TankStat tankStat = null;
    // 远程对手的玩家配置（仅“好友编队/天梯”排在对面的远程玩家会设置；本机敌人为 null）。
    // ApplyBattleLoadout 处理装备特效时需要（对手 loadout 自带技能，不能用本机 SkillManager.EquipedSkill 解析对手特效，否则本机特效会顶掉它）
    internal SavePlayer remoteSpOwner = null;
    /// <summary>
    /// Set only by InitForEnemy. The enemy branches of GetDef, GetHit, GetMiss, GetRes,
    /// GetMissRate, GetBaojiRateCore, GetEnemyAtk and RefreshTurnSpeed read it without a null
    /// check.
    /// </summary>
    internal EnemyConfig enemyConfig = null;
    internal ActorConfig actorConfig = null;
    internal string battlerName = null;
    internal Vector3 initLocalPos;
    /// <summary>战车才会用上的</summary>
    public int enemyHp;
    /// <summary>
    /// The unscaled config maximum. GetBattleHp reports this value, while GetHpMax and
    /// GetEnemyHpMax apply the star and power scaling.
    /// </summary>
    internal int enemyHpMax;
    internal int speed;
    /// <summary>
    /// 战斗中的奇葩csv
    /// </summary>
    internal Dictionary<string, BuffInstance> battleBuffDic = new Dictionary<string, BuffInstance>();
    /// <summary>
    /// Battle sprite frames. UpdateSprite shows frame 0 for a living unmounted unit;
    /// HandlePlayerEmptyCoroutine switches to frame 1 for the swing and back to 0 afterwards.
    /// </summary>
    internal Sprite[] battleArr;
    internal int actionTimersLeft;
    /// <summary>本大回合已执行过的指令序号（0=首条 1～2=每命中+1条）；只认这个，别用 BC 上的 n2 计数</summary>
    internal int lastActionCommanIndex = 0;
    internal GameObject targetCursor;
    internal GameObject currentFlag;

    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Fixed at init: 0.36 units above the spawn position for players, or taken from the config's
    /// "centerpos" child for enemies. Moving the transform later does not update it.
    /// </summary>
    internal Vector3 centerPos;
    /// <summary>
    /// Anchor for Offset, which always places the unit at startPos plus the given offset. Repeated
    /// calls therefore do not add up.
    /// </summary>
    internal Vector3 startPos;

    /// <summary>
    /// Used only for enemy rules: GetShield returns it and OnShieldBroken sets it to zero. Actors
    /// take their shield from equipment slot 4.
    /// </summary>
    internal int shield;
    /// <summary>
    /// Feeds StarConfig's HP, ATK and DEF factors and the number of ★ characters appended to the
    /// enemy name; 0 means no stars and no colored name.
    /// </summary>
    internal int legendLevel;
    /// <summary>
    /// Passed to DataUtil.GetZhoumuPower in the full (non legend-only) enemy power factor. Fixed
    /// world-boss units get 0.
    /// </summary>
    internal int zhoumuNum;
    internal string legendAffixId;
    internal bool isLegendLevelUp = false;

    /// <summary>
    /// These three counters cover one big turn; OnBigTurnStart resets them. TakeDamage overwrites
    /// hpLoseThisBigTurn with the latest hit and adds to the attacker's causeDamageThisBigTurn.
    /// </summary>
    internal int hpLoseThisBigTurn = 0;
    internal int causeDamageThisBigTurn = 0;
    internal int killNumThisBigTurn = 0;
    /// <summary>
    /// HP recorded at init, before any damage, so GetHpLoseRateForThisBattle can measure the loss
    /// since the battle began.
    /// </summary>
    internal int playerStartHp = 0;
    /// <summary>
    /// Set by a trigger overlap with a collider on layer 19 and cleared by any trigger exit.
    /// </summary>
    internal bool isRangeSelect = false;

    /// <summary>
    /// Captured in local arena mode before the broken-tank check, so it may hold a broken tank.
    /// CanMountArenaTank filters that case out when mounting.
    /// </summary>
    internal TankStat ArenaRegisteredTank { get; private set; }

    /// <summary>
    /// Sets up a player character whose stats come from the local save. The tank is resolved and
    /// possibly cloned before the sprite is chosen, because UpdateSprite hides the character sprite
    /// when mounted.
    /// </summary>
    public void InitForPlayer(ActorStat actorStat, int sort)
    {
        this.actorStat = actorStat;
        // Only a locally owned unit (no remote SavePlayer attached) is registered under this
        // client's account id.
        if (remoteSpOwner == null)
        {
            TeamBattleClient.RegisterUnit(this, TorsaVia.NetSession.AccountId);
        }
        playerStartHp = actorStat.hp;
        // An empty tankId means the unit walks; otherwise the tank comes from the local save by
        // id.
        tankStat = string.IsNullOrEmpty(actorStat.tankId)
            ? null
            : SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId);
        if (BattleRules.LocalArena)
        {
            ArenaRegisteredTank = tankStat;
        }
        // A broken tank can still be remembered as ArenaRegisteredTank above, but the unit starts
        // the battle on foot.
        if (tankStat != null && tankStat.tankSituation == TankEquipSituation.Broken)
        {
            tankStat = null;
        }
        speed = this.actorStat.GetSpeed();
        battlerName = ActorNameLookup.Of(actorStat.id);
        actorConfig = DataUtil.GetActorConfigForBattle(actorStat.id);
        battleArr = ActorSkinResolver.Of(actorStat.id).Battle;


        if (tankStat != null)
        {
            TankConfig tankConfig = null;
            string tankResId = tankStat.dipanId; // 战斗实例客户端重建 + 资源解析，与 TransformUtil.SetTankInstance 同型（铅6）
            if (!string.IsNullOrEmpty(tankResId))
            {
                // The tank model is looked up by chassis id. Ids starting with "taxi_" that are
                // not in the table fall back to the "taxi_01" config, so "taxi_s" resolves to the
                // same model as "taxi_01".
                DataUtil.tankConfigDic.TryGetValue(tankResId, out tankConfig);
                // 的士视觉=Dipan_S（tank_taxi_s），但 DataUtil 的 Dipan_S 部署页隐藏、tankCustomDipanIds 无 taxi_s/taxi_01 → 原 tank_taxi_s
                // 永远创不了载体、"坦克实例"被删 → 战场无坦克。模板 taxi_01 实测美术=同一张非战斗 taxi（未改动/铅18），改用 taxi_01 资源建。
                if (tankConfig == null && tankResId != null && tankResId.StartsWith("taxi_"))
                {
                    DataUtil.tankConfigDic.TryGetValue("taxi_01", out tankConfig);
                }
            }
            // Without a config there is no prefab to clone, so the unit is set to walk instead of
            // dereferencing a missing gameObject further down.
            if (tankConfig == null)
            {
                // getStat 级坦克（族长 T1 tank_xslm 等）不在 tankCustomDipanIds → DataUtil 跳过 TankConfig → 表里查不到
                // → 若不退回步行，下方 .gameObject 空引用抛异常 → 本队玩家 Battler 整个 InitForPlayer 中断
                // → 无 playerSpriteInBattle 引用、无 centerPos → 本机战斗动画永不推进「本机战斗段」卡死（端角救 1080693-great-grinch 铅8）。
                // 退回步行 = 族长 T1 视觉模型缺口（铅5 尾巴，后补坦克资源整合工具 tank-resources.json），本机战斗仍正常，
                // 远程版对称（INV-16：两端同型可推进）。SetTankInstance 新路径对 getStat 级坦克本就不载外观，退回不丢信息（SP 显示 actorStat.tankId）。
                tankStat = null;
            }
            else
            {
                // The clone is parented at the battler's origin and kept inactive while scale,
                // placement and SetTankInstance configure it. The name "TankInstance" matters:
                // SetArenaMounted, OnChangeUpdown, CanMountArenaTank and RefreshTankMaoyanAnim all
                // find it by that name.
                GameObject tankGameObj = UnityEngine.Object.Instantiate(tankConfig.gameObject);
                tankGameObj.transform.SetParent(this.transform);
                tankGameObj.transform.localPosition = Vector3.zero;
                DiamondTankPresentation.ApplyBattleScale(tankGameObj.transform, tankResId);
                DiamondTankPresentation.PlaceBattleModel(tankGameObj.transform, tankResId);
                tankGameObj.gameObject.SetActive(false);
                tankGameObj.gameObject.name = "TankInstance";
                TransformUtil.SetTankInstance(tankGameObj, tankStat);
                // Must run after the clone has been named and attached, because
                // RefreshTankMaoyanAnim finds the "Anim_maoyan" children under the child named
                // "TankInstance".
                RefreshTankMaoyanAnim();
                // Activated through a name lookup, so the first child named "TankInstance" is the
                // one shown.
                this.transform.Find("TankInstance").gameObject.SetActive(true);
                TorsaVia.WorldBoss.WorldBossVehicleSkinLayout.Apply(this);
            }

        }

        spriteRenderer = GetComponent<SpriteRenderer>();
        UpdateSprite();
        this.sort = sort;
        // centerPos and startPos are taken from the world position at this moment, so the battler
        // must already be placed in its slot before init.
        centerPos = transform.position + new Vector3(0, 0.36f, 0);
        startPos = transform.position;

        // Runs last because it reads actorStat.equiped and skills. The AddBuff variants refuse a
        // unit whose HP is 0 or less, so a dead actor starts without these buffs.
        GetBattleStartBuff();
    }

    /// <summary>
    /// 远程玩家加入战斗（投影在自己那端已经显示的那个人）。
    /// 与 InitForPlayer 的两处关键差异：
    /// 1）tankStat 从 remote.savePlayer 里按 tankId 取，不读本机背包 —— 直接复用本机战斗岗哨画：战场同步岗只带 tankId 不带车造型；
    /// 2）远程乘坐状态在本机(否则战场同步的首帧1(全员乘坐 tankId 非空)会误上车) —— 本版不同步战中上下车且上车不耗 AP
    ///    （HandleDamageChangeUpdown 扣 ap 的分支令离车永久差一回合 = 下车不可用=车主=卖车，铅15）。
    /// </summary>
    internal void InitForRemotePlayer(ActorStat actorStat, int sort, SavePlayer remoteSp)
    {
        // Sets up a player controlled by another client. Tank, display name and skin come from
        // that player's SavePlayer rather than the local save, and an existing "TankInstance"
        // child may be reused instead of cloned anew.
        this.actorStat = actorStat;
        playerStartHp = actorStat.hp;
        // Kept so loadout handling can resolve effects from the opponent's own data.
        remoteSpOwner = remoteSp; // ApplyBattleLoadout 用它解析对手特效（本机 SkillManager.EquipedSkill 是自己的技能、对手不适用）
        // Reads the tank from the remote save; when tankId is non-empty this line needs remoteSp
        // to be non-null.
        tankStat = string.IsNullOrEmpty(actorStat.tankId)
            ? null
            : remoteSp.GetTankStatById(actorStat.tankId);
        if (BattleRules.LocalArena)
        {
            ArenaRegisteredTank = tankStat;
        }
        if (tankStat != null)
        {
            Debug.Log($"[TeamBattle] 远程上车 tankId={actorStat.tankId} id={tankStat.id} dipan={tankStat.dipanId} sp={tankStat.sp} 状态={tankStat.tankSituation} isRent={tankStat.isRent}");
            // 对手真残骸（升级化石 AP=0 服务器此前漏了 broken 步骤，audits 修为 unknownCount，但 VehicleReliabilityOutcome（D9）已替其发甜头、账不坏）→
            // 远程步行上车：字段抄自车本是残骸，tankId 串通岗哨画会给个无法修复的假残车；「残骸不是车」（D9 宣告）下此处按无车处理、不留 KLFHUM 病灶。INV-17 同例（迁卖版 2b5a8d02f）（铅24 收口）
            if (tankStat.tankSituation == TankEquipSituation.Broken)
            {
                Debug.Log($"[TeamBattle] 远程战车 Broken → 步行 {actorStat.id}");
                tankStat = null;
            }
        }
        else
        {
            Debug.Log($"[TeamBattle] 远程无车（步行）{actorStat.id} tankId=[{actorStat.tankId}]"); // tankId 串通：看实际传进来的空不空 / 格式对不对
        }
        speed = this.actorStat.GetSpeed();
        // Display name comes from the remote player's nameDic when it has an entry for this actor
        // id, otherwise the raw actor id is used.
        battlerName = remoteSp.nameDic != null && remoteSp.nameDic.TryGetValue(actorStat.id, out string pName) ? pName : actorStat.id;
        actorConfig = DataUtil.GetActorConfigForBattle(actorStat.id);
        // A skin override from the remote save's actorSkinDic is passed to ActorSkinResolver, so
        // the opponent's chosen look is shown instead of the local one.
        string remoteRetro = null;
        if (remoteSp != null && remoteSp.actorSkinDic != null)
        {
            remoteSp.actorSkinDic.TryGetValue(actorStat.id, out remoteRetro);
        }
        battleArr = ActorSkinResolver.Of(actorStat.id, remoteRetro).Battle;

        if (tankStat != null)
        {
            TankConfig tankConfig = null;
            string tankResId = tankStat.dipanId;
            if (!string.IsNullOrEmpty(tankResId))
            {
                DataUtil.tankConfigDic.TryGetValue(tankResId, out tankConfig); // 与 InitForPlayer 同：getStat 级坦克查不到
                // T1 修复（分支 feat/locate-duplicate-billing · 对手=敌方侧=当造型完整 · INV-17 同款兜底）：
                // 段3 新增前 tankStat 此处从不为 null（乘坐名册无人）；新增后远程乘员确实乘坐虚拟 tank_xslm、getStat 级查不到 →
                // 下方解引用空 → 远程 Battler 整体 InitForPlayer 中断（铅27 同型，此支未覆盖拿铅27 的请求会塌）→
                // 双端无谓战斗=双方均变步行 tank_xslm（tankCount 一格三）。本机版敌机 InitForPlayer 已兜（93904af）、远程版本次补异同构兜底（铅28）。
                if (tankConfig == null && tankResId != null && tankResId.StartsWith("taxi_"))
                {
                    DataUtil.tankConfigDic.TryGetValue("taxi_01", out tankConfig);
                }
            }
            // Unlike the local path, this also treats a config whose gameObject is missing or
            // destroyed as unusable, since Unity's overloaded == reports destroyed objects as
            // null.
            if (tankConfig == null || tankConfig.gameObject == null)
            {
                // getStat 级坦克（族长 T1）或底盘配置缺失/残缺（gameObject null）→ 退回步行 + 移除克隆残留 TankInstance（铅6 同款造型兜底，铅27 补 gameObject null）
                Debug.Log($"[TeamBattle] 远程战车底盘配置不可用 dipan={tankResId} → 步行上场");
                tankStat = null;
            }
            else
            {
                // An existing "TankInstance" child is reused only when its first SpriteRenderer
                // (inactive ones included) has a non-empty sprite name equal to the first sprite
                // name in the config prefab. For example, "A" vs "A" reuses the child, while "A"
                // vs "B", or any missing sprite, rebuilds it.
                Transform cloned = transform.Find("TankInstance");
                bool canReuse = false;
                string clonedSprite = null;
                string tankSprite = null;
                if (cloned != null)
                {
                    SpriteRenderer clonedSr = cloned.GetComponentInChildren<SpriteRenderer>(true);
                    if (clonedSr != null && clonedSr.sprite != null) clonedSprite = clonedSr.sprite.name;
                    SpriteRenderer tankSr = tankConfig.gameObject.GetComponentInChildren<SpriteRenderer>(true);
                    if (tankSr != null && tankSr.sprite != null) tankSprite = tankSr.sprite.name;
                    canReuse = !string.IsNullOrEmpty(clonedSprite) && clonedSprite == tankSprite;
                }
                if (cloned != null && canReuse)
                {
                    // On reuse, SkinRemoteTank also copies the prefab's body and hole sprites onto
                    // the existing child according to the remote tank's equipped holes.
                    cloned.gameObject.SetActive(true);
                    TransformUtil.SetTankInstance(cloned.gameObject, tankStat);
                    RefreshTankMaoyanAnim();
                    SkinRemoteTank(cloned, tankStat);
                }
                else if (tankConfig != null && tankConfig.gameObject != null) // gameObject null balance（Unity 重载的 == null 包括破损对象）
                {
                    if (cloned != null)
                    {
                        Debug.Log($"[TeamBattle] 远程底盘与克隆载体不同（{clonedSprite} vs {tankSprite}）→ 重建远程战车 {tankResId}");
                        cloned.gameObject.SetActive(false);
                        UnityEngine.Object.Destroy(cloned.gameObject);
                    }
                    else
                    {
                        Debug.Log($"[TeamBattle] 远程战车无克隆载体可复用 → 重建 {tankResId}");
                    }
                    GameObject tankGameObj = UnityEngine.Object.Instantiate(tankConfig.gameObject);
                    tankGameObj.transform.SetParent(this.transform);
                    tankGameObj.transform.localPosition = Vector3.zero;
                    DiamondTankPresentation.ApplyBattleScale(tankGameObj.transform, tankResId);
                    tankGameObj.gameObject.SetActive(false);
                    tankGameObj.gameObject.name = "TankInstance";
                    TransformUtil.SetTankInstance(tankGameObj, tankStat);
                    RefreshTankMaoyanAnim();
                    tankGameObj.SetActive(true);
                    cloned = tankGameObj.transform;
                }
                if (cloned != null)
                {
                    // Model placement runs here for both the reused and the rebuilt clone,
                    // followed by the world-boss skin layout and the tank's battle-start setup.
                    DiamondTankPresentation.PlaceBattleModel(cloned, tankResId);
                    SpriteRenderer csr = cloned.GetComponentInChildren<SpriteRenderer>(true);
                    Debug.Log($"[TeamBattle] 远程坦克实例 name={cloned.name} active={cloned.gameObject.activeSelf} child={cloned.childCount} sprite={(csr == null ? "null" : (csr.sprite == null ? "无图" : csr.sprite.name))} scale={cloned.localScale:F2} SRlayer={(csr == null ? "?" : csr.sortingLayerName + "/" + csr.sortingOrder)} 父链={(transform.parent != null ? transform.parent.name + "/" + transform.name : transform.name)}");
                    TorsaVia.WorldBoss.WorldBossVehicleSkinLayout.Apply(this);
                    // Only this remote path calls InitOnBattleStart on the tank here.
                    tankStat.InitOnBattleStart(actorStat); // tank 端 free=sp=res 在此装配（SetTankInstance 只枚举快照子物体，远程没娃节、不装子配；按与 effectsDic 同款并入契约铅1）
                }
                else
                {
                    Debug.Log("[TeamBattle] 远程坦克 TankInstance 未找到（坦克无效）");
                    tankStat = null;
                }
            }
        }
        // A walking remote unit must not keep a "TankInstance" child: CanMountArenaTank and the
        // mount paths treat such a child as a tank that can be shown.
        if (tankStat == null)
        {
            Transform clonedNoTank = transform.Find("TankInstance");
            if (clonedNoTank != null)
            {
                Debug.Log($"[TeamBattle] 远程步行：移除克隆残留 TankInstance {actorStat.id}");
                UnityEngine.Object.Destroy(clonedNoTank.gameObject);
            }
        }

        spriteRenderer = GetComponent<SpriteRenderer>();
        UpdateSprite();
        this.sort = sort;
        centerPos = transform.position + new Vector3(0, 0.36f, 0);
        startPos = transform.position;
        // Mirroring happens after sprites and the tank clone are in place so that every renderer,
        // the tank's included, is flipped.
        if (battlerTeam == BattlerTeam.Enemy)
        {
            MirrorVisualsForEnemySide();
        }
        // Start buffs come last, as in InitForPlayer; the remote actor's equipment and skills
        // supply them.
        GetBattleStartBuff();
    }

    /// <summary>
    /// 敌方侧（battlerTeam == Enemy）的可见外观一律水平镜像 ——
    /// 同队对侧两个敌人不该面朝同一方向（背对背），而是像双方玩家"对着笑"那样面对面（镜像前本机两只都朝右）。
    /// 每个敌方 Battler 只镜像自己那一份 GameObject，本机怪物的显示克隆体（本机战斗动画节2 那份）是另一个独立实例 → 双端各自独立镜像，无人双重镜像（E5）；
    /// powerup 光环这类子显示在父敌镜像后跟随，方向也随之一致（E6）；玩家镜像（旧实测）无任何变更（E1）。
    /// 语义 = 水平翻转（UI 语言：阿拉伯语/希伯来语/日语右→左页状态用 flipX；下沉铅1）—— scale/rotation 是 Transform 原始属性，绝不触碰。
    /// 只翻自己直接持有的 SpriteRenderer（远程 TankInstance 是独立的本机克隆，由远程战车贴图装配自行处理 flipX）。
    /// 本地赛(PVP/天梯)例外：仅底盘根的flipX 比对手一侧；数值/目标判定仍用 playerIndex==20（对面敌）边（敌子物件跟随若镜像=双方同看 20 朝右=分不清）
    /// </summary>
    private void MirrorVisualsForEnemySide()
    {
        // Collects renderers on inactive children too, so hidden parts are already flipped if they
        // are shown later. Each renderer's flipX is toggled. In local arena mode the root renderer
        // is only flipped, not moved or rotated. Every other renderer transform has its local x
        // and its y and z euler angles negated: a child at (0.3, 1, 0) with z rotation 15 ends at
        // (-0.3, 1, 0) with z rotation -15.
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            SpriteRenderer tsr = renderers[i];
            if (tsr == null) continue;
            tsr.flipX = !tsr.flipX;
            Transform tt = tsr.transform;
            if (tt == transform && BattleRules.LocalArena)
            {
                continue;
            }
            tt.localPosition = new Vector3(-tt.localPosition.x, tt.localPosition.y, tt.localPosition.z);
            Vector3 tr = tt.localEulerAngles;
            tt.localEulerAngles = new Vector3(tr.x, -tr.y, -tr.z); // 斜面缩放：允许原生翻面转向，但不允许倒置
        }
        Debug.Log($"[PVP] 对手单位已镜像（朝右）：{(actorStat != null ? actorStat.id : id)} 渲染器数={renderers.Length}");
    }

    /// <summary>
    /// 远程战车外观：仅外表替换（精灵 + hole x 外观孔二级/三级/特种），其余构建沿用克隆体 TankInstance（清空孔 + SetItemFashion）。
    /// </summary>
    private void SkinRemoteTank(Transform ti, TankStat remoteTank)
    {
        // Reskins a reused clone from the remote tank's chassis config. Without a chassis id, or
        // without a usable config (with the same "taxi_01" fallback as init), the clone is left as
        // it is.
        if (remoteTank == null || string.IsNullOrEmpty(remoteTank.dipanId)) return;
        TankConfig rc = null; DataUtil.tankConfigDic.TryGetValue(remoteTank.dipanId, out rc);
        if (rc == null && remoteTank.dipanId.StartsWith("taxi_")) DataUtil.tankConfigDic.TryGetValue("taxi_01", out rc);
        if (rc == null || rc.gameObject == null) return; // gameObject null balance（Unity 重载的 == null 包括破损对象，铅27 补）
        // Only the first renderer in depth-first order (inactive ones included) receives the
        // prefab's sprite and sorting order.
        SpriteRenderer tankSr = ti.GetComponentInChildren<SpriteRenderer>(true); // 含深层底盘图（白色铺板在 2~4 层，浅查会漏默认「模拟沙船」，铅10）
        SpriteRenderer prefabSr = rc.gameObject.GetComponentInChildren<SpriteRenderer>(true);
        if (tankSr != null && prefabSr != null && prefabSr.sprite != null) { tankSr.sprite = prefabSr.sprite; tankSr.sortingOrder = prefabSr.sortingOrder; }
        // Hole index k maps to the child "hole" + (k + 1). A TankMain, TankSecond or TankSpecial
        // item selects the part "Main", "Second" or "Special"; an empty hole or any other item
        // type hides the whole hole. For example, holes [main, null, special] show Main in hole1,
        // hide hole2 and show Special in hole3.
        for (int k = 0; k < remoteTank.holes.Length; k++)
        {
            ItemInstance it = remoteTank.holes[k];
            string partName = null;
            if (it != null)
            {
                if (it.itemType == ItemType.TankMain) partName = "Main";
                else if (it.itemType == ItemType.TankSecond) partName = "Second";
                else if (it.itemType == ItemType.TankSpecial) partName = "Special";
            }
            Transform clonedHole = ti.Find("hole" + (k + 1));
            if (clonedHole == null) continue;
            if (partName == null) // 空孔 / computer / fangyu → 隐藏
            {
                foreach (Transform c in clonedHole) c.gameObject.SetActive(false);
                clonedHole.gameObject.SetActive(false);
                continue;
            }
            Transform ls = TransformUtil.FindHolePart(clonedHole, partName);
            Transform ps = rc.gameObject.transform.Find("hole" + (k + 1)) is Transform ph ? TransformUtil.FindHolePart(ph, partName) : null;
            // If the part cannot be found in either the clone or the prefab, the hole stays active
            // with all its children hidden, and a warning is logged.
            if (ls == null || ps == null) // 外观不完整（留默认）
            {
                clonedHole.gameObject.SetActive(true);
                foreach (Transform c in clonedHole) c.gameObject.SetActive(false);
                Debug.LogWarning($"[TeamBattle] 远程坦克孔{k + 1} 外观缺失 ls={(ls == null ? "null" : ls.name)} rs={(ps == null ? "null" : ps.name)} 底盘={remoteTank.dipanId}");
                continue;
            }
            SpriteRenderer rsr = ps.GetComponent<SpriteRenderer>();
            SpriteRenderer lsr = ls.GetComponent<SpriteRenderer>();
            // All parts of the hole are hidden first, so only the matching part stays visible. Its
            // sprite and sorting order are then copied from the prefab's part.
            foreach (Transform c in clonedHole) c.gameObject.SetActive(false);
            ls.gameObject.SetActive(true);
            clonedHole.gameObject.SetActive(true);
            if (lsr != null)
            {
                DesertShipVisual dsv = ti.GetComponent<DesertShipVisual>();
                // The part's renderer is turned off when the clone carries a DesertShipVisual with
                // fixedAppearance set.
                lsr.enabled = dsv == null || !dsv.fixedAppearance;
                if (rsr != null && rsr.sprite != null) { lsr.sprite = rsr.sprite; lsr.sortingOrder = rsr.sortingOrder; }
            }
        }
        // Builds a log summary listing each non-empty hole's item id, type and whether it ended up
        // visible.
        string hs = "";
        for (int k = 0; k < remoteTank.holes.Length; k++) { ItemInstance it = remoteTank.holes[k]; if (it == null) continue; Transform ch = ti.Find("hole" + (k + 1)); bool vis = ch != null && ch.gameObject.activeSelf; hs += $" [孔{k + 1}:{it.id}:{it.itemType}{(vis ? "显" : "隐")}]"; }
        Debug.Log($"[TeamBattle] 远程坦克外观替换 -> {remoteTank.dipanId}" + hs);
    }

    /// <summary>
    /// Requires actorStat, so it is only called from the two player init paths.
    /// </summary>
    internal void GetBattleStartBuff()
    {
        // Equipment slots from index 3 upward are scanned; slots 0 to 2 hold the human weapons
        // listed by GetBattleCommandPageAtk. Each affix adds a 1-turn buff with the affix star as
        // intensity, and an item's startBuff entries are added with their num as the turn count.
        for (int i = 3; i < actorStat.equiped.Length; i++)
        {
            ItemInstance ie = actorStat.equiped[i];
            if (ie != null)
            {
                if (!string.IsNullOrEmpty(ie.affixId))
                {
                    // When two items carry the same affix, the second call merges: intensity and
                    // turns are added, then capped by the buff config. With stars 2 and 2 and a
                    // cap of at least 4, the result is intensity 4 and 2 turns.
                    AddBuffWithIntensity(ie.affixId, 1, ie.affixStar);
                }
                if (DataUtil.TryGetItemData(ie.id, out ItemData itemData) && itemData.startBuff != null)
                {
                    if (itemData.startBuff.Count > 0)
                    {
                        foreach (StringIntConfig sic in itemData.startBuff)
                        {
                            AddBuff(sic.id, sic.num);
                        }
                    }
                }
            }


        }
        // Skill buffs come from an I_BuffGet component on the skill config's object, at the
        // skill's level. Skills without a config are skipped.
        foreach (SkillInstance si in actorStat.skills)
        {
            if (si != null && !string.IsNullOrEmpty(si.id) && DataUtil.TryGetSkillConfig(si.id, out SkillConfig sd))
            {
                GetBattleBuffCommon(sd, si);
            }
        }
    }

    /// <summary>
    /// Writes buffs straight into the dictionary, bypassing the hp check, conflict check, event log
    /// and broadcast that the AddBuff variants apply. Returns whether the skill had an I_BuffGet
    /// component.
    /// </summary>
    private bool GetBattleBuffCommon(SkillConfig sd, SkillInstance skillInstance)
    {
        I_BuffGet i_BuffGet = sd.gameObject.GetComponent<I_BuffGet>();
        if (i_BuffGet != null)
        {
            foreach (BuffInstance bi in i_BuffGet.GetBuffInstances(skillInstance.skillLevel))
            {
                // For a duplicate id the later instance replaces the earlier one, with a warning
                // rather than an exception.
                if (battleBuffDic.ContainsKey(bi.id)) Debug.LogWarning($"[Battler] buff {bi.id} 重复注入（技能={(skillInstance != null ? skillInstance.id : "?")}）→ 保留后一份，不再抛异常");
                battleBuffDic[bi.id] = bi;
            }
            return true;
        }
        return false;
    }


    /// <summary>
    /// Only enemy-side units change sprite by index. A missing battleArr or an out-of-range index
    /// leaves the current sprite in place, so the caller's turn sequence continues.
    /// </summary>
    internal void UpdateSpriteForIndex(int index)
    {
        if (battlerTeam == BattlerTeam.Enemy)
        {
            if (battleArr == null || index < 0 || index >= battleArr.Length)
                return; // 对侧贴图没载到 / index 越界（cls01-ratatouille「empty battleArr」类）→ 保留原贴图，不让回合链断（铅19）
            spriteRenderer.sprite = battleArr[index];
        }
    }

    /// <summary>
    /// Living and mounted hides the character sprite so only the tank model shows. Living on foot
    /// shows frame 0. Dead always shows the renderer with the dead battle sprite, even when
    /// mounted.
    /// </summary>
    internal void UpdateSprite()
    {
        if (GetHp() > 0)
        {
            //显示活着的精灵
            if (tankStat != null)
            {
                //有坦克
                this.spriteRenderer.enabled = false;
            }
            else
            {
                //无坦克
                this.spriteRenderer.enabled = true;
                spriteRenderer.sprite = battleArr[0];
            }
        }
        else
        {
            this.spriteRenderer.enabled = true;
            //显示死亡的精灵
            spriteRenderer.sprite = actorConfig.deadSpriteBattle;
        }
    }

    /// <summary>
    /// Sets up an enemy from its EnemyConfig by id. Hp, speed and shield come from the config;
    /// colliders, the center point and the fire point are copied or built; and the config's start
    /// buffs are applied last.
    /// </summary>
    internal void InitForEnemy(bool isSummon = false)
    {
        battlerName = StringUtil.GetNameById(id);
        enemyConfig = DataUtil.GetEnemyConfigForBattle(id);
        // With no config the unit is deactivated and init stops. enemyHp stays at its default 0,
        // so GetHp() is 0 or less and every AddBuff variant refuses this unit.
        if (enemyConfig == null)
        {
            // 资源不全（Addressables 清了 / catalog 未加载）= 配置条目找不到自己的美术 → 这只怪隐藏、不抛。原先 throw 会杀死整条
            // 怪物刷新协程（队长 WA_0003 等）→ 无 playerSpriteInBattle 引用 → 本机战斗动画永远不推进「本机战斗段」于是不出招
            // 但 turnsNum 继续涨（PlayerActionAvailable 仍推进）= 表现「干站着没反应、回合一直跳」。与 enemyConfig 丢引用兜底同修（端角 INV-12）
            Debug.LogError($"[Battler] 敌人 {id} 完全没有配置（资源未加载？）→ 这只怪隐藏，不让协程死在这里");
            gameObject.SetActive(false);
            return;
        }
        battleArr = enemyConfig.spriteArr;
        // Scale is copied from the config prefab before the colliders, which copy local size and
        // offset values.
        transform.localScale = enemyConfig.transform.localScale;
        if (battleArr != null && battleArr.Length > 0)
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.sprite = battleArr[0]; // geban="null" 的 NPC 无贴图 → 透明 PNG 兜底（铅15）
        }
        enemyHpMax = enemyConfig.hpMax;
        enemyHp = enemyHpMax;
        // World-boss hooks run after hp has been set from the config and before speed, shield and
        // zhoumuNum are assigned.
        WorldBossBattle.ApplyFixed(this);
        WorldBossRemnant.Attach(this);
        speed = enemyConfig.speed;

        shield = enemyConfig.shiled;

        // A fresh dictionary, so any buffs added to this unit before enemy init are discarded.
        battleBuffDic = new Dictionary<string, BuffInstance>();

        zhoumuNum = WorldBossBattle.IsFixed(this) ? 0 : SaveManager.GetSavePlayer().gameZhoumu;

        // Box and polygon colliders are copied from the config prefab when present, so hit testing
        // matches the art.
        BoxCollider2D boxCollider2D = enemyConfig.GetComponent<BoxCollider2D>();
        if (boxCollider2D != null)
        {
            BoxCollider2D boxCollider2D1 = this.AddComponent<BoxCollider2D>();
            boxCollider2D1.size = boxCollider2D.size;
            boxCollider2D1.offset = boxCollider2D.offset;
        }
        PolygonCollider2D polygonCollider2D = enemyConfig.GetComponent<PolygonCollider2D>();
        if (polygonCollider2D != null)
        {
            PolygonCollider2D polygonCollider2D1 = this.AddComponent<PolygonCollider2D>();
            polygonCollider2D1.points = polygonCollider2D.points;
            polygonCollider2D1.offset = polygonCollider2D.offset;
        }
        // With no collider copied, a box of 90% of the first sprite's bounds is added, at least
        // 0.5 on each side, and raised by half its height so its bottom sits at the pivot. A 2×1
        // sprite gives size (1.8, 0.9) with offset (0, 0.45); with no sprite the 0.9 default gives
        // (0.81, 0.81).
        if (GetComponent<Collider2D>() == null)
        {
            Sprite fallbackSprite = battleArr != null && battleArr.Length > 0 ? battleArr[0] : null;
            Vector2 fallbackSize = fallbackSprite != null ? (Vector2)fallbackSprite.bounds.size : new Vector2(0.9f, 0.9f);
            BoxCollider2D fallbackCollider = this.AddComponent<BoxCollider2D>();
            fallbackCollider.size = new Vector2(Mathf.Max(0.5f, fallbackSize.x * 0.9f), Mathf.Max(0.5f, fallbackSize.y * 0.9f));
            fallbackCollider.offset = new Vector2(0f, fallbackCollider.size.y * 0.5f);
        }

        Transform transformOfCenterpos = enemyConfig.transform.Find("centerpos");
        // The position of the config's "centerpos" child is added to this unit's world position,
        // treating it as an offset. Without that child, the point 0.36 above the unit is used, as
        // for players.
        centerPos = transformOfCenterpos != null ? transformOfCenterpos.position + this.transform.position : this.transform.position + new Vector3(0, 0.36f, 0);
        // Summons drop every existing child. Each child is deactivated as well as destroyed,
        // because Destroy is deferred and later lookups in the same frame would otherwise still
        // find it. This runs before the fire point is created, so the new "firepos" survives.
        if (isSummon)
        {
            foreach (Transform t in this.transform)
            {
                t.gameObject.SetActive(false);
                Destroy(t.gameObject);
            }
        }
        // The config's "firepos" object is cloned to the unit's origin. Without one, an empty
        // "firepos" 1.05 above the origin is built with a child "1" at its origin; GetFirePos uses
        // the same height as its fallback.
        Transform transformOfFirepos = enemyConfig.transform.Find("firepos");
        if (transformOfFirepos != null)
        {
            GameObject tx = UnityEngine.Object.Instantiate(transformOfFirepos.gameObject);
            tx.transform.SetParent(this.transform);
            tx.transform.localPosition = Vector3.zero;
            tx.gameObject.name = "firepos";
        }
        else
        {
            // 无 firepos 美术（team-fight 敌方 2293-dire-wolves 这类 geban="null" NPC）：按单位大小自建开火点
            // 结构与 UnitScaleService.CloneSummonModel 造的远程克隆体同形（firepos/毛玻璃/1）—— 本侧与远程侧对称
            GameObject firepos = new GameObject("firepos");
            firepos.transform.SetParent(transform, false);
            firepos.transform.localPosition = new Vector3(0f, 1.05f, 0f);
            GameObject pos1 = new GameObject("1");
            pos1.transform.SetParent(firepos.transform, false);
            pos1.transform.localPosition = Vector3.zero;
        }
        // startPos is taken after the scale and children have been set up; Offset anchors on it.
        startPos = this.transform.position;
        spriteRenderer = this.GetComponent<SpriteRenderer>();

        // Config start buffs go through AddBuff(id, num), so num is a turn count and intensity is
        // 1.
        if (enemyConfig.startBuff != null && enemyConfig.startBuff.Count > 0)
        {
            foreach (StringIntConfig sic in enemyConfig.startBuff)
            {
                AddBuff(sic.id, sic.num);
            }
        }
    }


    /// <summary>
    /// Returns 0 when the buff is absent or its remark does not parse.
    /// </summary>
    internal int GetBuffRemarkValue(string buffid)
    {
        if (battleBuffDic.TryGetValue(buffid, out BuffInstance bi) && bi != null)
            return ParseRemark(bi, buffid);
        return 0;
    }

    /// <summary>安全解析 remark：remark=null / 非数字 → 0 + 开发期警告（吃 CSV 的调用链上修 remark 配置，此处只记不崩 = 「不加载重」）</summary>
    private static int ParseRemark(BuffInstance bi, string buffid)
    {
        // Surrounding whitespace is trimmed before parsing: " 12 " gives 12, "abc" gives 0 with a
        // warning, and a null remark gives 0 without one.
        if (bi.remark == null) return 0;
        if (int.TryParse(bi.remark.Trim(), out int v)) return v;
        Debug.LogWarning($"[Battler] buff {buffid} 的 remark 不是数字（\"{bi.remark}\"）→ 按 0 处理");
        return 0;
    }

    /// <summary>
    /// Splits the remark on "-" and parses each segment, using 0 for any that fail: "3-5-10" gives
    /// [3, 5, 10] and "3-x" gives [3, 0]. A leading minus acts as a separator, so "-5" gives [0,
    /// 5]. A missing buff or null remark gives an empty array.
    /// </summary>
    internal int[] GetBuffRemarkValueArr(string buffid)
    {
        if (battleBuffDic.TryGetValue(buffid, out BuffInstance bi) && bi != null && bi.remark != null)
        {
            string[] strArr = bi.remark.Split("-");
            int[] intArr = new int[strArr.Length];
            for (int i = 0; i < strArr.Length; i++)
            {
                if (!int.TryParse(strArr[i], out intArr[i]))
                {
                    Debug.LogWarning($"[Battler] buff {buffid} 的 remark 段 \"{strArr[i]}\" 不是数字 → 该项按 0 处理");
                    intArr[i] = 0;
                }
            }
            return intArr;
        }
        return new int[0];
    }

    internal int GetHp()
    {
        // Mounted actors still report the character's hp here, not the tank's sp; GetExternalHp
        // and GetSp report the tank value.
        return actorStat != null ? actorStat.hp : enemyHp;
    }

    private void Awake()
    {
        // Hands the unit to BattleCombatText when the component wakes, which is before any Init
        // method is called.
        BattleCombatText.Watch(this);
    }

    internal void RemoveBuff(string key)
    {
        // The removal is broadcast before the entry is deleted, with the key passed as the id, so
        // the message carries the removed instance's final turns, intensity, anim id and remark.
        if (battleBuffDic.ContainsKey(key))
        {
            NotifyBuffChanged(battleBuffDic[key], remove: true, idOverride: key);
            battleBuffDic.Remove(key);
        }
    }

    /// <summary>
    /// 战中状态长效的增/移后上报（战场实景同步 / docs/battle-state-sync.md 第7节《战中状态长效同步》）。
    /// 帧同步战斗靠 BattleActionInput 逐帧复现、BattleHost 做校验；状态长效是另一条独立通道 —— 4-25 前战斗里加状态从不ship（只有 buff 图标 UI
    /// 扫本机字典），外显和 buff 效果本机各算各的，4-25 后「攻击方恒本机算 buff、受击方恒本机算 def」逐机可分叉。
    /// 协议 = 整条状态幂等覆盖（权威寄存器更新整存 <- 长期方向）；防御本体是「大回合开始乘一次」的确定性缩放（袭跟）= remote 自跑同构，不上报。上报路径仅为覆盖物，
    /// BattleReportBody.units 对端版本位5始末子串放行（线下兜底接入，与 4-25「触发源复制 = 上报破坏 apply」同款教训）。
    /// 本方法由三条路径共用：AddBuff（权威侧 IncludeSelf）/ AddBuffSimple/ReduceBuff（同款）/ AddBuffWithIntensity（由对端应用侧**不**上送）；全无推送钩（袭击跟盟军）。
    /// Core 自动跳过：敌单位/测评/线下/非战斗。account 只报**对方**的状态（本方自己的终值权威=基数+本方自产 buff 快照，广播只当旁观呈现）———
    /// 否则回声自己 buff 会覆盖自己的即时 def 导致 A 快照错 → B 收 A 快照的 BuffSnapshotReply 时 dirty 再推一次 → 回声自己（角落页次轮乱血铅 14，撤 4-25 的否决理由）。
    /// </summary>
    private void NotifyBuffChanged(BuffInstance bi, bool remove = false, string idOverride = null)
    {
        // Sends the buff's id, turns left, intensity, anim id and remark. An empty id sends
        // nothing, and every exception from the broadcast is swallowed so buff handling keeps
        // running.
        try
        {
            string bid = !string.IsNullOrEmpty(idOverride) ? idOverride : (bi != null ? bi.id : null);
            if (string.IsNullOrEmpty(bid)) return;
            TeamBattleClient.BroadcastBuff(this, bid, remove,
                bi != null ? bi.turnLeft : 0, bi != null ? bi.intensity : 0,
                bi != null ? bi.animId : null, bi != null ? bi.remark : null);
        }
        catch { } // 防御性兜底：wire 层任何异常不得打断 buff 动效主路径
    }

    /// <summary>
    /// Checks run in order: the ningsong guard (only a unit BattleCombatText.Mechanical accepts can
    /// get it), world-boss blocking, hp above 0, then the bingdong/ranshao conflict. Intensity is
    /// damage times the config's damageTransIntensityRate, truncated: damage 50 at rate 0.6 gives
    /// 30.
    /// </summary>
    internal BuffInstance AddBuff(string key, int getTurnLeft, int damage)
    {
        if (key == BuffID.ningsong && !BattleCombatText.Mechanical(this)) return null; // 酸秋的 goBattle 会调昏状（冻伤式酸味）= 机械不昏（铅4；已在 goBattle 侧过滤）
        if (WorldBossBattle.BlocksStatus(this, key)) return null;
        if (GetHp() <= 0) return null;
        if (!CheckBuffCanAdd(key)) return null;//冻伤火伤冲突判断
        BuffConfig bc = PrefabUtil.GetBattleBuff(key);
        int getBuffIntensity = (int)(damage * bc.damageTransIntensityRate);
        // On merge the longer turn count wins. The stronger intensity is kept in full and half of
        // the weaker is added: existing 40 and new 30 give 40 + 15 = 55; existing 20 and new 30
        // give 10 + 30 = 40.
        if (battleBuffDic.ContainsKey(key))
        {
            getTurnLeft = Math.Max(getTurnLeft, battleBuffDic[key].turnLeft);
            battleBuffDic[key].turnLeft = getTurnLeft;
            if (battleBuffDic[key].intensity >= getBuffIntensity)
            {
                battleBuffDic[key].intensity = battleBuffDic[key].intensity + (int)(getBuffIntensity * 0.5f);
            }
            else
            {
                battleBuffDic[key].intensity = (int)(battleBuffDic[key].intensity * 0.5f) + getBuffIntensity;
            }
            NotifyBuffChanged(battleBuffDic[key]);
            return battleBuffDic[key];
        }
        else
        {
            // A new buff is written to the battle event log with the current turn (0 when no
            // BattleManager exists) and this unit's key, then broadcast.
            BuffInstance bi = new BuffInstance(bc, getTurnLeft, getBuffIntensity);
            battleBuffDic.Add(key, bi);
            BattleEventLog.Add(new BattleEvent
            {
                kind = BattleEventKind.Buff,
                turn = BattleManager.GetInstance() != null ? BattleManager.GetInstance().turnNum : 0,
                fromUnit = "",
                toUnit = BattleUnitId.KeyOf(this),
                value = getBuffIntensity,
                hpAfter = GetHp(),
                note = key
            });
            NotifyBuffChanged(bi);
            return bi;
        }
    }

    /// <summary>
    /// bingdong and ranshao exclude each other: either one is refused while the other is active.
    /// GetBuffNum does the lookup, so its ningsong and world-boss filters apply. Only the
    /// damage-based AddBuff calls this check.
    /// </summary>
    private bool CheckBuffCanAdd(string addBuffId)
    {
        if (addBuffId.Equals("bingdong"))
        {
            if (GetBuffNum("ranshao") != null) return false;
        }
        else if (addBuffId.Equals("ranshao"))
        {
            if (GetBuffNum("bingdong") != null) return false;
        }
        return true;
    }

    // 简单增加buff，不附带伤害运算
    internal BuffInstance AddBuffSimple(string key, int getTurnLeft)
    {
        // Unlike the other variants, turns add up on merge with no cap: 2 existing plus 3 new
        // gives 5. Intensity is always 1 on creation and is left alone on merge. There is no
        // bingdong/ranshao conflict check.
        if (key == BuffID.ningsong && !BattleCombatText.Mechanical(this)) return null; // 与 AddBuff 同款守卫（铅4）
        if (WorldBossBattle.BlocksStatus(this, key)) return null;
        if (GetHp() <= 0) return null;
        BuffConfig bc = PrefabUtil.GetBattleBuff(key);
        int getBuffIntensity = 1;
        if (battleBuffDic.ContainsKey(key))
        {
            battleBuffDic[key].turnLeft += getTurnLeft;
            NotifyBuffChanged(battleBuffDic[key]);
            return battleBuffDic[key];
        }
        else
        {
            BuffInstance bi = new BuffInstance(bc, getTurnLeft, getBuffIntensity);
            battleBuffDic.Add(key, bi);
            BattleEventLog.Add(new BattleEvent
            {
                kind = BattleEventKind.Buff,
                turn = BattleManager.GetInstance() != null ? BattleManager.GetInstance().turnNum : 0,
                fromUnit = "",
                toUnit = BattleUnitId.KeyOf(this),
                value = getBuffIntensity,
                hpAfter = GetHp(),
                note = key
            });
            NotifyBuffChanged(bi);
            return bi;
        }
    }

    /// <summary>
    /// Same guards as AddBuffSimple, but a merge keeps the larger of the existing and new turn
    /// counts (2 and 3 give 3), and intensity stays unchanged.
    /// </summary>
    internal BuffInstance AddBuff(string key, int getTurnLeft)
    {
        if (key == BuffID.ningsong && !BattleCombatText.Mechanical(this)) return null; // 与 AddBuff 同款守卫（铅4）
        if (WorldBossBattle.BlocksStatus(this, key)) return null;
        if (GetHp() <= 0) return null;
        BuffConfig bc = PrefabUtil.GetBattleBuff(key);
        int getBuffIntensity = 1;
        if (battleBuffDic.ContainsKey(key))
        {
            getTurnLeft = Math.Max(getTurnLeft, battleBuffDic[key].turnLeft);
            battleBuffDic[key].turnLeft = getTurnLeft;
            NotifyBuffChanged(battleBuffDic[key]);
            return battleBuffDic[key];
        }
        else
        {
            BuffInstance bi = new BuffInstance(bc, getTurnLeft, getBuffIntensity);
            battleBuffDic.Add(key, bi);
            BattleEventLog.Add(new BattleEvent
            {
                kind = BattleEventKind.Buff,
                turn = BattleManager.GetInstance() != null ? BattleManager.GetInstance().turnNum : 0,
                fromUnit = "",
                toUnit = BattleUnitId.KeyOf(this),
                value = getBuffIntensity,
                hpAfter = GetHp(),
                note = key
            });
            NotifyBuffChanged(bi);
            return bi;
        }
    }
    /// <summary>
    /// Subtracts turns and removes the buff once it reaches 0 or less, returning null in that case:
    /// 3 minus 2 leaves 1, while 1 minus 2 removes it. It has no ningsong or world-boss filter and
    /// does nothing on a dead unit.
    /// </summary>
    internal BuffInstance ReduceBuff(string key, int getTurnLeft)
    {
        if (GetHp() <= 0) return null;
        if (battleBuffDic.ContainsKey(key))
        {
            battleBuffDic[key].turnLeft -= getTurnLeft;
            if (battleBuffDic[key].turnLeft <= 0)
            {
                RemoveBuff(key);
                return null;
            }
            else
            {
                NotifyBuffChanged(battleBuffDic[key]);
                return battleBuffDic[key];
            }
        }
        return null;
    }

    /// <summary>
    /// Turns and intensity are both added and clamped between 0 and the config maxima on merge, so
    /// a negative amount lowers a buff. With maxIntensity 5, an existing 4 plus 3 gives 5. An id
    /// with no BuffConfig is logged and ignored instead of throwing.
    /// </summary>
    internal BuffInstance AddBuffWithIntensity(string key, int getTurnLeft, int getIntensity)
    {
        if (key == BuffID.ningsong && !BattleCombatText.Mechanical(this)) return null; // 与 AddBuff 同款守卫（铅4）
        if (WorldBossBattle.BlocksStatus(this, key)) return null;
        if (GetHp() <= 0) return null;
        BuffConfig bc = PrefabUtil.GetBattleBuff(key);
        if (bc == null)
        {
            // 启动/战斗 buff 列表把一个 id 发上桌，却没有这张 BuffConfig（词条被剥离/状态随词条版本轮换，铅21）：
            // 之前 bc.maxIntensity 空引用 → TargetState FSM 排除→ 这次 buff 帧当场戏断（findings ff35b97c 实证）。
            // 查无提示一次（[battle_buff_unknown]）、load 留 null = 不加载重（ff35b97c 铅14；群验 fa1021ac 守门 traceback 「FunctionApplyException: AddBuffWithIntensity bc.maxIntensity」）
            Debug.LogWarning($"[Buff] 没有词条/状态配置：{key}（老包？记一次，不加载重）");
            return null;
        }
        if (battleBuffDic.ContainsKey(key))
        {
            battleBuffDic[key].intensity += getIntensity;
            if (battleBuffDic[key].intensity >= bc.maxIntensity)
            {
                battleBuffDic[key].intensity = bc.maxIntensity;
            }
            else if (battleBuffDic[key].intensity < 0)
            {
                battleBuffDic[key].intensity = 0;
            }
            battleBuffDic[key].turnLeft += getTurnLeft;
            if (battleBuffDic[key].turnLeft >= bc.maxTurnLeft)
            {
                battleBuffDic[key].turnLeft = bc.maxTurnLeft;
            }
            else if (battleBuffDic[key].turnLeft < 0)
            {
                battleBuffDic[key].turnLeft = 0;
            }
            NotifyBuffChanged(battleBuffDic[key]);
            return battleBuffDic[key];
        }
        else
        {
            // A new buff starts with the given turns and intensity as passed; the clamping above
            // applies only to merges.
            BuffInstance bi = new BuffInstance(bc, getTurnLeft, getIntensity);
            battleBuffDic.Add(key, bi);
            BattleEventLog.Add(new BattleEvent
            {
                kind = BattleEventKind.Buff,
                turn = BattleManager.GetInstance() != null ? BattleManager.GetInstance().turnNum : 0,
                fromUnit = "",
                toUnit = BattleUnitId.KeyOf(this),
                value = getIntensity,
                hpAfter = GetHp(),
                note = key
            });
            NotifyBuffChanged(bi);
            return bi;
        }
    }

    /// <summary>
    /// Plain lookup without the ningsong and world-boss filters that GetBuffNum applies.
    /// </summary>
    internal BuffInstance GetBuff(string id)
    {
        BuffInstance bi = null;
        if (battleBuffDic.ContainsKey(id))
        {
            bi = battleBuffDic[id];
        }
        return bi;
    }

    internal void PlaySE(AudioClip audioClip)
    {
        if (audioClip == null) return;
        // A destroyed or inactive unit plays nothing, since its AudioSource cannot play.
        if (this.gameObject == null || !this.gameObject.activeInHierarchy) return; // Destroy（target_ 演出牵连）/ setActive(false) → AudioSource 不可用（T1 跳过倡议）
        this.GetComponent<AudioSource>().PlayOneShot(audioClip);
    }

    internal void StopSE()
    {
        if (this.gameObject == null || !this.gameObject.activeInHierarchy) return; // 同 PlaySE（T1 跳过倡议）
        this.GetComponent<AudioSource>().Stop();
    }

    /// <summary>
    /// Returns (remaining hp or sp, overflow). Fixed world-boss units take no damage. A remnant
    /// with shield left ignores positive damage. Otherwise the damage goes to tank sp, character hp
    /// or enemyHp, and the attacker's causeDamageThisBigTurn grows by the full damage.
    /// </summary>
    internal (int, int) TakeDamage(int damage, Battler atker)
    {
        if (WorldBossBattle.IsFixed(this))
            return (enemyHp, 0);

        WorldBossRemnant remnant = GetComponent<WorldBossRemnant>();
        if (damage > 0 && remnant != null && remnant.Shield > 0)
            return (enemyHp, 0);

        if (actorStat != null)
        {
            if (tankStat != null)
            {
                // Overflow is damage minus sp before the hit. With sp 30 and damage 50 it is 20;
                // with sp 80 it is -30, and that negative value is returned unchanged. Under
                // chongzhuang, an overflow of exactly 0 becomes the damage and any other value
                // gets the damage added: 20 becomes 70, and -30 becomes 20.
                int jujiNum = damage - tankStat.sp;
                if (GetBuffNum(BuffID.chongzhuang) != null)
                {
                    if (jujiNum == 0)
                    {
                        jujiNum = damage;
                    }
                    else
                    {
                        jujiNum += damage;
                    }
                }
                tankStat.sp -= damage;

                if (atker != null)
                {
                    atker.causeDamageThisBigTurn += damage;
                }

                if (tankStat.sp < 0)
                {
                    tankStat.sp = 0;
                }
                // Positive overflow times OverflowToActorRate, truncated, is taken from the
                // character's hp, floored at 0. With overflow 20 at rate 0.5 the character loses
                // 10. A rate of 0 or below leaves the character untouched.
                if (jujiNum > 0 && BattleTuning.OverflowToActorRate > 0)
                {
                    int jujiHp = (int)(jujiNum * BattleTuning.OverflowToActorRate);
                    if (jujiHp > 0)
                    {
                        actorStat.hp -= jujiHp;
                        if (actorStat.hp < 0)
                        {
                            actorStat.hp = 0;
                        }
                        hpLoseThisBigTurn = jujiHp;
                    }
                }

                return (tankStat.sp, jujiNum);
            }
            else
            {

                // On foot, hp is floored at 0 after the hit.
                actorStat.hp -= damage;

                if (atker != null)
                {
                    atker.causeDamageThisBigTurn += damage;
                }

                hpLoseThisBigTurn = damage;

                if (actorStat.hp < 0)
                {
                    actorStat.hp = 0;
                }
                return (actorStat.hp, 0);
            }
        }
        else
        {
            // World-boss damage is noted before enemyHp drops, and enemyHp has no floor here.
            WorldBossBattle.NoteDamage(this, atker, damage);
            hpLoseThisBigTurn = damage;
            enemyHp = enemyHp - damage;
            if (atker != null)
            {
                atker.causeDamageThisBigTurn += damage;
            }
            return (enemyHp, 0);
        }

    }


    internal int GetSp()
    {
        return tankStat != null ? tankStat.sp : 0;
    }

    /// <summary>
    /// 特技 100，不需要技能栏中的第一个技能
    /// </summary>
    internal (List<BattleCommand>, int) GetBattleCommandPageSkill(int pageNum, int pageCount)
    {
        // Lists skills other than Auto, Move and Repair, paged by index. For 10 skills, pageNum 1
        // and pageCount 4 give skills 4 to 7, and pageMax = ceil(10 / 4) = 3.
        List<SkillInstance> siList = actorStat.skills.Where(s => s.type != SkillType.Auto && s.type != SkillType.Move && s.type != SkillType.Repair).ToList();
        int startIndex = pageNum * pageCount;
        int endIndex = Mathf.Min(siList.Count, (pageNum + 1) * pageCount);

        List<BattleCommand> bcList = new List<BattleCommand>();
        for (int i = startIndex; i < endIndex; i++)
        {
            BattleCommand bc = BattleCommand.NewForSkill(this, siList[i]);
            bcList.Add(bc);
        }
        int pageMax = (int)Math.Ceiling(siList.Count / (float)pageCount);
        return (bcList, pageMax);
    }
    /// <summary>
    /// 700 
    /// </summary>
    internal (List<BattleCommand>, int) GetBattleCommandPageAtk(int pageNum, int pageCount)
    {
        // On foot, weapon slots 0 to 2 become commands; with none equipped, a single bare-hand
        // command (null item) is returned as one page and paging is skipped. Mounted, tank holes 0
        // to 4 come first, then the two computer slots whose item data has a computerAffixId.
        // Paging works as in the skill page.
        List<BattleCommand> bcList1 = new List<BattleCommand>();
        if (tankStat == null)
        {
            for (int i = 0; i < 3; i++)
            {
                ItemInstance ii = actorStat.equiped[i];
                if (ii != null)
                {
                    BattleCommand bc = BattleCommand.NewForHumanWeapon(this, ii);
                    bcList1.Add(bc);
                }
            }
            if (bcList1.Count == 0)
            {
                bcList1.Add(BattleCommand.NewForHumanWeapon(this, null));
                return (bcList1, 1);
            }
        }
        else
        {

            for (int i = 0; i < 5; i++)
            {
                ItemInstance ii = tankStat.holes[i];
                if (ii != null)
                {
                    BattleCommand bc = BattleCommand.NewForTankWeapon(this, ii, i);
                    bcList1.Add(bc);
                }
            }

            for (int i = 0; i < 2; i++)
            {
                ItemInstance ii = tankStat.computer[i];
                if (ii != null && DataUtil.TryGetItemData(ii.id, out ItemData itemData) && !string.IsNullOrEmpty(itemData.computerAffixId))
                {
                    BattleCommand bc = BattleCommand.NewForTankComputer(this, ii, itemData);
                    bcList1.Add(bc);
                }
            }
        }
        int startIndex = pageNum * pageCount;
        int endIndex = Mathf.Min(bcList1.Count, (pageNum + 1) * pageCount);
        List<BattleCommand> bcList = new List<BattleCommand>();
        for (int i = startIndex; i < endIndex; i++)
        {
            bcList.Add(bcList1[i]);
        }
        int pageMax = (int)Math.Ceiling(bcList1.Count / (float)pageCount);
        return (bcList, pageMax);
    }
    /// <summary>
    /// 700 
    /// </summary>
    internal (List<BattleCommand>, int) GetBattleCommandPageTankWeapon(int pageNum, int pageCount)
    {
        // A unit that is no longer mounted gets an empty page with pageMax 0 instead of a
        // null-reference failure.
        if (tankStat == null)
        {
            // 实测（态势研究 · 铅19）：本机乘坐态已 false 时队友连点 7 仍取指令（主机串通下车路径把 x 的 tankStat 清了，端侧乘坐态未及时更新）
            // → 之前 × 未设引用 → badge 材料退读 0 → spAccuracy 枝 else → 整条动画链静默中断（trace 2026-07-14-0435）。
            // 返回空指令页（pageCount=0 = 无指令路径与空物品列表同型，CheckTcs 有 null 守卫）+ 记一次（铅19 铭记）
            Debug.LogWarning($"[Battler] {name} 未乘坐战车，取不到战车武器（多因主机已把他下车）→ 返回空指令页");
            return (new List<BattleCommand>(), 0);
        }
        List<BattleCommand> bcList1 = new List<BattleCommand>();

        for (int i = 0; i < 5; i++)
        {
            ItemInstance ii = tankStat.holes[i];
            if (ii != null)
            {
                BattleCommand bc = BattleCommand.NewForTankWeapon(this, ii, i);
                bcList1.Add(bc);
            }
        }

        int startIndex = pageNum * pageCount;
        int endIndex = Mathf.Min(bcList1.Count, (pageNum + 1) * pageCount);
        List<BattleCommand> bcList = new List<BattleCommand>();
        for (int i = startIndex; i < endIndex; i++)
        {
            bcList.Add(bcList1[i]);
        }
        int pageMax = (int)Math.Ceiling(bcList1.Count / (float)pageCount);
        return (bcList, pageMax);
    }
    /// <summary>
    /// 700 
    /// </summary>
    internal (List<BattleCommand>, int) GetBattleCommandPageOthers(int pageIndex, int v)
    {
        // Always the same two commands on a single page; both arguments are ignored.
        List<BattleCommand> bcList = new List<BattleCommand>();

        BattleCommand bcfangyu = BattleCommand.NewForFangyu(this);
        bcList.Add(bcfangyu);

        BattleCommand bcyanhu = BattleCommand.NewForYanhu(this);
        bcList.Add(bcyanhu);

        return (bcList, 1);
    }
    /// <summary>
    /// 700 
    /// </summary>
    internal (List<BattleCommand>, int) GetBattleCommandPageAmmo(int pageNum, int pageCount)
    {
        if (tankStat == null)
        {
            // 铅19 同 TankWeapon 版：乘坐态 false 时不再抛 → 返回空指令页
            Debug.LogWarning($"[Battler] {name} 未乘坐战车，取不到炮弹（多因主机已把他下车）→ 返回空指令页");
            return (new List<BattleCommand>(), 0);
        }
        // Only ammo that WorldBossPoyingWallet.Available lets through is listed; the page count
        // comes from that filtered list.
        List<ItemInstance> ammoAvailable = WorldBossPoyingWallet.Available(this, tankStat.ammos);
        int maxPage = ammoAvailable.Count;

        int startIndex = pageNum * pageCount;
        int endIndex = Mathf.Min(maxPage, (pageNum + 1) * pageCount);

        List<BattleCommand> bcList = new List<BattleCommand>();
        for (int i = startIndex; i < endIndex; i++)
        {
            ItemInstance ii = ammoAvailable[i];
            BattleCommand bc = BattleCommand.NewForAmmo(this, ii);
            bcList.Add(bc);
        }
        int pageMax = (int)Math.Ceiling(maxPage / (float)pageCount);
        return (bcList, pageMax);
    }

    internal (List<BattleCommand>, int) GetBattleCommandPageItem(int pageNum, int pageCount)
    {
        // Items are read from the local save for any battler. Stacks must be non-empty, usable in
        // battle (or have the id "shenbao") and of a human battle-use type.
        List<ItemInstance> iiList = SaveManager.GetSavePlayer().items.Where(b => b != null && b.num > 0 && (b.canUseInBattle||b.id=="shenbao") && DataUtil.IsHumanBattleUseItem(b.itemType)).ToList();
        int maxPage = iiList.Count;

        int startIndex = pageNum * pageCount;
        int endIndex = Mathf.Min(maxPage, (pageNum + 1) * pageCount);

        List<BattleCommand> bcList = new List<BattleCommand>();
        for (int i = startIndex; i < endIndex; i++)
        {
            ItemInstance ii = iiList[i];
            BattleCommand bc = BattleCommand.NewForHumanItem(this, ii);
            bcList.Add(bc);
        }
        int pageMax = (int)Math.Ceiling(maxPage / (float)pageCount);
        return (bcList, pageMax);
    }

    internal (List<BattleCommand>, int) GetBattleCommandPageBattleItem(int pageNum, int pageCount)
    {
        // A narrower list than the item page: only usable HumanBattle items, with no "shenbao"
        // exception.
        List<ItemInstance> iiList = SaveManager.GetSavePlayer().items.Where(b => b != null && b.num > 0 && b.canUseInBattle && b.itemType == ItemType.HumanBattle).ToList();
        int maxPage = iiList.Count;
        int startIndex = pageNum * pageCount;
        int endIndex = Mathf.Min(maxPage, (pageNum + 1) * pageCount);

        List<BattleCommand> bcList = new List<BattleCommand>();
        for (int i = startIndex; i < endIndex; i++)
        {
            ItemInstance ii = iiList[i];
            BattleCommand bc = BattleCommand.NewForHumanItem(this, ii);
            bcList.Add(bc);
        }
        int pageMax = (int)Math.Ceiling(maxPage / (float)pageCount);
        return (bcList, pageMax);
    }

    /// <summary>
    /// 发起方队伍（玩家 / TeamA）和被发起方共享 ActorStat 规则（哨兵 / PVP 对换身份后共用）；怪物（含 companion/world boss，Enemy）专属 EnemyConfig 规则
    /// </summary>
    internal bool UsesActorBattleRules => battlerTeam == BattlerTeam.Player || (BattleRules.LocalArena && actorStat != null);
    /// <summary>
    /// Actor rules leave out equipment slot 4 from speed once the silver armor is broken (-1 leaves
    /// out no slot); enemy rules ask the config with this unit passed in.
    /// </summary>
    internal void RefreshTurnSpeed()
    {
        speed = UsesActorBattleRules
            ? actorStat.GetSpeedExcludingSlot(IsSilverArmorBroken ? 4 : -1)
            : enemyConfig.GetSpeed(this);
    }

    /// <summary>单位已 Destroy / SetActive(false) → 没有演出可言：演出协程只会不动作，却会绝跳收尾回调 → 演出链静默断 → 回合永不结算（9 次实测中断，
    /// 30af26b4 第1枪 Battler Destroyed = Transform null；active=false 同款）。改为「跳过演出，走完收尾回调」= 回合照常结算（铅18）</summary>
    private bool SkipRoutineIfInactive(UnityAction onfinish, string what)
    {
        // this == null uses Unity's overloaded equality, so a destroyed component counts too. When
        // the unit is gone or inactive, the finish callback is still invoked, its exceptions
        // caught, and true is returned so the caller does not start a coroutine.
        if (!(this == null || gameObject == null || !gameObject.activeInHierarchy))
        {
            return false;
        }
        Debug.LogWarning($"[Battle] 单位已失活/已销毁 → 跳过演出「{what}」并把收尾回调走完（否则整条链断、回合永不结算）{(this != null ? $" name={name}" : "")}");
        try
        {
            onfinish?.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[Battle] 跳过演出后的回调抛异常（已忽略）：{e.Message}");
        }
        return true;
    }

    internal void Flash(Material[] matArr, UnityAction onfinish)
    {
        if (SkipRoutineIfInactive(onfinish, "受击闪白")) return;
        StartCoroutine(FlashCoroutine(matArr, onfinish));
    }

    IEnumerator FlashCoroutine(Material[] matArr, UnityAction onfinish)
    {
        // World-boss units flash through their appearance component for 0.1 s. Others swap their
        // material to matArr[1] and back to matArr[0], so matArr needs at least two entries.
        WorldBossAppearance boss = GetComponent<WorldBossAppearance>();
        if (boss != null)
        {
            boss.SetFlash(true);
            yield return new WaitForSeconds(0.1f);
            boss.SetFlash(false);
            onfinish.Invoke();
            yield break;
        }
        SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        spriteRenderer.material = matArr[1];
        yield return new WaitForSeconds(0.1f);
        spriteRenderer.material = matArr[0];
        onfinish.Invoke();
    }

    internal void Offset(Vector3 offset)
    {
        if (this == null) return; // Destroy 后回合残留 Offset（铅18 h2 同款 null 兜底）
        // In local arena mode enemy-side units are mirrored, so the x offset is negated: (0.2, 0,
        // 0) puts the unit at startPos minus 0.2 on x.
        if (BattleRules.LocalArena && battlerTeam == BattlerTeam.Enemy)
        {
            offset.x = -offset.x;
        }
        transform.position = startPos + offset;
    }
    internal void OffsetAnim(UnityAction onfinish, Vector3 offset)
    {
        if (SkipRoutineIfInactive(onfinish, "位移演出")) return;
        StartCoroutine(OffsetAnimCoroutine(onfinish, offset));
    }

    /// <summary>
    /// Jumps to the offset position, waits 0.2 s and returns to the position captured at the start,
    /// not to startPos, then invokes the callback.
    /// </summary>
    IEnumerator OffsetAnimCoroutine(UnityAction onfinish, Vector3 offset)
    {
        Vector3 startpos = transform.position;
        Vector3 endPos = startpos + offset;
        transform.position = endPos;

        yield return new WaitForSeconds(0.2f);
        transform.position = startpos;

        onfinish.Invoke();
    }

    /// <summary>

    /// 角色基础攻击
    /// </summary>

    internal int GetHumanStrength()
    {
        // Strength plus the Action_Shenbao bonus; this is the attack used for a bare-hand hit.
        return actorStat.GetStrength() + Action_Shenbao.Bonus(this);
    }

    /// <summary>
    /// Under actor rules, bare hands give strength plus the bonus, and a weapon gives the item's
    /// attack plus the same bonus. Enemy rules give 0 here.
    /// </summary>
    internal int GetAtkByHumanWeapon(ItemData itemData, ItemInstance itemInstance)
    {
        if (UsesActorBattleRules)
        {

            if (itemData == null)
            {
                // 空手 = 力量(本源装备 ec_*) + 神宝力量(Bonus 己2 步骤2 已并入《伤害链》，11 次实测审查口径②)
                return GetHumanStrength();
            }
            else
            {
                // 武器段 + 神宝力量：Bonus 已在 AtkEquip(force) 内并一次，与 AtkBringer 同链位（己听 3 步骤2 并链）
                return actorStat.GetAtkByItem(itemData, itemInstance) + Action_Shenbao.Bonus(this);
            }
        }
        else // 敌方 450=152+298 与 EnemyConfig 专属字段同构（己3 步骤 3）
        {
            return 0;
        }
    }

    /// <summary>
    /// Mounting in the arena needs a registered tank that is not broken and a "TankInstance" child
    /// to show.
    /// </summary>
    internal bool CanMountArenaTank =>
        ArenaRegisteredTank != null
        && ArenaRegisteredTank.tankSituation != TankEquipSituation.Broken
        && transform.Find("TankInstance") != null;

    /// <summary>
    /// Sets or clears tankStat and shows or hides the clone to match, then refreshes the sprite.
    /// The anim refresh is needed only when mounted, because it does nothing without tankStat.
    /// </summary>
    internal void SetArenaMounted(bool mounted)
    {
        tankStat = mounted && CanMountArenaTank ? ArenaRegisteredTank : null;
        Transform clonedTank = transform.Find("TankInstance");
        if (clonedTank != null)
        {
            clonedTank.gameObject.SetActive(tankStat != null);
        }
        UpdateSprite();
        if (tankStat != null)
        {
            RefreshTankMaoyanAnim();
        }
    }

    /// <summary>
    /// Switches between mounted and on foot. Dismounting clears tankStat, hides the clone, records
    /// the change when the arena preview controls and engine probe are on, plays the sound,
    /// broadcasts and finishes. Mounting re-reads the tank from the local save by tankId.
    /// </summary>
    internal void OnChangeUpdown(UnityAction onfinish)
    {
        if (tankStat != null)
        {
            tankStat = null;
            Transform clonedTankForDown = this != null ? transform.Find("TankInstance") : null;
            if (clonedTankForDown != null)
            {
                clonedTankForDown.gameObject.SetActive(false);
            }
            UpdateSprite();
            if (HunterArenaPreview.ControlsEnabled && HunterArenaPreview.UsesEngineProbe)
            {
                HunterArenaControls.RecordMount(this, false, BattleManager.GetInstance().turnNum);
            }
            AudioSEManager.GetInstance().OnUpdownTank();
            TeamBattleClient.BroadcastUpdown(this);
            onfinish();
        }
        else
        {
            // With no tankId a message panel opens, and the callback only runs once the panel's
            // close action fires.
            if (string.IsNullOrEmpty(actorStat.tankId))
            {
                //不可能走这里。
                BattleMsgPanel.GetInstance().Open("附近没有战车", true, () =>
                {
                    BattleMsgPanel.GetInstance().Close();
                    onfinish.Invoke();
                });
            }
            else
            {
                TankStat tempTankStat = SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId);

                // A broken tank refuses the mount with a message and leaves the unit on foot.
                if (tempTankStat.tankSituation == TankEquipSituation.Broken)
                {
                    BattleMsgPanel.GetInstance().Open("附近没有可乘坐的战车", true, () =>
                    {
                        BattleMsgPanel.GetInstance().Close();
                        onfinish.Invoke();
                    });
                }
                else
                {
                    Transform clonedTankForUp = this != null ? transform.Find("TankInstance") : null;
                    // Without a "TankInstance" child the unit is mounted in state only: stats
                    // switch to the tank, the visuals stay the same.
                    if (clonedTankForUp == null)
                    {
                        // 队友 NPC（AddActor）身上没有 TankInstance 载体 → 只改 tankStat、战场视觉不变（铅6 同款结构性漂移，本版步行不下发 AddActor → 不触发；打 log 留痕）
                        Debug.LogWarning($"[Battler] {name} 身上没有 TankInstance 载体，上车只改状态不改外观");
                    }
                    else
                    {
                        clonedTankForUp.gameObject.SetActive(true);
                    }
                    tankStat = tempTankStat;
                    UpdateSprite();
                    AudioSEManager.GetInstance().OnUpdownTank();
                    TeamBattleClient.BroadcastUpdown(this);
                    onfinish();
                }
            }
        }
    }


    /// <summary>
    /// The wrapper keeps the inactive-unit check ahead of StartCoroutine, which would fail on an
    /// inactive object.
    /// </summary>
    internal void HandlePlayerEmpty(BattleCommand bc, UnityAction onfinish)
    {
        if (SkipRoutineIfInactive(onfinish, "空手攻击")) return;
        StartCoroutine(HandlePlayerEmptyCoroutine(bc, () =>
        {
            onfinish.Invoke();
        }));
    }

    /// <summary>
    /// The user steps 0.2 left and shows frame 1. After 0.2 s the target flashes for 0.1 s, but
    /// only when BattleHitReaction does not treat it as a monster. The user then returns and shows
    /// frame 0, and the damage is resolved through ActionUtil.HandleDamageCommon before finishing.
    /// </summary>
    IEnumerator HandlePlayerEmptyCoroutine(BattleCommand bc, UnityAction onfinish)
    {
        Battler target = bc.targets[0];
        SpriteRenderer spriteRenderer = bc.user.gameObject.GetComponent<SpriteRenderer>();
        Sprite[] sprites = bc.user.battleArr;
        Vector3 startpos = transform.position;
        Vector3 endPos = startpos + new Vector3(-0.2f, 0, 0);
        bc.user.transform.position = endPos;
        spriteRenderer.sprite = sprites[1];

        yield return new WaitForSeconds(0.2f);
        bool legacyFeedback = !BattleHitReaction.IsMonster(target);
        WorldBossAppearance bossEffect = legacyFeedback ? target.GetComponent<WorldBossAppearance>() : null;
        if (legacyFeedback)
        {
        if (bossEffect != null) bossEffect.SetFlash(true);
        else target.GetComponent<SpriteRenderer>().material = BattleManager.GetInstance().whiteMatArr[1];
        }

        yield return new WaitForSeconds(0.1f);
        if (legacyFeedback)
        {
        if (bossEffect != null) bossEffect.SetFlash(false);
        else target.GetComponent<SpriteRenderer>().material = BattleManager.GetInstance().whiteMatArr[0];
        }
        bc.user.transform.position = startpos;
        spriteRenderer.sprite = sprites[0];
        DamageInput di = new DamageInput(bc, target, DamageType.Normal);
        ActionUtil.HandleDamageCommon(bc.user, target, null, true, di, new UnityAction(() =>
        {
            onfinish.Invoke();
        }));
    }

    internal void HandlePlayerNearAtk(BattleCommand bc, AudioClip defAC, UnityAction onfinish)
    {
        if (SkipRoutineIfInactive(onfinish, "近身攻击")) return;
        StartCoroutine(HandlePlayerNearAtkoroutine(bc, defAC, () =>
        {
            onfinish.Invoke();
        }));
    }
    /// <summary>
    /// Expects a child named "holdWeapon" on the user. The static HandleNearAtkDamageInputList is
    /// reset before HandleNearAtk fills it; when the swing animation ends, HandleNearAtkDamage
    /// works through it starting at index 0 and then calls the finish callback.
    /// </summary>
    IEnumerator HandlePlayerNearAtkoroutine(BattleCommand bc, AudioClip defAC, UnityAction onfinish)
    {
        // targets[0] 单位可能不存在（目标表为空）→ 同上方 h2 兜底（标注）
        Battler target = bc != null && bc.targets != null && bc.targets.Count > 0 ? bc.targets[0] : null;
        // With no target the animation is skipped and the callback runs at once, so the command
        // ends without waiting.
        if (target == null)
        {
            Debug.LogWarning($"[Battle] 近身攻击没有目标（目标表为空）→ 跳过演出并直接收尾（原行为=这里越界抛异常、整条指令卡 8 秒被令牌兜底硬推）bc={(bc != null ? bc.originId : "(null)")}");
            onfinish?.Invoke();
            yield break;
        }
        SpriteRenderer spriteRenderer = bc.user.gameObject.GetComponent<SpriteRenderer>();
        Sprite[] sprites = bc.user.battleArr;
        Vector3 startpos = transform.position;
        Vector3 endPos = startpos + new Vector3(-0.2f, 0, 0);
        BattleWeaponConfig battleWeaponConfig = ActionUtil.PlayerHoldWeaponNearAtk(bc.itemInstance.id, bc.user);
        GameObject gmax = bc.user.transform.Find("holdWeapon").gameObject;
        SpriteRenderer weaponSpriteRenderer = gmax.GetComponent<SpriteRenderer>();
        ActionUtil.HandleNearAtkDamageInputList = new List<(Battler, DamageInput)>();
        ActionUtil.HandleNearAtk(bc.originTimes, bc, defAC, spriteRenderer, sprites,
            weaponSpriteRenderer, battleWeaponConfig, gmax, startpos, endPos, target, new UnityAction(() =>
        {
            ActionUtil.HandleNearAtkDamage(new UnityAction(() =>
            {
                onfinish.Invoke();
            }), 0);
        }));
        yield return new WaitForFixedUpdate();
    }




    /// <summary>
    /// Only layer 19 sets the flag; an exit from any trigger clears it.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == 19)
        {
            isRangeSelect = true;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        isRangeSelect = false;
    }

    internal void ChangeSprite(int index)
    {
        spriteRenderer.sprite = battleArr[index];
    }
    /// <summary>
    /// Adds the tank model offset from DiamondTankPresentation to either the feet (transform
    /// position) or centerPos.
    /// </summary>
    internal Vector3 GetDefAnimPos(bool isFeet = false)
    {
        Vector3 modelOffset = DiamondTankPresentation.BattleModelOffset(this);
        return (isFeet ? this.transform.position : centerPos) + modelOffset;
    }

    /// <summary>攻击演出选点：普通车沿用伤害演出中心；史诗锻齐姿态屏蔽心点，按车身层级整体选点。</summary>
    internal Vector3 GetRangeAimPos()
    {
        // Only a "tank_xslm" chassis aims at the bare centerPos. A null tankStat makes the left
        // side null, which differs from "tank_xslm", so walkers use GetDefAnimPos.
        if (tankStat?.dipanId != "tank_xslm") return GetDefAnimPos(false);
        return centerPos;
    }

    /// <summary>
    /// Buff lookup used by combat checks: ningsong is hidden unless BattleCombatText.Mechanical
    /// accepts this unit, and world-boss-blocked ids are hidden.
    /// </summary>
    internal BuffInstance GetBuffNum(string key)
    {
        if (key == BuffID.ningsong && !BattleCombatText.Mechanical(this)) return null; // 酸秋昏在战斗中非持久状态（铅4）
        if (WorldBossBattle.BlocksStatus(this, key)) return null;
        if (battleBuffDic.ContainsKey(key))
        {
            return battleBuffDic[key];
        }
        else
        {
            return null;
        }
    }

    internal void OnTirggerBuff(BuffInstance bi, UnityAction onfinish)
    {
        // After a 0.2 s wait, one turn is spent. An expired buff is removed and its anim child
        // (named by animId) is destroyed. Otherwise intensity keeps 80%, truncated (10 becomes 8,
        // 4 becomes 3, 1 becomes 0), and the change is broadcast.
        BattleManager.GetInstance().WaitCommon(0.2f, new UnityAction(() =>
        {
            bi.turnLeft -= 1;
            if (bi.turnLeft <= 0)
            {
                RemoveBuff(bi.id);
                if (!string.IsNullOrEmpty(bi.animId))
                {
                    Transform tr = this.transform.Find(bi.animId);
                    if (tr != null)
                    {
                        tr.gameObject.SetActive(false);
                        Destroy(tr.gameObject);
                    }
                }
            }
            else
            {
                bi.intensity = (int)(bi.intensity * 0.8f);
                NotifyBuffChanged(bi); // turnLeft 段自减推进
            }
            onfinish.Invoke();
        }));
    }
    /// <summary>
    /// Rebuilds the full attack list (page size 99) and returns the current command with the same
    /// type, id, hole and item instance reference that is still usable, and that is not a computer
    /// on a broken item. The stored command itself is never returned.
    /// </summary>
    private BattleCommand GetLastOnlineArenaAttack()
    {
        BattleCommand lastCommand = lastOnlineArenaAttack;
        if (lastCommand == null)
        {
            return null;
        }
        return GetBattleCommandPageAtk(0, 99).Item1.Find(current => current.originType == lastCommand.originType
            && current.originId == lastCommand.originId && current.holeIndex == lastCommand.holeIndex
            && current.itemInstance == lastCommand.itemInstance
            && (current.originType != BattleCommanType.TankComputer || current.itemInstance.tankSituation != TankEquipSituation.Broken)
            && current.CheckCanUse(false));
    }

    /// <summary>
    /// Online matches use the per-battler record. Otherwise BattleManager keeps the last attack per
    /// actor id; it is re-bound to this battler and returned for a human weapon, for a tank weapon
    /// with ammo not 0 and not broken, or for a computer that is not broken.
    /// </summary>
    internal BattleCommand GetLastAtkBattleCommand()
    {
        if (HunterArenaPreview.InOnlineMatch)
        {
            return GetLastOnlineArenaAttack();
        }
        BattleCommand lastBc = BattleManager.GetLastAtkBC(actorStat.id);
        if (lastBc != null)
        {
            lastBc.user = this;
            if (lastBc.originType == BattleCommanType.HumanWeapon)
            {
                return lastBc;
            }
            else if (lastBc.originType == BattleCommanType.TankWeapon)
            {
                if (lastBc.itemInstance.ammoNum != 0 && lastBc.itemInstance.tankSituation != TankEquipSituation.Broken)
                {
                    return lastBc;
                }
            }
            else if (lastBc.originType == BattleCommanType.TankComputer)
            {
                if (lastBc.itemInstance.tankSituation != TankEquipSituation.Broken)
                {
                    return lastBc;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Holds the last human weapon, tank weapon or computer attack in an online match; usability is
    /// checked when it is read back.
    /// </summary>
    private BattleCommand lastOnlineArenaAttack;

    /// <summary>
    /// Online, the command is stored without checks. Offline, a tank weapon out of ammo or broken,
    /// or a broken computer, clears the stored entry to null so the next repeat gets nothing. Other
    /// command types change nothing.
    /// </summary>
    internal void RecordLastAtkBC(BattleCommand battleCommand)
    {
        if (HunterArenaPreview.InOnlineMatch)
        {
            if (battleCommand.originType == BattleCommanType.HumanWeapon
                || battleCommand.originType == BattleCommanType.TankWeapon
                || battleCommand.originType == BattleCommanType.TankComputer)
            {
                lastOnlineArenaAttack = battleCommand;
            }
            return;
        }
        if (battleCommand.originType == BattleCommanType.HumanWeapon)
        {
            BattleManager.RecordLastAtkBC(battleCommand.user.actorStat.id, battleCommand);
        }
        else if (battleCommand.originType == BattleCommanType.TankWeapon)
        {
            if (battleCommand.itemInstance.ammoNum != 0 && battleCommand.itemInstance.tankSituation != TankEquipSituation.Broken)
            {
                BattleManager.RecordLastAtkBC(battleCommand.user.actorStat.id, battleCommand);
            }
            else
            {
                BattleManager.RecordLastAtkBC(battleCommand.user.actorStat.id, null);
            }
        }
        else if (battleCommand.originType == BattleCommanType.TankComputer)
        {
            if (battleCommand.itemInstance.tankSituation != TankEquipSituation.Broken)
            {
                BattleManager.RecordLastAtkBC(battleCommand.user.actorStat.id, battleCommand);
            }
            else
            {
                BattleManager.RecordLastAtkBC(battleCommand.user.actorStat.id, null);
            }
        }
    }

    /// <summary>战斗中防御 = 人类：本源装备(box1map / 城堡常驻档 ec_*) + 武器 + 防具</summary>
    internal int GetDef()
    {
        // Mounted actors use the chassis defense passed through TankChargeAffixes. Walking actors
        // leave out slot 4 once the silver armor is broken. Enemies scale the config def by the
        // legend-only power (zhoumu excluded), then apply legend_tiegu: def 100 at factor 1.5
        // gives 150 before that step.
        if (UsesActorBattleRules)
        {
            if (tankStat != null)
            {
                int tankDef = TankChargeAffixes.ChassisDefense(tankStat.GetDipanDef(), this);
                return tankDef;
            }
            else
            {
                int defNum = actorStat.GetDefExcludingSlot(IsSilverArmorBroken ? 4 : -1);
                return defNum;
            }
        }
        else
        {
            int defNum = enemyConfig.def;
            defNum = (int)(GetEnmeyDataPower(PropertyType.DEF, true) * defNum);
            defNum = BuffUtil.legend_tiegu(this, defNum);
            return defNum;
        }
    }

    internal int GetHit()
    {
        if (UsesActorBattleRules)
        {
            if (tankStat != null)
            {
                // Mounted hit is tank level plus the tank's hit; on foot it is the battle level
                // alone.
                int hitNum = actorStat.GetTankLevel() + tankStat.GetHit();
                return hitNum;
            }
            else
            {
                int hitNum = actorStat.GetBattleLevel();
                return hitNum;
            }
        }
        else
        {
            return enemyConfig.hit;
        }
    }

    internal int GetMiss()
    {
        if (UsesActorBattleRules)
        {
            if (tankStat != null)
            {
                // Integer halves, truncated: tank level 7 plus tank miss 4 gives 5; battle level 9
                // on foot gives 4.
                int missNum = (actorStat.GetTankLevel() + tankStat.GetMiss()) / 2;
                return missNum;
            }
            else
            {
                int missNum = actorStat.GetBattleLevel() / 2;
                return missNum;
            }
        }
        else
        {
            return enemyConfig.miss;
        }
    }
    /// <summary>
    /// 当抵挡外孔 + 攻击方式 = 必要属性(+40)
    /// 防具(128)&装备孔(外孔 128 / FixedBattleConfig.originalTankShieldRes) 为旧款抵挡锚（铅11 误分类，词条系统元重做设计 §13-14）
    /// </summary>
    internal int GetRes(DamageType type)
    {
        if (UsesActorBattleRules)
        {
            if (tankStat != null)
            {
                // A mounted actor's resistance is a fixed 256 when OriginalTankShield protects
                // against this damage type, otherwise 0. Non-normal damage adds the fishing
                // resistance bonus for both mounted and walking actors.
                return (OriginalTankShield.Protects(tankStat, type) ? 256 : 0) + (type == DamageType.Normal ? 0 : WorldBossActivityRewards.FishingResistanceBonus(this));
            }
            else
            {
                return actorStat.GetRes(DataUtil.GetAttackTypeByDamageType(type)) + (type == DamageType.Normal ? 0 : WorldBossActivityRewards.FishingResistanceBonus(this));
            }
        }
        else
        {
            return enemyConfig.GetRes(type);
        }
    }

    /// <summary>银质盔甲(ec_0006)收到盾耗后当前战斗不再提供减伤盾（battle-visuals Epic: 破盾不碎装备；临时状态，不碎）</summary>
    private ItemInstance brokenSilverArmor = null;

    /// <summary>
    /// Broken only while the very instance that broke is still in slot 4; equipping a different
    /// armor ends the state by reference.
    /// </summary>
    internal bool IsSilverArmorBroken => brokenSilverArmor != null && actorStat?.equiped?.Length > 4 && actorStat.equiped[4] == brokenSilverArmor;

    /// <summary>第一下盾耗触发（5连击）；银头（ec_0006）本战斗禁用，其它盔甲照常退化（银头忠诚度=服务器真相，见《设计》 §5）。返回是否生效</summary>
    internal bool BreakSilverArmor()
    {
        // Only an ec_0006 item in slot 4 is marked; the item stays equipped.
        if (actorStat?.equiped?.Length > 4 && actorStat.equiped[4]?.id == "ec_0006")
        {
            brokenSilverArmor = actorStat.equiped[4];
            return true;
        }
        return false;
    }

    /// <summary>战斗中防具段减伤 = 人类(equiped[4]); 敌方 = 自身 shield</summary>
    internal int GetShield()
    {
        // Mounted actors and actors with broken silver armor get 0; otherwise the armor item's def
        // is used, or 0 if its data is missing. Enemies use their shield field.
        if (UsesActorBattleRules)
        {
            if (tankStat != null) { return 0; }
            if (IsSilverArmorBroken) { return 0; }
            if (actorStat.equiped != null && actorStat.equiped.Length > 4 && actorStat.equiped[4] != null)
            {
                if (!DataUtil.TryGetItemData(actorStat.equiped[4].id, out ItemData itemData))
                {
                    return 0; // DataUtil.Init 同款降级（铅10）
                }
                return itemData.def;
            }
            return 0;
        }
        else
        {
            return shield;
        }
    }

    /// <summary>
    /// Actor rules: an empty or missing slot 4 is skipped with a warning. Silver armor is only
    /// marked as broken, and the host broadcasts it. Any other armor is replaced by a new ec_5000
    /// item that keeps the old affix, star, instanceId and dropToken. Enemy rules set the shield to
    /// 0.
    /// </summary>
    internal void OnShieldBroken()
    {
        if (UsesActorBattleRules)
        {
            // 远程上车时 equiped[] 是用远程玩家自己的背包构造的，索引 4 可能根本不是防具
            // （或暴档/天梯 loadout 里随便 id 可占防具槽）→ 防具位为空：BreakSilverArmor 返回 false 掉进盔甲链会抛异常
            // → 坏掉了整个大回合链、战斗永久卡住（铅27 8 连杀的真正原因）。跳过即可（掉了点战术细节，战斗照常结算）
            if (actorStat == null || actorStat.equiped == null || actorStat.equiped.Length <= 4 || actorStat.equiped[4] == null)
            {
                Debug.LogWarning($"[Battler] {name} 破盾时防具位为空 → 跳过（不抛，避免杀死亡/伤害协程链）");
                return;
            }
            if (BreakSilverArmor())
            {
                if (TeamBattleClient.IsHostMode) TeamBattleClient.BroadcastShieldBroken(this);
                if (BattleRules.LocalArena && HunterArenaPreview.UsesEngineProbe)
                {
                    BattleEventLog.Add(new BattleEvent { kind = BattleEventKind.Buff, toUnit = BattleUnitId.KeyOf(this), note = "silver-armor-broken" });
                }
                return;
            }
            // 滚盔甲 ec_5000：新建基础露头盔（带原装备词条，忠诚度=露头盔自己的服务器来源，本地不扣）
            string retainedAffix = actorStat.equiped[4].affixId;
            ItemInstance paoJia = new ItemInstance("ec_5000", 1, false, 0, 0);
            paoJia.affixId = retainedAffix; // 词条留存点播：没这行（又/lb 2fb8 v2 勘误）服务器下一枪从伤头重建长堆、本地 paoJia 无条→测试入口 esc 补挂漂移；Bonus 接名册（T2）
            paoJia.affixStar = actorStat.equiped[4].affixStar;
            paoJia.instanceId = actorStat.equiped[4].instanceId;
            paoJia.dropToken = actorStat.equiped[4].dropToken;
            // ec_5000 是消耗型 always-full 物品，滚掉定义上不在战场回收
            actorStat.equiped[4] = paoJia;
            // For a unit another client controls, the break is broadcast so that client applies
            // its own side of it.
            if (TeamBattleClient.IsRemoteControlled(this) && !TeamBattleClient.IsMyUnit(this))
            {
                // 远程玩家护盾是对端服务器权威（BattleStatSync PlayerShield）：本地算完不托更），但破盾需广播：
                // 对端负责扣护盾耐久 + 远端 TankInstance 装备外观重绘（袭跟于现实局）。
                TeamBattleClient.BroadcastShieldBroken(this);
            }
        }
        else
        {
            shield = 0;
        }
    }

    /// <summary>描述消息（registry key + 无参拼装，battle-visuals Epic 章程：消息正文禁止进 C#）</summary>
    internal string GetMsgAtkWithText(string atkText) { return string.Format("{0} {1}！", GetBattlerName(), atkText); }
    /// <summary>
    /// Both messages use GetBattlerName, so a mounted actor is named by the tank; the item overload
    /// adds the item's display name.
    /// </summary>
    internal string GetMsgAtk() { return string.Format("{0} 攻击！", GetBattlerName()); }
    internal string GetMsgAtk(string itemId) { return string.Format("{0} 攻击！{1} 发射！", GetBattlerName(), StringUtil.GetNameById(itemId)); }
    /// <summary>战车耐久 = 0 时出现冒烟效果，需要刷新一下</summary>
    internal void RefreshTankMaoyanAnim()
    {
        // Counts the tank's broken categories (holes, computer, engine), each counted at most
        // once, giving 0 to 3, and shows that many of the children "Anim_maoyan1" to
        // "Anim_maoyan3". A broken hole and a broken engine give 2: the first two are shown and
        // the third hidden.
        if (tankStat != null)
        {
            Transform ttt = transform.Find("TankInstance");
            if (ttt == null) return; // 克隆体预制体里没这个子物体（TankInstance 本就是冒烟特效的父物体）→ no-op；叶子被删但 Find 语句还在 → FunctionApplyException；原链路触发后也是抛异常=已知一致（铅24 追查）
            int brokenNum = 0;

            foreach (ItemInstance ii in tankStat.holes)
            {
                if (ii != null && ii.tankSituation == TankEquipSituation.Broken)
                {
                    brokenNum++;
                    break;
                }
            }
            foreach (ItemInstance ii in tankStat.computer)
            {
                if (ii != null && ii.tankSituation == TankEquipSituation.Broken)
                {
                    brokenNum++;
                    break;
                }
            }
            foreach (ItemInstance ii in tankStat.engine)
            {
                if (ii != null && ii.tankSituation == TankEquipSituation.Broken)
                {
                    brokenNum++;
                    break;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                Transform t = ttt.Find("Anim_maoyan" + (i + 1));
                if (t != null)
                {
                    t.gameObject.SetActive(i < brokenNum);
                }
            }
        }
    }

    /// <summary>
    /// Uses the named point under "firepos" when present. Without a "firepos" child it returns a
    /// point 1.05 above the unit, the same height InitForEnemy uses for its fallback fire point.
    /// </summary>
    internal Vector3 GetFirePos(string str)
    {
        Transform t = FindFirePosOrNull(str);
        if (t != null) return t.position;
        return this.transform.position + new Vector3(0, 1.05f, 0); // 找不到配置孔位 → 用 transform 顶部上浮，不全局死锁
    }

    /// <summary>
    /// Falls back to the unit's own transform when no fire point exists.
    /// </summary>
    internal Transform GetFirePosTrans(string str)
    {
        Transform t = FindFirePosOrNull(str);
        return t != null ? t : this.transform;
    }

    /// <summary>
    /// An empty name selects "firepos" itself, and an unknown name also falls back to "firepos";
    /// null comes back only when "firepos" is absent.
    /// </summary>
    private Transform FindFirePosOrNull(string str)
    {
        Transform firePos = this.transform.Find("firepos");
        if (firePos == null) return null; // 旧坦克预制体无此孔位，调用方兜底（不致全局死锁）
        if (string.IsNullOrEmpty(str)) return firePos;
        Transform t = firePos.Find(str);
        return t != null ? t : firePos; // PVP/天梯远程克隆按 dipan 规格化：本地孔位名可能不存在 → 兜底孔位0（POC-v4 铅27 三级修）
    }


    /// <summary>
    /// Starts at 0.05. Enemy-rule enemies replace it with the config rate plus the sky and
    /// underground terms for this command, and mounted actors add the tank computer's rate. Every
    /// unit then adds the shengcunbenneng and shuigui2 terms; the total is not clamped.
    /// </summary>
    internal float GetMissRate(BattleCommand bc)
    {
        float missRate = 0.05f;
        if (battlerTeam == BattlerTeam.Enemy && !UsesActorBattleRules)
        {
            missRate = enemyConfig.missRate;
            missRate += BuffUtil.InTheSky(bc, this);
            missRate += BuffUtil.UnderTheGround(bc, this);
        }
        else if (UsesActorBattleRules)
        {
            if (tankStat != null)
            {
                missRate += tankStat.GetComputerMissRate();
            }
        }
        missRate += BuffUtil.shengcunbenneng(this);
        missRate += BuffUtil.shuigui2(this);
        return missRate;
    }

    /// <summary>
    /// Starts at 1. Mounted actors add the computer hit rate, and every unit adds the three buff
    /// terms.
    /// </summary>
    internal float GetHitRate()
    {
        float hitRate = 1f;
        if (battlerTeam == BattlerTeam.Enemy && !UsesActorBattleRules)
        {

        }
        else if (UsesActorBattleRules)
        {
            if (tankStat != null)
            {
                hitRate += tankStat.GetComputerHitRate();
            }
        }
        hitRate += BuffUtil.affix_jinzhun(this);
        hitRate += BuffUtil.shajiaoshoutao(this);
        hitRate += BuffUtil.hitDown(this);
        return hitRate;
    }

    /// <summary>
    /// Fixed world bosses and remnants always get 1. Otherwise the star factor for the property, or
    /// 1 for any other property, is multiplied by EnemyPowerScale, and by the zhoumu power unless
    /// legengdOnly is set. GetDef passes true; GetEnemyAtk and GetEnemyHpMax use the full factor.
    /// </summary>
    internal float GetEnmeyDataPower(PropertyType propertyType, bool legengdOnly = false)
    {
        if (WorldBossBattle.IsFixed(this) || WorldBossRemnant.IsRemnant(this)) return 1f;
        float result;
        if (propertyType == PropertyType.HP)
        {
            result = StarConfig.HpFactor(legendLevel);
        }
        else if (propertyType == PropertyType.ATK)
        {
            result = StarConfig.AtkFactor(legendLevel);
        }
        else if (propertyType == PropertyType.DEF)
        {
            result = StarConfig.DefFactor(legendLevel);
        }
        else
        {
            result = 1f;
        }
        result *= BattleTuning.EnemyPowerScale;
        if (legengdOnly)
        {
            return result;
        }
        else
        {
            result *= DataUtil.GetZhoumuPower(zhoumuNum);
            return result;
        }
    }

    /// <summary>
    /// Always includes the poying crit terms; GetBaojiRateForCommand includes them only for poying
    /// ammo.
    /// </summary>
    internal float GetBaojiRate()
    {
        return GetBaojiRateCore(true);
    }

    /// <summary>按指令计算暴击率：仅破影弹指令计入破影暴击；本人发出的指令再叠加奖励暴击</summary>
    internal float GetBaojiRateForCommand(BattleCommand command)
    {
        // The poying terms count only for a TankAmmo command whose id BattleTuning.IsPoyingAmmo
        // accepts. The reward bonus applies only to this battler's own commands, and the result is
        // clamped to 0 to 1 only when that bonus is positive.
        float baojiRate = GetBaojiRateCore(command != null && command.originType == BattleCommanType.TankAmmo && BattleTuning.IsPoyingAmmo(command.originId));
        float bonus = command != null && command.user == this ? WorldBossRewards.CriticalBonus(command) : 0f;
        if (bonus > 0f)
        {
            return Mathf.Clamp01(baojiRate + bonus);
        }
        return baojiRate;
    }

    private float GetBaojiRateCore(bool includePoying)
    {
        // Base 0.05 plus the final-title bonus. Enemy-rule enemies replace the whole base with the
        // config rate, title bonus included, and then the buff and affix terms are added.
        float baojiRate = 0.05f + WorldBossActivityRewards.FinalTitleCriticalBonus(this);
        if (battlerTeam == BattlerTeam.Enemy && !UsesActorBattleRules)
        {
            baojiRate = enemyConfig.baojiRate;
        }
        baojiRate += BuffUtil.juji(this);
        //天穹子弹暴击加成
        baojiRate += BuffUtil.affix_dongxi(this);
        //彗芯
        baojiRate += BuffUtil.affix_huixin(this);
        //铁蛋
        baojiRate += BuffUtil.usingTiedan(this);
        baojiRate += BuffUtil.affix_jichou(this);
        //传奇仇敌暴击加成
        baojiRate += BuffUtil.legend_jichou(this);
        if (includePoying)
        {
            baojiRate += BuffUtil.poyingBaoji(this);
        }
        // Clamped to 0 to 1 only when the poying terms were included and the affix_poying buff is
        // present.
        if (includePoying && GetBuffNum(BuffID.affix_poying) != null)
        {
            baojiRate = Mathf.Clamp01(baojiRate);
        }
        return baojiRate;
    }

    internal float GetBaoshangRate()
    {
        // A crit multiplier starting at 2, raised by the wanmei and zhenhun affix terms.
        float baoshangRate = 2f;
        baoshangRate += BuffUtil.affix_wanmei(this);
        baoshangRate += BuffUtil.affix_zhenhun(this);
        return baoshangRate;
    }
    /// <summary>
    /// 修改生命值(受伤 或 治疗）
    /// </summary>

    internal void SetExternalHp(int hp)
    {
        // Writes a value that comes from outside the local battle. Enemy-rule enemies take it
        // directly (no floor), except that a remnant with shield left rejects any decrease.
        // Mounted actors write tank sp and walkers write hp, both floored at 0.
        if (battlerTeam == BattlerTeam.Enemy && !UsesActorBattleRules)
        {
            WorldBossRemnant remnant = GetComponent<WorldBossRemnant>();
            if (remnant != null && remnant.Shield > 0 && hp < enemyHp) return;
            enemyHp = hp;
        }
        else
        {
            if (tankStat != null)
            {
                tankStat.sp = Mathf.Max(0, hp);
            }
            else if (actorStat != null)
            {
                actorStat.hp = Mathf.Max(0, hp);
            }
        }
    }
    /// <summary>
    /// Mirrors SetExternalHp: tank sp when mounted, character hp on foot, enemyHp for enemy-rule
    /// enemies, and 0 when none applies.
    /// </summary>
    internal int GetExternalHp()
    {
        if (battlerTeam == BattlerTeam.Enemy && !UsesActorBattleRules)
        {
            return enemyHp;
        }
        else
        {
            if (tankStat != null)
            {
                return tankStat.sp;
            }
            else if (actorStat != null)
            {
                return actorStat.hp;
            }
            return 0;
        }
    }


    /// <summary>
    /// A mounted actor is named by the tank, falling back to the battler name and then the tank id.
    /// An enemy with a legend level gets optional affix name, base name and stars in quality color.
    /// Every other unit uses battlerName.
    /// </summary>
    internal string GetBattlerName()
    {
        if (UsesActorBattleRules)
        {
            if (tankStat != null)
            {
                string tankName = StringUtil.GetTankNameSafe(tankStat.id);
                return !string.IsNullOrEmpty(tankName)
                    ? tankName
                    : (!string.IsNullOrEmpty(battlerName) ? battlerName : tankStat.id);
            }
        }
        else
        {
            if (legendLevel > 0)
            {
                return StringUtil.GetQualityColorText(string.IsNullOrEmpty(legendAffixId) ? StringUtil.GetNameById(id) + GetStarStr(legendLevel) : StringUtil.GetNameById(legendAffixId) + StringUtil.GetNameById(id) + GetStarStr(legendLevel), legendLevel);
            }
        }
        return battlerName;
    }

    /// <summary>
    /// Builds the star suffix for the enemy name: legendLevel 2 gives "★★".
    /// </summary>
    private string GetStarStr(int legendLevel)
    {
        string re = "";
        for (int i = 0; i < legendLevel; i++)
        {
            re += "★";
        }
        return re;
    }

    /// <summary>
    /// Uses GetBattleHp, so a mounted actor's rate follows the character's hp, not the tank's sp.
    /// An enemy's rate uses the unscaled enemyHpMax.
    /// </summary>
    internal float GetHpRate()
    {
        return (float)GetBattleHp(out int maxHp) / maxHp;
    }

    /// <summary>
    /// Actor rules report hp against GetHpMax; enemy rules report enemyHp against the enemyHpMax
    /// set at init, not the scaled maximum.
    /// </summary>
    internal int GetBattleHp(out int maxHp)
    {
        if (UsesActorBattleRules)
        {
            maxHp = actorStat.GetHpMax();
            return actorStat.hp;
        }
        else
        {
            maxHp = enemyHpMax;
            return enemyHp;
        }
    }

    /// <summary>
    /// Fraction of max hp lost since init: start 100, now 70, max 120 gives 0.25. Hp at or above
    /// the starting value, and enemy rules, give 0.
    /// </summary>
    internal float GetHpLoseRateForThisBattle()
    {
        if (UsesActorBattleRules)
        {
            if (actorStat.hp < playerStartHp)
            {
                float lose = playerStartHp - actorStat.hp;
                return lose / actorStat.GetHpMax();
            }
        }
        return 0f;
    }

    /// <summary>
    /// Config atk times the full enemy power factor, truncated, then passed through legend_pohuai,
    /// atkUp, atkUp2 and maxieer in that order; each step receives the previous result.
    /// </summary>
    internal int GetEnemyAtk()
    {
        float enemyAtkRate = GetEnmeyDataPower(PropertyType.ATK);
        int enemyAtk = (int)(enemyConfig.atk * enemyAtkRate);
        enemyAtk = BuffUtil.legend_pohuai(this, enemyAtk);
        enemyAtk = BuffUtil.atkUp(this, enemyAtk);
        // 强击（同格优先更强：仅怪物生效；得分加成 箭头标注）3per 化 OP：50% → 25%（openspec 己1 攻靠得分导入补）
        enemyAtk = BuffUtil.atkUp2(this, enemyAtk);
        enemyAtk = BuffUtil.maxieer(this, enemyAtk); // 马可耶尔的狂嚎：光环单位攻击+25%（代表性光环行为，见《3per演示 铅7》）
        return enemyAtk;
    }

    /// <summary>
    /// Config hpMax times the full power factor, truncated, then adjusted by legend_xuexing.
    /// </summary>
    internal int GetEnemyHpMax()
    {
        float enemyHpRate = GetEnmeyDataPower(PropertyType.HP);
        int enemyHpMax = (int)(enemyConfig.hpMax * enemyHpRate);
        enemyHpMax = BuffUtil.legend_xuexing(this, enemyHpMax);
        return enemyHpMax;
    }

    /// <summary>
    /// Sums the affix stars of every tank computer carrying this affix; walkers and enemies get 0.
    /// </summary>
    internal int GetComputerAffixNumById(string affixId)
    {
        int result = 0;
        if (UsesActorBattleRules)
        {
            if (tankStat != null)
            {
                for (int i = 0; i < tankStat.computer.Length; i++)
                {
                    if (tankStat.computer[i] != null && affixId.Equals(tankStat.computer[i].affixId))
                    {
                        result += tankStat.computer[i].affixStar;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Resets the per-big-turn counters. An actor without affix_xiangong gets it for 1 turn, with
    /// intensity equal to the star total from slots 3 and up. An enemy holding legend_lianyu puts a
    /// 2-turn ranshao on a random opponent, with intensity from its own attack. shuigui runs for
    /// every unit.
    /// </summary>
    internal void OnBigTurnStart()
    {
        hpLoseThisBigTurn = 0;
        causeDamageThisBigTurn = 0;
        killNumThisBigTurn = 0;
        if (UsesActorBattleRules)
        {
            //降本
            if (GetBuffNum(BuffID.affix_xiangong) == null)
            {
                int ns = GetFangjuAffixNumById(BuffID.affix_xiangong);
                if (ns > 0)
                {
                    AddBuffWithIntensity(BuffID.affix_xiangong, 1, ns);
                }
            }
        }
        else
        {
            if (battlerTeam == BattlerTeam.Enemy && GetBuffNum(BuffID.legend_lianyu) != null)
            {
                Battler randomEnemy = BattleManager.GetInstance().GetRandomEnemySingle(this);
                BuffInstance ran = randomEnemy.AddBuff(BuffID.ranshao, 2, this.GetEnemyAtk());
                // ranshao can be refused (dead target or an active bingdong), so the icon is only
                // attached when a buff came back. The icon object is created only if the target
                // does not already have a child with that name.
                if (ran != null)
                {
                    string animId = "Anim_ranshaoBUFF"; //燃烧图标
                    ran.animId = animId;
                    if (randomEnemy.transform.Find(animId) == null)
                    {
                        ActionUtil.CreateBuffAnimObj(randomEnemy, animId);
                    }
                }
            }
        }
        BuffUtil.shuigui(this);
    }

    /// <summary>
    /// Same slot range as GetBattleStartBuff: equipment from index 3 upward, excluding the weapon
    /// slots.
    /// </summary>
    private int GetFangjuAffixNumById(string affixId)
    {
        int result = 0;
        for (int i = 3; i < actorStat.equiped.Length; i++)
        {
            ItemInstance ii = actorStat.equiped[i];
            if (ii != null && affixId.Equals(ii.affixId))
            {
                result += ii.affixStar;
            }
        }
        return result;
    }

    /// <summary>
    /// Like ChangeSprite, indexes battleArr directly.
    /// </summary>
    internal void SetBattlePosture(int v)
    {
        spriteRenderer.sprite = battleArr[v];
    }

    /// <summary>
    /// Considered only at 50% hp or below, for an actor-rules unit that has skill dog_0003. The
    /// first usable HumanRecover item in the local save is chosen. The skill's first number is a
    /// percent chance: 30 means a roll below 0.3 uses the item on itself. Otherwise null is
    /// returned.
    /// </summary>
    internal BattleCommand GetAnshichuyaoBC()
    {
        if (GetHpRate() > 0.5f)
        {
            return null;
        }
        SkillInstance skill = GetSkillInstance("dog_0003");
        if (skill == null)
        {
            return null;
        }
        ItemInstance ii = null;
        foreach (ItemInstance itemInstance in SaveManager.GetSavePlayer().items)
        {
            if (itemInstance.itemType == ItemType.HumanRecover && itemInstance.canUseInBattle)
            {
                ii = itemInstance;
                break;
            }
        }
        if (ii == null)
        {
            return null;
        }
        // dog_0003 在技能 SO 里没有动作组件 → 返回空 = 本次不用药（敌人/远程玩家不持有此技能时同样合法）；
        // 不再抛异常——抛出会经 GetBC 敌方分支捕获后变成 Action_None=动作链再断一条（73036 拖链实证）
        if (!DataUtil.skillConfigDic.TryGetValue(skill.id, out SkillConfig sc) || sc == null)
        {
            Debug.LogWarning($"[Battler] 找不到特技配置 {skill.id} → 本次不自动用药");
            return null;
        }
        I_Number i_Number = sc.gameObject != null ? sc.gameObject.GetComponent<I_Number>() : null;
        if (i_Number == null)
        {
            Debug.LogWarning($"[Battler] 特技 {skill.id} 的动作对象没有 I_Number → 本次不自动用药");
            return null;
        }
        int[] intArr = i_Number.GetNumber(skill.skillLevel);
        if (intArr == null || intArr.Length == 0)
        {
            return null;
        }
        float rate = intArr[0] / 100f;
        float num = UnityEngine.Random.Range(0f, 1f);
        if (num < rate)
        {
            BattleCommand bc = BattleCommand.NewForHumanItem(this, ii);
            bc.targets = new List<Battler>();
            bc.targets.Add(this);
            return bc;
        }
        return null;
    }

    /// <summary>
    /// Enemy-rule units have no skills to search and always get null.
    /// </summary>
    private SkillInstance GetSkillInstance(string id)
    {
        if (!UsesActorBattleRules)
        {
            return null;
        }
        foreach (SkillInstance si in actorStat.skills)
        {
            if (si.id.Equals(id))
            {
                return si;
            }
        }
        return null;
    }

    /// <summary>
    /// True only for an actor-rules unit that is mounted with tank sp at 0 or below.
    /// </summary>
    internal bool IsTankEmptySp()
    {
        if (UsesActorBattleRules && tankStat != null && tankStat.sp <= 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Actors use their stat maximum; enemies use the scaled GetEnemyHpMax rather than the
    /// enemyHpMax field.
    /// </summary>
    internal int GetHpMax()
    {
        if (actorStat != null)
        {
            return actorStat.GetHpMax();
        }
        else
        {
            return GetEnemyHpMax();
        }
    }

    /// <summary>
    /// Under actor rules the counter on the tank goes up when mounted and the one on the character
    /// when on foot; enemy-rule units are unchanged.
    /// </summary>
    internal void AddZhongsuan()
    {
        if (UsesActorBattleRules)
        {
            if (tankStat != null)
            {
                tankStat.zhongsuan++;
            }
            else
            {
                actorStat.zhongsuan++;
            }
        }

    }
}
