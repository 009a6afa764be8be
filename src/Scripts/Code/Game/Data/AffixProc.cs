/*
 * Keeps a process-wide registry of affix proc settings, seeded from a built-in list by the static
 * constructor. Rebuild clones each built-in entry into both a list and an id-keyed dictionary, so
 * the two always hold the same instances. Get and GetOrCreate read or extend that registry, and
 * WeightOf and RateOf turn an entry into a clamped weight and a clamped success rate.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// 战术词条判定配置。每条词条可以独立设置成功概率、伤害倍率、
/// 失败时回复目标已损耗量的百分比以及权重。
/// </summary>
public class AffixProcCfg {
	/// <summary>词条 ID（与 BuffID.* 对齐，例如 BuffID.affix_shane）。</summary>
	public string id;
	/// <summary>判定基础概率；不含星级折扣。</summary>
	public float baseRate;
	/// <summary>每过 1 星在 baseRate 上额外叠加的成功率（可为负）。</summary>
	public float ratePerStar;
	/// <summary>失败时回复目标"已损耗血量"的比例（0~1）。</summary>
	public float failHealTargetPct;

	/// <summary>
	/// Copies all seven fields into a new instance, so Rebuild's registry entries can be edited
	/// without touching the entries Builtins builds.
	/// </summary>
	public AffixProcCfg Clone() {
		return new AffixProcCfg {
			id = id,
			baseRate = baseRate,
			ratePerStar = ratePerStar,
			procDamageMult = procDamageMult,
			failDamageMult = failDamageMult,
			failHealTargetPct = failHealTargetPct,
			weight = weight,
		};
	}

	/// <summary>
	/// These defaults of 1 apply to entries made by GetOrCreate, which only sets id.
	/// </summary>
	public float procDamageMult = 1f;
	public float failDamageMult = 1f;
	public float weight = 1f;
}

/// <summary>
/// 进程内词条注册表。
/// </summary>
public static class AffixProc {
	/// <summary>
	/// _all and _dic share instances; Rebuild and GetOrCreate are the only methods here that add to
	/// them, and each adds to both.
	/// </summary>
	private static readonly List<AffixProcCfg> _all = new List<AffixProcCfg>();
	private static readonly Dictionary<string, AffixProcCfg> _dic = new Dictionary<string, AffixProcCfg>();

	static AffixProc() { Rebuild(); }

	/// <summary>
	/// Returns the internal list itself, not a copy.
	/// </summary>
	public static IList<AffixProcCfg> All { get { return _all; } }

	public static AffixProcCfg Get(string id) {
		if (string.IsNullOrEmpty(id)) return null;
		AffixProcCfg c;
		_dic.TryGetValue(id, out c);
		return c;
	}

	/// <summary>获取或创建。</summary>
	public static AffixProcCfg GetOrCreate(string id) {
		if (string.IsNullOrEmpty(id)) return null;
		AffixProcCfg c = Get(id);
		if (c != null) return c;
		// A new entry has baseRate 0 and ratePerStar 0, so RateOf gives 0 until those are set.
		c = new AffixProcCfg { id = id };
		_dic[id] = c;
		_all.Add(c);
		return c;
	}

	/// <summary>词条随机权重；未配置返回 1。</summary>
	public static float WeightOf(string id) {
		AffixProcCfg cfg = Get(id);
		if (cfg == null) return 1f;
		// A zero or negative weight yields 0, so the entry can carry no weight in a weighted pick.
		return cfg.weight <= 0f ? 0f : cfg.weight;
	}

	/// <summary>按星级折扣后的成功概率。</summary>
	public static float RateOf(AffixProcCfg cfg, int star) {
		if (cfg == null) return 0f;
		if (star < 0) star = 0;
		// Example: the built-in entry at star 5 gives 0.5 + 0.02 × 5 = 0.6; star -3 is treated as
		// 0, giving 0.5.
		float rate = cfg.baseRate + cfg.ratePerStar * star;
		if (rate < 0f) rate = 0f;
		if (rate > 1f) rate = 1f;
		return rate;
	}

	/// <summary>
	/// Drops every entry added by GetOrCreate and every runtime edit, then restores only the
	/// built-ins.
	/// </summary>
	public static void Rebuild() {
		_all.Clear();
		_dic.Clear();
		foreach (var b in Builtins()) {
			AffixProcCfg c = b.Clone();
			_dic[c.id] = c;
			_all.Add(c);
		}
	}

	private static List<AffixProcCfg> Builtins() {
		return new List<AffixProcCfg> {
			new AffixProcCfg {
				id = BuffID.affix_shane, baseRate = 0.5f, ratePerStar = 0.02f,
				procDamageMult = 3f, failHealTargetPct = 1f,
			},
		};
	}
}
