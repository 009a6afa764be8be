/*
 * Computes the outcome of one hit or heal against a defending battler and packs it into a
 * DamageResult. The value constructor only applies type resistance and world boss failure effects
 * to an amount it is given. The command constructor rolls hit or miss and derives defense and
 * attack from the command's item or team. It then runs CalcDamage, which layers hit/miss scaling,
 * a random spread, critical rolls, shields and a long chain of buff and affix adjustments. Both
 * constructors skip the calculation during arena visual replays.
 */
using TorsaVia.WorldBoss;
using UnityEngine;

public class DamageInput
{
	/// <summary>
	/// Attack after the item lookup and attack hooks; the command constructor sets it and
	/// CalcDamage consumes it.
	/// </summary>
	public int atk;

	/// <summary>
	/// Defense after the buff chain; CalcDamage raises it to at least 1 before halving it.
	/// </summary>
	public int def;

	/// <summary>
	/// Attacker hit and defender miss stats; in CalcDamage each point of difference scales damage
	/// by 2%.
	/// </summary>
	public int hit;

	public int miss;

	/// <summary>
	/// Damage type used for resistance; for player items buffs can make it differ from originType,
	/// which follows the item's attack property.
	/// </summary>
	public DamageType type;

	public DamageType originType;

	public BattleCommand bc;

	public Battler atker;

	public Battler defer;

	public bool isMiss;

	public bool isBaoji;

	public bool isSuperCritical;

	public bool isShieldBroken;

	public bool forcePartBreak;

	public int healTargetPending;

	public int damage = -1;

	/// <summary>
	/// -1 means no fixed value; a non-negative value replaces the computed damage near the end of
	/// CalcDamage and suppresses the poshi and xinyan affixes and the super-critical flag.
	/// </summary>
	public int fixedDamage = -1;

	/// <summary>
	/// Wraps an amount that is already computed. In arena visual replay the amount is kept as
	/// given; otherwise resistance and world boss failure effects apply and the result is clamped
	/// to 0.
	/// </summary>
	public DamageInput(int damage, Battler atker, Battler defer, DamageType type)
	{
		this.type = type;
		originType = type;
		this.atker = atker;
		this.defer = defer;
		this.damage = damage;
		if (BattleManager.IsArenaVisualReplay)
		{
			return;
		}
		CalcDamageForType();
		this.damage = WorldBossFailureEffects.Damage(this.damage, atker, type);
		if (this.damage < 0)
		{
			this.damage = 0;
		}
	}

	/// <summary>
	/// Scales damage by the defender's resistance to the current type; heals and non-positive
	/// amounts pass through unchanged.
	/// </summary>
	private void CalcDamageForType()
	{
		if (type == DamageType.Heal)
		{
			return;
		}
		if (damage <= 0)
		{
			return;
		}
		int res = defer.GetRes(type);
		// Each resistance point removes 1/512 of the damage and the devour resistance multiplies
		// on top: res 128 with devour 0.2 gives 0.75 × 0.8 = 0.6, so 200 becomes 120; negative
		// resistance gives a factor above 1.
		float resFactor = 1f - (float)res / 512f;
		resFactor *= 1f - EquipmentDevourCombat.Resistance(defer, type);
		// The cast truncates, so 0.6 × 199 = 119.4 yields 119.
		damage = (int)(resFactor * (float)damage);
	}

