/*
 * Loads UI sprites through HotRes.LoadSprite and keeps them in public static dictionaries, one per
 * icon family, so each key is loaded at most once per dictionary. Enum-based getters first turn
 * the enum into a fixed sprite name, then check the cache, load on a miss and store the result.
 * Id-based getters follow the same steps using the caller's id as the key. GetHeadSprite first
 * asks ActorSkinResolver for a skin head and only falls back to the cached portrait when none
 * applies.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

public class SpriteUtil
{
    /// <summary>
    /// Keyed by actor id; only default portraits are stored here, never skin heads.
    /// </summary>
    public static Dictionary<String,Sprite> headSpriteDic = new Dictionary<string, Sprite> ();
    internal static Sprite GetHeadSprite (string id) {
        // 皮肤换装：若角色当前佩戴的皮肤实体化了「独立Head」，优先使用（其余风格无Head则回退下方旧逻辑）
        try {
            // Any exception thrown during skin resolution is swallowed by the catch, so a failing
            // skin lookup still yields the default portrait.
            string skinId = ActorSkinResolver.CurrentSkinId(id);
            if (!string.IsNullOrEmpty(skinId)) {
                ActorAppearance skin = ActorSkinResolver.Of(id, skinId);
                if (skin != null && skin.Head != null) { return skin.Head; }
            }
        } catch { }
        if (headSpriteDic.ContainsKey(id)) {
            return headSpriteDic[id];
        }
        Sprite sp = HotRes.LoadSprite("Image/ActorHead", id, true);
        // Whatever LoadSprite returns is stored; if that is null, the null stays cached and the
        // sprite is not requested again.
        headSpriteDic [id] = sp;
        return sp;
    }
    /// <summary>
    /// Shared by the white and normal attribute icons; the shuxingB and shuxing name prefixes keep
    /// their keys apart.
    /// </summary>
    public static Dictionary<string,Sprite> shuxingDic = new Dictionary<string, Sprite> ();
    internal static Sprite GetShuxingSpriteWhite (AttackProperty attackProperty) {
        string shuxingId = "";
        switch (attackProperty) {
        case AttackProperty.Normal:
            shuxingId = "shuxingB00";
            break;
        case AttackProperty.Fire:
            shuxingId = "shuxingB01";
            break;
        case AttackProperty.Ice:
            shuxingId = "shuxingB02";
            break;
        case AttackProperty.Electricity:
            shuxingId = "shuxingB03";
            break;
        case AttackProperty.Sound:
            shuxingId = "shuxingB04";
            break;
        case AttackProperty.Gas:
            shuxingId = "shuxingB05";
            break;
        case AttackProperty.Laser:
            shuxingId = "shuxingB06";
            break;
        default:
            break;
        }
        if (shuxingDic.ContainsKey(shuxingId)) {
            return shuxingDic[shuxingId];
        } 
        Sprite sp = HotRes.LoadSprite("Image/UI", shuxingId, true);
        shuxingDic [shuxingId] = sp;
        return sp;
    }
     
    internal static Sprite GetShuxingSprite (AttackProperty attackProperty) {
        string shuxingId = "";
        switch (attackProperty) {
        case AttackProperty.Normal:
            shuxingId = "shuxing00";
            break;
        case AttackProperty.Fire:
            shuxingId = "shuxing01";
            break;
        case AttackProperty.Ice:
            shuxingId = "shuxing02";
            break;
        case AttackProperty.Electricity:
            shuxingId = "shuxing03";
            break;
        case AttackProperty.Sound:
            shuxingId = "shuxing04";
            break;
        case AttackProperty.Gas:
            shuxingId = "shuxing05";
            break;
        case AttackProperty.Laser:
            shuxingId = "shuxing06";
            break;
        default:
            break;
        }
        if (shuxingDic.ContainsKey(shuxingId)) {
            return shuxingDic[shuxingId];
        } 
        Sprite sp = HotRes.LoadSprite("Image/UI", shuxingId, true);
        shuxingDic [shuxingId] = sp;
        return sp;
    }

    public static Dictionary<string,Sprite> tankequipDic = new Dictionary<string, Sprite> ();
    internal static Sprite GetTankDipanIcon () {
        // A fixed chassis icon stored in the same dictionary as GetTankEquipIcon, which never uses
        // the tankequip6 key.
        string equipId = "tankequip6";
        if (tankequipDic.ContainsKey(equipId)) {
            return tankequipDic[equipId];
        }
        Sprite sp = HotRes.LoadSprite("Image/UI", equipId, true);
        tankequipDic [equipId] = sp;
        return sp;
    }
    internal static Sprite GetTankEquipIcon (ItemType itemType) {
        string equipId = "";
        // Only the five tank slot types are mapped; TankArmor, TankTool and all human types are
        // not.
        switch (itemType) {
        case ItemType.TankMain:
            equipId = "tankequip1";
            break;
        case ItemType.TankSecond:
            equipId = "tankequip2";
            break;
        case ItemType.TankSpecial:
            equipId = "tankequip3";
            break;
        case ItemType.TankComputer:
            equipId = "tankequip4";
            break;
        case ItemType.TankEngine:
            equipId = "tankequip5";
            break;
        default:
            break;
        }
        if (tankequipDic.ContainsKey(equipId)) {
            return tankequipDic[equipId];
        }
        Sprite sp = HotRes.LoadSprite("Image/UI", equipId, true);
        tankequipDic [equipId] = sp;
        return sp;
    }
    public static Dictionary<string,Sprite> skillIconDic = new Dictionary<string, Sprite> ();
    internal static Sprite GetSkillIcon (SkillType skillType) {
        string spId = "";
        switch (skillType) {
        case SkillType.Move:
            spId = "skillicon1";
            break;
        case SkillType.Tank:
            spId = "skillicon2";
            break;
        case SkillType.Repair:
            spId = "skillicon3";
            break;
        case SkillType.Human:
            spId = "skillicon4";
            break;
        case SkillType.Auto:
            spId = "skillicon5";
            break;
        case SkillType.Recover:
            spId = "skillicon6";
            break;
        default:
            break;
        }
        if (skillIconDic.ContainsKey(spId)) {
            return skillIconDic[spId];
        }
        Sprite sp = HotRes.LoadSprite("Image/UI", spId, true);
        skillIconDic [spId] = sp;
        return sp;
    }
    public static Dictionary<string,Sprite> battleIconDic = new Dictionary<string, Sprite> ();
    /// <summary>
    /// The id is the sprite name in Image/UI. Because this cache is separate, a sprite also loaded
    /// through another getter is held in both dictionaries.
    /// </summary>
    internal static Sprite GetBattleIcon (string id) {
        if (battleIconDic.ContainsKey(id)) {
            return battleIconDic[id];
        }
        Sprite sp = HotRes.LoadSprite("Image/UI", id, true);
        battleIconDic [id] = sp;
        return sp;
    }

    

    public static Dictionary<string,Sprite> battleWeaponDic = new Dictionary<string, Sprite> ();
    internal static Sprite GetBattleWeapon (string id) {
        if (battleWeaponDic.ContainsKey(id)) {
            return battleWeaponDic[id];
        }

        // Weapon sprites come from their own Image/BattleWeapon folder.
        Sprite sp = HotRes.LoadSprite("Image/BattleWeapon", id, true);
        battleWeaponDic [id] = sp;
        return sp;
    }


}
