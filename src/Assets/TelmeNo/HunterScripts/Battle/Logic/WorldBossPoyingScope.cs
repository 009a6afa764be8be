/*
 * Temporarily gives a battler the buff that matches the ammo a battle command is firing and puts
 * the battler's own copy of that buff back afterwards. The constructor calls Refresh, which
 * switches between the poying affix and the cannon's own affix whenever the command's ammo kind
 * changes. Before each switch it undoes the previous one. Dispose, or the static End helper that
 * also clears the command's reference, performs the final restore once.
 */
using UnityEngine;

namespace TorsaVia.WorldBoss {
    internal sealed class WorldBossPoyingScope : System.IDisposable {
        private readonly BattleCommand command;
        private readonly ItemInstance cannon;
        private readonly Battler actor;
        /// <summary>
        /// Null until the first Refresh, so that call never matches the early return and always
        /// attaches a buff.
        /// </summary>
        private bool? mode;
        private string attached;
        private BuffInstance previous;
        /// <summary>
        /// Snapshot of the battler's existing buff taken before the temporary one is added, so
        /// RestorePrevious can write these exact values back.
        /// </summary>
        private int previousIntensity, previousTurns;
        private bool disposed;

        public WorldBossPoyingScope(BattleCommand command, ItemInstance cannon) {
            this.command = command;
            this.cannon = cannon;
            actor = command.user;
            Refresh();
        }

        public void Refresh() {
            if (disposed || actor == null) return;
            bool poying = BattleTuning.IsPoyingAmmo(command.originId);
            // When the ammo kind is unchanged the attached buff is already correct; re-adding it
            // would stack intensity again.
            if (mode == poying) return;
            RestorePrevious();
            mode = poying;
            // When the cannon has no affix, attached stays empty and nothing is added; a later
            // RestorePrevious then does nothing.
            attached = poying ? BuffID.affix_poying : cannon.affixId;
            if (string.IsNullOrEmpty(attached)) return;

            previous = actor.GetBuffNum(attached);
            previousIntensity = previous?.intensity ?? 0;
            previousTurns = previous?.turnLeft ?? 0;
            // Only the poying affix has its star clamped to 0..10; for example, an affixStar of 14
            // gives intensity 10, while the cannon's own affix uses the raw value.
            actor.AddBuffWithIntensity(attached, 1, poying ? Mathf.Clamp(cannon.affixStar, 0, 10) : cannon.affixStar);
        }

        private void RestorePrevious() {
            if (actor == null || string.IsNullOrEmpty(attached)) return;
            // With no buff before, the temporary one is removed outright; otherwise the saved
            // object gets its old intensity and turns back, is reinserted and broadcast to the
            // team.
            if (previous == null) {
                actor.RemoveBuff(attached);
            } else {
                previous.intensity = previousIntensity;
                previous.turnLeft = previousTurns;
                actor.battleBuffDic[attached] = previous;
                TeamBattleClient.BroadcastBuff(actor, attached, false, previous.turnLeft, previous.intensity, previous.animId, previous.remark);
            }
            attached = null;
            previous = null;
        }

        public void Dispose() {
            // Guards against a second restore, which could otherwise act on state that has since
            // been changed by other code.
            if (disposed) return;
            RestorePrevious();
            disposed = true;
        }

        /// <summary>
        /// Safe to call whether or not the command ever had a scope; clearing the field stops a
        /// later End from disposing it again.
        /// </summary>
        public static void End(BattleCommand command) {
            if (command?.wbPoyingScope == null) return;
            command.wbPoyingScope.Dispose();
            command.wbPoyingScope = null;
        }
    }
}
