/*
 * A singleton panel that shows details for either a tank's chassis, taken from a TankStat, or a
 * single item instance. Each Open hides every child container, picks one by the item's kind, fills
 * its texts through the matching Refresh method, and then shows the panel. Two fill paths change a
 * Text's layout settings for certain items and store an undo closure in restoreGiftDescription or
 * restoreSimpleDescription. Open and Close run these closures so the changes do not carry over to
 * the next item. On close, openType decides which calling panel is reopened.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TorsaVia.WorldBoss;

public class ItemDetailPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. GetInstance returns null until this component has woken.
    /// </summary>
    private static ItemDetailPanel instance;

    public static ItemDetailPanel GetInstance() { return instance; }

    /// <summary>
    /// Written by the item overload of Open; the Refresh methods for items read it. It keeps its
    /// old value after a TankStat open.
    /// </summary>
    private ItemInstance itemInstance;
    /// <summary>
    /// Written only by the TankStat overload of Open and read by RefreshTankDipan.
    /// </summary>
    private TankStat tankStat;
    private ItemType itemType;

    /// <summary>
    /// The child container chosen by the last Open. Every Refresh method writes into it, so it must
    /// be assigned before a Refresh is called.
    /// </summary>
    private Transform contentTrans;

    /// <summary>
    /// Kept so that OnPressClose knows which panel opened this one and reopens it.
    /// </summary>
    private ItemDetailPanelOpenType openType;

    /// <summary>
    /// Undoes the font changes that RefreshHumamWeapon makes for protected gifts. It is null when
    /// there is nothing to undo.
    /// </summary>
    private Action restoreGiftDescription;
    /// <summary>
    /// Undoes the text and rect layout changes that RefreshSimple makes for the two special remnant
    /// ids. It is null when there is nothing to undo.
    /// </summary>
    private Action restoreSimpleDescription;

    void Awake()
    {
        // Registers the instance before hiding the panel, so other panels can reach it while it
        // starts hidden.
        instance = this;

        gameObject.SetActive(false);
    }

    public void Open(TankStat tankStat, ItemDetailPanelOpenType openType)
    {
        // Restores a shrunken weapon description first, because the same Text object is reused by
        // later opens.
        RestoreGiftDescription();
        this.openType = openType;
        this.tankStat = tankStat;

        // Only the container chosen below should be visible, so every child is hidden first.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }

        //根据tankEquip类型刷新界面
        if (openType == ItemDetailPanelOpenType.TankEquip)
        {
            // Only TankEquip fills the panel. With any other openType all children stay hidden,
            // and the panel opens empty with contentTrans unchanged.
            contentTrans = transform.Find("TankDipan");
            RefreshTankDipan();
        }

        gameObject.SetActive(true);
    }

    public void Open(ItemInstance itemInstance, ItemDetailPanelOpenType openType)
    {
        RestoreGiftDescription();
        this.openType = openType;
        this.itemInstance = itemInstance;

        // Cached for the type checks below and for RefreshTank, which branches on it again.
        this.itemType = itemInstance.itemType;


        // Same reset as in the TankStat overload: hide every container, then show only the chosen
        // one.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }

        //根据tankEquip类型刷新界面
        if (DataUtil.IsTankEquip(itemType))
        {
            // Tank equipment is tested first, so an item type matching several checks goes to the
            // tank container. Anything that is not tank equipment, human weapon or human armour
            // falls through to "Simple".
            contentTrans = transform.Find("Tank");
            RefreshTank();
        }
        else if (DataUtil.IsHumanWeapon(itemType))
        {
            contentTrans = transform.Find("HumamWeapon");
            RefreshHumamWeapon();
        }
        else if (DataUtil.IsHumanFangju(itemType))
        {
            contentTrans = transform.Find("HumamFangju");
            RefreshHumamFangju();
        }
        else
        {
            contentTrans = transform.Find("Simple");
            RefreshSimple();
        }

        gameObject.SetActive(true);

        // Runs after the panel is active and gets the container that was just filled, whichever
        // branch chose it.
        EquipmentDevourPresentation.Details(contentTrans, itemInstance);
    }

    private void RefreshHumamFangju()
    {
        contentTrans.gameObject.SetActive(true);

        // The item's static data is looked up by its id. Every later row on this card comes from
        // it, apart from the name and the affix part of the description.
        ItemData itemData = DataUtil.itemDataDic[this.itemInstance.id];

        //根据信息赋值
        contentTrans.Find("Name").GetComponent<Text>().text = itemInstance.GetShowName();
        contentTrans.Find("Description").GetComponent<Text>().text = this.GetDescription(itemData, itemInstance);

        contentTrans.Find("Item").GetChild(0).GetComponent<Text>().text = StringUtil.GetItemTypeText(itemData.itemType);
        contentTrans.Find("Item2").GetChild(0).GetComponent<Text>().text = string.Format("防御：{0}", itemData.value);
        contentTrans.Find("Item3").GetChild(0).GetComponent<Text>().text = string.Format("速度：{0}", itemData.speed);



        //赋值Props
        Transform propertiesTrans = contentTrans.Find("Properties");
        // The six Properties rows are filled by child index, in the order fire, ice, electricity,
        // sound, gas and laser, so the prefab's child order must match.
        propertiesTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = itemData.defFire.ToString();
        propertiesTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = itemData.defIce.ToString();
        propertiesTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = itemData.defElectricity.ToString();
        propertiesTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = itemData.defSound.ToString();
        propertiesTrans.GetChild(4).GetChild(0).GetComponent<Text>().text = itemData.defGas.ToString();
        propertiesTrans.GetChild(5).GetChild(0).GetComponent<Text>().text = itemData.defLaser.ToString();

        //是否拥有属性--赋值CanEquip
        Transform canEquipTrans = contentTrans.Find("CanEquip");
        // Hides all actor slots first, so slots beyond the current party size stay hidden.
        foreach (Transform child in canEquipTrans)
        {
            child.gameObject.SetActive(false);
        }
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        // Shows one slot per party actor by index. The CanEquip container needs at least as many
        // children as there are actors, or GetChild throws.
        for (int i = 0; i < savePlayer.actors.Count; i++)
		{
            canEquipTrans.GetChild(i).gameObject.SetActive(true);
            ActorConfig actorConfig = DataUtil.actorConfigDic[savePlayer.actors[i].id];
            canEquipTrans.GetChild(i).GetComponent<Image>().sprite = actorConfig.spriteArrDown[0];
            // The slot's first child is an overlay. It is shown when the actor's prof fails
            // IsPropMeet, marking actors who cannot use this item.
            canEquipTrans.GetChild(i).GetChild(0).gameObject.SetActive(!itemData.IsPropMeet(actorConfig.prof));
        }
    }

    private void RefreshHumamWeapon()
    {
        contentTrans.gameObject.SetActive(true);

        ItemData itemData = DataUtil.itemDataDic[this.itemInstance.id];

        //根据信息赋值
        contentTrans.Find("Name").GetComponent<Text>().text = itemInstance.GetShowName();
        contentTrans.Find("Description").GetComponent<Text>().text = this.GetDescription(itemData, itemInstance);
        // For protected gifts, the description font is shrunk until the text fits its rect. The
        // original settings are captured first, and restoreGiftDescription puts them back on the
        // next Open or on Close.
        if (WorldBossEpilogueClient.ProtectedGift(itemData.id))
        {
            Text description = contentTrans.Find("Description").GetComponent<Text>();
            int originalSize = description.fontSize;
            int originalMin = description.resizeTextMinSize;
            int originalMax = description.resizeTextMaxSize;
            bool originalFit = description.resizeTextForBestFit;
            // The closure captures this Text and its four original values. It does not depend on
            // later state, so it can run after another item has been shown.
            restoreGiftDescription = () =>
            {
                description.fontSize = originalSize;
                description.resizeTextForBestFit = originalFit;
                description.resizeTextMinSize = originalMin;
                description.resizeTextMaxSize = originalMax;
            };
            // Best fit is turned off so that the fontSize set in the loop is the size actually
            // drawn.
            description.resizeTextForBestFit = false;
            // Steps down by 2 from the original size and stops at the first size that fits. For
            // example, from 30 it tries 30, 28, 26 and 24. If none of them fit, the loop ends with
            // 24 set. If the original size is below 24, the loop never runs and the size stays as
            // it was.
            for (int size = originalSize; size >= 24; size -= 2)
            {
                description.fontSize = size;
                // The settings come from the Text's current rect, with size and best fit
                // overridden. Vertical overflow is set so that the generator reports the full
                // height instead of clipping. Dividing by pixelsPerUnit puts the height in the
                // rect's units for the comparison.
                TextGenerationSettings settings = description.GetGenerationSettings(description.rectTransform.rect.size);
                settings.fontSize = size;
                settings.resizeTextForBestFit = false;
                settings.verticalOverflow = VerticalWrapMode.Overflow;
                float height = new TextGenerator().GetPreferredHeight(description.text, settings) / description.pixelsPerUnit;
                if (height <= description.rectTransform.rect.height) break;
            }
        }

        //赋值Props
        Transform propertiesTrans = contentTrans.Find("Properties");
        // The four weapon rows are filled by child index: kind with distance type, attack, range
        // with attack count, and attack property.
        propertiesTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = string.Format("{0}（{1}）", "人类用武器", StringUtil.GetDistanceTypeText(itemData.weaponDistanceType));
        propertiesTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = string.Format("攻击：{0}", itemData.value);
        propertiesTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = string.Format("范围：{0}", StringUtil.GetAttackRange(itemData.attackRange, itemData.attackTimes));
        propertiesTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = string.Format("属性：{0}", StringUtil.GetAttackProperty(itemData.attackProperty));

        //是否拥有属性--赋值CanEquip
        Transform canEquipTrans = contentTrans.Find("CanEquip");

        // Same actor slot logic as in RefreshHumamFangju: hide every slot, then show one slot per
        // party actor.
        foreach (Transform child in canEquipTrans)
        {
            child.gameObject.SetActive(false);
        }
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        for (int i = 0; i < savePlayer.actors.Count; i++)
        {
            canEquipTrans.GetChild(i).gameObject.SetActive(true);
            ActorConfig actorConfig = DataUtil.actorConfigDic[savePlayer.actors[i].id];
            canEquipTrans.GetChild(i).GetComponent<Image>().sprite = actorConfig.spriteArrDown[0];
            canEquipTrans.GetChild(i).GetChild(0).gameObject.SetActive(!itemData.IsPropMeet(actorConfig.prof));
        }
    }

    private void RefreshTankDipan()
    {
        // The chassis data is looked up by the TankStat's dipanId, not by its own id.
        TankConfig tankConfig = DataUtil.tankConfigDic[tankStat.dipanId];
        // Runs before the container is activated, using the chassis config.
        DiamondTankPresentation.UpdateDetail(contentTrans, tankConfig);
        contentTrans.gameObject.SetActive(true);

        //根据信息赋值
        string name = null;
        if (tankStat.id.StartsWith("taxi"))
        {
            name = StringUtil.GetColorTextGreenNamePage(StringUtil.GetTankName(tankStat.id) + " " + StringUtil.GetNameById(tankConfig.id));
        }
        else
        {
            name = StringUtil.GetColorTextGreenNamePage(StringUtil.GetTankName(tankStat.id) + " " + StringUtil.GetNameById(tankConfig.id));
        }

        // The name is the tank's name plus the chassis config's name, wrapped in the green
        // name-page colour.
        contentTrans.Find("Name").GetComponent<Text>().text = name;

        //赋值Props
        Transform propertiesTrans = contentTrans.Find("Properties");

        // The rows alternate: even children 0, 2, 4 and 6 show holes one to four, and odd children
        // show situation, defence, weight and race. The counter i indexes holeTypes, which needs
        // at least four entries, or five for CE chassis.
        int i = 0;
        propertiesTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = string.Format("穴一：{0}", StringUtil.GetHoleTypeName(tankStat.holeTypes[i]));
        propertiesTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = string.Format("状态：{0}", StringUtil.GetSiduationWithColor(tankStat.tankSituation));

        i++;
        propertiesTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = string.Format("穴二：{0}", StringUtil.GetHoleTypeName(tankStat.holeTypes[i]));
        propertiesTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = string.Format("守备：{0}", tankStat.GetDipanDef());

        i++;
        propertiesTrans.GetChild(4).GetChild(0).GetComponent<Text>().text = string.Format("穴三：{0}", StringUtil.GetHoleTypeName(tankStat.holeTypes[i]));
        // The weight is formatted to two decimals with a "t" suffix, so 12.5 becomes "12.50t".
        propertiesTrans.GetChild(5).GetChild(0).GetComponent<Text>().text = string.Format("重量：{0}", tankStat.GetDipanWeight().ToString("0.00") + "t");

        i++;
        propertiesTrans.GetChild(6).GetChild(0).GetComponent<Text>().text = string.Format("穴四：{0}", StringUtil.GetHoleTypeName(tankStat.holeTypes[i]));
        propertiesTrans.GetChild(7).GetChild(0).GetComponent<Text>().text = string.Format("车种：{0}", StringUtil.GetTankRaceName(tankConfig.tankRace));
        // Child 8 depends on the chassis type. CE shows a fifth hole, holeTypes[4]. CCE and CEE
        // show fixed text. Any other type leaves child 8 with the text it last held.
        if(tankConfig.tankCEType == TankCEType.CE)
        {
            i++;
            propertiesTrans.GetChild(8).GetChild(0).GetComponent<Text>().text = string.Format("穴五：{0}", StringUtil.GetHoleTypeName(tankStat.holeTypes[i]));
        }
        else if(tankConfig.tankCEType == TankCEType.CCE)
        {
            propertiesTrans.GetChild(8).GetChild(0).GetComponent<Text>().text = "搭载双C装置";
        }
        else if(tankConfig.tankCEType == TankCEType.CEE)
        {
            propertiesTrans.GetChild(8).GetChild(0).GetComponent<Text>().text = "搭载双引擎";
        }
        
        // Rows 9 to 12 show the ammo and cargo limits from the TankStat. The trait and film rows
        // always show a fixed "none".
        propertiesTrans.GetChild(9).GetChild(0).GetComponent<Text>().text = string.Format("弹仓：{0}", tankStat.ammoMax);
        propertiesTrans.GetChild(10).GetChild(0).GetComponent<Text>().text = string.Format("特性：{0}", "无");
        propertiesTrans.GetChild(11).GetChild(0).GetComponent<Text>().text = string.Format("货仓：{0}", tankStat.itemMax);
        propertiesTrans.GetChild(12).GetChild(0).GetComponent<Text>().text = string.Format("贴膜：{0}", "无");

    }

    private void RefreshTank()
    {
        contentTrans.gameObject.SetActive(true);

        ItemData itemData = DataUtil.itemDataDic[this.itemInstance.id];

        //根据信息赋值
        contentTrans.Find("Name").GetComponent<Text>().text = itemInstance.GetShowName();

        //赋值Props
        Transform propertiesTrans = contentTrans.Find("Properties");
        // Only tank weapons, computers and engines fill the Properties rows. Any other tank
        // equipment type leaves all eight rows as they were last set.
        if (DataUtil.IsTankWeapon(itemType))
        {
            propertiesTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = string.Format("{0}（{1}）", StringUtil.GetItemTypeText(itemType), StringUtil.GetDistanceTypeText(itemData.weaponDistanceType));
            propertiesTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = string.Format("状态：{0}", StringUtil.GetSiduationWithColor(itemInstance.tankSituation));
            propertiesTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = string.Format("攻击：{0}", itemData.value);
            propertiesTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = string.Format("守备：{0}", itemData.def);
            propertiesTrans.GetChild(4).GetChild(0).GetComponent<Text>().text = string.Format("范围：{0}", StringUtil.GetAttackRange(itemData.attackRange, itemData.attackTimes)) ;
            propertiesTrans.GetChild(5).GetChild(0).GetComponent<Text>().text = string.Format("重量：{0}", itemData.weight.ToString("0.00") + "t");
            propertiesTrans.GetChild(6).GetChild(0).GetComponent<Text>().text = string.Format("属性：{0}", StringUtil.GetAttackProperty(itemData.attackProperty));
            string str;
            // A negative ammoNum in the item data means unlimited ammo and shows the infinity
            // sign. Otherwise the row shows the instance's current ammo over its capacity, for
            // example 3/8.
            if (itemData.ammoNum < 0)
            {
                str = "弹仓：∞";
            }
            else
            {
                str = string.Format("弹仓：{0}/{1}", itemInstance.ammoNum, itemInstance.GetAmmoCapacity(itemData));
            }
            propertiesTrans.GetChild(7).GetChild(0).GetComponent<Text>().text = str;
        }
        else if (itemType == ItemType.TankComputer)
        {
            propertiesTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "C装置";
            propertiesTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = string.Format("状态：{0}", StringUtil.GetSiduationWithColor(itemInstance.tankSituation));
            propertiesTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = string.Format("命中：{0}", itemData.hit);
            propertiesTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = string.Format("守备：{0}", itemData.def);
            propertiesTrans.GetChild(4).GetChild(0).GetComponent<Text>().text = string.Format("回避：{0}", itemData.miss);
            propertiesTrans.GetChild(5).GetChild(0).GetComponent<Text>().text = string.Format("重量：{0}", itemData.weight.ToString("0.00") + "t");
            // A computer uses only six rows, so rows 6 and 7 are cleared to keep text left over
            // from a weapon out of view.
            propertiesTrans.GetChild(6).GetChild(0).GetComponent<Text>().text = "";
            propertiesTrans.GetChild(7).GetChild(0).GetComponent<Text>().text = "";
        }
        else if (itemType == ItemType.TankEngine)
        {
            propertiesTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = "引擎";
            propertiesTrans.GetChild(1).GetChild(0).GetComponent<Text>().text = string.Format("状态：{0}", StringUtil.GetSiduationWithColor(itemInstance.tankSituation));
            propertiesTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = string.Format("承载：{0}", itemData.value.ToString("0.00") + "t");
            // Defence and weight come from the instance, not the static data. Load is read from
            // itemData.value.
            propertiesTrans.GetChild(3).GetChild(0).GetComponent<Text>().text = string.Format("守备：{0}", itemInstance.GetEngineDef());
            propertiesTrans.GetChild(4).GetChild(0).GetComponent<Text>().text = "";
            propertiesTrans.GetChild(5).GetChild(0).GetComponent<Text>().text = string.Format("重量：{0}", itemInstance.GetEngineWeight().ToString("0.00") + "t");
            propertiesTrans.GetChild(6).GetChild(0).GetComponent<Text>().text = "";
            propertiesTrans.GetChild(7).GetChild(0).GetComponent<Text>().text = "";
        }

        // The description is filled last, for all three branches.
        contentTrans.Find("Description").GetComponent<Text>().text = GetDescription(itemData, itemInstance);

    }

    /// <summary>
    /// Builds the description with a fixed priority: an engine load affix first, then any affix,
    /// then the item's base description. An engine whose affix has no load description falls
    /// through to the generic affix form, which is the affix name followed by the name stored under
    /// affixId + "_des".
    /// </summary>
    private string GetDescription(ItemData itemData, ItemInstance itemInstance)
    {
        if (itemData.itemType == ItemType.TankEngine)
        {
            string load = StringUtil.GetEngineLoadAffixDescription(itemInstance.affixId);
            if (load != null)
                return StringUtil.GetNameById(itemInstance.affixId) + "：" + load;
        }
        if (!string.IsNullOrEmpty(itemInstance.affixId))
            return StringUtil.GetNameById(itemInstance.affixId) + ":" + StringUtil.GetNameById(itemInstance.affixId + "_des");
        return itemData.description;
    }

    private void RestoreGiftDescription()
    {
        // The field is cleared before invoking, so each stored closure runs at most once, even if
        // it throws.
        Action restore = restoreGiftDescription;
        restoreGiftDescription = null;
        if (restore != null)
            restore();
    }

    private void RestoreSimpleDescription()
    {
        // Runs the stored layout undo, if there is one, and then forgets it.
        if (restoreSimpleDescription == null) return;
        restoreSimpleDescription();
        restoreSimpleDescription = null;
    }

    private void RefreshSimple()
    {
        contentTrans.gameObject.SetActive(true);

        ItemData itemData = DataUtil.itemDataDic[this.itemInstance.id];
        // Restores any special remnant layout before writing, so a normal item gets the prefab's
        // layout back.
        RestoreSimpleDescription();
        // The description is the first child of the Simple container, not a child found by name.
        Text description = contentTrans.GetChild(0).GetComponent<Text>();
        description.text = itemData.description;
        // Only these two item ids get a custom layout. Every property changed below is saved
        // first, so that RestoreSimpleDescription can undo it on the next simple open or on Close.
        if (itemInstance.id == "wb_remnant_weak" || itemInstance.id == "wb_remnant_anger")
        {
            HorizontalWrapMode originalWrap = description.horizontalOverflow;
            VerticalWrapMode originalOverflow = description.verticalOverflow;
            bool originalFit = description.resizeTextForBestFit;
            int originalMin = description.resizeTextMinSize;
            int originalMax = description.resizeTextMaxSize;
            TextAnchor originalAlignment = description.alignment;
            int originalFontSize = description.fontSize;
            RectTransform originalRect = description.rectTransform;
            Vector2 originalAnchorMin = originalRect.anchorMin;
            Vector2 originalAnchorMax = originalRect.anchorMax;
            Vector2 originalOffsetMin = originalRect.offsetMin;
            Vector2 originalOffsetMax = originalRect.offsetMax;
            restoreSimpleDescription = () =>
            {
                description.horizontalOverflow = originalWrap;
                description.verticalOverflow = originalOverflow;
                description.resizeTextForBestFit = originalFit;
                description.resizeTextMinSize = originalMin;
                description.resizeTextMaxSize = originalMax;
                description.fontSize = originalFontSize;
                description.alignment = originalAlignment;
                originalRect.anchorMin = originalAnchorMin;
                originalRect.anchorMax = originalAnchorMax;
                originalRect.offsetMin = originalOffsetMin;
                originalRect.offsetMax = originalOffsetMax;
            };
            // The text wraps, truncates vertically and uses best fit between sizes 24 and 36,
            // left-aligned at the middle.
            description.horizontalOverflow = HorizontalWrapMode.Wrap;
            description.verticalOverflow = VerticalWrapMode.Truncate;
            description.resizeTextForBestFit = true;
            description.resizeTextMinSize = 24;
            description.resizeTextMaxSize = 36;
            description.alignment = TextAnchor.MiddleLeft;
            RectTransform rect = description.rectTransform;
            // Stretches the rect over its parent, inset 36 units left and right and 32 units top
            // and bottom.
            rect.anchorMin = new Vector2(0, 0);
            rect.anchorMax = new Vector2(1, 1);
            rect.offsetMin = new Vector2(36, 32);
            rect.offsetMax = new Vector2(-36, -32);
        }
    }

    public void Close()
    {
        // Both restores run before hiding, so the prefab's layout is back for whichever item opens
        // next.
        RestoreGiftDescription();
        RestoreSimpleDescription();
        gameObject.SetActive(false);
    }

    void Update()
    {
        // Input is ignored while the panel or any of its parents is hidden.
        if (!gameObject.activeInHierarchy) return;

        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            // The b and x buttons both close the panel.
            OnPressClose();
        }
        else if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            OnPressClose();
        }
    }

    /// <summary>
    /// Plays the cancel sound, closes the panel, then reopens the panel recorded in openType. An
    /// openType with no branch here closes the panel without reopening anything.
    /// </summary>
    private void OnPressClose()
    {
        AudioSEManager.GetInstance().OnCursorCancel();
        Close();

        if (openType == ItemDetailPanelOpenType.HumanItemList)
        {
            HumanItemListPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.TankItemList)
        {
            TankItemListPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.HumanEquip)
        {
            HumanEquipPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.HumanToEquipFangju)
        {
            HumanEquipFangjuPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.HumanToEquipWeapon)
        {
            HumanEquipWeaponPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.TankEquip)
        {
            TankEquipPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.TankToEquipWeapon)
        {
            TankEquipWeaponPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.TankToEquipCE)
        {
            TankEquipCEPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.WarehouseSavePanel)
        {
            // Some panels take a false argument to ReOpen. It is passed exactly as written.
            WarehouseSavePanel.GetInstance().ReOpen(false);
        }
        else if (openType == ItemDetailPanelOpenType.WarehouseLoadPanel)
        {
            WarehouseLoadPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.TankItemSellPanel)
        {
            TankItemSellPanel.GetInstance().ReOpen(false);
        }
        else if (openType == ItemDetailPanelOpenType.HumanShopBuyPanel)
        {
            HumanShopBuyPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.TankShopBuyPanel)
        {
            TankShopBuyPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.HumanItemSellPanel)
        {
            HumanItemSellPanel.GetInstance().ReOpen(false);
        }
        else if (openType == ItemDetailPanelOpenType.TankAmmoBuyPanel)
        {
            TankAmmoBuyPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.LegendDecomposePanel)
        {
            LegendDecomposePanel.GetInstance().ReOpen(false);
        }
        else if (openType == ItemDetailPanelOpenType.LegendSmithPanel)
        {
            LegendSmithPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.LegendComposePanel)
        {
            LegendComposePanel.GetInstance().ReOpen(false);
        }
        else if (openType == ItemDetailPanelOpenType.TankEquipListPanel)
        {
            TankEquipListPanel.GetInstance().ReOpen();
        }
        else if (openType == ItemDetailPanelOpenType.TankAmmoSellPanel)
        {
            TankAmmoSellPanel.GetInstance().ReOpen();
        }
    }

}
