/*
 * Keeps a JSON-backed ledger of arena teams and match results, and runs one match at a time. Start
 * picks a defender and holds it as the pending match. Complete scores that match with an Elo
 * update, appends the result and saves. Cancel drops it without saving. Every save writes the
 * whole state, and a failed save rolls back the in-memory change before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

// 天梯账本。参赛阵容、战报、Elo 和每日 20 场上限由本账本持久化和校验。
internal sealed class HunterArenaLedger
{
  internal const int DailyLimit = 20;
  internal const int InitialScore = 800;

  [Serializable]
  internal sealed class Team
  {
    public long id;
    public string name;
    public string snapshot;
    public double power;
    public int tactic;
    public int score = InitialScore;
    public TorsaVia.WorldBoss.WbVehicleSkin[] skins;
  }

  [Serializable]
  internal sealed class Result
  {
    public string id;
    public string day;
    public long attackerId;
    public long defenderId;
    public string opponent;
    public Outcome outcome;
    public int score;
    public int delta;
    public int rounds;
    public long damage;
    public long received;
    public string report;
  }

  internal sealed class Match
  {
    internal string Id = Guid.NewGuid().ToString("N");
    internal string Day;
    internal Team Attacker;
    internal Team Defender;
    internal int AttackerScore;
    internal int DefenderScore;
    internal int Tactic;
  }

  internal enum Outcome { Draw, Win, Loss }

  private sealed class State
  {
    public List<Team> teams = new List<Team>();
    public List<Result> results = new List<Result>();
  }

  private readonly string file;
  private readonly State state;
  private readonly Func<DateTimeOffset> clock;
  private Match pending;

  internal HunterArenaLedger(string file, Func<DateTimeOffset> clock = null)
  {
    this.file = file;
    this.clock = clock ?? (() => DateTimeOffset.UtcNow);
    // Loaded scores are raised to at least InitialScore, matching the floor that Complete applies.
    state = File.Exists(file)
      ? JsonConvert.DeserializeObject<State>(File.ReadAllText(file))
      : new State();
    foreach (var team in state.teams)
      team.score = Math.Max(InitialScore, team.score);
  }

  internal string Day
  {
    // The date is taken at UTC+8, so the daily count resets at 16:00 UTC.
    get { return clock().ToOffset(TimeSpan.FromHours(8)).ToString("yyyy-MM-dd"); }
  }

  internal IReadOnlyList<Team> Teams { get { return state.teams; } }

  internal int Remaining(long id)
  {
    return DailyLimit - state.results.Count(r => r.attackerId == id && r.day == Day);
  }

  internal Result Latest(long id)
  {
    return state.results.LastOrDefault(r => r.attackerId == id);
  }

  internal void SaveTeam(Team team)
  {
    if (team == null || team.id <= 0 || string.IsNullOrEmpty(team.snapshot) || !(team.power > 0))
      throw new ArgumentException("参赛阵容无效");
    // Replacing a team mid-match would leave the pending match holding the old object, whose score
    // Complete then updates.
    if (pending != null) throw new InvalidOperationException("对局进行中");

    int index = state.teams.FindIndex(t => t.id == team.id);
    Team old = index < 0 ? null : state.teams[index];
    // Any score sent by the caller is ignored; an existing team keeps its rating and a new one
    // starts at 800.
    team.score = old != null ? old.score : InitialScore;
    if (old == null) state.teams.Add(team);
    else state.teams[index] = team;
    try { Save(); }
    catch
    {
      if (old == null) state.teams.Remove(team);
      else state.teams[index] = old;
      throw;
    }
  }

  internal Match Start(long attackerId, int tactic)
  {
    if (pending != null) throw new InvalidOperationException("上一场还在进行中");
    var day = Day;
    var played = state.results.Where(r => r.attackerId == attackerId && r.day == day).ToList();
    if (played.Count >= DailyLimit) throw new InvalidOperationException("今日 20 场排位已打完");
    // Single throws if the attacker is not registered.
    var attacker = state.teams.Single(t => t.id == attackerId);
    // A candidate must be within 200 points and within a 1.6 power ratio; for example, power 1000
    // against 1500 gives 1.5 and passes.
    var defender = state.teams.Where(t => t.id != attackerId
        && Math.Abs(t.score - attacker.score) <= 200
        && PowerGap(attacker, t) <= 1.6)
      .OrderBy(t => played.Count(r => r.defenderId == t.id))
      .ThenBy(t => Math.Abs(t.score - attacker.score) / 200)
      .ThenBy(t => PowerGap(attacker, t))
      .ThenBy(t => Math.Abs(t.score - attacker.score))
      .ThenBy(t => t.id)
      .FirstOrDefault();
    if (defender == null) throw new InvalidOperationException("暂时没有实力接近的排位对手");
    pending = new Match {
      Day = day,
      Attacker = attacker,
      Defender = defender,
      Tactic = tactic,
      AttackerScore = attacker.score,
      DefenderScore = defender.score
    };
    return pending;
  }

  internal Result Complete(string id, Outcome outcome, int rounds, long damage,
    long received, string report)
  {
    // A repeated call with an already recorded id returns the stored result instead of scoring the
    // match twice.
    var done = state.results.Find(r => r.id == id);
    if (done != null) return done;
    if (pending == null || pending.Id != id) throw new InvalidOperationException("对局不存在");
    var match = pending;
    // Example: attacker 800 and defender 1000 give expected 1/(1+10^0.5) ≈ 0.24. A win adds
    // round(24 × 0.76) = 18, for a score of 818. A loss gives 800 − 6 = 794, which is clamped back
    // to 800 with a delta of 0.
    var expected = 1 / (1 + Math.Pow(10, (match.DefenderScore - match.AttackerScore) / 400.0));
    var actual = outcome == Outcome.Win ? 1 : outcome == Outcome.Loss ? 0 : 0.5;
    var after = Math.Max(InitialScore, match.AttackerScore + (int)Math.Round(24 * (actual - expected)));
    var result = new Result {
      id = id,
      day = match.Day,
      attackerId = match.Attacker.id,
      defenderId = match.Defender.id,
      opponent = match.Defender.name,
      outcome = outcome,
      score = after,
      delta = after - match.AttackerScore,
      rounds = rounds,
      damage = damage,
      received = received,
      report = report
    };
    match.Attacker.score = after;
    state.results.Add(result);
    try { Save(); }
    catch
    {
      state.results.RemoveAt(state.results.Count - 1);
      match.Attacker.score = match.AttackerScore;
      throw;
    }
    // Pending is cleared only after a successful save, so a failed Complete can be retried with
    // the same id.
    pending = null;
    return result;
  }

  internal void Cancel(string id)
  {
    // A mismatched id is ignored, and nothing is written to disk.
    if (pending != null && pending.Id == id) pending = null;
  }

  private static double PowerGap(Team a, Team b)
  {
    // The result is always at least 1; division by zero is excluded for teams saved through
    // SaveTeam, which requires positive power.
    return Math.Max(a.power, b.power) / Math.Min(a.power, b.power);
  }

  private void Save()
  {
    var next = file + ".next";
    // The state is written to a side file first, so an interrupted write cannot truncate the
    // existing ledger; Replace then swaps it in.
    File.WriteAllText(next, JsonConvert.SerializeObject(state));
    if (File.Exists(file)) File.Replace(next, file, null);
    else File.Move(next, file);
  }
}