	public DamageInput(BattleCommand bc, Battler defer, DamageType damageType = DamageType.Normal)
	{
		this.bc = bc;
		atker = bc.user;
		this.defer = defer;
		// Replays take no random rolls and leave damage at 0.
		if (bc.arenaReplay || BattleManager.IsArenaVisualReplay)
		{
			type = (originType = damageType);
			damage = 0;
			return;
		}
		// Poying ammo deals nothing unless the target is a fixed world boss and the campaign has
		// not ended.
		if (BattleTuning.IsPoyingAmmoId(bc.itemInstance?.id) && (!WorldBossBattle.IsFixed(defer) || WorldBossPhaseTwoBag.CampaignEnded))
		{
			damage = 0;
			atk = 0;
			return;
		}
		bc.wbPoyingScope?.Refresh();
		float hitRate = 0f;
		// Without an attacker the base chance is 1 minus the defender's miss rate; e.g. hit rate
		// 0.95 against miss rate 0.1 gives 0.85 before the devour bonus.
		hitRate = ((atker != null) ? (atker.GetHitRate() - defer.GetMissRate(bc)) : (1f - defer.GetMissRate(bc)));
		hitRate += EquipmentDevourCombat.Hit(atker, defer, bc);
		// The roll is skipped, so the hit lands, only when a player-team attacker strikes a fixed
		// world boss; otherwise a roll at or above hitRate is a miss and CalcDamage never runs.
		if ((!WorldBossBattle.IsFixed(defer) || !(atker != null) || atker.battlerTeam != BattlerTeam.Player) && !(Random.Range(0f, 1f) < hitRate))
		{
			isMiss = true;
			damage = 0;
		}
		else
		{
			def = WorldBossFailureEffects.Defense(defer.GetDef(), defer);
			def = BuffUtil.ningsong(def, atker, this.defer);
			def = BuffUtil.affix_wangqie(def, atker, this.defer);
			def = BuffUtil.zhongGangdan(def, atker, this.defer);
			def = BuffUtil.maxieer2(def, this.defer);
			// A decisive roll zeroes defense, but CalcDamage still subtracts 1 unless the crimson
			// trait or a defense-ignoring break benefit applies.
			forcePartBreak = WorldBossVehicleSkins.RollDecisive(bc);
			if (forcePartBreak)
			{
				def = 0;
			}
			hit = bc.user.GetHit();
			miss = defer.GetMiss();
			// A non-zero atkFix replaces the whole attack lookup below.
			if (bc.atkFix == 0)
			{
				if (bc.team == BattlerTeam.Player)
				{
					if (bc.itemInstance != null)
					{
						ItemData data;
						// An item id with no config still resolves as a Normal hit with 0 attack,
						// so the turn can continue.
						if (!DataUtil.TryGetItemData(bc.itemInstance.id, out data))
						{
							type = DataUtil.GetDamageType(AttackProperty.Normal);
							originType = type;
							atk = 0;
							Debug.LogWarning("[Battle] ★伤害来源道具无配置 id=" + bc.itemInstance.id + "（多因两端热更版本不一致）→ 本招按 0 伤害结算，回合继续流转");
						}
						else
						{
							type = BuffUtil.GetDamageType(data, bc.itemInstance, bc.user);
							originType = DataUtil.GetDamageType(data.attackProperty);
							if (data.itemType == ItemType.HumanWeapon)
							{
								atk = bc.user.GetAtkByHumanWeapon(data, bc.itemInstance);
								atk = BuffUtil.zisekutou(atk, atker);
							}
							else if (data.itemType == ItemType.TankMain || data.itemType == ItemType.TankSecond || data.itemType == ItemType.TankSpecial)
							{
								atk = EquipmentDevourCombat.Attack(data, bc.itemInstance);
							}
							else if (data.itemType == ItemType.HumanBattle)
							{
								atk = data.value;
							}
							else if (data.itemType == ItemType.TankAmmo)
							{
								// Ammo takes its attack from the item in the user's first tank
								// hole; with no tank stat, no holes or an unknown item it deals 0.
								ItemInstance itemInstance = ((bc.user.tankStat != null && bc.user.tankStat.holes != null) ? bc.user.tankStat.holes[0] : null);
								if (itemInstance != null && DataUtil.TryGetItemData(itemInstance.id, out var data2))
								{
									atk = EquipmentDevourCombat.Attack(data2, itemInstance);
								}
								else
								{
									atk = 0;
									Debug.LogWarning("[Battle] ★弹药指令找不到主炮（已下车/主炮穴空）→ 0 伤害，回合继续：" + bc.user.name);
								}
								// The ammo side effect runs even when no main gun was found.
								HandleUsingTankAmmo(atker, data);
							}
							// Only player item attacks with config can get a fixed value; every
							// other path leaves fixedDamage at -1.
							fixedDamage = ResolveBonusFixedDamage(data);
						}
					}
					else
					{
						type = DataUtil.GetDamageType(AttackProperty.Normal);
						originType = type;
						atk = bc.user.GetAtkByHumanWeapon(null, null);
					}
				}
				else if (bc.team == BattlerTeam.Enemy)
				{
					// Enemy commands use the caller's damageType and the enemy attack stat.
					type = damageType;
					originType = type;
					atk = bc.user.GetEnemyAtk();
				}
			}
			else
			{
				atk = bc.atkFix;
			}
			// These attack and buff hooks run after both the lookup path and the atkFix path.
			atk = TankChargeAffixes.WeaponAttack(atk, bc);
			BuffUtil.dadengtoukui(atker, defer, bc);
			CalcDamage();
			damage = WorldBossBreakBenefits.Amplify(damage, bc, defer);
		}
	}

