/*
 * Attaches a story component to town maps that have a matching entry in the WugeChapter/Source
 * JSON resource, then runs that map's scripted talks, step-aside moves, a choice-led battle with a
 * one-time reward, service-NPC preludes and landmine triggers. YierInteraction.ExcuteEvent routes
 * by kind to the static Talk, which finds the component and hands off to TalkEvent. Attach must
 * run first, and Talk only proceeds after OnReady has set ready. Sequences that pause the game set
 * playing and GameManager.isPause together and clear them together. Progress lives in the save's
 * event stats, read through Flag and persisted through Save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

public sealed class WugeVillageStory : MonoBehaviour
{
    /// <summary>
    /// Parsed once on first access of Source and shared by every instance, because the field is
    /// static. Source throws if the resource is missing, which is why Attach and TryMine check for
    /// it first.
    /// </summary>
    static JObject source;
    public static JObject Source => source ?? (source = JObject.Parse(Resources.Load<TextAsset>("WugeChapter/Source").text));

    YierTownMap map;
    int mapId;
    /// <summary>
    /// None of these flags are written to the save, so they last only as long as this component.
    /// playing marks a running sequence that paused the game. ready is set by OnReady and cleared
    /// by OnDisable. wonHere is set by the win callback registered on this instance.
    /// </summary>
    bool gateMoved, shopMoved, playing, ready, removingCompanions, wonHere;

    /// <summary>
    /// Callers treat any value above zero as set.
    /// </summary>
    public static int Flag(string id) => SaveManager.GetSavePlayer().GetEventStat(id);

    /// <summary>
    /// Position is synced into the save before it is written, so the checkpoint holds the current
    /// spot; the cloud push happens only in online mode.
    /// </summary>
    public static void Save()
    {
        PositionSync.Apply(SaveManager.GetSavePlayer());
        StoryRuntime.SaveNow();
        if (SaveManager.OnlineMode) TorsaVia.CloudSaveManager.PushCheckpointNow();
    }

    /// <summary>
    /// Fixes the two actors only when they sit at these exact stored cells, replacing each with the
    /// same-id entry from the bundled layout. The early return skips loading that resource when
    /// neither actor matches.
    /// </summary>
    internal static void FixOldSupplyLayout(YierLayout layout)
    {
        if (layout.mapId != "无歌村战车店" || layout.actors == null) return;
        var machine = layout.actors.Find(actor => actor.id == "wuge-161-10" && actor.col == 13 && actor.row == 3);
        var resident = layout.actors.Find(actor => actor.id == "wuge-161-7" && actor.col == 13 && actor.row == 5);
        if (machine == null && resident == null) return;
        var original = JsonConvert.DeserializeObject<YierLayout>(Resources.Load<TextAsset>("WugeTown/Layouts/无歌村战车店").text);
        if (machine != null) layout.actors[layout.actors.IndexOf(machine)] = original.actors.Find(actor => actor.id == machine.id);
        if (resident != null) layout.actors[layout.actors.IndexOf(resident)] = original.actors.Find(actor => actor.id == resident.id);
    }

    public static void Attach(YierTownMap map)
    {
        if (Resources.Load<TextAsset>("WugeChapter/Source") == null) return;
        // Matches on the nativeMap string equal to the layout's mapId; maps without an entry get
        // no component.
        var data = Source["maps"].FirstOrDefault(x => (string)x["nativeMap"] == map.Layout.mapId);
        if (data == null) return;
        var story = map.gameObject.AddComponent<WugeVillageStory>();
        story.map = map; story.mapId = (int)data["id"]; story.RefreshActors();
    }

    public static void OnReady(YierTownMap map)
    {
        var story = map.GetComponent<WugeVillageStory>();
        if (story == null) return;
        story.ready = true; story.RefreshActors();
        // If the battle was already won, companions 6 and 7 blink out as soon as the map is ready.
        if (story.mapId == 161 && Flag("wuge-henchmen-won") > 0) story.StartCoroutine(story.RemoveCompanions());
    }

    public static void RefreshLocal(YierTownMap map)
    {
        var story = map == null ? null : map.GetComponent<WugeVillageStory>();
        if (story != null) story.RefreshActors();
    }

    void OnDisable()
    {
        // Clearing ready makes Talk finish at once while the map is disabled. The pause is
        // released only when no battle scene is busy, so a pause left by an interrupted sequence
        // does not stick.
        ready = false;
        SoluChapterStory.Cancel(map);
        if (!playing) return;
        playing = false;
        var game = GameManager.GetInstance();
        if (game != null && !game.BattleSceneBusy()) game.isPause = false;
    }

    /// <summary>
    /// On map 161, actors 6 and 7 are shown only while the won flag is 0. If the flag is set and
    /// wonHere is true, they are left as they are, so RemoveCompanions can blink them out. Trace:
    /// flag 1 with wonHere false hides them. Actor 5 stays visible until the reward flag is set.
    /// </summary>
    void RefreshActors()
    {
        if (mapId == 156 && !playing)
            map.SetActorActive("wuge-entry-person", false);
        if (mapId != 161) return;
        foreach (var n in new[] { 6, 7 })
            if (Flag("wuge-henchmen-won") == 0 || !wonHere) map.SetActorActive("wuge-161-" + n, Flag("wuge-henchmen-won") == 0);
        map.SetActorActive("wuge-161-5", Flag("wuge-henchmen-reward") == 0);
    }

    /// <summary>
    /// First throws when either id is absent.
    /// </summary>
    public static JToken Event(int mid, int eid) =>
        Source["maps"].First(x => (int)x["id"] == mid)["events"].First(x => (int)x["id"] == eid);

    /// <summary>
    /// Takes the first parameter of each command on the page whose code is 101 or 401, then drops
    /// blank or whitespace-only strings.
    /// </summary>
    static string[] Lines(int mid, int eid, int page = 0) =>
        Event(mid, eid)["pages"][page]["commands"]
            .Where(c => (int)c["code"] == 101 || (int)c["code"] == 401)
            .Select(c => (string)c["parameters"][0])
            .Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();

    void Say(IEnumerable<string> lines, UnityAction next = null, UnityAction finish = null) =>
        SoluChapterStory.Say(map, lines, next, finish);

    void Choose(string[] labels, UnityAction[] actions)
    {
        var game = GameManager.GetInstance(); game.isPause = true;
        var items = new List<ChoiceItem>();
        for (int i = 0; i < labels.Length; i++) {
            // Copying i gives each closure its own index. With the shared loop variable, every
            // action would read i after the loop ends, which is labels.Length and out of range.
            int pick = i;
            items.Add(new ChoiceItem(labels[i], () => { ChoicePanel.GetInstance().Close(); GameManager.GetInstance().isPause = false; actions[pick](); }));
        }
        ChoicePanel.GetInstance().Open(items, 0);
    }

    public static void Talk(YierTownMap map, string id, UnityAction finish)
    {
        var story = map.GetComponent<WugeVillageStory>();
        // Calling finish right away keeps the interaction from hanging when the story is not ready
        // or a sequence is already playing.
        if (story == null || !story.ready || story.playing) { finish?.Invoke(); return; }
        // The event id is the text after the last dash, so "wuge-161-5" gives 5. int.Parse throws
        // if that suffix is not numeric.
        int eid = int.Parse(id.Substring(id.LastIndexOf('-') + 1));
        story.TalkEvent(eid, finish);
    }

    void TalkEvent(int eid, UnityAction finish)
    {
        // A true result means the facilities handler has taken over and owns finish.
        if (SoluChapterFacilities.Talk(map, mapId, eid, finish)) return;
        if (mapId == 157 && eid == 1)
        {
            if (gateMoved) Say(new[] { "近来这个镇子不太平！" }, null, finish);
            else Say(new[] { "站住！好像不是山贼一伙的。", "好，过去吧！" }, () => StartCoroutine(MoveAside("wuge-157-1", 9, 8, () => gateMoved = true, finish)));
            return;
        }
        if (mapId == 158 && eid == 1)
        {
            if (shopMoved) Say(new[] { "山贼好像在等什么？", "有一种不祥的预感！" }, null, finish);
            else Say(new[] { "以为那些家伙来了呢！", "来！赶快进来！" }, () => StartCoroutine(MoveAside("wuge-158-1", 7, 8, () => shopMoved = true, finish)));
            return;
        }
        if (mapId == 161 && eid == 5) Henchman(finish);
        else if (mapId == 161 && eid == 6)
            Say(SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0
                ? new[] { "害怕我们了？", "不敢从车上下来。", "嗯？胆小鬼！" }
                : new[] { "嗯？胆小鬼！" }, null, finish);
        else if (mapId == 159 && eid == 9) finish?.Invoke();
        else if (mapId == 162 && eid == 1) SoluChapterStory.Bar(map, finish, Source["pub"].Select(x => ((string)x[0], (int)x[1])));
        else Say(Lines(mapId, eid), null, finish);
    }

    /// <summary>
    /// Marks playing and pauses the game for the whole walk. Cells held by the player, followers,
    /// parked tanks and other active actors are reserved so the actor never steps onto them.
    /// </summary>
    IEnumerator MoveAside(string id, int x, int y, UnityAction moved, UnityAction finish)
    {
        var game = GameManager.GetInstance();
        playing = true; game.isPause = true;
        try
        {
            var actor = map.GetActor(id);
            var reserved = new HashSet<Vector2Int>();
            var player = game.player;
            if (player != null) reserved.Add(CellOf(player.transform.position));
            foreach (var follower in UnityEngine.Object.FindObjectsOfType<TeamFollowerControl>())
                reserved.Add(CellOf(follower.transform.position));
            foreach (var tank in UnityEngine.Object.FindObjectsOfType<StopTankContorl>())
                reserved.Add(CellOf(tank.transform.position));
            foreach (var other in map.Layout.actors)
            {
                var other_object = map.GetActor(other.id);
                if (other_object != null && other_object != actor && other_object.activeInHierarchy)
                    reserved.Add(CellOf(other_object.transform.position));
            }
            var target = new Vector2Int(x, y);
            // The candidates are the target, then the four cells at Manhattan distance 1, then the
            // eight at distance 2, for 13 in total. From (9,8), the first ring is tried in the
            // order (9,7), (8,8), (10,8), (9,9).
            var candidates = new List<Vector2Int> { target };
            for (int radius = 1; radius <= 2; radius++)
                for (int dy = -radius; dy <= radius; dy++)
                    for (int dx = -radius; dx <= radius; dx++)
                        if (Mathf.Abs(dx) + Mathf.Abs(dy) == radius) candidates.Add(target + new Vector2Int(dx, dy));
            foreach (var cell in candidates)
            {
                if (!map.isActiveAndEnabled || actor == null || !actor.activeInHierarchy) break;
                // The cell centre is local (x+0.5, -y-0.5), with rows growing downward. CellOf
                // floors this back to (x, y). The actor's current cell and portal cells are
                // skipped too.
                if (reserved.Contains(cell) || cell == CellOf(actor.transform.position) || !map.IsWalkableWorld(map.transform.TransformPoint(new Vector3(cell.x + 0.5f, -cell.y - 0.5f, 0))) || map.Layout.portals.Any(portal => portal.col == cell.x && portal.row == cell.y)) continue;
                yield return map.MoveActorTo(id, cell.x, cell.y);
                // Stops at the first completed move; a move that fails to complete falls through
                // to the next candidate.
                if (map.LastActorMoveCompleted) { moved(); break; }
            }
        }
        finally
        {
            // Runs when the loop ends or throws, undoing the pause and calling finish.
            playing = false; game.isPause = false; finish?.Invoke();
        }
    }

    void Henchman(UnityAction finish)
    {
        // Once the reward has been given, this NPC only finishes the interaction.
        if (Flag("wuge-henchmen-reward") > 0) { finish?.Invoke(); return; }
        if (Flag("wuge-henchmen-won") > 0)
        {
            Say(new[] { "参丸……" }, () =>
            {
                // The check is repeated inside the callback so the item is granted and saved only
                // once.
                if (Flag("wuge-henchmen-reward") == 0)
                {
                    ItemUtil.AddItemInstanceToPlayer(new ItemInstance("hf_shop_shenwan", 1, false, 0, 0));
                    SaveManager.GetSavePlayer().UpdateEventStat("wuge-henchmen-reward", 1); Save();
                }
                StartCoroutine(RewardDeparture(finish));
            });
            return;
        }
        // While anyone is aboard a tank, the choice sequence never starts.
        if (SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0) { Say(new[] { "和人打招呼时应当从车上下来才是礼貌。" }, null, finish); return; }
        // Only the first option of the first choice ends the talk at once. The second option leads
        // to another choice, where the first option starts Fight and the second ends the talk.
        Say(new[] { "头儿把这个镇子交给我们了！", "不可捉摸的勇士弄得我们团团转。", "真麻烦！", "还不快从镇子里滚出去？" }, () =>
        Choose(new[] { "是", "否" }, new UnityAction[] { () => Say(new[] { "快滚吧。胆小鬼！" }, null, finish), () => Say(new[] { "什么？混蛋。", "还想跟我们打吗？" }, () => Choose(new[] { "是", "否" }, new UnityAction[] { () => Say(new[] { "别小瞧我。该死的！", "肮脏的赏金杀手！" }, () => Fight(finish)), () => Say(new[] { "你这个耍嘴皮子的家伙。", "赶紧滚吧！" }, null, finish) })) }));
    }

    void Fight(UnityAction finish)
    {
        var game = GameManager.GetInstance();
        // These are the same guards as before, checked again at battle time, so a busy battle
        // scene, an earlier win or crew on tanks makes Fight a no-op that just finishes.
        if (game.BattleSceneBusy() || Flag("wuge-henchmen-won") > 0 || SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0) { finish?.Invoke(); return; }
        var party = SaveManager.GetSavePlayer();
        BattleParam.storySoloActorId = null;
        BattleParam.banEscape = false;
        // Handlers are added with +=. The identity check means a different save loaded since
        // registration does not get the win flags.
        BattleParam.onWinBattleAction += () => {
            if (SaveManager.GetSavePlayer() != party) return;
            wonHere = true;
            party.UpdateEventStat("wuge-henchmen-won", 1);
            party.UpdateEventStat("solu-sw-33", 1);
            Save();
        };
        BattleParam.onWinBattleActionAfterChangeScene += () => {
            // The component is looked up fresh because this runs after the scene change, and it
            // acts only when the current map is 161.
            var story = UnityEngine.Object.FindObjectOfType<WugeVillageStory>();
            if (story != null && story.mapId == 161) story.StartCoroutine(story.RemoveCompanions());
        };
        game.OnBattleForEnemyGroup(SoluChapterContent.Group("EG_SOLU_WUGE_HENCHMEN"));
        // finish runs right after the battle is requested, without waiting for the result.
        finish?.Invoke();
    }

    IEnumerator Blink(GameObject actor)
    {
        if (actor == null || !actor.activeInHierarchy) yield break;
        var sr = actor.GetComponentInChildren<SpriteRenderer>();
        // Ten steps of 0.025 s real time give a blink of about 0.25 s that ignores timeScale. The
        // colour is reset after the actor is hidden, so it shows normally if it is re-enabled.
        for (int i = 0; i < 10; i++)
        {
            if (sr != null) sr.color = new Color(1, 1, 1, i % 2 == 0 ? 1 : 0);
            yield return new WaitForSecondsRealtime(0.025f);
        }
        actor.SetActive(false); if (sr != null) sr.color = Color.white;
    }

    IEnumerator RemoveCompanions()
    {
        // OnReady and the post-battle callback can both start this coroutine, and the guard lets
        // only one run.
        if (removingCompanions) yield break;
        removingCompanions = true; playing = true; GameManager.GetInstance().isPause = true;
        foreach (var n in new[] { 6, 7 })
            yield return Blink(map.GetActor("wuge-161-" + n));
        // Clearing wonHere before RefreshActors lets the won flag hide actors 6 and 7 for good.
        wonHere = false;
        removingCompanions = false; playing = false; GameManager.GetInstance().isPause = false;
        RefreshActors();
    }

    IEnumerator RewardDeparture(UnityAction finish)
    {
        playing = true; GameManager.GetInstance().isPause = true;
        yield return Blink(map.GetActor("wuge-161-5"));
        playing = false; GameManager.GetInstance().isPause = false;
        RefreshActors(); finish?.Invoke();
    }

    /// <summary>
    /// Returns true when it takes over the talk. It plays the mapped dialogue and then calls
    /// OnStartTalk with continuing set, so any ServicePrelude call for this NPC during OnStartTalk
    /// returns false instead of replaying the prelude.
    /// </summary>
    public static bool ServicePrelude(NpcControl npc)
    {
        var story = npc.GetComponentInParent<WugeVillageStory>();
        if (story == null || story.playing || !story.ready) return false;
        var actor = story.map.Layout.actors.FirstOrDefault(a => story.map.GetActor(a.id) == npc.gameObject);
        if (actor == null || string.IsNullOrEmpty(actor.service)) return false;
        // The entry holds the map id at index 0 and the event id at index 1, which are passed to
        // Lines.
        var data = Source["serviceDialogues"][actor.id];
        if (data == null) return false;
        var gate = npc.GetComponent<WugeServicePrelude>();
        if (gate == null) gate = npc.gameObject.AddComponent<WugeServicePrelude>();
        if (gate.continuing) return false;
        story.Say(Lines((int)data[0], (int)data[1]), () =>
        {
            if (npc == null || !npc.gameObject.activeInHierarchy) return;
            gate.continuing = true;
            try { npc.OnStartTalk(); }
            finally { gate.continuing = false; }
        });
        return true;
    }

    /// <summary>
    /// Each mine fires once, tracked by its own flag. It also raises a shared counter, damages
    /// tanks and saves before the animation plays. The coroutine runs on the map, not on a story
    /// component.
    /// </summary>
    public static bool TryMine(YierTownMap map, Vector2Int cell)
    {
        if (Resources.Load<TextAsset>("WugeChapter/Source") == null) return false;
        var mine = Source["mines"].FirstOrDefault(m => (int)m["nativeX"] == cell.x && (int)m["nativeY"] == cell.y);
        if (mine == null) return false;
        string flag = "solu-self-1-" + mine["id"] + "-A";
        if (Flag(flag) > 0) return false;
        var save = SaveManager.GetSavePlayer();
        save.UpdateEventStat(flag, 1);
        save.UpdateEventStat("solu-var-305", Flag("solu-var-305") + 1);
        ApplyMineArmorDamage(save);
        Save();
        map.StartCoroutine(MineExplosion(map, cell));
        return true;
    }

    internal static void ApplyMineArmorDamage(SavePlayer save)
    {
        // The HashSet holds each tank id once, so a tank named twice loses sp only once. Null and
        // empty ids are removed.
        var boarding = new HashSet<string>(save.actors.Select(actor => actor.tankId));
        boarding.Add(save.qianyinTankId);
        boarding.Remove(null); boarding.Remove("");
        foreach (var tank in save.tanks)
            if (boarding.Contains(tank.id)) tank.sp = Mathf.Max(0, tank.sp - 100);
    }

    static IEnumerator MineExplosion(YierTownMap map, Vector2Int cell)
    {
        var tex = Resources.Load<Texture2D>("WugeChapter/MineExplosion");
        var sound = Resources.Load<AudioClip>("WugeChapter/MineExplosionSound");
        if (sound != null) AudioSource.PlayClipAtPoint(sound, GameManager.GetInstance().gameSceneCamera.transform.position, SaveManager.GetSavePlayer().gameVolume / 100f);
        var go = new GameObject("WugeMineExplosion"); go.transform.SetParent(map.transform, false);
        go.transform.localPosition = new Vector3(cell.x + 0.5f, -cell.y - 0.5f + 0.75f, -2);
        var sr = go.AddComponent<SpriteRenderer>(); sr.sortingOrder = 100;
        var sprites = new List<Sprite>();
        try
        {
            foreach (JToken frame in Source["mineAnimation"]["frames"])
            {
                // Frames index a sheet of 192-pixel cells, five per row, counted from the top.
                // Trace: n = 7 gives x = 384 and a row offset of 384 from the top. At 32 pixels
                // per unit, each sprite spans 6 units.
                int n = (int)frame["cell_data"]["raw"][5];
                var sprite = Sprite.Create(tex, new Rect(n % 5 * 192, tex.height - (n / 5 + 1) * 192, 192, 192), new Vector2(0.5f, 0.5f), 32);
                sprites.Add(sprite); sr.sprite = sprite;
                yield return new WaitForSecondsRealtime(0.05f);
            }
        }
        finally
        {
            // Sprites made with Sprite.Create are destroyed along with the object when the
            // coroutine ends or fails.
            foreach (var sprite in sprites) Destroy(sprite);
            if (go != null) Destroy(go);
        }
    }

    Vector2Int CellOf(Vector3 position)
    {
        Vector3 local = map.transform.InverseTransformPoint(position);
        return new Vector2Int(Mathf.FloorToInt(local.x), Mathf.FloorToInt(-local.y));
    }
}
public sealed class WugeServicePrelude : MonoBehaviour { public bool continuing; }

/// <summary>
/// Routes a map interaction by kind. Without a map and a portal, or while the map is inactive or a
/// dance is running, it finishes at once. Otherwise it uses the portal if there is one, or else
/// talks by actorId, falling back to kind.
/// </summary>
public sealed class YierInteraction : MonoBehaviour, I_Event
{
    public YierTownMap map;
    public YierPortal portal;
    public string actorId;
    public string kind;

    public void ExcuteEvent(UnityAction onFinish)
    {
        if ((map == null && portal == null) || (map != null && (!map.isActiveAndEnabled || map.DanceRunning)))
        {
            onFinish?.Invoke();
        }
        else if (kind == "wuge-source")
        {
            WugeVillageStory.Talk(map, actorId, onFinish);
        }
        else if (kind == "solu-wuge-guide")
        {
            SoluChapterStory.WugeGuide(map, onFinish);
        }
        else if (kind == "solu-source")
        {
            SoluChapterRuntime.Talk(map, actorId, onFinish);
        }
        else if (kind == "wuge-dock")
        {
            WugeDockMission.Talk(map, onFinish);
        }
        else
        {
            if (portal != null)
                YierTownMission.UsePortal(portal, map, onFinish);
            else
                YierTownMission.Talk(string.IsNullOrEmpty(actorId) ? kind : actorId, map, onFinish);
        }
    }
}
