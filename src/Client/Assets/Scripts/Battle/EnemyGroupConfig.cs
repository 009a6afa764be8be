/*
 * Flags an enemy group as boss or random and draws its bounds as a green editor wire box.
 */
using UnityEngine;

public class EnemyGroupConfig : MonoBehaviour
{
	public bool isBoss;

	public bool isRandom;

	public string youdiEnemyId;

	internal Vector3 size = new Vector3(5.6f, 5.6f, 1f);

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(base.transform.position, size);
	}
}
