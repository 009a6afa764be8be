/*
 * Shows one actor's nine equipment slots, along with portrait, name, class, level, HP and six
 * resistances, and turns joystick input into slot actions. Slots 0–2 are weapons and 3–8 are the
 * other gear types. Open stores the actor and cursor and claims MenuPanel.activeUI, then
 * RefreshAll fills every field and RefreshCursor draws the highlight. ReOpen repeats Open with the
 * stored pair so sub panels can return here. Update acts only while the panel is active and
 * enabled: X shows details, A hands off to a weapon or gear picker, B returns to EquipPanel,
 * up/down move the cursor, and L/R switch actor.
 */
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.UI;

public class HumanEquipPanel : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake, so GetInstance returns null until this component has woken.
    /// </summary>
    private static HumanEquipPanel instance;
    private int cursorIndex;
    private ActorStat actorStat;
    public static HumanEquipPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        // Hidden at once, so the panel stays closed until Open is called.
        gameObject.SetActive(false);
    }

    public void ReOpen()
    {
        // Relies on an earlier Open having set actorStat and cursorIndex.
        Open(actorStat, cursorIndex);
    }

    public void Open(ActorStat actorStat, int cursorIndex = 0)
    {
        this.cursorIndex = cursorIndex;
        this.actorStat = actorStat;
        // Must precede RefreshCursor, which shows the highlight only when MenuPanel reports this
        // panel enabled.
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        EquipmentWideLayout.Apply(this);
        RefreshAll();
        RefreshCursor();
    }

    private void RefreshAll()
    {
        ActorConfig actorConfig = DataUtil.actorConfigDic[actorStat.id];

        transform.Find("Main").Find("Top").Find("Image").GetComponent<Image>().sprite = actorConfig.battleArr[0]; // 人物头像
        transform.Find("Main").Find("Top").Find("Name").GetComponent<Text>().text = ActorNameLookup.Of(actorStat.id); // 人物姓名
        transform.Find("Main").Find("Top").Find("Prop").GetComponent<Text>().text = StringUtil.GetPropName(actorConfig.prof); // 人物属性
        transform.Find("Main").Find("Top").Find("LevelValue").GetComponent<Text>().text = actorStat.level + ""; // 人物等级
        transform.Find("Main").Find("Top").Find("HpValue").GetComponent<Text>().text = actorStat.hp + "/" + actorStat.GetHpMax(); // 人物HP

        // Center's child i is slot i, so Center needs nine children and equiped needs at least
        // nine entries.
        for (int i = 0; i < 9; i++)
        {
            Transform trans = transform.Find("Main").Find("Center").GetChild(i);
            ItemInstance itemInstance = actorStat.equiped[i];

            if (itemInstance == null)
            {
                trans.Find("Name").gameObject.SetActive(false);
            }
            else
            {
                trans.Find("Name").gameObject.SetActive(true);
                trans.Find("Name").GetComponent<Text>().text = itemInstance.GetShowName(); // 装备名字
            }

            // Called for empty slots too, with a null item.
            EquipmentDevourPresentation.Row(trans.Find("Name").GetComponent<Text>(), itemInstance);

            // An empty weapon slot still shows a row: the name reappears as "徒手", with Normal
            // property, the actor's strength as attack, and single-enemy range with 1 hit.
            if (i < 3) // 武器槽
            {
                // 如果武器为null
                if (itemInstance == null)
                {
                    trans.Find("Name").gameObject.SetActive(true);
                    trans.Find("Name").GetComponent<Text>().text = "徒手";
                    // 属性
                    trans.Find("Shuxing").gameObject.SetActive(true);
                    trans.Find("Shuxing").GetComponent<Image>().sprite = SpriteUtil.GetShuxingSprite(AttackProperty.Normal);
                    // 伤害
                    trans.Find("Atk").gameObject.SetActive(true);
                    trans.Find("Atk").GetComponent<Text>().text = actorStat.GetStrength() + "";
                    // 范围
                    trans.Find("Range").gameObject.SetActive(true);
                    trans.Find("Range").GetComponent<Text>().text = StringUtil.GetAttackRange(AttackRange.SingleEnemy, 1);
                }
                // 装备了武器
                else
                {
                    ItemData justThisItemData = DataUtil.itemDataDic[itemInstance.id];

                    // 属性
                    trans.Find("Shuxing").gameObject.SetActive(true);
                    trans.Find("Shuxing").GetComponent<Image>().sprite = SpriteUtil.GetShuxingSprite(justThisItemData.attackProperty);
                    // 攻击
                    trans.Find("Atk").gameObject.SetActive(true);
                    trans.Find("Atk").GetComponent<Text>().text = actorStat.GetAtkByItem(justThisItemData, itemInstance) + "";
                    // 范围
                    trans.Find("Range").gameObject.SetActive(true);
                    trans.Find("Range").GetComponent<Text>().text = StringUtil.GetAttackRange(justThisItemData.attackRange, justThisItemData.attackTimes);
                }
            }
            else if (i == 4) // 防具槽
            {
                // Only slot 4 fills Atk here, and with the actor's total defence from GetDef
                // rather than the item's own value. Slots 3 and 5–8 leave Atk as it was.
                trans.Find("Atk").GetComponent<Text>().text = actorStat.GetDef() + "";
            }
        }

        // One bonus is added to all six resistances. The int sum is taken before the string
        // append, so fire 10 plus bonus 5 shows "15", not "105".
        int resPlus = WorldBossActivityRewards.LocalFishingResistanceBonus();

        transform.Find("Main").Find("Bottom").GetChild(0).GetChild(0).GetComponent<Text>().text = actorStat.GetRes(AttackProperty.Fire) + resPlus + ""; // 抗火
        transform.Find("Main").Find("Bottom").GetChild(1).GetChild(0).GetComponent<Text>().text = actorStat.GetRes(AttackProperty.Ice) + resPlus + ""; // 抗冰
        transform.Find("Main").Find("Bottom").GetChild(2).GetChild(0).GetComponent<Text>().text = actorStat.GetRes(AttackProperty.Electricity) + resPlus + ""; // 抗电
        transform.Find("Main").Find("Bottom").GetChild(3).GetChild(0).GetComponent<Text>().text = actorStat.GetRes(AttackProperty.Sound) + resPlus + ""; // 抗音
        transform.Find("Main").Find("Bottom").GetChild(4).GetChild(0).GetComponent<Text>().text = actorStat.GetRes(AttackProperty.Gas) + resPlus + ""; // 抗毒
        transform.Find("Main").Find("Bottom").GetChild(5).GetChild(0).GetComponent<Text>().text = actorStat.GetRes(AttackProperty.Laser) + resPlus + ""; // 抗光
    }

    /// <summary>
    /// Child 0 of each row is the highlight. It is shown on the cursor row only, and only while
    /// this panel is the enabled UI.
    /// </summary>
    private void RefreshCursor()
    {
        for (int i = 0; i < 9; i++)
        {
            Transform trans = transform.Find("Main").Find("Center").GetChild(i);
            if (i == cursorIndex)
            {
                // 开关
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    trans.GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    trans.GetChild(0).gameObject.SetActive(false);
                }
            }
            else
            {
                trans.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The else-if chain handles at most one button per frame, in the order X, A, B, up, down, L,
    /// R.
    /// </summary>
    void Update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // On an empty slot X plays the OK sound but opens nothing.
            ItemInstance itemInstance = actorStat.equiped[cursorIndex];
            if (itemInstance != null)
            {
                // 道具详情界面出现
                ItemDetailPanel.GetInstance().Open(itemInstance, ItemDetailPanelOpenType.HumanEquip);
            }
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // Drops the claim on activeUI; the sub panel's Open then sets it to itself.
            MenuPanel.GetInstance().activeUI = null;
            ItemDetailPanel.GetInstance().Close();
            if (cursorIndex < 3)
            {
                // Cursor 0–2 doubles as the weapon slot index the picker will write into.
                HumanEquipWeaponPanel.GetInstance().Open(actorStat, cursorIndex);
            }
            else
            {
                HumanEquipFangjuPanel.GetInstance().Open(actorStat, GetItemTypeByCursorIndex());
            }
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            // B is ignored while the item detail panel is visible.
            if (ItemDetailPanel.GetInstance().gameObject.activeInHierarchy)
            {
                return;
            }
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            ItemDetailPanel.GetInstance().Close();
            EquipPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Wraps: moving up from 0 lands on 8, and moving down from 8 lands on 0.
            cursorIndex -= 1;
            if (cursorIndex < 0)
            {
                cursorIndex = 8;
            }
            RefreshCursor();
            // Keeps an already visible detail panel in step with the newly selected slot.
            RefreshItemDetailPanel();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex += 1;
            if (cursorIndex >= 9)
            {
                cursorIndex = 0;
            }
            RefreshCursor();
            RefreshItemDetailPanel();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            ItemDetailPanel.GetInstance().Close();
            // Open is called without a cursor, so switching actor resets the cursor to slot 0.
            Open(SaveManager.GetSavePlayer().GetNextActorStat(actorStat, -1));
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            ItemDetailPanel.GetInstance().Close();
            Open(SaveManager.GetSavePlayer().GetNextActorStat(actorStat, 1));
        }
    }

    /// <summary>
    /// Only acts when the detail panel is already showing: it shows the new slot's item, or closes
    /// the panel when the slot is empty.
    /// </summary>
    private void RefreshItemDetailPanel()
    {
        if (ItemDetailPanel.GetInstance().gameObject.activeInHierarchy)
        {
            ItemInstance itemInstance = actorStat.equiped[cursorIndex];
            if (itemInstance != null)
            {
                // 道具详情界面出现
                ItemDetailPanel.GetInstance().Open(itemInstance, ItemDetailPanelOpenType.HumanEquip);
            }
            else
            {
                ItemDetailPanel.GetInstance().Close();
            }
        }
    }

    /// <summary>
    /// Maps slot to item type: 0–2 weapon, then helmet, armor, cloth, glove, shoe and jewelry.
    /// Out-of-range values fall back to weapon, and Update only calls it for 3–8.
    /// </summary>
    private ItemType GetItemTypeByCursorIndex()
    {
        switch (cursorIndex)
        {
            case 0:
                return ItemType.HumanWeapon;
            case 1:
                return ItemType.HumanWeapon;
            case 2:
                return ItemType.HumanWeapon;
            case 3:
                return ItemType.HumanHelmet;
            case 4:
                return ItemType.HumanArmor;
            case 5:
                return ItemType.HumanCloth;
            case 6:
                return ItemType.HumanGlove;
            case 7:
                return ItemType.HumanShoe;
            case 8:
                return ItemType.HumanJewelry;
            default:
                return ItemType.HumanWeapon;
        }
    }
}
