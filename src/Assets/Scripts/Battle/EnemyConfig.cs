/*
 * Holds an enemy's configured stats, per-element defenses, drops, start buffs and sprites on a
 * scene component, with small lookups over them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class EnemyConfig : MonoBehaviour
{
	public string id;

	public int level;

	public int hpMax;

	public int atk;

	public int def;

	public int speed;

	public int hit;

	public int miss;

	public int shiled;

	public int defFire;

	public int defIce;

	public int defElectricity;

	public int defSound;

	public int defGas;

	public int defLaser;

	public int exp;

	public int gold;

	public bool isBoss;

	public BattlerType battlerType;

	public float missRate = 0.05f;

	public float baojiRate = 0.05f;

	public int commandTimers = 1;

	public List<GameObject> enemyActionObj;

	public List<EnemyGetItem> getItemList;

	public List<StringIntConfig> startBuff;

	public Sprite[] spriteArr;

	public Sprite GetSprite()
	{
		return base.gameObject.GetComponent<SpriteRenderer>().sprite;
	}

	internal string GetRandomItem()
	{
		// Picks one drop entry uniformly and rolls its rate once, so entries rated 0.5 and 0.1
		// give an overall chance of 0.3; returns null on no entries or a failed roll.
		if (getItemList == null || getItemList.Count == 0)
		{
			return null;
		}
		EnemyGetItem enemyGetItem = getItemList[Random.Range(0, getItemList.Count)];
		if (Random.Range(0f, 1f) < enemyGetItem.rate)
		{
			return enemyGetItem.id;
		}
		return null;
	}

	internal int GetRes(DamageType type)
	{
		// Types other than the six elements, such as Normal, have no defense and return 0.
		switch (type)
		{
		case DamageType.Fire:
			return defFire;
		case DamageType.Ice:
			return defIce;
		case DamageType.Electricity:
			return defElectricity;
		case DamageType.Sound:
			return defSound;
		case DamageType.Gas:
			return defGas;
		case DamageType.Laser:
			return defLaser;
		default:
			return 0;
		}
	}

	internal int GetSpeed(Battler battler)
	{
		// Base speed is passed through legend_gaosu for the given battler.
		int res = speed;
		return BuffUtil.legend_gaosu(battler, res);
	}
}
