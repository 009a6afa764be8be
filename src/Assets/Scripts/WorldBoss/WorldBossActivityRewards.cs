using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    public static class WorldBossActivityRewards
    {
        public static bool IsEventWeapon(string id) => id == ShadowAmmo
            || id == "ea_wb_residue_electric" || id == "ea_wb_residue_gas"
            || id == "ta_wb_residue_electric" || id == "se_wb_residue_ice"
            || id == "ea_wb_residue_sonic_dog";

        public static int Element(string effect) => effect == "wb_effect_electric" ? (int)AttackProperty.Electric
            : effect == "wb_effect_ice" ? (int)AttackProperty.Ice
            : effect == "wb_effect_laser" ? (int)AttackProperty.Laser : -1;

        public static string Name(string effect) => effect == "wb_effect_electric" ? "电光"
            : effect == "wb_effect_ice" ? "冰冻" : effect == "wb_effect_laser" ? "激光" : "未选择";

        private static long owner; private static WbAttackEffect localEffect;
        private static string localTitleActor;
        private static string localFinalTitleActor;
        private static string localDisasterTitleActor;
        private static readonly Dictionary<long, WbCosmeticRight> battleEffects = new Dictionary<long, WbCosmeticRight>();
        private static readonly Dictionary<long, string> battleFinalTitles = new Dictionary<long, string>();
        private static readonly Dictionary<long, string> battleTitles = new Dictionary<long, string>();

        public static void Accept(long account, WbEnergy value)
        {
            if (account != NetSession.AccountId || value == null) return;
            if (value.goldBalance >= 0 && value.goldBalance <= int.MaxValue
                    && SaveManager.OnlineMode)
                SaveManager.GetSavePlayer().gold = (int)value.goldBalance;
            owner = account;
            localFinalTitleActor = value.finalHitTitleOwned
                ? value.finalHitTitleActorId : null;
            localTitleActor = value.fishingTitleOwned ? value.fishingTitleActorId : null;
            localDisasterTitleActor = value.disasterTitleOwned ? value.disasterTitleActorId : null;
            HeadNamePlate.AssignLocalTeam();
            localEffect = value.attackEffect != null
                    && Element(value.attackEffect.id) == value.attackEffect.element
                ? new WbAttackEffect { id = value.attackEffect.id,
                      element = value.attackEffect.element,
                      weaponInstanceId = value.attackEffect.weaponInstanceId } : null;
        }

        public static void Clear(long account)
        {
            if (owner == account)
            {
                owner = 0;
                localEffect = null;
                localTitleActor = null;
                localFinalTitleActor = null;
                localDisasterTitleActor = null;
                HeadNamePlate.AssignLocalTeam();
            }
            battleEffects.Clear();
            battleTitles.Clear();
            battleFinalTitles.Clear();
        }

        public static string TitleFor(string actorId)
        {
            if (!SaveManager.OnlineMode || owner <= 0
                    || owner != NetSession.AccountId || string.IsNullOrEmpty(actorId))
                return null;
            if (actorId == localDisasterTitleActor) return "wb_title_disaster";
            if (actorId == localFinalTitleActor) return "wb_title_final_hit";
            return actorId == localTitleActor ? "wb_title_fisher" : null;
        }

        // Battle-start standings authorize only userId:actorId unit identities.
        public static void BattleRights(WbCosmeticRight[] effects, WbTitleRight[] titles)
        {
            battleEffects.Clear(); battleTitles.Clear(); battleFinalTitles.Clear();
            foreach (var group in (effects ?? new WbCosmeticRight[0])
                    .Where(e => e != null && Element(e.effectId) > 0 && e.ownerAccountId > 0)
                    .GroupBy(e => e.ownerAccountId))
            {
                var rows = group.ToArray();
                if (rows.Length == 1 && rows[0].scope == "account" && rows[0].permanent
                        && rows[0].equipped && rows[0].expiresAt == 0
                        && !string.IsNullOrEmpty(rows[0].weaponInstanceId))
                    battleEffects[group.Key] = rows[0];
            }
            foreach (var group in (titles ?? new WbTitleRight[0])
                    .Where(t => t != null && t.ownerAccountId > 0
                        && t.titleId == "wb_title_final_hit" && !string.IsNullOrEmpty(t.actorId))
                    .GroupBy(t => t.ownerAccountId))
                if (group.Count() == 1) battleFinalTitles[group.Key] = group.First().actorId;
            foreach (var group in (titles ?? new WbTitleRight[0])
                    .Where(t => t != null && t.ownerAccountId > 0
                        && t.titleId == "wb_title_fisher" && !string.IsNullOrEmpty(t.actorId))
                    .GroupBy(t => t.ownerAccountId))
                if (group.Count() == 1) battleTitles[group.Key] = group.First().actorId;
        }

        private static long Owner(Battler actor)
        {
            if (actor == null) return 0;
            string who = TeamBattleClient.WhoOf(actor);
            int colon = who.IndexOf(':');
            return colon > 0 && long.TryParse(who.Substring(0, colon), out long account) ? account : 0;
        }

        public static int TitleBonus(ActorStat actor)
        {
            return 0;
        }

        public static int LocalFishingResistanceBonus()
        {
            return SaveManager.OnlineMode && owner > 0 && owner == NetSession.AccountId
                    && !string.IsNullOrEmpty(localTitleActor) ? 20 : 0;
        }

        public static int FishingResistanceBonus(Battler unit)
        {
            if (!SaveManager.OnlineMode || unit == null
                    || unit.battlerTeam != BattlerTeam.Player) return 0;
            long account = Owner(unit);
            if (WorldBossBattle.Active)
                return battleTitles.TryGetValue(account, out string battleTitle)
                        && !string.IsNullOrEmpty(battleTitle) ? 20 : 0;
            return owner > 0 && owner == NetSession.AccountId && account == owner
                    && !string.IsNullOrEmpty(localTitleActor) ? 20 : 0;
        }

        public static float FinalTitleCriticalBonus(Battler unit)
        {
            if (!SaveManager.OnlineMode || unit == null || unit.battlerTeam != BattlerTeam.Player
                    || unit.actorStat == null) return 0;
            long account = Owner(unit);
            if (WorldBossBattle.Active)
                return battleFinalTitles.TryGetValue(account, out string title)
                        && !string.IsNullOrEmpty(title) ? .05f : 0;
            return owner > 0 && owner == NetSession.AccountId && account == owner
                    && !string.IsNullOrEmpty(localFinalTitleActor) ? .05f : 0;
        }

        public static string EffectFor(Battler user, ItemInstance weapon)
        {
            if (WorldBossVehicleSkins.Enabled) return null;
            if (!SaveManager.OnlineMode || weapon == null || string.IsNullOrEmpty(weapon.instanceId)
                    || !DataUtil.TryGetItemData(weapon.id, out var data)) return null;
            long account = Owner(user); string effect = null, binding = null;
            if (WorldBossBattle.Active && battleEffects.TryGetValue(account, out var right))
            { effect = right.effectId; binding = right.weaponInstanceId; }
            else if (account == owner && account == NetSession.AccountId && localEffect != null)
            { effect = localEffect.id; binding = localEffect.weaponInstanceId; }
            if (binding != weapon.instanceId || Element(effect) != (int)data.attackProperty)
                return null;
            return effect;
        }

        public static bool TryImpact(BattleCommand command, Battler target, UnityEngine.Events.UnityAction done)
        {
            return StartImpact(EffectFor(command?.user, command?.itemInstance), target, done);
        }

        public const string ShadowAmmo = "am_wb_shadow";

        // A weapon no longer in the recorded slot falls back to the original prefab.
        public static GameObject ReplayPrefab(Battler actor, string itemId, int slot, GameObject original)
        {
            ItemInstance[] equipped = actor?.tankStat != null ? actor.tankStat.holes : actor?.actorStat?.equiped;
            ItemInstance weapon = equipped != null && slot >= 0 && slot < equipped.Length
                ? equipped[slot] : null;
            if (weapon == null || weapon.id != itemId) return original;
            return WorldBossAttributeImpact.Template(EffectFor(actor, weapon)) ?? original;
        }

        public static bool ReplayImpact(Battler actor, string itemId, int slot, Battler target, UnityEngine.Events.UnityAction done)
        {
            ItemInstance[] equipped = actor?.tankStat != null ? actor.tankStat.holes : actor?.actorStat?.equiped;
            ItemInstance weapon = equipped != null && slot >= 0 && slot < equipped.Length
                ? equipped[slot] : null;
            if (weapon == null || weapon.id != itemId) return false;
            return StartImpact(EffectFor(actor, weapon), target, done);
        }

        private static bool StartImpact(string effect, Battler target, UnityEngine.Events.UnityAction done)
        {
            if (Element(effect) < 0 || target == null || !target.gameObject.activeInHierarchy) return false;
            WorldBossArtLayers art = WorldBossArtLayers.Load();
            if (art == null || !art.Ready) return false;
            int index = effect == "wb_effect_laser" ? 0 : effect == "wb_effect_electric" ? 1 : 2;
            GameObject child = new GameObject("WeaponAttributeEffect");
            child.transform.SetParent(target.transform, false);
            child.transform.position = target.GetDefAnimPos(false);
            child.AddComponent<WorldBossAttributeImpact>().Play(art, index, done);
            return true;
        }
    }

    public sealed class WorldBossAttributeImpact : MonoBehaviour, I_Anim
    {
        private static readonly Dictionary<int, GameObject> templates = new Dictionary<int, GameObject>();
        public int effectIndex;
        private UnityEngine.Events.UnityAction finished;
        private bool completed;

        public static GameObject Template(string effect)
        {
            int index = effect == "wb_effect_laser" ? 0 : effect == "wb_effect_electric" ? 1 : effect == "wb_effect_ice" ? 2 : -1;
            if (index < 0) return null;
            if (!templates.TryGetValue(index, out GameObject template) || template == null)
            {
                template = new GameObject("AttributeWeaponImpactTemplate");
                template.hideFlags = HideFlags.HideAndDontSave;
                WorldBossAttributeImpact child = template.AddComponent<WorldBossAttributeImpact>();
                child.effectIndex = index;
                DontDestroyOnLoad(template);
                templates[index] = template;
            }
            return template;
        }

        public void AnimStart(Action done)
        {
            WorldBossArtLayers art = WorldBossArtLayers.Load();
            if (art == null || !art.Ready) { done?.Invoke(); return; }
            Play(art, effectIndex, () => done?.Invoke());
        }

        public void Play(WorldBossArtLayers art, int index, UnityEngine.Events.UnityAction done)
        {
            finished = done;
            StartCoroutine(Animate(art, index));
        }

        private System.Collections.IEnumerator Animate(WorldBossArtLayers art, int index)
        {
            SpriteRenderer sprite = gameObject.AddComponent<SpriteRenderer>();
            sprite.sharedMaterial = art.material; sprite.sortingOrder = 40;
            AudioClip sound = Resources.Load<AudioClip>("Audio/SE/" + (index == 0 ? "laserdef" : index == 1 ? "dianguangDEF" : "冰冻"));
            if (sound != null) AudioSEManager.GetInstance()?.PlaySE(sound);
            float start = Time.time;
            while (Time.time - start < .45f)
            {
                WbSpriteSequence s = art.projectiles[index];
                sprite.sprite = s.At(Time.time - start, true);
                yield return null;
            }
            Finish();
            Destroy(gameObject);
        }

        private void Finish()
        {
            if (completed) return;
            completed = true;
            var handler = finished; finished = null; handler?.Invoke();
        }

        private void OnDestroy() => Finish();
    }
}
