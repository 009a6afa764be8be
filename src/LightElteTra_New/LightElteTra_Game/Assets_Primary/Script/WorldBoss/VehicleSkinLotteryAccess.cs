/*
 * Shows a choice panel with one entry per skin lottery pool and a final leave entry, and pauses
 * the game while it is open. Picking a pool closes the choices and opens that pool's lottery
 * panel, passing it the same close action as the leave entry. That close action closes the
 * choices, unpauses unless the battle scene is busy, and then calls finished. Returns false with
 * no side effects when the feature is off or either singleton is missing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    public static class VehicleSkinLotteryAccess
    {
        public static bool TryOpen(UnityAction finished)
        {
            if (!WorldBossVehicleSkins.Enabled && !SoluChapterStory.Local) return false;
            var gm = GameManager.GetInstance();
            var choices = ChoicePanel.GetInstance();
            if (gm == null || choices == null) return false;

            // The pause is set before the panel opens, and the close action is what clears it.
            gm.isPause = true;
            UnityAction close = () =>
            {
                choices.Close();
                if (!gm.BattleSceneBusy())
                    gm.isPause = false;
                finished?.Invoke();
            };

            var items = new List<ChoiceItem>();
            foreach (string pool in WorldBossSkinLotteryScene.Pools)
            {
                string selectedPool = pool;
                items.Add(new ChoiceItem(
                    WorldBossVehicleSkins.SkinName(selectedPool),
                    () =>
                    {
                        choices.Close();
                        WorldBossSkinLotteryPanel.Open(selectedPool, close);
                    }));
            }
            items.Add(new ChoiceItem("离开", close));
            choices.Open(items, 0);
            return true;
        }
    }
}
