/*
 * Serializable enemy command entry: animation type, attack range and animation object.
 */
using System;
using UnityEngine;

[Serializable]
public class EnemyCommandConfig
{
	public AnimType animType;

	public AttackRange attackRange;

	public GameObject animObj;
}
