/*
 * Serializable drop entry: an item id and its drop chance, 0.5 by default.
 */
using System;

[Serializable]
public class EnemyGetItem
{
	public string id;

	public float rate = 0.5f;
}