	/// <summary>
	/// Shallow copy via MemberwiseClone, so bc, atker and defer are shared with this instance.
	/// Damage is halved by integer division (7 becomes 3) and every special flag, the fixed value
	/// and the pending heal are cleared, so the follow-up is a plain hit.
	/// </summary>
	internal DamageInput DevourFollowUp()
	{
		DamageInput damageInput = (DamageInput)MemberwiseClone();
		damageInput.damage = damage / 2;
		damageInput.isBaoji = false;
		damageInput.isSuperCritical = false;
		damageInput.forcePartBreak = false;
		damageInput.isShieldBroken = false;
		damageInput.fixedDamage = -1;
		damageInput.healTargetPending = 0;
		return damageInput;
	}

	private void HandleUsingTankAmmo(Battler atker, ItemData itemData)
	{
		// Only the item id am_0001 adds usingTiedan, with argument 1, to the attacker; other ammo
		// has no side effect here.
		if (itemData.id.Equals("am_0001"))
		{
			atker.AddBuff(BuffID.usingTiedan, 1);
		}
	}

	/// <summary>
	/// Turns atk, def, hit and miss into final damage. The scaling steps are skipped once damage
	/// reaches 0, but the buff, affix, resistance and fixed-value steps after the shield run on
	/// every path.
	/// </summary>
	private void CalcDamage()
	{
		if (def <= 0)
		{
			def = 1;
		}
		// Example: atk 100 and def 40 give reduction 20 and base damage 80; def 0 or 1 is treated
		// as 1 and still removes 1.
		int defReduction = def / 2;
		if (defReduction <= 0)
		{
			defReduction = 1;
		}
		// Either exception removes the reduction entirely, so base damage equals atk.
		if ((forcePartBreak && WorldBossVehicleSkins.TraitChance(bc, "crimson") > 0) || WorldBossBreakBenefits.IgnoresDefense(bc, defer))
		{
			defReduction = 0;
		}
		damage = atk - defReduction;
		if (damage > 0)
		{
			// With hit 60 and miss 50 the factor is 1.2, so 80 becomes 96; the clamp is reached
			// once the stat gap is 38 either way.
			float hitFactor = 1f + (float)(hit - miss) * 0.02f;
			if (hitFactor < 0.24f)
			{
				hitFactor = 0.24f;
			}
			else if (hitFactor > 1.76f)
			{
				hitFactor = 1.76f;
			}
			damage = (int)(hitFactor * (float)damage);
		}
		if (damage > 0)
		{
			// Unity's float Random.Range includes both ends, so the spread is 80% to 120%.
			float randomFactor = Random.Range(0.8f, 1.2f);
			damage = (int)(randomFactor * (float)damage);
		}
		if (atker != null && damage > 0)
		{
			float rateForCommand = atker.GetBaojiRateForCommand(bc);
			rateForCommand += EquipmentDevourCombat.Crit(atker, defer, bc);
			// No roll is made when the rate is 0 or less and no critical is guaranteed, so
			// MUST_BAOJI only forces a critical once this check passes.
			if (rateForCommand > 0f || WorldBossBreakBenefits.GuaranteedCritical(bc, defer))
			{
				float roll = Random.Range(0f, 1f);
				if (GameSetting.MUST_BAOJI || WorldBossBreakBenefits.GuaranteedCritical(bc, defer) || roll < rateForCommand)
				{
					isBaoji = true;
					float skinBonus = WorldBossVehicleSkins.CriticalDamageBonus(bc);
					float critMultiplier = atker.GetBaoshangRate() + skinBonus;
					if (skinBonus > 0f)
					{
						BattleCombatText.TriggerVehicleSkin(atker, "skin_hu_baoshang");
					}
					// Convert.ToInt32 rounds to nearest, ties to even, unlike the truncating casts
					// elsewhere: 95 × 1.5 = 142.5 becomes 142.
					damage = System.Convert.ToInt32((float)damage * critMultiplier);
					// Snapshot of the critical result, so any later increase from chaohui or the
					// super-critical skin can be detected.
					int critDamage = damage;
					damage = BattleCombatText.Changed(atker, "affix_chaohui", damage, BuffUtil.affix_chaohui(damage, atker));
					WorldBossVehicleSkins.ApplySuperCritical(this);
					if (fixedDamage < 0 && damage > critDamage)
					{
						isSuperCritical = true;
						BattleCombatText.SuperCritical(atker);
					}
				}
			}
		}
		if (damage > 0 && defer.GetBuffNum(BuffID.fangyu) != null)
		{
			damage = (int)(0.5f * (float)damage);
		}
		if (damage > 0 && defer.UsesActorBattleRules && defer.tankStat != null)
		{
			damage = (int)(BattleTuning.PlayerTankDamageScale * (float)damage);
		}
		if (damage > 0 && defer.battlerTeam == BattlerTeam.Enemy && !defer.UsesActorBattleRules && defer.enemyConfig.battlerType == BattlerType.Tank)
		{
			damage = (int)(BattleTuning.EnemyTankDamageScale * (float)damage);
		}
		if (damage > 0)
		{
			// A shield smaller than the hit breaks and absorbs all of it; otherwise damage drops
			// to 60%. With shield 50, a hit of 80 becomes 0 and breaks it, while 40 becomes 24.
			int shield = defer.GetShield();
			if (shield > 0)
			{
				if (damage > shield)
				{
					damage = 0;
					isShieldBroken = true;
					defer.OnShieldBroken();
				}
				else
				{
					damage = (int)(0.6f * (float)damage);
				}
			}
		}
		damage = BuffUtil.damageResist(damage, atker, defer);
		damage = BuffUtil.damageGoldLegendFix(damage, atker, defer);
		damage = BuffUtil.damageFixByGameDifficulty(damage, atker, defer);
		damage = BuffUtil.wanbahua3(damage, atker, defer);
		damage = BuffUtil.bahuajia(damage, defer);
		// Type resistance for command hits is applied here, after shields and buff adjustments.
		CalcDamageForType();
		damage = WorldBossFailureEffects.Damage(damage, atker, type);
		damage = BattleCombatText.Changed(atker, "affix_yuqiang", damage, BuffUtil.affix_yuqiang(damage, atker, defer));
		damage = BattleCombatText.Changed(atker, "affix_xiangong", damage, BuffUtil.affix_xiangong(damage, atker, defer));
		if (fixedDamage < 0)
		{
			damage = BattleCombatText.Changed(atker, "affix_poshi", damage, BuffUtil.affix_poshi(damage, atker, defer));
			damage = BattleCombatText.Changed(atker, "affix_xinyan", damage, BuffUtil.affix_xinyan(damage, atker, defer));
		}
		if (bc != null && bc.originType == BattleCommanType.TankAmmo && BattleTuning.IsPoyingAmmo(bc.originId))
		{
			damage = BattleCombatText.Changed(atker, "affix_poying", damage, BuffUtil.affix_poying(damage, atker, defer));
		}
		damage = BattleCombatText.Changed(atker, "affix_saoshe", damage, BuffUtil.affix_saoshe(damage, bc, atker, defer));
		damage = BuffUtil.jiang(damage, atker);
		damage = BuffUtil.liudan(damage, bc);
		damage = BuffUtil.damageFix(damage, bc);
		damage = BuffUtil.sleep(damage, defer);
		damage = BuffUtil.banshouluanwu(damage, defer, atker);
		// Critical-only hooks; the last three act on the defender and do not change damage here.
		if (isBaoji)
		{
			damage = BattleCombatText.Changed(atker, "affix_zhennv", damage, BuffUtil.affix_zhennv(damage, atker, defer, bc));
			BuffUtil.affix_jichou2(defer);
			BuffUtil.legend_jichou2(defer);
			BuffUtil.jiakechong(defer);
		}
		BuffUtil.shajiaoBlade(atker, defer);
		BuffUtil.affix_fanji(atker, defer);
		damage = TankChargeAffixes.AmmoDamage(damage, bc);
		// A fixed value overrides everything above, but the rolls, flags and buff side effects
		// above have already happened.
		if (fixedDamage >= 0)
		{
			damage = fixedDamage;
		}
		if (damage < 0)
		{
			damage = 0;
		}
		damage = BuffUtil.affixProc(damage, atker, defer, this);
		damage = WorldBossVehicleSkins.ApplyDesertDamage(damage, atker, type);
	}

