/*
 * Handles enemy setup, damage and rewards for one battle in BattleManager. A one-shot enemy-count
 * decision is held in static fields: the Force methods write it, Peek and Ready read it, and
 * ConsumeDecidedEnemyPick takes it once. Enemy lists travel as '|'-joined strings.
 * BuildTentativeEnemiesInfo builds one from the encounter template, BuildEnemiesInfo from the live
 * battlers, and RefreshMirrorEnemyMeta parses one back onto the local enemies. ApplyDamageCommon
 * runs each hit as a chain of message-panel callbacks that ends in the caller's finish action, and
 * HandleEnemyExpGold and HandleEnemyDrop add rewards to BattleParam.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Sets the count while leaving the target group unbound, so the next ConsumeDecidedEnemyPick
    /// returns it whatever group is passed. A count of zero or less is ignored and leaves any
    /// earlier decision in place.
    /// </summary>
    internal static void ForceEnemyPickForNextBattle(int count)
    {
        if (count <= 0)
        {
            return;
        }
        // With a null group, ConsumeDecidedEnemyPick takes its unbound branch instead of matching
        // a group by reference or name.
        _pickDecidedGroup = null;
        _pickDecidedCount = count;
        Debug.Log("[TeamBattle] ★本场只数**按发起方定案强制指定**：" + count + " 只（服务端/受邀方照它编队）");
    }

    /// <summary>
    /// 9999 stands for every enemy: BuildTentativeEnemiesInfo clamps it with Math.Min to the
    /// template's child count, so a 5-child group yields 5 entries.
    /// </summary>
    internal static void ForceAllEnemiesForNextBattle()
    {
        _pickDecidedGroup = null;
        _pickDecidedCount = 9999;
        Debug.Log("[TeamBattle] ★受邀方：先按**敌群全部**搭建本机战斗（服务端只数到了再裁）✓");
    }

    /// <summary>
    /// Returns -1 after a consume until the next Force call, and 9999 after
    /// ForceAllEnemiesForNextBattle.
    /// </summary>
    internal static int PeekDecidedEnemyPickCount()
    {
        return _pickDecidedCount;
    }

    /// <summary>
    /// Only a positive count counts as ready, so -1 after a consume reads as not ready.
    /// </summary>
    internal static bool ReadyForEnemyPick()
    {
        return _pickDecidedCount > 0;
    }

    internal static int DecidedEnemyCount => _pickDecidedCount;

    /// <summary>
    /// One-shot read of the decided count: returns it and resets the state to -1, or returns -1 and
    /// changes nothing. Both a bound group mismatch and a null group with a bound decision leave
    /// the decision stored for a later call with the right group.
    /// </summary>
    private static int ConsumeDecidedEnemyPick(GameObject enemyGroup)
    {
        if (_pickDecidedCount < 0)
        {
            return -1;
        }
        if (_pickDecidedGroup == null)
        {
            int n = _pickDecidedCount;
            _pickDecidedCount = -1;
            return n;
        }
        if (enemyGroup == null)
        {
            return -1;
        }
        // Accepts either the same object or a different object with the same name, so a separate
        // instance that carries the group's name also matches.
        if (enemyGroup != _pickDecidedGroup && enemyGroup.name != _pickDecidedGroup.name)
        {
            return -1;
        }
        int c = _pickDecidedCount;
        _pickDecidedGroup = null;
        _pickDecidedCount = -1;
        return c;
    }

    /// <summary>
    /// Builds a provisional enemy list from the BattleParam.encounterEnemyGroup template before the
    /// local battle exists. It reads _pickDecidedCount without consuming it. Any exception is
    /// logged and the strings built so far are returned.
    /// </summary>
    internal static (string enemies, string enemyPos) BuildTentativeEnemiesInfo()
    {
        string tEnemies = "";
        string tPos = "";
        try
        {
            GameObject tmpl = BattleParam.encounterEnemyGroup;
            if (tmpl == null)
            {
                return (enemies: "", enemyPos: "");
            }
            // A count of -1 means take every child. For example, with 5 children: count 3 gives 3,
            // count -1 gives 5, count 9999 gives 5, and count 0 gives an empty list.
            int pickLimit = ((_pickDecidedCount >= 0) ? Math.Min(_pickDecidedCount, tmpl.transform.childCount) : tmpl.transform.childCount);
            for (int i = 0; i < pickLimit; i++)
            {
                Transform ct = tmpl.transform.GetChild(i);
                if (ct == null)
                {
                    continue;
                }
                Battler cb = ct.GetComponent<Battler>();
                // Skipped children still use up a loop index, so the result can hold fewer than
                // pickLimit entries.
                if (cb == null || string.IsNullOrEmpty(cb.id))
                {
                    continue;
                }
                // If the config lookup throws or finds nothing, hpUnit stays 0 and the entry is
                // written as a bare id with no hp part.
                int hpUnit = 0;
                try
                {
                    EnemyConfig cfg = DataUtil.GetEnemyConfigForBattle(cb.id);
                    if (cfg != null)
                    {
                        hpUnit = cfg.hpMax;
                    }
                }
                catch
                {
                }
                // Entry is id alone or id@0@hp, with 0 in the level slot. For example, ids a (hp
                // 120) and b (no config) give "a@0@120|b".
                tEnemies = tEnemies + ((tEnemies.Length > 0) ? "|" : "") + cb.id + ((hpUnit > 0) ? ("@0@" + hpUnit) : "");
                Vector3 cp = ct.localPosition;
                // Positions are written in the same order as enemies, one "x,y" pair with two
                // decimals per enemy, so index i in both strings describes the same unit.
                tPos = tPos + ((tPos.Length > 0) ? "|" : "") + cp.x.ToString("F2") + "," + cp.y.ToString("F2");
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[TeamBattle] 早期敌情推算失败（交给正式那份 setup 兜）：" + ex.Message);
        }
        return (enemies: tEnemies, enemyPos: tPos);
    }

    /// <summary>
    /// Applies a host enemy list onto the existing local enemies without rebuilding them. It
    /// requires the same enemy count and the same id at each position, in battlers order. Otherwise
    /// it returns false so the caller can take the rebuild path. It returns true even when nothing
    /// changed.
    /// </summary>
    internal bool RefreshMirrorEnemyMeta(string enemies)
    {
        if (string.IsNullOrEmpty(enemies))
        {
            return false;
        }
        try
        {
            string[] ellSegs = enemies.Split('|');
            string[] ellIds = new string[ellSegs.Length];
            string[] ellLvs = new string[ellSegs.Length];
            string[] ellHps = new string[ellSegs.Length];
            string[] ellNms = new string[ellSegs.Length];
            for (int i = 0; i < ellSegs.Length; i++)
            {
                // Splitting into at most 4 parts keeps any further '@' inside the name field.
                // Parts that are missing become empty strings, and the checks below skip them.
                string[] t = ellSegs[i].Split(new char[1] { '@' }, 4);
                ellIds[i] = ((t.Length >= 1) ? t[0] : "");
                ellLvs[i] = ((t.Length >= 2) ? t[1] : "");
                ellHps[i] = ((t.Length >= 3) ? t[2] : "");
                ellNms[i] = ((t.Length >= 4) ? t[3] : "");
            }
            List<Battler> localEnemies = new List<Battler>();
            // Order here is battlers order. It must line up with the host's BuildEnemiesInfo order
            // for the id check below to pass.
            foreach (Battler lb in battlers)
            {
                if (lb != null && lb.battlerTeam == BattlerTeam.Enemy)
                {
                    localEnemies.Add(lb);
                }
            }
            if (localEnemies.Count != ellIds.Length)
            {
                Debug.Log("[TeamBattle] 名单就地刷新跳过：本机敌数=" + localEnemies.Count + " ≠ 主机=" + ellIds.Length + "（交给重建那条路）");
                return false;
            }
            int changedCount = 0;
            for (int j = 0; j < localEnemies.Count; j++)
            {
                Battler lb2 = localEnemies[j];
                if (lb2 == null || lb2.id != ellIds[j])
                {
                    Debug.Log("[TeamBattle] 名单就地刷新跳过：第 " + j + " 只对不上（本机=" + ((lb2 == null) ? "(空)" : lb2.id) + " 主机=" + ellIds[j] + "）⇒ 交给重建那条路");
                    return false;
                }
                // Full health is measured before hpMax changes. Example: at 80/100 with a host max
                // of 120, the result is 80/120. At 100/100 it becomes 120/120, so damaged enemies
                // get no hp back.
                bool atFull = lb2.enemyHp >= lb2.enemyHpMax;
                if (!string.IsNullOrEmpty(ellLvs[j]) && int.TryParse(ellLvs[j], out var hostLv) && lb2.legendLevel != hostLv)
                {
                    lb2.legendLevel = hostLv;
                    changedCount++;
                }
                if (!string.IsNullOrEmpty(ellNms[j]) && lb2.battlerName != ellNms[j])
                {
                    lb2.battlerName = ellNms[j];
                    changedCount++;
                }
                // A host hp of 0, negative or unparsable leaves hpMax unchanged.
                if (!string.IsNullOrEmpty(ellHps[j]) && int.TryParse(ellHps[j], out var hostHp) && hostHp > 0 && lb2.enemyHpMax != hostHp)
                {
                    lb2.enemyHpMax = hostHp;
                    if (atFull)
                    {
                        lb2.enemyHp = hostHp;
                    }
                    changedCount++;
                }
            }
            Debug.Log("[TeamBattle] ★名单一致 ⇒ 敌人**就地刷新元数据**（不重建、不重播入场）：改 " + changedCount + " 处（星级/最终名/血上限；打过的不回血）");
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[TeamBattle] 名单就地刷新异常（交给重建那条路）：" + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Starts the staggered entrance for the queued groups. If a run is already active, it stops
    /// that run, clears the handle and forces every pending enemy visible, then starts a new run
    /// over the same queued lists.
    /// </summary>
    private void StartMirrorEnemyAppear()
    {
        if (_mirrorAppearGroups.Count == 0)
        {
            return;
        }
        if (_mirrorAppearCo != null)
        {
            try
            {
                StopCoroutine(_mirrorAppearCo);
            }
            catch
            {
            }
            _mirrorAppearCo = null;
            ForceShowPendingMirrorEnemies("重开一次逐个入场");
        }
        _mirrorAppearCo = StartCoroutine(MirrorEnemyAppearCoroutine());
    }

    /// <summary>
    /// Waits up to 1 s of unscaled time for the battle screen and starts anyway on timeout, then
    /// waits 0.65 s. It then reveals each queued enemy with a sound and a _mirrorAppearStep pause,
    /// and announces each group in which at least one enemy appeared.
    /// </summary>
    private IEnumerator MirrorEnemyAppearCoroutine()
    {
        try
        {
            float waitUiAt = Time.unscaledTime;
            // Unscaled time lets this timeout expire even with Time.timeScale at 0. The
            // WaitForSeconds calls below use scaled time.
            while (Time.unscaledTime - waitUiAt < 1f)
            {
                if (BattleScreenInPlace())
                {
                    break;
                }
                yield return null;
            }
            if (!BattleScreenInPlace())
            {
                Debug.LogWarning("[TeamBattle] 逐个入场：等界面就位超时（" + 1f + "s）→ 照常开演（不赌这一把，怪必须先出来）");
            }
            yield return new WaitForSeconds(0.65f);
            bool firstMark = true;
            for (int gi = 0; gi < _mirrorAppearGroups.Count; gi++)
            {
                if (_mirrorAppearGroups[gi] == null)
                {
                    continue;
                }
                // The id list may be shorter than the group list; a missing id becomes "", and the
                // announcement then falls back to that empty id.
                string gid = ((gi < _mirrorAppearGroupIds.Count) ? _mirrorAppearGroupIds[gi] : "");
                bool shown = false;
                foreach (Battler mb in _mirrorAppearGroups[gi])
                {
                    // The sound and the pause happen only for battlers that
                    // EnsureMirrorEnemyAppeared reports as newly shown.
                    if (mb != null && EnsureMirrorEnemyAppeared(mb))
                    {
                        shown = true;
                        // Sound failures are swallowed so that the entrance sequence keeps going.
                        try
                        {
                            AudioSEManager msnd = AudioSEManager.GetInstance();
                            if (msnd != null)
                            {
                                msnd.OnEnemyShow();
                            }
                        }
                        catch
                        {
                        }
                        yield return new WaitForSeconds(_mirrorAppearStep);
                    }
                }
                if (shown)
                {
                    // A group with any WorldBossBattle.IsFixed member is announced by the world
                    // boss display name. Otherwise the name is looked up by group id, and the raw
                    // id is used if that lookup is empty.
                    string nm = (_mirrorAppearGroups[gi].Any((Battler x) => WorldBossBattle.IsFixed(x)) ? WorldBossBattle.DisplayName : StringUtil.GetNameById(gid));
                    if (string.IsNullOrEmpty(nm))
                    {
                        nm = gid;
                    }
                    BattleMsgPanel bmp = BattleMsgPanel.GetInstance();
                    if (bmp != null)
                    {
                        // firstMark is true only for the first group actually announced and false
                        // for every later one.
                        bmp.OpenAuto(nm + "出现了！", firstMark, delegate
                        {
                        }, 2.5f);
                    }
                    firstMark = false;
                }
            }
            Debug.Log("[TeamBattle] 逐个入场演完（" + _mirrorAppearGroups.Count + " 组）");
        }
        finally
        {
            // Clearing the queues here makes a later StartMirrorEnemyAppear with nothing new
            // queued return immediately. Enemies left hidden are forced visible.
            _mirrorAppearGroups.Clear();
            _mirrorAppearGroupIds.Clear();
            ForceShowPendingMirrorEnemies("逐个入场结束");
            _mirrorAppearCo = null;
        }
    }

    /// <summary>
    /// Spawns one enemy from the Prefab/Battler resource under battlerParent/EnemyGroup, creating
    /// that container if it is absent, and appends it to battlers. Returns false on an empty id, a
    /// missing parent, a missing prefab or a missing Battler component; in the last case the new
    /// instance is destroyed.
    /// </summary>
    internal bool EnsureRemoteEnemy(string id, float px = 0f, float py = 0f, string finalName = null)
    {
        if (string.IsNullOrEmpty(id))
        {
            return false;
        }
        Transform enemyRoot = ((battlerParent != null) ? battlerParent.transform : null);
        if (enemyRoot == null)
        {
            return false;
        }
        Transform eg = enemyRoot.Find("EnemyGroup");
        if (eg == null)
        {
            GameObject egGo = new GameObject("EnemyGroup");
            egGo.transform.SetParent(enemyRoot);
            eg = egGo.transform;
        }
        GameObject eTmpl = Resources.Load<GameObject>("Prefab/Battler");
        if (eTmpl == null)
        {
            return false;
        }
        GameObject egO = Instantiate(eTmpl, eg);
        egO.name = id;
        egO.transform.localPosition = new Vector3(px, py, 0f);
        Battler eb = egO.GetComponent<Battler>();
        if (eb == null)
        {
            Destroy(egO);
            return false;
        }
        eb.id = id;
        eb.battlerTeam = BattlerTeam.Enemy;
        // Sequence numbers start at 100 plus the current battler count: with 7 battlers the new
        // enemy gets 107. BuildEnemiesInfo later renumbers enemies from 0.
        eb.battleSeq = 100 + battlers.Count;
        eb.InitForEnemy(false);
        GoldBattleFacts.NewLife(eb.GetInstanceID());
        // Per-id counter: the first spawn of an id stores 0 and each repeat adds 1. The counter
        // advances even when finalName is given.
        if (enemyNameDic.ContainsKey(id))
        {
            enemyNameDic[id]++;
        }
        else
        {
            enemyNameDic[id] = 0;
        }
        if (!string.IsNullOrEmpty(finalName))
        {
            eb.battlerName = finalName;
        }
        else
        {
            // Without a finalName, the suffix comes from StringUtil.GetSortName of the counter: 0
            // for the first copy, 1 for the second, and so on. If the battler has no name yet, the
            // id is used as the base.
            eb.battlerName = (string.IsNullOrEmpty(eb.battlerName) ? id : eb.battlerName) + StringUtil.GetSortName(enemyNameDic[id]);
        }
        SpriteRenderer esr = eb.GetComponent<SpriteRenderer>();
        if (esr != null)
        {
            // The sprite is copied from the enemy config's SpriteRenderer when one exists;
            // otherwise the prefab's sprite stays.
            EnemyConfig ecfg = HotRes.LoadEnemyConfig(id);
            SpriteRenderer tsr = ((ecfg != null) ? ecfg.GetComponent<SpriteRenderer>() : null);
            if (tsr != null && tsr.sprite != null)
            {
                esr.sprite = tsr.sprite;
            }
        }
        eb.gameObject.SetActive(true);
        battlers.Add(eb);
        Debug.Log("[TeamBattle] 参战端召唤单位 " + id + " 名=" + eb.battlerName);
        return true;
    }

    private int GetEnemyCount()
    {
        int c = 0;
        foreach (Battler b in battlers)
        {
            if (b != null && b.battlerTeam == BattlerTeam.Enemy)
            {
                c++;
            }
        }
        return c;
    }

    /// <summary>
    /// Host-side snapshot. Every entry has all four fields, id@level@hpMax@name, with the name
    /// falling back to the id, which is the layout RefreshMirrorEnemyMeta parses. As a side effect,
    /// it renumbers the enemies' battleSeq from 0 in list order.
    /// </summary>
    internal (string enemies, string enemyPos) BuildEnemiesInfo()
    {
        string snapE = "";
        string snapP = "";
        int sseq = 0;
        foreach (Battler eb in battlers)
        {
            if (eb != null && eb.battlerTeam == BattlerTeam.Enemy)
            {
                eb.battleSeq = sseq++;
                snapE = snapE + ((snapE.Length > 0) ? "|" : "") + eb.id + "@" + eb.legendLevel + "@" + eb.enemyHpMax + "@" + (string.IsNullOrEmpty(eb.battlerName) ? eb.id : eb.battlerName);
                Vector3 sp = eb.transform.localPosition;
                snapP = snapP + ((snapP.Length > 0) ? "|" : "") + sp.x.ToString("F2") + "," + sp.y.ToString("F2");
            }
        }
        return (enemies: snapE, enemyPos: snapP);
    }

    /// <summary>
    /// Places remote enemy index out of remoteCount in one column: index 0 at the top, 1.5 units
    /// apart, centred on the midpoint between the first and last player slot. Out-of-range inputs
    /// are clamped.
    /// </summary>
    public Vector2 GetRemoteEnemyInitPos(int index, int remoteCount)
    {
        if (remoteCount < 1)
        {
            remoteCount = 1;
        }
        if (index < 0)
        {
            index = 0;
        }
        if (index > remoteCount - 1)
        {
            index = remoteCount - 1;
        }
        // Example with a midpoint of y = 0 and remoteCount 3: index 0 gives 1.5, index 1 gives 0,
        // index 2 gives -1.5. playerInitCount comes from InitBattlerPlayer; at 0 or 1 both ends
        // are slot 0.
        float cy = (GetPlayerInitPos(0).y + GetPlayerInitPos(Mathf.Max(0, playerInitCount - 1)).y) * 0.5f + ((float)(remoteCount - 1) * 0.5f * 1.5f - (float)index * 1.5f);
        // x is offset from enemyGroupPos.x by a column offset that depends on remoteCount.
        return new Vector2(enemyGroupPos.x + RuntimeEnemyGroup.LeftColumnLocalX(remoteCount), cy);
    }

    public Vector2 GetRemotePlayerInitPos(int index, int remoteCount)
    {
        if (remoteCount < 1)
        {
            remoteCount = 1;
        }
        if (index < 0)
        {
            index = 0;
        }
        if (index > remoteCount - 1)
        {
            index = remoteCount - 1;
        }
        float cy = (GetPlayerInitPos(0).y + GetPlayerInitPos(Mathf.Max(0, playerInitCount - 1)).y) * 0.5f + ((float)(remoteCount - 1) * 0.5f * 1.5f - (float)index * 1.5f);
        // Same vertical layout as GetRemoteEnemyInitPos, but at a fixed x of 2.4 in place of the
        // enemy column.
        return new Vector2(2.4f, cy);
    }

    /// <summary>
    /// Fills the four fixed PlayerGroup child slots from the save's actors and hides the unused
    /// slots. It sets playerInitCount, which the remote position methods read, so it has to run
    /// before them.
    /// </summary>
    private void InitBattlerPlayer()
    {
        Transform playerGroup = battlerParent.transform.Find("PlayerGroup");
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        List<ActorStat> playerActorStatList = savePlayer.actors;
        if (!string.IsNullOrEmpty(BattleParam.storySoloActorId))
        {
            ActorStat soloActor = savePlayer.actors.Find((ActorStat a) => a.id == BattleParam.storySoloActorId);
            // In a story solo battle only that actor is used. If the id is not found, the list is
            // empty and all four slots are hidden.
            playerActorStatList = ((soloActor != null) ? new List<ActorStat> { soloActor } : new List<ActorStat>());
        }
        // Counts every actor in the list, including any beyond the four slots the loop fills.
        playerInitCount = playerActorStatList.Count;
        for (int i = 0; i < 4; i++)
        {
            if (i < playerActorStatList.Count)
            {
                ActorStat actorStat = playerActorStatList[i];
                playerGroup.GetChild(i).gameObject.transform.position = GetPlayerInitPos(i);
                playerGroup.GetChild(i).gameObject.SetActive(value: true);
                Battler battler = playerGroup.GetChild(i).GetComponent<Battler>();
                battler.battlerTeam = BattlerTeam.Player;
                battler.InitForPlayer(actorStat, i);
                // Actors at 0 hp are still initialized and shown but are not added to battlers, so
                // they take no part in the fight.
                if (actorStat.hp > 0)
                {
                    battlers.Add(battler);
                }
                if (!string.IsNullOrEmpty(actorStat.tankId))
                {
                    SaveManager.GetSavePlayer().GetTankStatById(actorStat.tankId).InitOnBattleStart(actorStat);
                }
            }
            else
            {
                playerGroup.GetChild(i).gameObject.SetActive(value: false);
            }
        }
    }

    /// <summary>
    /// Plays an attack effect parented to the attacker, together with its sound. When the effect
    /// finishes, it is hidden and destroyed, then onFinishAction runs. With a null prefab the
    /// callback runs at once and synchronously. onFinishAction is called without a null check, and
    /// the prefab must carry an I_Anim component.
    /// </summary>
    public void PlayAtkAnim(GameObject animObjAtk, Battler atker, AudioClip audio, Action onFinishAction)
    {
        if (animObjAtk == null)
        {
            onFinishAction();
            return;
        }
        GameObject animObjInstane = UnityEngine.Object.Instantiate(animObjAtk);
        animObjInstane.transform.SetParent(atker.transform);
        animObjInstane.transform.localPosition = Vector3.zero;
        atker.PlaySE(audio);
        animObjInstane.GetComponent<I_Anim>().AnimStart(delegate
        {
            animObjInstane.SetActive(value: false);
            UnityEngine.Object.Destroy(animObjInstane);
            onFinishAction();
        });
    }

    /// <summary>
    /// Same flow as PlayAtkAnim but on the defender and without a sound; it needs the same non-null
    /// callback and I_Anim component.
    /// </summary>
    public void PlayDefAnim(GameObject animObj, Battler defer, Action onFinishAction)
    {
        if (animObj == null)
        {
            onFinishAction();
            return;
        }
        GameObject animObjInstaneDef = UnityEngine.Object.Instantiate(animObj);
        animObjInstaneDef.transform.SetParent(defer.transform);
        animObjInstaneDef.transform.localPosition = Vector3.zero;
        animObjInstaneDef.GetComponent<I_Anim>().AnimStart(delegate
        {
            animObjInstaneDef.SetActive(value: false);
            UnityEngine.Object.Destroy(animObjInstaneDef);
            onFinishAction();
        });
    }

    /// <summary>
    /// Tints the defender red for 0.1 s of scaled time, then sets it back to white.
    /// </summary>
    public IEnumerator TakeDamageAnimCoroutine(Battler defer)
    {
        SpriteRenderer spriteRenderer = defer.transform.GetComponent<SpriteRenderer>();
        spriteRenderer.color = Color.red;
        yield return new WaitForSeconds(0.1f);
        spriteRenderer.color = Color.white;
    }

    internal void TakeDamageAnim(int hpLeft, Battler defer)
    {
        // The flash coroutine runs on the GetInstance() object, not necessarily on this component.
        StartCoroutine(GetInstance().TakeDamageAnimCoroutine(defer));
    }

    private bool GetApplyDamageNeedRefresh(int msgIndex, ref bool needRefresh)
    {
        // True only when msgIndex is 0. In the callers here, msgIndex starts at 0 or 1 and is
        // incremented before this call, so it is at least 1 and the result is false.
        return msgIndex == 0;
    }

    /// <summary>
    /// Resolves one hit and always finishes through onFinishAction. The order is: replay skip, the
    /// devour combo wrap, the world boss handlers, the heal path, then damage, zero damage or miss.
    /// Each path shows its message and runs AfterApplyDamage before finishing.
    /// </summary>
    public void ApplyDamageCommon(DamageInput damageInput, Action onFinishAction, bool needRefresh = false)
    {
        // In replay mode the finish action runs at once and no hp, broadcast or message changes
        // happen.
        if (_replayOnly || (damageInput.bc?.arenaReplay ?? false))
        {
            if (onFinishAction != null)
            {
                onFinishAction();
            }
            return;
        }
        // The combo wrap comes before the world boss handlers, so they also receive the wrapped
        // callback. The follow-up hit is applied only while the defender is alive, and it can
        // chain again through this same check.
        if (EquipmentDevourCombat.TryCombo(damageInput))
        {
            Action finish = onFinishAction;
            onFinishAction = delegate
            {
                if (damageInput.defer.GetHp() > 0)
                {
                    ApplyDamageCommon(damageInput.DevourFollowUp(), finish, needRefresh: false);
                }
                else if (finish != null)
                {
                    finish();
                }
            };
        }
        if (WorldBossBattle.HandleHit(damageInput, onFinishAction))
        {
            return;
        }
        if (TorsaVia.WorldBoss.WorldBossRemnant.HandleHit(damageInput, onFinishAction))
        {
            return;
        }
        // 0 when the caller asks for a refresh, otherwise 1; each message step adds 1 before it
        // opens.
        int msgIndex = (needRefresh ? 0 : 1);
        if (damageInput.healTargetPending > 0)
        {
            ApplyDamageAffixHeal(damageInput, onFinishAction, needRefresh);
            return;
        }
        if (!damageInput.isMiss)
        {
            if (damageInput.damage > 0)
            {
                BattleHitReaction.Commit(damageInput);
                var hpLeft = damageInput.defer.TakeDamage(damageInput.damage, damageInput.atker);
                // TakeDamage returns the hp left and an overflow. Part damage is computed only for
                // a tank defender with a positive overflow or a forced part break, and the
                // overflow is clamped to 0 or more.
                TankEquipHideSp hidden = ((damageInput.defer.tankStat != null && (hpLeft.Item2 > 0 || damageInput.forcePartBreak)) ? damageInput.defer.tankStat.OnGetOverDamage(Mathf.Max(0, hpLeft.Item2), damageInput.forcePartBreak) : null);
                TeamBattleClient.BroadcastDamage(damageInput.defer, damageInput.atker, damageInput.damage, hpLeft.Item1, isMiss: false, damageInput.isBaoji, damageInput.isSuperCritical);
                BattleDamageTally.Add(TeamBattleClient.WhoOf(damageInput.atker), damageInput.damage);
                if (BattleRules.LocalArena)
                {
                    HunterArenaPreview.RecordHit(damageInput.defer, damageInput.damage);
                }
                if (HunterArenaPreview.UsesEngineProbe)
                {
                    BattleEventLog.Add(new BattleEvent
                    {
                        kind = BattleEventKind.Damage,
                        turn = turnNum,
                        fromUnit = BattleUnitId.KeyOf(damageInput.atker),
                        toUnit = BattleUnitId.KeyOf(damageInput.defer),
                        value = damageInput.damage,
                        hpAfter = damageInput.defer.GetHp(),
                        armorAfter = damageInput.defer.tankStat?.sp,
                        isCrit = damageInput.isBaoji,
                        isShieldBroken = damageInput.isShieldBroken,
                        isPartBreak = damageInput.forcePartBreak
                    });
                }
                // Tank defender: kind 1 with overflow, otherwise 0. No tank: kind 2 for players,
                // or for local-arena units that use actor rules, otherwise 3.
                int floatEventKind = ((damageInput.defer.tankStat == null) ? ((damageInput.defer.battlerTeam == BattlerTeam.Player || (BattleRules.LocalArena && damageInput.defer.UsesActorBattleRules)) ? 2 : 3) : ((hpLeft.Item2 > 0) ? 1 : 0));
                BattleFloatEvent.Emit(damageInput.defer, damageInput.damage, floatEventKind, damageInput.isBaoji, damageInput.isSuperCritical);
                if (damageInput.defer.battlerTeam == BattlerTeam.Player)
                {
                    BattleMenuPanel.GetInstance().RefreshBottom();
                }
                // The part-damage callback is built first but runs only after the crit message, if
                // any. The message order is therefore crit, then part damage, then the final step
                // that flushes pending floats and bars and picks the dead or not-dead handler.
                ApplyDamageOnShowBaoji(damageInput, ref msgIndex, ref needRefresh, ApplyDamageOnShowPartDamage(damageInput.defer, hidden, delegate
                {
                    damageInput.AfterApplyDamage();
                    if (damageInput.defer.battlerTeam == BattlerTeam.Player)
                    {
                        BattleMenuPanel.GetInstance().RefreshBottom();
                    }
                    TeamBattleClient.FlushPendingFloats();
                    TeamBattleClient.FlushPendingBars();
                    if (damageInput.defer.GetHp() <= 0)
                    {
                        ApplyDamageCommonTakeDamageDead(damageInput, onFinishAction, needRefresh);
                    }
                    else ApplyDamageCommonTakeDamageNotDead(damageInput, onFinishAction, needRefresh);
                }));
                return;
            }
            // Zero damage with the shield broken: AfterApplyDamage and the bottom refresh run
            // right after Open, while onFinishAction waits for the message to close.
            if (damageInput.isShieldBroken)
            {
                int num = msgIndex;
                msgIndex = num + 1;
                BattleMsgPanel.GetInstance().Open($"{damageInput.defer.GetBattlerName()}的防御减弱了！", GetApplyDamageNeedRefresh(msgIndex, ref needRefresh), delegate
                {
                    if (onFinishAction != null)
                    {
                        onFinishAction();
                    }
                });
                damageInput.AfterApplyDamage();
                if (damageInput.defer.battlerTeam == BattlerTeam.Player)
                {
                    BattleMenuPanel.GetInstance().RefreshBottom();
                }
                return;
            }
            // Zero damage with no shield break: every follow-up step waits until the message
            // closes.
            int num2 = msgIndex;
            msgIndex = num2 + 1;
            BattleMsgPanel.GetInstance().Open($"{damageInput.defer.GetBattlerName()}没有受到损伤！", GetApplyDamageNeedRefresh(msgIndex, ref needRefresh), delegate
            {
                damageInput.AfterApplyDamage();
                if (damageInput.defer.battlerTeam == BattlerTeam.Player)
                {
                    BattleMenuPanel.GetInstance().RefreshBottom();
                }
                TeamBattleClient.FlushPendingFloats();
                TeamBattleClient.FlushPendingBars();
                if (onFinishAction != null)
                {
                    onFinishAction();
                }
            });
            return;
        }
        int msgIndex2 = msgIndex;
        msgIndex = msgIndex2 + 1;
        // A miss is broadcast as 0 damage along with the defender's current hp.
        TeamBattleClient.BroadcastDamage(damageInput.defer, damageInput.atker, 0, damageInput.defer.GetHp(), isMiss: true);
        if (HunterArenaPreview.UsesEngineProbe)
        {
            BattleEventLog.Add(new BattleEvent
            {
                kind = BattleEventKind.Miss,
                turn = turnNum,
                fromUnit = BattleUnitId.KeyOf(damageInput.atker),
                toUnit = BattleUnitId.KeyOf(damageInput.defer),
                hpAfter = damageInput.defer.GetHp()
            });
        }
        BattleFloatEvent.EmitMiss(damageInput.defer);
        BattleMsgPanel.GetInstance().Open($"{damageInput.defer.GetBattlerName()}躲开了攻击！", GetApplyDamageNeedRefresh(msgIndex, ref needRefresh), delegate
        {
            damageInput.AfterApplyDamage();
            TeamBattleClient.FlushPendingFloats();
            TeamBattleClient.FlushPendingBars();
            if (onFinishAction != null)
            {
                onFinishAction();
            }
        });
    }

    /// <summary>
    /// Applies a pending heal instead of damage. Enemies that do not use actor rules heal enemyHp,
    /// others heal actorStat.hp, and both are clamped to GetHpMax. If neither applies, nothing
    /// changes and healed is 0.
    /// </summary>
    private void ApplyDamageAffixHeal(DamageInput damageInput, Action onFinishAction, bool needRefresh)
    {
        int msgIndex = (needRefresh ? 0 : 1);
        Battler defer = damageInput.defer;
        int pending = damageInput.healTargetPending;
        int hpBefore = defer.GetHp();
        if (defer.battlerTeam == BattlerTeam.Enemy && !defer.UsesActorBattleRules)
        {
            defer.enemyHp += pending;
            int hpMax = defer.GetHpMax();
            if (defer.enemyHp > hpMax)
            {
                defer.enemyHp = hpMax;
            }
        }
        else if (defer.actorStat != null)
        {
            defer.actorStat.hp += pending;
            int hpMax2 = defer.GetHpMax();
            if (defer.actorStat.hp > hpMax2)
            {
                defer.actorStat.hp = hpMax2;
            }
        }
        // Healed is the real gain after clamping: at hp 90 of 100 with 30 pending, the defender
        // ends at 100 and healed is 10.
        int healed = defer.GetHp() - hpBefore;
        TeamBattleClient.BroadcastHeal(defer, defer.GetHp(), healed);
        if (defer.battlerTeam == BattlerTeam.Player)
        {
            BattleMenuPanel.GetInstance().RefreshBottom();
        }
        msgIndex++;
        string msg = ((healed <= 0) ? $"{defer.GetBattlerName()} 没有受到损伤！" : $"{defer.GetBattlerName()} 恢复了 {healed} 点生命！");
        BattleMsgPanel.GetInstance().Open(msg, GetApplyDamageNeedRefresh(msgIndex, ref needRefresh), delegate
        {
            // After the message, the finish action waits a further 0.2 s; it is called without a
            // null check.
            StartCoroutine(WaitCoroutine(0.2f, delegate
            {
                onFinishAction();
            }));
        });
    }

    /// <summary>
    /// Shows the crit message before onfinish when the hit is a crit; otherwise it calls onfinish
    /// directly. msgIndex is shared by ref with the caller.
    /// </summary>
    private void ApplyDamageOnShowBaoji(DamageInput damageInput, ref int msgIndex, ref bool needRefresh, UnityAction onfinish)
    {
        if (damageInput.isBaoji)
        {
            msgIndex++;
            BattleMsgPanel.GetInstance().Open("间不容发！", GetApplyDamageNeedRefresh(msgIndex, ref needRefresh), delegate
            {
                onfinish();
            });
        }
        else
        {
            onfinish();
        }
    }

    // 打穿装甲的部件受损/破坏：跟在本次伤害的消息后面
    private UnityAction ApplyDamageOnShowPartDamage(Battler defer, TankEquipHideSp hidden, UnityAction onfinish)
    {
        if (hidden == null)
        {
            return onfinish;
        }
        // The anim refresh and the part message are deferred until the chain reaches this
        // delegate; the message passes false for its second argument.
        return delegate
        {
            defer.RefreshTankMaoyanAnim();
            BattleMsgPanel.GetInstance().Open(hidden.GetMsgStr(), false, delegate
            {
                onfinish();
            });
        };
    }

    /// <summary>
    /// Exp and gold scale by legendLevel + 1: a base of 10 exp at level 2 gives 30.
    /// </summary>
    private void HandleEnemyExpGold(Battler atker, EnemyConfig enemyConfig, int legendLevel)
    {
        if (BattleRules.NoDrop)
        {
            return;
        }
        int num = enemyConfig.exp * (legendLevel + 1);
        BattleParam.exp += num;
        int num2 = enemyConfig.gold * (legendLevel + 1);
        BattleParam.gold += num2;
    }

    /// <summary>
    /// Rolls this enemy's drops into BattleParam.getItems. A non-boss battle with dungeon loot
    /// keeps at most one item entry. From the item-list step on, enemyConfig is read without a null
    /// check, so drops need a non-null config.
    /// </summary>
    internal void HandleEnemyDrop(int legendLevel, EnemyConfig enemyConfig, string getItemId2 = null, int legendLvel = 0)
    {
        if (BattleRules.NoDrop)
        {
            return;
        }
        if (enemyConfig != null)
        {
            ServerBattleDropClient.NoteEnemyDefeated(enemyConfig.id, legendLevel, enemyConfig.hpMax);
        }
        // Dungeon loot applies when the tuning sets a star max, or when the location id matches
        // the one named here.
        bool dungeonLoot = BattleTuning.DungeonLootStarMax > 0 || BattleParam.locId == "琉球村";
        bool bossDropCap = dungeonLoot && !BattleParam.isBoss;
        if (bossDropCap && BattleParam.getItems != null && BattleParam.getItems.Count >= 1)
        {
            return;
        }
        int dungeonLootLegendRolls = 0;
        if (dungeonLoot)
        {
            // Legend roll count is the star max (3 if unset, clamped to 1..10) minus level / 20,
            // floored at 0: star max 3 with level 45 gives 3 - 2 = 1.
            int starMax = Mathf.Clamp((BattleTuning.DungeonLootStarMax > 0) ? BattleTuning.DungeonLootStarMax : 3, 1, 10);
            int enemyBand = ((enemyConfig != null) ? (enemyConfig.level / 20) : 0);
            dungeonLootLegendRolls = Mathf.Max(0, starMax - enemyBand);
        }
        // The extra legend drop applies only outside dungeon loot, for legend enemies that
        // YierEquipmentDrops does not cover, when the random roll is below the legend drop rate
        // scale.
        if (legendLevel > 0 && !dungeonLoot && !YierEquipmentDrops.AppliesTo(enemyConfig) && BattleTuning.LegendDropRateScale > 0f && UnityEngine.Random.Range(0f, 1f) < BattleTuning.LegendDropRateScale)
        {
            // Item choice order: a fixed tuning item, then getItemId2, then a random legend item
            // picked by level and legendLvel.
            string text = ((!string.IsNullOrEmpty(BattleTuning.LegendDropItemId)) ? BattleTuning.LegendDropItemId : ((!string.IsNullOrEmpty(getItemId2)) ? getItemId2 : DataUtil.GetRandomLegendItemId(enemyConfig.level, legendLvel)));
            if (!string.IsNullOrEmpty(text) && !YierEquipmentDrops.IsExclusiveItem(text) && !ServerBattleDropClient.BlockLocalEquipment(text) && BattleParam.getItems.ContainsKey(text))
            {
                BattleParam.getItems[text].num++;
                bool isLegend = BattleParam.getItems[text].isLegend;
                BattleParam.getItems[text].isLegend = isLegend || legendLevel > 0;
            }
            else if (!string.IsNullOrEmpty(text) && !YierEquipmentDrops.IsExclusiveItem(text) && !ServerBattleDropClient.BlockLocalEquipment(text))
            {
                BattleParam.getItems.Add(text, new BattleParamGetItem(1, isLegend: true, enemyConfig.level, legendLvel));
            }
        }
        if (enemyConfig.getItemList != null)
        {
            foreach (EnemyGetItem getItem in enemyConfig.getItemList)
            {
                if (bossDropCap && BattleParam.getItems.Count >= 1)
                {
                    break;
                }
                // Example: base rate 0.2, player fix 1.5 and tuning scale 2 give 0.6; any product
                // above 1 is capped at 1.
                float rate = getItem.rate * SaveManager.GetSavePlayer().GetDropRateFix() * BattleTuning.EnemyDropRateScale;
                if (rate > 1f)
                {
                    rate = 1f;
                }
                if (UnityEngine.Random.Range(0f, 1f) < rate)
                {
                    string id = getItem.id;
                    if (!YierEquipmentDrops.IsExclusiveItem(id) && !ServerBattleDropClient.BlockLocalEquipment(id))
                    {
                        // Dungeon loot entries are created with their legend flag set to
                        // dungeonLoot and the roll count as legend level. An existing entry keeps
                        // its legend flag once set.
                        bool droppedLegend = dungeonLoot || legendLevel > 0;
                        int dropLegendLv = (dungeonLoot ? dungeonLootLegendRolls : legendLvel);
                        if (BattleParam.getItems.ContainsKey(id))
                        {
                            BattleParam.getItems[id].num++;
                            bool isLegend2 = BattleParam.getItems[id].isLegend;
                            BattleParam.getItems[id].isLegend = isLegend2 || droppedLegend;
                        }
                        else
                        {
                            BattleParam.getItems.Add(id, new BattleParamGetItem(1, dungeonLoot, enemyConfig.level, dropLegendLv));
                        }
                    }
                }
            }
        }
        // YierEquipmentDrops gets its turn unless the one-entry cap is active and already filled.
        if (!bossDropCap || BattleParam.getItems.Count == 0)
        {
            YierEquipmentDrops.AddDrop(enemyConfig, dungeonLoot, dungeonLootLegendRolls);
        }
    }
}
