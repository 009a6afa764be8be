/*
 * Shows an equip screen for one inventory item, letting the player put it into one of an actor's
 * three equipment slots. Open records the item and team size, takes input focus through
 * MenuPanel.activeUI, and draws the actor header, the candidate row, the three slot rows and the
 * cursor. Each frame, Update reads joystick input to move the slot cursor, switch actor with L/R,
 * cancel, or confirm. Confirming checks the actor's profession and the item, hands any item
 * already in the slot back to the player, and places one unit of the candidate in the slot. It
 * then returns to the item list through the OnFinishUI coroutine. The cursor and actor indices are
 * shared state that every refresh method reads.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ItemToWeaponPanel : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; GetInstance returns null until this component has awoken.
    /// </summary>
    private static ItemToWeaponPanel instance;

    public BtnAnim left;
    public BtnAnim right;
    /// <summary>
    /// Selected equipment slot, kept in 0..2 by the wrap-around in Update.
    /// </summary>
    int cursorIndex = 0;
    /// <summary>
    /// Index into the save's actor list; it wraps using teamCount.
    /// </summary>
    int curActorIndex = 0;
    ItemInstance itemInstance;
    /// <summary>
    /// Actor count captured once in Open and used as the wrap bound for L/R.
    /// </summary>
    int teamCount;
    void Awake()
    {
        instance = this;
        // The panel starts hidden, and only Open shows it.
        this.gameObject.SetActive(false);
    }

    public static ItemToWeaponPanel GetInstance()
    {
        return instance;
    }

    public void Open(ItemInstance item)
    {
        // Both indices are reset before the refreshes, so every open starts on the first actor and
        // the first slot.
        cursorIndex = 0;
        curActorIndex = 0;
        itemInstance = item;
        teamCount = SaveManager.GetSavePlayer().actors.Count;
        // Giving this object activeUI is what makes IsUIEnable true, which both Update and
        // RefreshCursor depend on.
        MenuPanel.GetInstance().activeUI = this.gameObject;
        RefreshTop();
        RefreshCenter();
        RefreshCursor();
        this.gameObject.SetActive(true);
    }

    ActorStat GetActorStat()
    { 
        return SaveManager.GetSavePlayer().actors[curActorIndex];
    }

    void RefreshTop()
    {
        ActorStat stat = GetActorStat();
        ActorConfig config = DataUtil.actorConfigDic[stat.id];
        this.transform.Find("Top").Find("Actor").GetComponent<Image>().sprite = config.eyeSprite;
        this.transform.Find("Top").Find("Name").GetComponent<Text>().text = stat.GetActorName();
        this.transform.Find("Top").Find("Prop").GetComponent<Text>().text = config.GetPropName();
    }

    void RefreshCenter()
    {
        ActorStat stat = GetActorStat();

        // The candidate item is drawn in the ToEquip row, with -1 as its slot index.
        RenderListItem(this.transform.Find("Center").Find("ToEquip"), -1, itemInstance);

        // Slots map to rows by offset one: tempCount 1 draws equiped[1] into the child named
        // "Equip2".
        for (int tempCount = 0; tempCount < 3; tempCount++)
        {
            RenderListItem(this.transform.Find("Center").Find("Equip" + (tempCount + 1).ToString()), tempCount, stat.equiped[tempCount]);
        }
    }

    /// <summary>
    /// Fills a row's Name, Shuxing sprite, Atk and Range children from the item's data. A null item
    /// hides all four, so an empty slot shows as a blank row.
    /// </summary>
    void RenderListItem(Transform parentTrans, int i, ItemInstance equip)
    {
        ActorStat stat = GetActorStat();


        if (equip != null)
        {
            ItemData d = DataUtil.itemDataDic[equip.id];
            parentTrans.Find("Name").gameObject.SetActive(true);
            parentTrans.Find("Name").GetComponent<Text>().text = equip.GetShowName();

            parentTrans.Find("Shuxing").gameObject.SetActive(true);
            parentTrans.Find("Shuxing").GetComponent<Image>().sprite = SpriteUtil.GetShuxingSprite(d.attackProperty);

            parentTrans.Find("Atk").gameObject.SetActive(true);
            // Atk comes from the actor's GetAtkByItem, fed this row's item data together with the
            // candidate itemInstance.
            parentTrans.Find("Atk").GetComponent<Text>().text = stat.GetAtkByItem(d, itemInstance).ToString();

            parentTrans.Find("Range").gameObject.SetActive(true);
            parentTrans.Find("Range").GetComponent<Text>().text = StringUtil.GetAttackRange(d.attackRange, d.attackTimes);
        }
        else
        {
            parentTrans.Find("Name").gameObject.SetActive(false);
            parentTrans.Find("Shuxing").gameObject.SetActive(false);
            parentTrans.Find("Atk").gameObject.SetActive(false);
            parentTrans.Find("Range").gameObject.SetActive(false);
        }
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Input is ignored unless this panel holds menu focus and is active in the hierarchy.
        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject))
            return;

        if (!this.gameObject.activeInHierarchy)
            return;

        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            // Wraps upward, so from slot 0 the cursor moves to slot 2.
            if (cursorIndex < 0)
                cursorIndex = 2;
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= 3)
                cursorIndex = 0;
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            // Cancel goes back to the item list after OnFinishUI's 0.1 second delay.
            StartCoroutine(OnFinishUI());
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            left.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            curActorIndex--;
            // Wraps backward through the team: with teamCount 4, pressing L on actor 0 moves to
            // actor 3.
            if (curActorIndex < 0)
                curActorIndex = teamCount - 1;
            RefreshTop();
            RefreshCenter();
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            right.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            curActorIndex++;
            if (curActorIndex >= teamCount)
                curActorIndex = 0;
            RefreshTop();
            RefreshCenter();
        }

    }

    /// <summary>
    /// After 0.1 seconds, hides this panel, reactivates the menu and bag panels, and has the item
    /// list reopen itself.
    /// </summary>
    IEnumerator OnFinishUI()
    {
        yield return new WaitForSeconds(0.1f);
        Close();
        MenuPanel.GetInstance().gameObject.SetActive(true);
        BaoguoPanel.GetInstance().gameObject.SetActive(true);
        HumanItemListPanel.GetInstance().ReOpen();
    }

    /// <summary>
    /// Equips the candidate into the slot under the cursor for the current actor, after the
    /// profession and split checks pass.
    /// </summary>
    void OnPressEnter()
    {
        ActorStat stat = GetActorStat();
        ItemData d = DataUtil.itemDataDic[itemInstance.id];
        ActorConfig actorConfig = DataUtil.actorConfigDic[stat.id];
        // On a profession mismatch, focus is cleared so the message panel takes input. Its No
        // callback closes the message and hands focus back here, while its Yes callback does
        // nothing.
        if (!d.IsPropMeet(actorConfig.prof))
        {
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            AsidePanel.GetInstance().Open("" + StringUtil.GetPropName(actorConfig.prof) + "不能装备" + itemInstance.GetShowName() + "",
            () => //OnYes
            {
            },
            () => //OnNo
            {
                AsidePanel.GetInstance().Close();
                MenuPanel.GetInstance().activeUI = this.gameObject;
                RefreshCursor();
            });
            return;
        }

        // Stops without feedback when ItemUtil reports that the item cannot be equipped without
        // splitting.
        if (!ItemUtil.CanEquipWithoutSplitting(itemInstance))
            return;

        //把之前装备放到行囊，超出上限放到仓库
        if (stat.equiped[cursorIndex] != null)
        {
            ItemInstance moveItemInstance = stat.equiped[cursorIndex];
            // The displaced item's count is forced to 1 before AddItemInstanceToPlayer receives
            // it.
            moveItemInstance.num = 1;
            ItemUtil.AddItemInstanceToPlayer(moveItemInstance);
        }

        // A single unit moves the instance itself into the slot and removes it from the item list.
        // With a stack of 3, a copy with num 1 goes into the slot, the original drops to 2, and
        // AfterUseItem is called on it.
        if (itemInstance.num <= 1)
        {
            stat.equiped[cursorIndex] = itemInstance;
            SaveManager.GetSavePlayer().items.Remove(itemInstance);
        }
        else
        {
            ItemInstance newInstance = itemInstance.Copy();
            newInstance.num = 1;
            stat.equiped[cursorIndex] = newInstance;
            itemInstance.num--;
            SaveManager.GetSavePlayer().AfterUseItem(itemInstance);
        }
        StartCoroutine(OnFinishUI());
    }

    /// <summary>
    /// Shows the highlight (child 0) only on the selected slot, and only while this panel has
    /// focus. It then colours the candidate's Atk text by comparing the data value fields: for
    /// example, a candidate value of 12 against an equipped 10 is green, 8 is red, and 10 is white.
    /// An empty slot always gives green.
    /// </summary>
    void RefreshCursor()
    {
        for (int tempCount = 0; tempCount < 3; tempCount++)
        {
            Transform root = this.transform.Find("Center").Find("Equip" + (tempCount + 1).ToString());
            if (tempCount == cursorIndex)
            {
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    root.GetChild(0).gameObject.SetActive(true);

                    ActorStat stat = GetActorStat();
                    if (stat.equiped[tempCount] != null)
                    {
                        ItemData changeItemData = DataUtil.itemDataDic[itemInstance.id];
                        ItemData belowItemData = DataUtil.itemDataDic[stat.equiped[tempCount].id];
                        int changeAtk = changeItemData.value;
                        int belowAtk = belowItemData.value;
                        if (changeAtk > belowAtk)
                        {
                            this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.green;
                        }
                        else if (changeAtk < belowAtk)
                        {
                            this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.red;
                        }
                        else
                        {
                            this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.white;
                        }
                    }
                    else
                    {
                        this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.green;
                    }
                }
                else
                {
                    root.GetChild(0).gameObject.SetActive(false);
                }
            }
            else
            {
                root.GetChild(0).gameObject.SetActive(false);
            }
        }
    }
}
