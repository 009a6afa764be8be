/*
 * Static helpers for a 2D grid map and for UI. Most probe one grid point with a zero-direction
 * Physics2D.RaycastAll, which returns every collider overlapping that point. They then use
 * collider layer, trigger flag and a few components to decide whether a cell can be entered or
 * holds an object of interest. The rest render battle command slots, measure UI text, configure
 * tank models hole by hole, and pick random nearby coordinates. No method keeps state between
 * calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System.Security.Cryptography;
using TorsaVia.WorldBoss;
using Newtonsoft.Json;
using TMPro;
public class TransformUtil
{
    /// <summary>
    /// Keeps the first child as a template and removes all the others, returning the template
    /// hidden. The transform needs at least one child, or GetChild(0) throws. Siblings are
    /// deactivated before Destroy because Destroy only takes effect at the end of the frame; until
    /// then they would stay visible.
    /// </summary>
    public static Transform Clear(Transform contentTrans)
    {
        Transform temp = contentTrans.GetChild(0);
        temp.gameObject.SetActive(false);
        foreach (Transform trans in contentTrans)
        {
            if (trans != temp)
            {
                trans.gameObject.SetActive(false);
                GameObject.Destroy(trans.gameObject);
            }
        }
        return temp;
    }
    /// <summary>
    /// Instantiates the shared cursor prefab from PrefabUtil and parents it. SetParent keeps the
    /// object's world position by default.
    /// </summary>
    public static GameObject CreateCursorObj(Transform parentTrans)
    {
        GameObject obj = GameObject.Instantiate<GameObject>(PrefabUtil.GetCursorObj());
        obj.transform.SetParent(parentTrans);
        return obj;
    }
    /// <summary>
    /// A cell blocks the chasing NPC when any non-trigger collider at the point blocks it. Layer 3
    /// colliders on objects not tagged Player are passed over, so a layer 3 collider tagged Player
    /// still blocks. Triggers never block, and an empty cell returns true.
    /// </summary>
    internal static bool CanMoveNpcChaser(Vector3 startpos)
    {
        bool result = true;
        RaycastHit2D[] hits = Physics2D.RaycastAll(startpos, Vector2.zero);
        if (hits != null)
        {
            foreach (RaycastHit2D raycast in hits)
            {
                if (raycast.collider != null && !raycast.collider.isTrigger)
                {
                    if(raycast.collider.gameObject.layer == 3 && !"Player".Equals(raycast.collider.gameObject.tag))
                    {
                        continue;
                    }
                    result = false;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Returns (found, isDown) for the first layer 23 collider in hit order. It gives (true, true)
    /// when that object is named exactly DOWN, (true, false) for any other name, and (false, false)
    /// when there is none.
    /// </summary>
    internal static (bool,bool) IsDownConveyer(Vector3 startpos)
    {
        RaycastHit2D[] hits = Physics2D.RaycastAll(startpos, Vector2.zero);
        if (hits != null)
        {
            foreach (RaycastHit2D raycast in hits)
            {
                if (raycast.collider != null && raycast.collider.gameObject.layer == 23)
                {
                    if (raycast.collider.gameObject.name.Equals("DOWN"))
                    {
                        return (true, true);
                    }
                    else
                    {
                        return (true, false);
                    }
                }
            }
        }
        return (false, false);
    }
    /// <summary>
    /// Tests entering startpos while moving along direction. First CanStep may veto the step. Then,
    /// for each collider not on an ignored layer: a layer 23 collider rejects at once if its
    /// ConveyerAnim refuses the direction, even when it is a trigger. A non-trigger layer 22
    /// collider is passed over when its PlatformControl accepts the direction. Any other
    /// non-trigger collider blocks.
    /// </summary>
    internal static bool CanMove(Vector3 startpos, Vector2 direction, params int[] ignoreLayer)
    {
        // The cell being left is startpos minus direction: moving right (1,0) into (5,3) asks
        // CanStep about (4,3) to (5,3).
        if(!SoluChapterRuntime.CanStep(startpos - (Vector3)direction, startpos))
        {
            return false;
        }
        bool result = true;
        RaycastHit2D[] hits = Physics2D.RaycastAll(startpos, Vector2.zero);
        if (hits != null)
        {
            foreach (RaycastHit2D raycast in hits)
            {
                if (raycast.collider != null)
                {
                    // Calling with no ignore layers gives an empty params array, so nothing is
                    // skipped. Ignoring layer 23 also skips the conveyor check.
                    if (ignoreLayer == null || !ignoreLayer.Contains(raycast.collider.gameObject.layer))
                    {
                        if (raycast.collider.gameObject.layer == 23)
                        {
                            if (!raycast.collider.gameObject.GetComponent<ConveyerAnim>().CanMove(direction))
                            {
                                return false;
                            }
                        }
                        else if (!raycast.collider.isTrigger)
                        {
                            // Non-trigger layer 22 objects need a PlatformControl, just as layer
                            // 23 objects need a ConveyerAnim, or GetComponent returns null and the
                            // call throws.
                            if (raycast.collider.gameObject.layer == 22 && raycast.collider.gameObject.GetComponent<PlatformControl>().CanMove(direction)) continue;
                            result = false;
                        }
                    }
                }
            }
        }
        return result;
    }
    internal static GameObject GetMovePushEvent(Vector3 startpos)
    {
        RaycastHit2D[] hits = Physics2D.RaycastAll(startpos, Vector2.zero);
        if (hits != null)
        {
            foreach (RaycastHit2D raycast in hits)
            {
                if (raycast.collider != null && raycast.collider.gameObject.layer == 24)
                {
                    return raycast.collider.gameObject;
                }
            }
        }
        return null;
    }
    internal static bool IsMoveToTankWall(Vector3 startpos)
    {
        RaycastHit2D[] hits = Physics2D.RaycastAll(startpos, Vector2.zero);
        if (hits != null)
        {
            foreach (RaycastHit2D raycast in hits)
            {
                if (raycast.collider != null && raycast.collider.gameObject.layer == 14)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// A reduced form of CanMove. There is no CanStep check and no conveyor or platform rule: any
    /// non-trigger collider on a layer not in ignoreLayer blocks.
    /// </summary>
    internal static bool CanMoveForMoveArround(Vector3 startpos, Vector2 direction, int[] ignoreLayer = null)
    {
        bool result = true;
        RaycastHit2D[] hits = Physics2D.RaycastAll(startpos, Vector2.zero);
        if (hits != null)
        {
            foreach (RaycastHit2D raycast in hits)
            {
                if (raycast.collider != null)
                {
                    if (ignoreLayer == null || !ignoreLayer.Contains(raycast.collider.gameObject.layer))
                    {
                        if (!raycast.collider.isTrigger)
                        {
                            result = false;
                        }
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// A cell qualifies only when every collider at the point is on layer 15, or when there are
    /// none. Any other collider, triggers included, disqualifies it.
    /// </summary>
    internal static bool CanSetMapMine(Vector3 startpos)
    {
        RaycastHit2D[] hits = Physics2D.RaycastAll(startpos, Vector2.zero);
        if (hits != null)
        {
            foreach (RaycastHit2D raycast in hits)
            {
                if (raycast.collider != null && raycast.collider.gameObject.layer != 15)
                {
                    return false;
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Returns the first hit on layer 13 or 17 in array order, not by layer preference, or null.
    /// </summary>
    internal static GameObject GetKeyAStepObj(Vector3 steppos)
    {
        RaycastHit2D[] hits = Physics2D.RaycastAll(steppos, Vector2.zero);
        if (hits != null)
        {
            foreach (RaycastHit2D raycast in hits)
            {
                if (raycast.collider != null)
                {
                    if (raycast.collider.gameObject.layer == 13)
                    {
                        return raycast.collider.gameObject;
                    }
                    if (raycast.collider.gameObject.layer == 17)
                    {
                        return raycast.collider.gameObject;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Takes the first hit on layer 7, 12 or 20 in array order. When there is none, it returns
    /// whatever WorldBossEnergyRoam.MovingTalkTarget gives for the same point.
    /// </summary>
    internal static GameObject GetKeyAFaceObj(Vector3 facepos)
    {
        RaycastHit2D[] hits = Physics2D.RaycastAll(facepos, Vector2.zero);
        if (hits != null)
        {
            foreach (RaycastHit2D raycast in hits)
            {
                if (raycast.collider != null)
                {
                    if (raycast.collider.gameObject.layer == 7)
                    {
                        return raycast.collider.gameObject;
                    }
                    if (raycast.collider.gameObject.layer == 12)
                    {
                        return raycast.collider.gameObject;
                    }
                    if (raycast.collider.gameObject.layer == 20)
                    {
                        return raycast.collider.gameObject;
                    }
                }
            }
        }
        return WorldBossEnergyRoam.MovingTalkTarget(facepos);
    }

    /// <summary>
    /// x is minus half the element's RectTransform width minus 50, keeping its local y and z. For a
    /// 200-wide element, x = -(100 + 50) = -150.
    /// </summary>
    internal static Vector3 GetUICursorPos(Transform oldone)
    {
        return new Vector3(-(oldone.GetComponent<RectTransform>().sizeDelta.x / 2 + 50), oldone.transform.localPosition.y, oldone.transform.localPosition.z);
    }

    /// <summary>
    /// Forces an immediate layout rebuild so that preferredWidth reflects the current text in this
    /// frame.
    /// </summary>
    internal static float GetTextWidth(Text textComponent)
    {

        LayoutRebuilder.ForceRebuildLayoutImmediate(textComponent.rectTransform);


        return textComponent.preferredWidth;
    }

    /// <summary>
    /// Lays the text out in a separate TextGenerator with the component's own settings at its
    /// current rect size. Wrapping therefore follows the present width.
    /// </summary>
    internal static int GetTextLineCount(Text textComponent)
    {
        TextGenerator generator = new TextGenerator();

        generator.Populate(textComponent.text, textComponent.GetGenerationSettings(textComponent.rectTransform.rect.size));

        int lineCount = generator.lineCount;
        return lineCount;

    }
    /// <summary>
    /// Fills one battle slot with an icon sprite and size, a name in text1 and a count in text2,
    /// chosen by originType. Each branch returns once done. An unmatched type leaves the components
    /// unchanged, and a DataUtil lookup throws when originId has no entry.
    /// </summary>
    internal static void RenderBattleCommand(BattleCommand battleCommand, Image image, Text text1,Text text2)
    {
        if (battleCommand.originType == BattleCommanType.HumanWeapon)
        {
            image.sprite = SpriteUtil.GetBattleIcon("battleicon1");
            image.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(120, 120);
            // A null or empty originId shows the fixed bare-hand label without touching
            // itemInstance.
            text1.text = string.IsNullOrEmpty(battleCommand.originId)?"徒手":battleCommand.itemInstance.GetShowName();
            text2.text = "";
            return;
        }

        if (battleCommand.originType == BattleCommanType.TankWeapon)
        {
            ItemData data = DataUtil.itemDataDic[battleCommand.originId];
            string iconName = "";
            if (data.itemType == ItemType.TankMain)
            {
                iconName = "teicon1";
            }
            else if (data.itemType == ItemType.TankSecond)
            {
                iconName = "teicon2";
            }
            else if (data.itemType == ItemType.TankSpecial)
            {
                iconName = "teicon3";
            }
            image.sprite = SpriteUtil.GetBattleIcon(iconName);
            image.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(120, 120);
            text1.text = battleCommand.itemInstance.GetShowName();
            TankEquipSituation situation = battleCommand.itemInstance.tankSituation;
            // Injured and broken equipment both get a recoloured name. Other situations keep plain
            // text.
            if (situation == TankEquipSituation.Injure)
            {
                text1.text = StringUtil.GetSiduationWithColor(situation, text1.text);
            }
            else if (situation == TankEquipSituation.Broken)
            {
                text1.text = StringUtil.GetSiduationWithColor(situation, text1.text);
            }
            string str = null;
            // A negative ammoNum in the item data means unlimited and shows the infinity sign.
            // Otherwise it shows current over capacity, such as 3/8.
            if (data.ammoNum < 0)
            {
                str = "∞";
            }
            else
            {
                str = $"{battleCommand.itemInstance.ammoNum}/{battleCommand.itemInstance.GetAmmoCapacity(data)}";
            }
            text2.text = str;
            return;
        }

        if (battleCommand.originType == BattleCommanType.TankAmmo)
        {
            image.sprite = SpriteUtil.GetBattleIcon("TankAmmoIcon");
            image.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80);
            text1.text = StringUtil.GetNameById(battleCommand.originId);
            text2.text = battleCommand.itemInstance.num.ToString()??"";
            return;
        }
        // Computer and feature entries share one layout: a 160 by 80 skill icon, the name, and no
        // count.
        if (battleCommand.originType == BattleCommanType.TankComputer)
        {
            image.sprite = SpriteUtil.GetBattleIcon("skillicon2");
            image.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(160, 80);
            text1.text = StringUtil.GetNameById(battleCommand.originId);
            text2.text ="";
            return;
        }
        if (battleCommand.originType == BattleCommanType.TankFeature)
        {
            image.sprite = SpriteUtil.GetBattleIcon("skillicon2");
            image.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(160, 80);
            text1.text = StringUtil.GetNameById(battleCommand.originId);
            text2.text ="";
            return;
        }

        if (battleCommand.originType == BattleCommanType.HumanSkill)
        {
            SkillConfig data = DataUtil.skillConfigDic[battleCommand.originId];
            image.sprite = SpriteUtil.GetSkillIcon(data.type);
            image.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(160, 80);
            text1.text = data.GetSkillName(battleCommand.skillInstance.skillLevel);
            // Levels are 1-based and the array is 0-based, so level 2 reads index 1. With
            // useTimesMax {3, 5} and 4 uses left, the text is 4/5. A negative maximum shows
            // nothing.
            int maxTimes = data.useTimesMax[battleCommand.skillInstance.skillLevel - 1];
            if (maxTimes < 0)
            {
                text2.text = "";
            } else
            {
                text2.text = $"{battleCommand.skillInstance.useTimesLeft}/{maxTimes}";
            }
            return;
        }

        if (battleCommand.originType == BattleCommanType.HumanItem)
        {
            string iconName = "";
            ItemData data = DataUtil.itemDataDic[battleCommand.originId];
            if (data.itemType == ItemType.HumanRecover)
            {
                iconName = "battleicon2";
            }
            else if (data.itemType == ItemType.HumanBattle)
            {
                iconName = "battleicon3";
            }
            else
            {
                iconName = "battleicon4";
            }
            image.sprite = SpriteUtil.GetBattleIcon(iconName);
            image.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(120, 120);
            text1.text = StringUtil.GetNameById(battleCommand.originId);
            text2.text = battleCommand.itemInstance.num.ToString()??"";
            return;
        }
    }
    /// <summary>
    /// Scale relative to a 1120-pixel-high screen: 1 at 1120, about 0.964 at 1080, 2 at 2240.
    /// </summary>
    internal static Vector3 GetFixScale()
    {
        float num = Screen.height / 1120.0f;
        return new Vector3(num, num, num);
    }

    /// <summary>
    /// A null hole or an empty showname returns null, so an unmapped weapon type shows no part. The
    /// prefix search follows sibling order: if Main3 comes before Main2, Main3 wins.
    /// </summary>
    internal static Transform FindHolePart(Transform hole, string showname)
    {
        if (hole == null || string.IsNullOrEmpty(showname)) return null;

        // 1) 精确匹配：例如只找 "Main"
        Transform t = hole.Find(showname);
        if (t != null) return t;

        // 2) 前缀匹配：例如 "Main2"
        foreach (Transform child in hole)
        {
            if (child == null) continue;
            string cn = child.name;
            if (string.IsNullOrEmpty(cn)) continue;
            if (!cn.StartsWith(showname, StringComparison.Ordinal)) continue;
            return child; // 返回第一个命中的子物件
        }

        return null;
    }

    /// <summary>
    /// holes[i] drives the child named hole{i+1}. A null entry hides that hole. Otherwise every
    /// part is hidden and only the part matching the item type is shown before the hole is
    /// activated. Missing hole children are skipped, and holes beyond the array length stay as they
    /// were.
    /// </summary>
    internal static void SetTankInstance(GameObject tankobj, TankStat tankStat)
    {
        if (tankobj == null || tankStat == null || tankStat.holes == null)
        {
            return;
        }
        for (int i = 0; i < tankStat.holes.Length; i++)
        {
            Transform tr = tankobj.transform.Find("hole" + (i + 1));
            if (tr == null) continue;
            var holesetting = tankStat.holes[i];
            if (holesetting == null)
            {
                tr.gameObject.SetActive(false);
                continue;
            }

            // Hiding every part first keeps a previous weapon's part from staying visible. A type
            // outside the three leaves the hole active but empty.
            foreach (Transform item in tr)
            {
                item.gameObject.SetActive(false);
            }

            string showname = null;//Main,Second,Special
            if (holesetting.itemType == ItemType.TankMain)
            {
                showname = "Main";
            }
            else if (holesetting.itemType == ItemType.TankSecond)
            {
                showname = "Second";
            }
            else if (holesetting.itemType == ItemType.TankSpecial)
            {
                showname = "Special";
            }

            Transform targetPart = FindHolePart(tr, showname);
            if (targetPart != null)
            {
                targetPart.gameObject.SetActive(true);
            }
            tr.gameObject.SetActive(true);
        }
        // Hides Anim_maoyan1 to 3 where present. The two ApplyModel calls run after all holes are
        // set.
        for (int i = 0; i < 3; i++)
        {
            Transform tr = tankobj.transform.Find("Anim_maoyan" + (i + 1));
            if (tr != null)
            {
                tr.gameObject.SetActive(false);
            }
        }

        DesertApprovedVisual.ApplyModel(tankobj);
        ApprovedVehicleVisual.ApplyModel(tankobj);
    }

    /// <summary>
    /// Same steps as the TankStat overload, with TankWeaponType.None hiding the hole.
    /// </summary>
    internal static void SetTankInstance(GameObject tankobj, TankWeaponType[] holeTypes)
    {
        if (tankobj == null || holeTypes == null)
        {
            return;
        }

        for (int i = 0; i < holeTypes.Length; i++)
        {
            Transform tr = tankobj.transform.Find("hole" + (i + 1));
            if (tr == null) continue;

            var weaponType = holeTypes[i];
            if (weaponType == TankWeaponType.None)
            {
                tr.gameObject.SetActive(false);
                continue;
            }

            foreach (Transform item in tr)
            {
                item.gameObject.SetActive(false);
            }

            string showname = null;//Main,Second,Special
            if (weaponType == TankWeaponType.Main)
            {
                showname = "Main";
            }
            else if (weaponType == TankWeaponType.Second)
            {
                showname = "Second";
            }
            else if (weaponType == TankWeaponType.Special)
            {
                showname = "Special";
            }

            Transform targetPart = FindHolePart(tr, showname);
            if (targetPart != null)
            {
                targetPart.gameObject.SetActive(true);
            }
            tr.gameObject.SetActive(true);
        }

        for (int i = 0; i < 3; i++)
        {
            Transform tr = tankobj.transform.Find("Anim_maoyan" + (i + 1));
            if (tr != null)
            {
                tr.gameObject.SetActive(false);
            }
        }

        DesertApprovedVisual.ApplyModel(tankobj);
        ApprovedVehicleVisual.ApplyModel(tankobj);
    }
    /// <summary>
    /// A null or empty list does nothing. A null element throws.
    /// </summary>
    internal static void SetActive(List<GameObject> list0, bool v)
    {
        if (list0 == null || list0.Count == 0) return;
        foreach (GameObject item in list0)
        {
            item.SetActive(v);
        }
    }

    /// <summary>
    /// Tries 12 cells in the order DataUtil.RandomSortList returns: the orthogonal neighbours at
    /// distance 1 and 2, and the four diagonals. The first that passes CanSetMapMine wins, else
    /// Vector3.zero. The two-argument constructor zeroes z, so origin (4, 7, 5) gives candidates
    /// such as (5, 7, 0).
    /// </summary>
    internal static Vector3 GetRandomMapMinePos(Vector3 originPos)
    {
        var allList = new List<Vector3>();
        allList.Add(new Vector3(originPos.x + 1, originPos.y));
        allList.Add(new Vector3(originPos.x + 2, originPos.y));
        allList.Add(new Vector3(originPos.x - 1, originPos.y));
        allList.Add(new Vector3(originPos.x - 2, originPos.y));
        allList.Add(new Vector3(originPos.x, originPos.y + 1));
        allList.Add(new Vector3(originPos.x, originPos.y + 2));
        allList.Add(new Vector3(originPos.x, originPos.y - 1));
        allList.Add(new Vector3(originPos.x, originPos.y - 2));
        allList.Add(new Vector3(originPos.x + 1, originPos.y + 1));
        allList.Add(new Vector3(originPos.x - 1, originPos.y - 1));
        allList.Add(new Vector3(originPos.x + 1, originPos.y - 1));
        allList.Add(new Vector3(originPos.x - 1, originPos.y + 1));
        foreach (var item in DataUtil.RandomSortList<Vector3>(allList))
        {
            if (CanSetMapMine(item))
            {
                return item;
            }
        }
        return Vector3.zero;
    }

    internal static Vector2 GetPlayerAroundRandomPos()
    {

        return GetRandomCoordinateAround(MathUtil.FormatPos(GameManager.GetInstance().player.transform.position),3);
    }

    /// <summary>
    /// 获取一个围绕指定坐标中心的随机坐标
    /// </summary>
    /// <param name="center">中心坐标</param>
    /// <param name="maxOffset">最大偏移量</param>
    /// <returns>随机坐标</returns>
    public static Vector2 GetRandomCoordinateAround(Vector2 center, int maxOffset)
    {
        // The int Random.Range excludes its upper bound, hence maxOffset + 1. With 3, each offset
        // is -3 to 3, giving 49 equally likely cells, the center included.
        float randomOffsetX = UnityEngine.Random.Range(-maxOffset, maxOffset + 1);
        float randomOffsetY = UnityEngine.Random.Range(-maxOffset, maxOffset + 1);

        return new Vector2(center.x + randomOffsetX, center.y + randomOffsetY);
    }





}
