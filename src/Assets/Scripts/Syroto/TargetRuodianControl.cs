/*
 * Shows a six-entry weakness panel for an enemy target, but only when the acting battler is on the
 * player team and has skill "hunter_0004", and the target is an enemy with an EnemyConfig. Each
 * child holds a TargetRuodianItem, and its enableIndex comes from one defense value passed through
 * GetEnableIndex.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetRuodianControl:MonoBehaviour
{
	//显示并初始化有关参数
	public void InitUserAndTarget(Battler user,Battler target)
	{
		bool visible=false;
		if(user!=null&&user.battlerTeam==BattlerTeam.Player&&user.actorStat.HasSkill("hunter_0004")
			&&target!=null && target.battlerTeam==BattlerTeam.Enemy)
		{
			visible=true;
		}
		//判断是否有弱点
		if(visible && target.enemyConfig==null)
		{
			// With no EnemyConfig there are no defense values to read, so the panel stays hidden.
			visible=false;
		}
		gameObject.SetActive(visible);
		//如果显示的话更新弱点面板
		if(visible)
		{
			// The child order is fixed: 0 fire, 1 ice, 2 electricity, 3 sound, 4 gas, 5 laser. The
			// panel needs at least six children.
			EnemyConfig enemyConfig=target.enemyConfig;
			transform.GetChild(0).GetComponent<TargetRuodianItem>().enableIndex=GetEnableIndex(enemyConfig.defFire);
			transform.GetChild(1).GetComponent<TargetRuodianItem>().enableIndex=GetEnableIndex(enemyConfig.defIce);
			transform.GetChild(2).GetComponent<TargetRuodianItem>().enableIndex=GetEnableIndex(enemyConfig.defElectricity);
			transform.GetChild(3).GetComponent<TargetRuodianItem>().enableIndex=GetEnableIndex(enemyConfig.defSound);
			transform.GetChild(4).GetComponent<TargetRuodianItem>().enableIndex=GetEnableIndex(enemyConfig.defGas);
			transform.GetChild(5).GetComponent<TargetRuodianItem>().enableIndex=GetEnableIndex(enemyConfig.defLaser);
		}
		else
		{
			// Items are reset to -1 even while hidden, so stale blinking cannot show when the
			// panel is next activated.
			transform.GetChild(0).GetComponent<TargetRuodianItem>().enableIndex=-1;
			transform.GetChild(1).GetComponent<TargetRuodianItem>().enableIndex=-1;
			transform.GetChild(2).GetComponent<TargetRuodianItem>().enableIndex=-1;
			transform.GetChild(3).GetComponent<TargetRuodianItem>().enableIndex=-1;
			transform.GetChild(4).GetComponent<TargetRuodianItem>().enableIndex=-1;
			transform.GetChild(5).GetComponent<TargetRuodianItem>().enableIndex=-1;
		}
	}
	
	/// <summary>
	/// Maps a defense value to a blink index. 512 or more gives 3, 256..511 gives 2, -255..255
	/// gives -1 (nothing shown), -511..-256 gives 1, and -512 or less gives 0. For example, 300
	/// yields 2 and -300 yields 1.
	/// </summary>
	public static int GetEnableIndex(int value)
	{
		if(value>=512)
		{
			return 3;
		}
		else if(value>=256)
		{
			return 2;
		}
		else if(value>-256)
		{
			return -1;
		}
		else if(value>-512)
		{
			return 1;
		}
		else
		{
			return 0;
		}
	}
}
