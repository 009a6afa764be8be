/*
 * Wraps one repairable thing for the repair list: either a tank chassis, held as a TankStat, or an
 * equipped item, held as an ItemInstance with the id of its tank. isDipan, set by whichever
 * constructor is used, decides which of the two fields GetTankEquipSituation reads and OnRepair
 * resets to OK.
 */
using UnityEngine;

[System.Serializable]
public class RepairListItem
{
    //dipan还是装甲或火炮
    public bool isDipan;
    public TankStat tankStat;
    public ItemInstance itemInstance;
    public string tankId;

    public RepairListItem(ItemInstance itemInstance,string tankId)
    {
        this.itemInstance = itemInstance;
        this.tankId = tankId;
        this.isDipan = false;
    }
    public RepairListItem( TankStat tankStat)
    {
        this.tankStat = tankStat; 
        this.tankId = tankStat.id;
        this.isDipan = true;
    }

    internal TankEquipSituation GetTankEquipSituation()
    {
        if (isDipan)
        {
            return tankStat.tankSituation;
        }
        else
        { 
            return itemInstance.tankSituation;
        }
    }

    internal void OnRepair()
    {
        if (isDipan)
        {
            tankStat.tankSituation = TankEquipSituation.OK;
        }
        else
        {
            itemInstance.tankSituation = TankEquipSituation.OK;
        }
    }
}
