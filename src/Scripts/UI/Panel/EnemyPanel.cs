/*
 * Holds one row of enemy data: the constructor takes the enemy id from a group config, looks up
 * that enemy's name and level, and keeps the group object's name as its id.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class EnemyListItem
{
	public EnemyListItem(EnemyGroupConfig enemyGroupConfig)
	{
		this.enemyId = enemyGroupConfig.youdiEnemyId;
		this.enemyName = StringUtil.GetNameById(this.enemyId);
		EnemyConfig enemyConfig = DataUtil.enemyConfigDic[this.enemyId];
		this.enemyLevel = enemyConfig.level;
		this.enemyGroupId = enemyGroupConfig.gameObject.name;
	}

	public string enemyId;

	public string enemyName;

	public int enemyLevel;

	public string enemyGroupId;
}
