/*
 * Makes sure the save holds a TankStat for tankId. There are three paths. If the stat already
 * exists, tank data is initialised only when nameDic has no entry for the id. In offline mode, a
 * new stat is created and added at once. In online mode, the stat is built locally and granted
 * through EquipmentGrantClient, and the callback adds and saves it only if nothing relevant
 * changed while the request was pending.
 */
using TorsaVia;
using UnityEngine;

public class TankDataFix : MonoBehaviour
{

	public string tankId;

	public int tankIndex;

	private void Start()
	{
		SavePlayer savePlayer = SaveManager.GetSavePlayer();
		if (savePlayer == null)
		{
			// With no loaded save there is nothing to repair, so the component does nothing.
			return;
		}
		TankStat tankStatById = savePlayer.GetTankStatById(tankId);
		if (tankStatById != null)
		{
			if (!savePlayer.nameDic.ContainsKey(tankId))
			{
				DataUtil.InitTankData(tankIndex, tankStatById);
			}
			return;
		}
		if (!SaveManager.OnlineMode)
		{
			// The offline path adds the stat without calling SaveManager.Save and without placing
			// the tank on the map.
			TankStat tankStat = new TankStat(tankId, false);
			if (!savePlayer.nameDic.ContainsKey(tankId))
			{
				DataUtil.InitTankData(tankIndex, tankStat);
			}
			savePlayer.tanks.Add(tankStat);
			return;
		}
		if (!SaveManager.SaveBelongsToCurrentAccount())
		{
			return;
		}
		GameManager game = GameManager.GetInstance();
		if (game == null)
		{
			return;
		}
		TankStat tank = new TankStat(tankId, false);
		DataUtil.InitTankData(tankIndex, tank);
		// Account, server, resume token and scene are captured now so the callback can tell
		// whether the session or scene changed before the grant answered.
		long account = NetSession.AccountId;
		int zone = NetSession.ServerId;
		string resume = NetSession.ResumeToken;
		string scene = game.activeGameSceneId;
		EquipmentGrantClient.GrantTankEquipment(tank, delegate(bool granted)
		{
			// The result is dropped in any of these cases: the component is gone or disabled, the
			// scene, save, account or session token differs, or a stat for tankId already exists.
			// The last check keeps a second grant from adding a duplicate tank.
			if (this == null || !base.isActiveAndEnabled || GameManager.GetInstance() != game || game.activeGameSceneId != scene || SaveManager.GetSavePlayer() != savePlayer || !SaveManager.SaveBelongsToCurrentAccount() || NetSession.AccountId != account || NetSession.ServerId != zone || NetSession.ResumeToken != resume || savePlayer.GetTankStatById(tankId) != null)
			{
				return;
			}
			if (!granted)
			{
				HotfixBridge.Tip("战车装备暂时无法同步，请重新进入地图后重试。");
				return;
			}
			// The new tank starts with full sp before it is added and saved.
			tank.sp = tank.GetSpMax();
			savePlayer.tanks.Add(tank);
			SaveManager.Save();
			// The tank is dropped onto the map only when its recorded location is the scene that
			// was active at request time.
			if (tank.locId == scene)
			{
				game.OnDownFromTank(new Vector3(tank.locX, tank.locY, 0f), tank.id, tank.dipanId, tank.directionRecord);
			}
		}, true);
	}
}
