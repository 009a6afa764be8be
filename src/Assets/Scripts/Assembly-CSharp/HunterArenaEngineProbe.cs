/*
 * Runs one arena match by exchanging JSON files in a directory with an outside process. The
 * constructor loads match.json. Tick polls for turn-N.json for the next round and checks its
 * orders against the living player units. A bad turn produces rejected-N.json; a good one starts
 * QueueTurn, which hands the commands to the BattleManager. Once the battle has moved past a
 * submitted round, Tick publishes frame-N.json with unit balances and events. Complete publishes
 * the last frame with an outcome, Fail publishes failure.json, and a "cancelled" file halts all
 * further polling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using Newtonsoft.Json;
using TorsaVia;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.UI;

internal sealed class HunterArenaEngineProbe
{
    /// <summary>
    /// Match record read from match.json; the constructor copies attackerId and defenderId onto the
    /// two teams' id fields.
    /// </summary>
    internal sealed class Job
    {
        public string id;
        public long attackerId;
        public long defenderId;
        public int attackerScore;
        public int defenderScore;
        public HunterArenaLedger.Team attacker;
        public HunterArenaLedger.Team defender;
    }

    /// <summary>
    /// Contents of turn-N.json; attempt tells apart resubmissions of one round, so an attempt that
    /// was already rejected is not checked again.
    /// </summary>
    private sealed class Turn
    {
        public string id;
        public int turn;
        public string attempt;
        public Order[] orders;
    }

    /// <summary>
    /// kind is cast to BattleCommanType, and slot indexes the command page for that kind. ability
    /// must equal the chosen command's originId, after an optional "on:"/"off:" mount prefix is
    /// removed and an optional "/suffix" is split off.
    /// </summary>
    private sealed class Order
    {
        public string actor;
        public string ability;
        public int kind;
        public int slot;
        public Target[] targets;
        /// <summary>
        /// Set only by ValidateOrders from the ability prefix; null means no mount change was
        /// requested.
        /// </summary>
        internal bool? mounted;
    }

    private sealed class Target
    {
        public string actor;
        /// <summary>
        /// 0 for a player-team battler and 1 for any other team, compared together with the actor
        /// id.
        /// </summary>
        public int side;
    }

    private readonly string directory;
    internal readonly Job Match;
    /// <summary>
    /// Last round whose commands were given to the battle; 0 until the first turn resolves, and
    /// Tick only reads turn files for submitted + 1.
    /// </summary>
    private int submitted;
    /// <summary>
    /// Round and attempt of the last rejection, with the real time before which that round's file
    /// is not re-read.
    /// </summary>
    private int rejectedRound;
    private string rejectedAttempt;
    private float nextRetryCheck;
    private bool started;
    private bool finished;
    private bool resolving;
    private double acceptedAt;
    private double queuedSeconds;

    /// <summary>
    /// Throws unless match.json parses, its id is a GUID in 32-digit "N" form, and both teams are
    /// present.
    /// </summary>
    internal HunterArenaEngineProbe(string directory)
    {
        this.directory = directory;
        Match = Read<Job>(Path.Combine(directory, "match.json"));
        if (Match == null || !Guid.TryParseExact(Match.id, "N", out _) ||
            Match.attacker == null || Match.defender == null)
            throw new InvalidDataException("竞技场对局档案无效");
        Match.attacker.id = Match.attackerId;
        Match.defender.id = Match.defenderId;
    }

    /// <summary>
    /// One-shot guard: the first call returns true and every later call returns false.
    /// </summary>
    internal bool TryStart() { if (started) return false; started = true; return true; }
    private static T Read<T>(string file) => JsonConvert.DeserializeObject<T>(File.ReadAllText(file));

    /// <summary>
    /// Writes to a .tmp file and then moves it into place, so a reader never sees a half-written
    /// frame; File.Move throws if the target name already exists.
    /// </summary>
    private void Publish(string name, object frame)
    {
        string file = Path.Combine(directory, name);
        File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(frame));
        File.Move(file + ".tmp", file);
    }

    /// <summary>
    /// Called repeatedly by the host. In batch mode with no graphics device, game time is sped up
    /// before any other check, even after the match has finished.
    /// </summary>
    internal void Tick(BattleManager battle, long damage, long received, Func<string> report)
    {
        if (Application.isBatchMode &&
            SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
            Time.timeScale = 80f;
            Time.maximumDeltaTime = 2f;
            Application.targetFrameRate = 120;
        }

        if (finished) return;
        string cancel = Path.Combine(directory, "cancelled");
        if (File.Exists(cancel)) { finished = true; return; }
        // Nothing is read while a turn is still being queued, while the opponent is not ready, or
        // while a round is executing.
        if (resolving || battle == null || !BattleRules.PvpOppReady || battle.RoundExecuting) return;

        int round = battle.turnNum;
        // A frame is written only after the battle has advanced. For example, with submitted 3 and
        // turnNum 4 and no frame-3.json yet, the frame for round 3 is written before turn-4.json
        // is considered.
        if (round == submitted + 1 && submitted > 0 &&
            !File.Exists(Path.Combine(directory, $"frame-{submitted}.json")))
            WriteFrame(battle, submitted, null, damage, received, report());

        string turnFile = Path.Combine(directory, $"turn-{round}.json");
        if (round != submitted + 1 || !File.Exists(turnFile)) return;
        // A rejected round is re-read at most once every 0.15 real seconds.
        if (rejectedRound == round && Time.realtimeSinceStartup < nextRetryCheck) return;
        Turn turn;
        // FileShare.ReadWrite lets the file be opened even while the writing side still holds it
        // open.
        using (var stream = new FileStream(turnFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var reader = new StreamReader(stream))
            turn = JsonConvert.DeserializeObject<Turn>(reader.ReadToEnd());
        // A wrong match id, a wrong turn number or a missing order array throws out of Tick
        // instead of producing a rejected file.
        if (turn?.id != Match.id || turn.turn != round || turn.orders == null)
            throw new InvalidDataException("竞技场回合指令无效");
        // Same attempt as the rejected one means nothing new was submitted, so the retry timer is
        // just pushed back.
        if (rejectedRound == round && string.Equals(rejectedAttempt, turn.attempt, StringComparison.Ordinal)) {
            nextRetryCheck = Time.realtimeSinceStartup + .15f;
            return;
        }

        // The random state is saved so that a rejected validation leaves UnityEngine.Random
        // exactly where it was.
        UnityEngine.Random.State randomBefore = UnityEngine.Random.state;
        var actorsWithMounts = new Dictionary<Battler, bool>();
        List<BattleCommand> commands;
        try { commands = ValidateOrders(battle, turn, actorsWithMounts); }
        catch (InvalidDataException error) {
            UnityEngine.Random.state = randomBefore;
            rejectedRound = round; rejectedAttempt = turn.attempt;
            nextRetryCheck = Time.realtimeSinceStartup + .15f;
            string rejected = Path.Combine(directory, $"rejected-{round}.json");
            string temp = rejected + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(
                new { id = Match.id, turn = round, attempt = turn.attempt, error = error.Message }));
            // A round can be rejected several times with different attempts, so an existing
            // rejected file is replaced instead of moved onto.
            if (File.Exists(rejected)) File.Replace(temp, rejected, null); else File.Move(temp, rejected);
            return;
        }
        acceptedAt = Time.realtimeSinceStartupAsDouble;
        // Age of the turn file since its last write, clamped at zero, used only in the frame log
        // line.
        queuedSeconds = Math.Max(0, (DateTime.UtcNow - File.GetLastWriteTimeUtc(turnFile)).TotalSeconds);
        // Set before the coroutine starts so later Ticks return early until QueueTurn clears it.
        resolving = true;
        battle.StartCoroutine(QueueTurn(battle, round, commands, actorsWithMounts));
    }

    /// <summary>
    /// actors holds the living player units that can be commanded, sorted by sort. Every order must
    /// name one of them; a null order or an unknown actor throws, so later steps can treat orders
    /// as non-null. When controls are enabled, "on:x" becomes mounted = true with ability "x", and
    /// "off:x" becomes mounted = false.
    /// </summary>
    private static List<BattleCommand> ValidateOrders(BattleManager battle, Turn turn,
        Dictionary<Battler, bool> mounts)
    {
        Battler[] actors = battle.battlers
            .Where(unit => unit != null && unit.actorStat != null &&
                unit.battlerTeam == BattlerTeam.Player && unit.GetHp() > 0 &&
                WorldBossBreakBenefits.CanCommand(unit))
            .OrderBy(unit => unit.sort)
            .ToArray();
        foreach (Order order in turn.orders) {
            bool owned = false;
            if (order != null) {
                foreach (Battler actor in actors) {
                    if (order.actor == actor.actorStat.id) { owned = true; break; }
                }
            }
            if (!owned) throw new InvalidDataException("不能为该单位指定指令");
            if (!HunterArenaPreview.ControlsEnabled || order.ability == null) continue;
            if (order.ability.StartsWith("on:", StringComparison.Ordinal)) {
                order.mounted = true;
                order.ability = order.ability.Substring(3);
            }
            else if (order.ability.StartsWith("off:", StringComparison.Ordinal)) {
                order.mounted = false;
                order.ability = order.ability.Substring(4);
            }
        }
        // Mount changes are applied to tankStat only for the duration of BuildOrders, so command
        // pages reflect the requested mount state. The finally block restores every swapped
        // tankStat, so the battle is unchanged until QueueTurn applies the mounts.
        var restored = new Dictionary<Battler, TankStat>();
        try
        {
            foreach (Battler actor in actors)
            {
                bool[] requested = turn.orders
                    .Where(order => order.actor == actor.actorStat.id && order.mounted.HasValue)
                    .Select(order => order.mounted.Value).Distinct().ToArray();
                if (requested.Length == 0) continue;
                // Conflicting requests for one actor (both on and off) give two distinct values
                // and throw, as does mounting without a registered tank.
                if (requested.Length > 1 ||
                    (requested[0] && !actor.CanMountArenaTank))
                    throw new InvalidDataException("没有可乘坐的登记战车");
                // Only actual changes are recorded in mounts; a request that matches the current
                // state is ignored.
                if ((actor.tankStat != null) != requested[0]) {
                    restored.Add(actor, actor.tankStat);
                    mounts.Add(actor, requested[0]);
                    actor.tankStat = requested[0] ? actor.ArenaRegisteredTank : null;
                }
            }
            return BuildOrders(battle, turn, actors);
        }
        finally {
            foreach (var original in restored) original.Key.tankStat = original.Value;
        }
    }

    /// <summary>
    /// Commands are grouped by actor in sort order, and each actor needs at least one. Two commands
    /// are allowed only when the affix_ermenqishe tank computer command is usable. Even then they
    /// must be TankWeapon commands without a skill, one per usable hole among the first two filled
    /// holes (within holes 0 to 4), in hole order.
    /// </summary>
    private static List<BattleCommand> BuildOrders(BattleManager battle, Turn turn, Battler[] actors)
    {
        var commands = new List<BattleCommand>();
        foreach (Battler actor in actors)
        {
            int actorStart = commands.Count;
            foreach (Order order in turn.orders)
            {
                if (order.actor != actor.actorStat.id) continue;
                commands.Add(Build(battle, actor, order, turn));
            }
            int actorCommands = commands.Count - actorStart;
            if (actorCommands == 0) throw new InvalidDataException("我方尚有单位未指定指令");
            if (actorCommands != 1) {
                bool volley = false;
                foreach (BattleCommand possible in
                    actor.GetBattleCommandPageAtk(0, 99).Item1) {
                    if (possible.originType == BattleCommanType.TankComputer &&
                        possible.originId == "affix_ermenqishe" &&
                        possible.CheckCanUse(false)) {
                        volley = true; break;
                    }
                }
                if (!volley || actorCommands > 2) throw new InvalidDataException("该单位本回合不能多次出招");
                int choices = 0, matched = 0;
                ItemInstance[] holes = actor.tankStat.holes;
                // Example: holes [A, null, B] with both usable and two commands: the commands must
                // be hole 0, then hole 2. If A is unusable, only hole 2 matches, matched is 1
                // instead of 2, and the turn is rejected.
                for (int h = 0; h < Mathf.Min(5, holes.Length) && choices < 2; h++) {
                    if (holes[h] == null) continue;
                    choices++;
                    if (!BattleCommand.NewForTankWeapon(actor, holes[h], h).CheckCanUse(false)) continue;
                    if (matched >= actorCommands ||
                        commands[actorStart + matched].originType != BattleCommanType.TankWeapon ||
                        commands[actorStart + matched].holeIndex != h ||
                        commands[actorStart + matched].skillInstance != null)
                        throw new InvalidDataException("二门齐射的武器顺序不符");
                    matched++;
                }
                if (actorCommands != matched) throw new InvalidDataException("二门齐射的武器数量不符");
            }
        }
        return ExpandHumanItems(commands);
    }

    /// <summary>
    /// Counts units per item instance across the whole turn. For example, with item.num 3, one
    /// command requesting 2 takes 2, and a second requesting 2 is cut to 1; a third throws.
    /// </summary>
    private static List<BattleCommand> ExpandHumanItems(List<BattleCommand> commands)
    {
        var remaining = new Dictionary<ItemInstance, int>();
        var expanded = new List<BattleCommand>();
        foreach (BattleCommand command in commands) {
            ItemInstance item = command.itemInstance;
            int requested = HunterArenaControls.RequestedItemCount(command);
            if (requested == 0) { expanded.Add(command); continue; }
            remaining.TryGetValue(item, out int used);
            int count = Mathf.Min(item.num - used, requested);
            if (count <= 0) throw new InvalidDataException("本回合使用的道具数量超过剩余数量");
            remaining[item] = used + count;
            // A HumanItem command stays as one entry. Any other item-using command becomes count
            // single HumanItem commands with copied targets. Only the last copy carries the
            // original skillInstance in originSkillForUseTime.
            if (command.originType == BattleCommanType.HumanItem) { expanded.Add(command); continue; }
            for (int i = 0; i < count; i++) {
                BattleCommand single = BattleCommand.NewForHumanItem(command.user, item);
                single.targets = new List<Battler>(command.targets);
                if (i == count - 1) single.originSkillForUseTime = command.skillInstance;
                expanded.Add(single);
            }
        }
        return expanded;
    }

    /// <summary>
    /// Clears the event log so the next frame holds only this round's events, then applies and
    /// records each mount change. Enemy-aimed commands with an arenaAim get their final targets
    /// from HunterArenaPreview. The wait is up to 2 real seconds per command; after that the single
    /// aimed battler is used and the area selection is closed.
    /// </summary>
    private IEnumerator QueueTurn(BattleManager battle, int round, List<BattleCommand> commands,
        Dictionary<Battler, bool> mounts)
    {
        BattleEventLog.Clear();
        foreach (var mount in mounts) {
            mount.Key.SetArenaMounted(mount.Value);
            HunterArenaControls.RecordMount(mount.Key, mount.Value, round);
        }
        foreach (BattleCommand command in commands)
            if (command.arenaAim != null &&
                (command.originRange == AttackRange.SingleEnemy ||
                 command.originRange == AttackRange.CircleEnemy ||
                 command.originRange == AttackRange.SectorEnemy ||
                 command.originRange == AttackRange.ThroughEnemy)) {
                bool ready = false;
                HunterArenaPreview.ResolveTargets(battle, command, targets => {
                    // Guards against a callback that arrives after the timeout fallback has
                    // already set the targets.
                    if (ready) return;
                    command.targets = targets;
                    ready = true;
                }, command.arenaAim);
                float deadline = Time.realtimeSinceStartup + 2f;
                while (!ready && Time.realtimeSinceStartup < deadline) yield return null;
                if (!ready) {
                    command.targets = new List<Battler> { command.arenaAim };
                    ready = true;
                    HunterArenaPreview.CloseAreaSelection(command.originRange);
                    Debug.LogWarning("[ArenaEngine] 范围判定逾时，保留有效瞄准目标");
                }
            }
        foreach (BattleCommand command in commands) battle.OnNewBattleCommand(command.user, command);
        // submitted is updated and resolving cleared before the battle is told that all commands
        // are in, so the next Tick sees this round as done.
        submitted = round;
        resolving = false;
        battle.OnPlayerOkAllCommand();
    }

    /// <summary>
    /// Marks the match finished so Tick stops, then publishes the error message in failure.json.
    /// </summary>
    internal void Fail(Exception error)
    {
        finished = true;
        Debug.LogException(error);
        Publish("failure.json", new { id = Match.id, error = error.Message });
    }

    /// <summary>
    /// finished is set before the check, so even when no round was submitted and this throws, Tick
    /// stops afterwards.
    /// </summary>
    internal void Complete(BattleManager battle, HunterArenaLedger.Outcome outcome,
        long damage, long received, string report)
    {
        finished = true;
        if (submitted == 0) throw new InvalidOperationException("竞技场尚未收到可结算的回合");
        WriteFrame(battle, submitted, outcome.ToString(), damage, received, report);
    }

    /// <summary>
    /// Builds one balance entry per battler that has an actorStat. With controls enabled, tank
    /// fields come from the registered tank even while dismounted, and mounted reflects the current
    /// tankStat. The log line reports queue time before reading and elapsed time since acceptance.
    /// </summary>
    private void WriteFrame(BattleManager battle, int turn, string outcome,
        long damage, long received, string report)
    {
        bool controls = HunterArenaPreview.ControlsEnabled;
        var balances = battle.battlers
            .Where(b => b != null && b.actorStat != null)
            .Select(b => {
                TankStat tank = controls ? b.ArenaRegisteredTank : b.tankStat;
                return new {
                    side = b.battlerTeam == BattlerTeam.Player ? 0 : 1,
                    actor = b.actorStat.id,
                    unit = BattleUnitId.KeyOf(b),
                    hp = b.GetHp(),
                    sp = tank != null ? tank.sp : 0,
                    mounted = b.tankStat != null,
                    tankSituation = controls ? (int?)tank?.tankSituation : null,
                    silverArmorBroken = b.IsSilverArmorBroken,
                    holes = tank?.holes?.Select(part => part != null
                        ? new { tankSituation = (int)part.tankSituation, ammoNum = part.ammoNum }
                        : null).ToArray(),
                    ammos = tank?.ammos?.Select(item => item != null ? item.num : 0).ToArray(),
                    skills = b.actorStat.skills?.Select(skill => skill != null ? skill.useTimesLeft : 0).ToArray() };
            }).ToArray();
        var events = BattleEventLog.Snapshot();
        if (controls) events.Add(HunterArenaControls.CaptureInventory(turn, SaveManager.GetSavePlayer()));
        Publish($"frame-{turn}.json", new { id = Match.id, turn, balances, events,
            outcome, damage, received, report = report });
        Debug.Log($"[ArenaEngine] 回合 {turn} 已产帧，读取前 {queuedSeconds:F2} 秒，" +
            $"读取后 {Time.realtimeSinceStartupAsDouble - acceptedAt:F2} 秒");
    }

    /// <summary>
    /// Fills in targets only for a kind 1 order with no "/" in ability, an enemy-aimed range and no
    /// targets of its own. If exactly one other order from the same actor exists on a different
    /// slot, is kind 1 and aims a single side-1 target, that target is borrowed. Two or more such
    /// partner orders leave the targets unchanged.
    /// </summary>
    private static Target[] ResolveLegacyVolleyAim(List<BattleCommand> choices, BattleCommand command,
        Order order, Turn turn)
    {
        Target[] targets = order.targets;
        AttackRange range = command.originRange;
        if (order.kind != 1 || (order.ability?.Contains("/") ?? false) ||
            (range != AttackRange.SingleEnemy && range != AttackRange.SectorEnemy &&
             range != AttackRange.CircleEnemy && range != AttackRange.ThroughEnemy) ||
            (targets != null && targets.Length != 0))
            return targets;

        Order partner = null;
        foreach (Order other in turn.orders) {
            if (other == null || other == order || other.actor != order.actor) continue;
            if (partner != null) return targets;
            partner = other;
        }
        // Without any partner order, the aim may instead come from what the other actors agree on.
        if (partner == null) return ResolveRemainingVolleyAim(choices, command, order, turn) ?? targets;
        if (partner.kind != 1 || (partner.ability?.Contains("/") ?? false) || partner.slot == order.slot ||
            partner.targets == null || partner.targets.Length != 1)
            return targets;
        Target aim = partner.targets[0];
        if (aim == null || aim.side != 1 || string.IsNullOrEmpty(aim.actor)) return targets;
        return partner.targets;
    }

    /// <summary>
    /// Applies only when the command uses the second of the first two TankWeapon choices, the first
    /// weapon is unusable and the volley computer is usable. It returns the single side-1 target
    /// shared by the other actors' kind 1 single-target orders. For example, two actors aiming at x
    /// give [x], while x and y give null.
    /// </summary>
    private static Target[] ResolveRemainingVolleyAim(List<BattleCommand> choices, BattleCommand command,
        Order order, Turn turn)
    {
        BattleCommand[] weapons = choices
            .Where(choice => choice.originType == BattleCommanType.TankWeapon)
            .Take(2).ToArray();
        if (weapons.Length != 2 || command.holeIndex != weapons[1].holeIndex || weapons[0].CheckCanUse(false) ||
            !choices.Any(choice => choice.originType == BattleCommanType.TankComputer &&
                choice.originId == "affix_ermenqishe" && choice.CheckCanUse(false)))
            return null;

        Target shared = null;
        foreach (Order other in turn.orders) {
            if (other == null || other.actor == order.actor || other.kind != 1) continue;
            if (other.targets?.Length != 1) continue;
            Target aim = other.targets[0];
            if (aim == null || aim.side != 1 || string.IsNullOrEmpty(aim.actor)) continue;
            if (shared != null && shared.actor != aim.actor) return null;
            shared = aim;
        }
        return shared != null ? new[] { shared } : null;
    }

    /// <summary>
    /// Defend, cover and idle orders need no slot or target. Every other kind picks a command page,
    /// and order.slot must index into it. The chosen command's kind, id and usability must agree
    /// with the order, so slot and ability cannot point at different commands.
    /// </summary>
    private static BattleCommand Build(BattleManager battle, Battler actor, Order order, Turn turn)
    {
        var kind = (BattleCommanType)order.kind;
        switch (kind)
        {
            case BattleCommanType.Fangyu: return BattleCommand.NewForFangyu(actor);
            case BattleCommanType.Yanhu: return BattleCommand.NewForYanhu(actor);
            case BattleCommanType.Idel: return BattleCommand.NewForIdel(actor, "在观望");
        }

        List<BattleCommand> choices = kind switch
        {
            BattleCommanType.HumanWeapon or BattleCommanType.TankWeapon or BattleCommanType.TankComputer
                => actor.GetBattleCommandPageAtk(0, 99).Item1,
            BattleCommanType.HumanSkill => actor.GetBattleCommandPageSkill(0, 99).Item1,
            BattleCommanType.TankAmmo => actor.GetBattleCommandPageAmmo(0, 99).Item1,
            BattleCommanType.HumanItem when HunterArenaPreview.ControlsEnabled && actor.tankStat == null
                => actor.GetBattleCommandPageItem(0, int.MaxValue).Item1.Where(choice =>
                    choice.originId == order.ability).ToList(),
            _ => throw new InvalidDataException("当前执行端不支持该指令")
        };
        if (order.slot < 0 || order.slot >= choices.Count) throw new InvalidDataException("指令槽位无效");

        BattleCommand command = choices[order.slot];
        string requested = order.ability ?? "";
        string skillId = null; string throwItem = null;
        int weaponSeparator = requested.IndexOf('/');
        // For example, "weaponId/hunter_0003" on a TankWeapon order splits into requested
        // "weaponId" and skillId "hunter_0003"; for soldier_0003 the suffix names the item to
        // throw.
        if (kind == BattleCommanType.TankWeapon && weaponSeparator >= 0) {
            skillId = requested.Substring(weaponSeparator + 1);
            requested = requested.Substring(0, weaponSeparator);
        } else if (kind == BattleCommanType.HumanSkill && weaponSeparator >= 0 &&
                   requested.Substring(0, weaponSeparator) == "soldier_0003") {
            throwItem = requested.Substring(weaponSeparator + 1);
            requested = "soldier_0003";
        }
        if (command.originType != kind || (command.originId ?? "") != requested ||
            !command.CheckCanUse(false)) throw new InvalidDataException("武器或技能当前不可用");
        // soldier_0003 needs controls enabled, no tank and a usable battle item named after the
        // slash; that item's instance is attached to the command.
        if (kind == BattleCommanType.HumanSkill && requested == "soldier_0003") {
            if (!HunterArenaPreview.ControlsEnabled || actor.tankStat != null || string.IsNullOrEmpty(throwItem))
                throw new InvalidDataException("请下车并选择乱投道具");
            BattleCommand item = actor.GetBattleCommandPageBattleItem(0, int.MaxValue).Item1
                .FirstOrDefault(choice => choice.originId == throwItem && choice.CheckCanUse(false));
            if (item == null) throw new InvalidDataException("这件乱投道具已用完或不可用");
            command.itemInstance = item.itemInstance;
        }
        // Only hunter_0002 and hunter_0003 may be attached to a weapon, and the skill itself must
        // pass CheckCanUse; hunter_0003 also multiplies originTimes.
        if (skillId != null) {
            if (skillId != "hunter_0002" &&
                skillId != "hunter_0003")
                throw new InvalidDataException("该战车特技不可用");
            SkillInstance ability = actor.actorStat.skills?.FirstOrDefault(item => item != null && item.id == skillId);
            if (ability == null || !BattleCommand.NewForSkill(actor, ability).CheckCanUse(false))
                throw new InvalidDataException("该战车特技不可用");
            command.skillInstance = ability;
            if (skillId == "hunter_0003")
                command.originTimes *= DataUtil.hunter_0003(ability);
        }
        var legalTargets = battle.GetCommandTargetChoices(actor, command.originRange);
        var targets = ResolveLegacyVolleyAim(choices, command, order, turn) ?? Array.Empty<Target>();
        // Whole-side and self ranges take every legal target. Single-aim ranges need exactly one
        // target whose actor id and side both match a legal choice. Any other range is rejected.
        switch (command.originRange)
        {
            case AttackRange.AllEnemy:
            case AttackRange.AllFriend:
            case AttackRange.Self:
                command.targets = legalTargets; break;
            case AttackRange.SingleEnemy:
            case AttackRange.SectorEnemy:
            case AttackRange.CircleEnemy:
            case AttackRange.ThroughEnemy:
            case AttackRange.SingleFriend:
                if (targets.Length != 1) throw new InvalidDataException("请选择一个有效目标");
                Target aim = targets[0];
                if (aim == null) throw new InvalidDataException("请选择一个有效目标");
                Battler selected = legalTargets.SingleOrDefault(b =>
                    b.actorStat?.id == aim.actor && (b.battlerTeam == BattlerTeam.Player ? 0 : 1) == aim.side);
                if (selected == null) throw new InvalidDataException("目标目前不可选");
                // arenaAim is kept so QueueTurn can widen enemy area ranges around the chosen
                // battler.
                command.arenaAim = selected; command.targets = new List<Battler> { selected }; break;
            default: throw new InvalidDataException("当前执行端尚未接入手动范围选择");
        }
        return command;
    }
}
