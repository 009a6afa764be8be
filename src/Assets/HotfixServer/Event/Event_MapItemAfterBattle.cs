/*
 * Gives a wreck item when touched. GrantAffixEquipment is asked for getItemId with affixId,
 * enemyLevel and enemyLegend, and the first element of the returned list is used. Items that
 * ItemUtil treats as human items go into the player's inventory. Anything else goes into the cargo
 * of the first tank that can take it. On success the object is destroyed after the message closes.
 * On failure the game is unpaused and a network tip is shown, leaving the object in place to be
 * touched again.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_MapItemAfterBattle : MonoBehaviour, I_Event
{
    public string getItemId;
    public string affixId;
    public int enemyLevel;
    public int enemyLegend;
    UnityAction onFinish;

    public void ExcuteEvent(UnityAction onFinish)
    {
        GameManager.GetInstance().isPause = true;
        this.onFinish = onFinish;
        // The dictionary indexer throws KeyNotFoundException if getItemId is not in the table.
        var itemData = DataUtil.itemDataDic[getItemId];
        string content = null;
        if (ItemUtil.IsHumanItem(itemData.itemType))
        {
            ItemUtil.GrantAffixEquipment("wreck", getItemId, affixId, enemyLevel, enemyLegend,
                list =>
                {
                    var item = list[0];
                    ItemUtil.AddItemInstanceToPlayer(item);
                    content = $"从残骸中发现了{item.GetShowName()}！";
                    AsidePanel.GetInstance().Open(content, () => { }, () =>
                    {
                        AsidePanel.GetInstance().Close();
                        gameObject.SetActive(false);
                        Destroy(gameObject);
                        GameManager.GetInstance().isPause = false;
                    }, true);
                },
                () =>
                {
                    GameManager.GetInstance().isPause = false;
                    TorsaVia.HotfixBridge.Tip("网络异常，未能取得物品，请稍后再试");
                });
            return;
        }

        // Chosen before the grant request, so the tank is the one that could take items at touch
        // time.
        var tankStat = SaveManager.GetSavePlayer().GetFirstTankCanTakeItem();
        ItemUtil.GrantAffixEquipment("wreck", getItemId, affixId, enemyLevel, enemyLegend,
            list =>
            {
                var item = list[0];
                if (tankStat != null)
                {
                    tankStat.items.Add(item);
                    SaveManager.GetSavePlayer().OnTujianItem(item);
                    // The cargo changed, so the movement limit is recalculated.
                    GameManager.GetInstance().UpdateTankMoveLimit();
                    content = $"从残骸中发现了{item.GetShowName()}！\n放到了{StringUtil.GetTankName(tankStat.id)}的货仓！";
                    AudioSEManager.GetInstance().OnUpdownTank();

                    AsidePanel.GetInstance().Open(content, () => { }, () =>
                    {
                        AsidePanel.GetInstance().Close();
                        gameObject.SetActive(false);
                        Destroy(gameObject);
                        GameManager.GetInstance().isPause = false;
                    }, true);
                }
                else
                {
                    // With no tank to take it, the item is not stored here and the object stays
                    // active, so the wreck can be touched again.
                    content = $"从残骸中发现了{item.GetShowName()}！\n但无战车货仓放置，只好放在了地上！";
                    AsidePanel.GetInstance().Open(content, () => { }, () =>
                    {
                        AsidePanel.GetInstance().Close();
                        GameManager.GetInstance().isPause = false;
                    }, true);
                }
            },
            () =>
            {
                GameManager.GetInstance().isPause = false;
                TorsaVia.HotfixBridge.Tip("网络异常，未能取得物品，请稍后再试");
            });
    }
}