	/// <summary>
	/// 道具带攻击来源标签（bonusDamageTag）时，当前关卡标签以它开头才取这把武器的固定值。
	/// defer 必须是敌人；不满足时返回 -1，走原本的结算。
	/// </summary>
	private int ResolveBonusFixedDamage(ItemData itemData)
	{
		if (itemData == null)
		{
			return -1;
		}
		string bonusTag = itemData.bonusDamageTag;
		if (string.IsNullOrEmpty(bonusTag))
		{
			return -1;
		}
		if (defer == null || defer.battlerTeam != BattlerTeam.Enemy)
		{
			return -1;
		}
		string tag = BattleRules.Tag;
		if (string.IsNullOrEmpty(tag))
		{
			return -1;
		}
		// The ordinal prefix match is case-sensitive: bonus tag ab matches stage tag abc but not
		// ABC.
		if (!tag.StartsWith(bonusTag, System.StringComparison.Ordinal))
		{
			return -1;
		}
		return PickBonusValue(itemData.bonusDamageValues);
	}

	/// <summary>
	/// values 用","分隔时每发在里面随机挑一个，比如 1200,1500,2000,2500,3500 就是 "1200-3500 的固定伤害
	/// 随机"。解析不出来就返回 -1，调用方会退回原本的结算，不会一发变 0。
	/// </summary>
	private static int PickBonusValue(string values)
	{
		if (string.IsNullOrEmpty(values))
		{
			return -1;
		}
		// ASCII comma, full-width comma, slash and pipe all separate values.
		string[] parts = values.Split(new char[4] { ',', '，', '/', '|' });
		int count = 0;
		int[] parsed = new int[parts.Length];
		for (int i = 0; i < parts.Length; i++)
		{
			int result;
			// Unparseable, zero and negative entries are dropped, so 0,x,300 always yields 300.
			if (int.TryParse(parts[i].Trim(), out result) && result > 0)
			{
				parsed[count] = result;
				count++;
			}
		}
		if (count == 0)
		{
			return -1;
		}
		// The int overload of Random.Range excludes its max, so each kept value is equally likely.
		return parsed[Random.Range(0, count)];
	}

	public void AfterApplyDamage()
	{
		_ = isShieldBroken;
	}

	public DamageResult ToResult()
	{
		// Null battlers become empty unit keys; isBaoji is reported as isCrit.
		return new DamageResult
		{
			fromUnit = ((atker != null) ? BattleUnitId.KeyOf(atker) : ""),
			toUnit = ((defer != null) ? BattleUnitId.KeyOf(defer) : ""),
			isMiss = isMiss,
			isCrit = isBaoji,
			isSuperCritical = isSuperCritical,
			isShieldBroken = isShieldBroken,
			forcePartBreak = forcePartBreak,
			finalDamage = damage,
			healPending = healTargetPending,
			damageType = type,
			originType = originType
		};
	}
}
