/*
 * Shows one tank's hold as a list of tank equipment and tool items, seven rows per page, and sends
 * the selected item to an action menu. Open calls EconomyAuthorityClient.RequestQuery, stores the
 * tank id, cursor and page, and takes UI focus. RefreshPage then rebuilds the rows from the tank's
 * items, and RefreshCursor marks the selection. Update maps X to item details, A to the action
 * menu through OnPressEnter, B back to BaoguoPanel, and the arrows to wrapping cursor and page
 * moves. The menu callback in OnPressEnter handles use or equip, give, discard and, for cannon
 * items only, skins, mostly by closing these panels and opening another.
 */
using System;
using System.Collections.Generic;
using TorsaVia;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.UI;
using YooAsset;

public class TankItemListPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so GetInstance returns the last awoken panel.
    /// </summary>
    static TankItemListPanel instance;
    public BtnAnim pageleft;
    public BtnAnim pageright;

    /// <summary>
    /// Indexes lsit directly, with no fixed top row. It is -1 after a refresh on an empty page.
    /// </summary>
    int cursorIndex = 0;

    int pageIndex;
    int curPageMaxCount;
    int pageMax;
    /// <summary>
    /// Only the id is kept; the TankStat is looked up from the save on each refresh and action, so
    /// changes made elsewhere are picked up.
    /// </summary>
    string tankId;


    public static TankItemListPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;

        this.gameObject.SetActive(false);
    }


    void Start()
    {

    }


    public void ReOpen()
    {
        Open(tankId, cursorIndex, pageIndex);
    }

    public void Open(string tankId, int cursorIndex = 0, int pageIndex = 0)
    {

        // Called on every Open, which includes each ReOpen.
        TorsaVia.EconomyAuthorityClient.RequestQuery();
        this.tankId = tankId;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;

        // Update returns early unless this object is the active UI.
        MenuPanel.GetInstance().activeUI = gameObject;

        gameObject.SetActive(true);

        RefreshPage();
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Items of the current page; Update and OnPressEnter index it with cursorIndex.
    /// </summary>
    List<ItemInstance> lsit = new List<ItemInstance>();

    private void RefreshPage()
    {
        (List<ItemInstance>, int) ret1 = (null, 0);

        // Only these seven item types appear in the list.
        ItemType[] types = GetItemTypes();


        TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);

        // Requests page pageIndex with seven entries per page.
        ret1 = tankStat.GetItemByTypesByPage(pageIndex, 7, types);
        lsit = ret1.Item1;
        // The page count is fixed at 3 whatever the item count, so paging always cycles through
        // three pages.
        pageMax = 3;


        // Unlike the equip panel, there is no extra row: the count is just the number of items on
        // the page.
        curPageMaxCount = ret1.Item1.Count;


        // Brings a negative cursor, left from an empty page, back to the first row once the page
        // has items.
        if (curPageMaxCount > 0 && cursorIndex < 0)
        {
            cursorIndex = 0;
        }

        // Each row's children are: 0 cursor marker, 1 name, 2 weight, 3 marker for a slot beyond
        // the tank's capacity.
        for (int i = 0; i < 7; i++)
        {
            Transform item = transform.Find("Main").Find(i + "");

            item.GetChild(0).gameObject.SetActive(false);
            item.GetChild(1).gameObject.SetActive(true);
            item.GetChild(2).gameObject.SetActive(true);
            item.GetChild(3).gameObject.SetActive(false);

            if (i < curPageMaxCount)
            {
                item.gameObject.SetActive(true);
                // The tt_shop_shield item gets an ON or OFF suffix from its toolEnabled flag.
                item.GetChild(1).GetComponent<Text>().text = ret1.Item1[i].GetShowName() + ( ret1.Item1[i].id == "tt_shop_shield" ? ( ret1.Item1[i].toolEnabled ? " ON" : " OFF" ) : "" );

                var v = DataUtil.itemDataDic[ret1.Item1[i].id];
                // Weight is shown with two decimals and a "t" suffix, for example 1.5 becomes
                // "1.50t".
                item.GetChild(2).GetComponent<Text>().text = v.GetWeight(ret1.Item1[i]).ToString("0.00") + "t";
            }
            else if (i + pageIndex * 7 < tankStat.itemMax)
            {

                item.gameObject.SetActive(false);
            }
            else
            {
                item.gameObject.SetActive(true);

                item.GetChild(1).gameObject.SetActive(false);
                item.GetChild(2).gameObject.SetActive(false);
                item.GetChild(3).gameObject.SetActive(true);
            }
        }


        // Clamps the cursor to the last item. On an empty page this gives -1, so no row is marked
        // and the bounds checks in Update skip X and A.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }

        // Page label is one-based, for example "2/3".
        transform.Find("Main").Find("P").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());


        RefreshCursor();
    }

    private ItemType[] GetItemTypes()
    {
        return new ItemType[]
        {
            ItemType.TankArmor,
            ItemType.TankTool,
            ItemType.TankMain,
            ItemType.TankSecond,
            ItemType.TankSpecial,
            ItemType.TankComputer,
            ItemType.TankEngine,
        };
    }



    /// <summary>
    /// Every name is first reset to white. The cursor row shows its marker while this panel has
    /// focus. Without focus, the marker is hidden and the row's name turns ConstantSet.selectedRed,
    /// so the choice stays visible while another panel is in front.
    /// </summary>
    void RefreshCursor()
    {
        for (int i = 0; i < 7; i++)
        {
            Transform item = transform.Find("Main").Find(i + "");

            item.GetChild(1).GetComponent<Text>().color = Color.white;
            if (cursorIndex == i)
            {
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    item.GetChild(0).gameObject.SetActive(true);

                    item.GetChild(1).GetComponent<Text>().color = Color.white;
                }
                else
                {
                    item.GetChild(0).gameObject.SetActive(false);

                    item.GetChild(1).GetComponent<Text>().color = ConstantSet.selectedRed;

                }
            }
            else
            {
                item.GetChild(0).gameObject.SetActive(false);

            }
        }
    }


    // Update is called once per frame
    void Update()
    {
        if (!this.gameObject.activeInHierarchy) return;
        // Input is ignored while inactive or while another UI has focus.
        if (MenuPanel.GetInstance().IsUIEnable(gameObject) == false) return;

        if (InputManager.GetInstance().myJoystickController.xBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();

            // The bounds check is needed because the cursor can be -1 or past the end of lsit.
            if (cursorIndex >= 0 && cursorIndex < lsit.Count)
            {
                AudioSEManager.GetInstance().OnCursorOK();
                // Focus is dropped before RefreshCursor, so the selected row turns red and this
                // panel stops reading input while the detail panel is open.
                MenuPanel.GetInstance().activeUI = null;


                RefreshCursor();
                ItemDetailPanel.GetInstance().Open(lsit[cursorIndex], ItemDetailPanelOpenType.TankItemList);
            }
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            if (cursorIndex >= 0 && cursorIndex < lsit.Count)
            {
                OnPressEnter();

                // Dropping focus after the menu opens makes RefreshCursor show the selection in
                // red while the menu has input.
                MenuPanel.GetInstance().activeUI = null;
                RefreshCursor();
            }
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            // B goes back to BaoguoPanel, which is restored through its own ReOpen.
            BaoguoPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0)
            {
                // Wraps to the last row. On an empty page curPageMaxCount is 0, so the cursor
                // becomes -1.
                cursorIndex = curPageMaxCount - 1;
            }
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= curPageMaxCount)
            {
                cursorIndex = 0;
            }
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            this.pageleft.Active();
            pageIndex--;
            if (pageIndex < 0)
            {
                // Page wraps within the fixed three pages; RefreshPage reloads the items and
                // clamps the cursor.
                pageIndex = pageMax - 1;
            }

            RefreshPage();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            this.pageright.Active();
            pageIndex++;
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshPage();
        }
    }

    /// <summary>
    /// Opens ItemMenuPanel for the selected item. The first option reads "equip" for tank equipment
    /// types and "use" otherwise, and a fourth "skin" option is added only for cannon items. The
    /// callback's index is the position of the chosen label.
    /// </summary>
    void OnPressEnter()
    {
        TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);

        ItemInstance aItemInstance = lsit[cursorIndex];
        string dv = DataUtil.IsTankEquip(aItemInstance.itemType) ? "装备" : "使用";
        ItemMenuPanel.GetInstance().Open(ItemMenuPanelOpenType.TankItemList, (int index) =>
        {
            if (index == 0)
            {
                // Using an item closes this panel, BaoguoPanel and the main menu before the
                // follow-up panel or action starts.
                GetInstance().Close();
                BaoguoPanel.GetInstance().Close();
                MenuPanel.GetInstance().Close();


                if (aItemInstance.itemType == ItemType.TankArmor)
                {
                    // Armor goes to TankSelectPanel so a target tank can be picked; tankId is
                    // passed as the source.
                    TankSelectPanel.GetInstance().Open(aItemInstance, TankSelectPanelOpenType.UseArmor, tankId);


                }
                else if (aItemInstance.itemType == ItemType.TankTool)
                {
                    if (aItemInstance.id == "tt_shop_shield")
                    {
                        // The shield toggles in place. When Toggle returns true, the notice shows
                        // the new ON or OFF state; otherwise it shows a fixed cannot-enable
                        // message. Closing the notice clears the pause flag.
                        bool on = OriginalTankShield.Toggle(tankStat, aItemInstance);
                        string msg = on ? "护屏 " + (aItemInstance.toolEnabled ? "ON" : "OFF") : "护屏无法开启。";
                        AsidePanel.GetInstance().Open(msg, () => { }, () =>
                        {

                            AsidePanel.GetInstance().Close();
                            GameManager.GetInstance().isPause = false;

                        });
                        return;
                    }
                    if (aItemInstance.id.Equals("tt_0001"))
                    {
                        GameManager.GetInstance().OnUseTankTeleport();
                    }
                    else if (aItemInstance.id.Equals("tt_0002"))
                    {
                        // Revives the dead battle pet returned by the save at 1 HP. After the
                        // notice closes, the first follower with that actor id is updated, and the
                        // loop stops at that match.
                        ActorStat faintedPet = SaveManager.GetSavePlayer()
                            .GetBattlePetActorStatDead();
                        if (faintedPet == null)
                        {
                            AsidePanel.GetInstance().Open("没有合适的对象", () => { }, () =>
                            {
                                AsidePanel.GetInstance().Close();
                                GameManager.GetInstance().isPause = false;
                            });
                        }
                        else
                        {
                            faintedPet.hp = 1;
                            AsidePanel.GetInstance().Open(
                                string.Format("{0} 复活了，但很虚弱！", ActorNameLookup.Of(faintedPet.id)), () => { }, () =>
                                {
                                    AsidePanel.GetInstance().Close();
                                    GameManager.GetInstance().isPause = false;
                                    foreach (GameObject pair in GameManager.GetInstance().teamFollower)
                                    {
                                        string entityActorId = pair
                                            .GetComponent<TeamFollowerControl>().actorId;
                                        if (faintedPet.id.Equals(entityActorId))
                                        {
                                            pair.GetComponent<TeamFollowerControl>()
                                                .UpdateTankIdActorId(null, entityActorId);
                                            break;
                                        }
                                    }
                                });
                        }
                    }
                    else if (aItemInstance.id.Equals("tt_solu_medkit"))
                    {
                        // 常规恢复：可选队员，立即生效（不选队员 = 直接关闭菜单，不渲染结果）
                        List<ChoiceItem> mems = new List<ChoiceItem>();
                        // Adds one choice per actor; the local target gives each lambda its own
                        // actor.
                        foreach (ActorStat st in SaveManager.GetSavePlayer().actors)
                        {
                            ActorStat target = st;
                            mems.Add(new ChoiceItem(ActorNameLookup.Of(target.id), () =>
                            {
                                ChoicePanel.GetInstance().Close();
                                if (target.hp > 0)
                                {
                                    // Only living actors are healed. The amount is capped at
                                    // hpMax, for example hp 40 with hpMax 120 becomes 120. The
                                    // notice text is then chosen by whether hp is above 0.
                                    target.hp = Math.Min(target.hpMax, target.hp + 9999);
                                }

                                // Progress is saved as soon as a member is chosen, before the
                                // notice is shown.
                                StoryRuntime.SaveNow();
                                AsidePanel.GetInstance().Open(
                                    target.hp > 0 ? "HP回复了。" : "不能给倒下的同伴使用。",
                                    () => { }, () =>
                                    {
                                        AsidePanel.GetInstance().Close();
                                        GameManager.GetInstance().isPause = false;
                                    });
                            }));
                        }

                        // Cancel closes the choice list and clears the pause flag without any
                        // effect.
                        mems.Add(new ChoiceItem("取消", () =>
                            {
                                ChoicePanel.GetInstance().Close();
                                GameManager.GetInstance().isPause = false;
                            }
                        ));
                        ChoicePanel.GetInstance().Open(mems, 0);
                        // Returning here leaves the choice panel as the only follow-up.
                        return;
                    }
                    else if (aItemInstance.id.Equals("tt_0003"))
                    {
                        GameManager.GetInstance().OnUseTankLuying(aItemInstance, tankStat);
                    }
                    else if (aItemInstance.id.Equals("tt_0004"))
                    {
                        TankSelectPanel.GetInstance().Open(aItemInstance, TankSelectPanelOpenType.Shila,tankId);
                    }
                }
                else
                {
                    // Other equipment types go to ItemToTankAPanel when DataUtil.IsTankWeapon is
                    // true for the type, otherwise to ItemToTankBPanel.
                    if (DataUtil.IsTankWeapon(aItemInstance.itemType))
                    {
                        ItemToTankAPanel.GetInstance().Open(tankStat, aItemInstance);
                    }
                    else
                    {
                        ItemToTankBPanel.GetInstance().Open(tankStat, aItemInstance);
                    }
                }
            }
            else if (index == 1)
            {

                GetInstance().Close();
                BaoguoPanel.GetInstance().Close();
                MenuPanel.GetInstance().Close();

                ItemInstance itemInstance = lsit[cursorIndex];

                // Giving opens TankSelectPanel with this tank's id as the source.
                TankSelectPanel.GetInstance().Open(itemInstance, TankSelectPanelOpenType.GiveItem, tankStat.id);
            }
            else if (index == 2)
            {
                // Items for which ProtectedGift returns true are refused with a fixed notice, and
                // the list is then reopened.
                if (WorldBossEpilogueClient.ProtectedGift(aItemInstance.id))
                {
                    AsidePanel.GetInstance().Open("流光脉冲炮不可丢弃。", () => { }, () =>
                    {
                        AsidePanel.GetInstance().Close();
                        ReOpen();
                    });
                    return;
                }
                // The prompt names the whole stack count, because the whole instance is removed,
                // not a single unit.
                string content = string.Format("把{0}丢弃{1}个。\n可以吗？", aItemInstance.GetShowName(),
                    aItemInstance.num);

                List<ChoiceItem> choics = new List<ChoiceItem>();
                choics.Add(new ChoiceItem("是", () =>
                {
                    // Removes the item instance from the hold. After the notice closes, focus
                    // returns to this panel and RefreshPage drops the row.
                    tankStat.items.Remove(aItemInstance);
                    string s = string.Format("把{0}丢弃了{1}个。", aItemInstance.GetShowName(), aItemInstance.num);

                    AsidePanel.GetInstance().Open(s, () => { }, () =>
                    {
                        AsidePanel.GetInstance().Close();
                        YesNoPanel.GetInstance().Close();

                        MenuPanel.GetInstance().activeUI = gameObject;

                        RefreshCursor();

                        RefreshPage();
                    });
                }));
                // The "no" choice closes both prompts and gives focus back to this panel without
                // changing anything.
                choics.Add(new ChoiceItem("不是", () =>
                {
                    AsidePanel.GetInstance().Close();
                    YesNoPanel.GetInstance().Close();
                    MenuPanel.GetInstance().activeUI = gameObject;
                    RefreshCursor();
                }));


                YesNoPanel.GetInstance().Open(choics, 1, -160f);
                AsidePanel.GetInstance().Open(content, () => { }, () => { }, false);
            }
            else if (index == 3)
            {
                // ReOpen is passed so the list can come back after the skin menu.
                WorldBossSkinItemMenu.Open(aItemInstance, ReOpen);
            }
        }, WorldBossSkinItemMenu.IsCannon(aItemInstance)
            ? new string[] { dv, "交给", "丢弃", "皮肤" }
            : new string[] { dv, "交给", "丢弃" });
    }
}
