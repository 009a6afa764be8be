/*
 * Shows one armor item beside the matching equipment slot of a party member and equips it on
 * confirm. Open records the item, its slot index and the party size, then draws the header, the
 * two rows and the cursor. Update reads the pad each frame: L/R cycle party members, B cancels and
 * A confirms. OnPressEnter checks the member's profession, returns any item already in the slot to
 * the player's items, and moves or splits one unit of the new item into the slot. OnFinishUI then
 * hides this panel and reopens the menu, the bag and the human item list panels.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ItemToFangjuPanel : MonoBehaviour
{
    

    /// <summary>
    /// 静态变量，这个类的实例化
    /// </summary>
    private static ItemToFangjuPanel instance;

    /// <summary>
    /// 获得这个类的实例化
    /// </summary>
    /// <returns></returns>
    public static ItemToFangjuPanel GetInstance()
    {
        return instance;
    }

    /// <summary>
	/// 在Start前调用，初始化这些脚本上的变量
	/// </summary>
    private void Awake()
    {

        // Other panels reach this object through GetInstance; it starts hidden and is shown only
        // by Open.
        instance = this;
        this.gameObject.SetActive(false);
    }

    public BtnAnim left, right;
    /// <summary>
    /// cursorIndex stays 0 because there is a single slot row. equipIndex is the index in
    /// ActorStat.equiped that OnPressEnter writes to.
    /// </summary>
    private int cursorIndex = 0, equipIndex = 0;
    /// <summary>
    /// Index into the save's actor list; L/R in Update wrap it within teamCount.
    /// </summary>
    private int curActorIndex = 0;
    private ItemInstance itemInstance;

    private int teamCount = 0;

    public void Open(ItemInstance item)
    {
        // The slot index comes from the item, not the actor, so it stays the same while the player
        // cycles through members.
        this.equipIndex = DataUtil.GetEquipFangjuIndex(item);
        this.cursorIndex = 0;
        this.curActorIndex = 0;
        this.itemInstance = item;
        // The party size is read once here, and the wrap in Update relies on it matching the actor
        // list.
        this.teamCount = SaveManager.GetSavePlayer().actors.Count;

        // This is set before the refresh calls, because RefreshCursor asks MenuPanel.IsUIEnable
        // about this object before it shows the highlight.
        MenuPanel.GetInstance().activeUI = this.gameObject;

        RefreshTop();
        RefreshCenter();
        RefreshCursor();
        this.gameObject.SetActive(true);
    }


    private ActorStat GetActorStat()
    {
        return SaveManager.GetSavePlayer().actors[this.curActorIndex];
    }

    private void RefreshTop()
    {
        ActorStat a = GetActorStat();
        ActorConfig c = DataUtil.actorConfigDic[a.id];

        this.transform.Find("Top").Find("Actor").GetComponent<Image>().sprite = c.eyeSprite;
        this.transform.Find("Top").Find("Name").GetComponent<Text>().text = a.GetActorName();
        this.transform.Find("Top").Find("Prop").GetComponent<Text>().text = c.GetPropName();

    }

    private void RefreshCenter()
    {
        ActorStat a = GetActorStat();
        // -1 marks the row for the item being equipped, so RenderListItem skips the icon for it.
        RenderListItem(this.transform.Find("Center").Find("ToEquip"), -1, this.itemInstance);
        for (int i = 0; i < 1; i++)
        {
            // There is only one slot row, Equip1, which shows what the current member wears in the
            // slot this armor targets, or hides its texts if that slot is empty.
            RenderListItem(this.transform.Find("Center").Find("Equip" + (i + 1)), i, a.equiped[DataUtil.GetEquipFangjuIndex(this.itemInstance)]);
        }
    }

    private void RenderListItem(Transform parentTrans, int i, ItemInstance equip)
    {
        ActorStat a = GetActorStat();

        if (equip != null)
        {
            ItemData d = DataUtil.itemDataDic[equip.id];
            parentTrans.Find("Name").gameObject.SetActive(true);
            parentTrans.Find("Name").GetComponent<Text>().text = equip.GetShowName();
            parentTrans.Find("Atk").gameObject.SetActive(true);

            // The item's value field is the number shown; RefreshCursor colours it on the ToEquip
            // row.
            parentTrans.Find("Atk").GetComponent<Text>().text = d.value + "";
        }
        else
        {
            parentTrans.Find("Name").gameObject.SetActive(false);
            parentTrans.Find("Atk").gameObject.SetActive(false);
        }


        // The icon is set only on slot rows, and always from the armor being equipped rather than
        // from the worn item.
        if (i >= 0)
        {
            int bingzhongIndex = DataUtil.GetImageFangjuIndex(this.itemInstance);
            parentTrans.Find("Icon").GetComponent<SpriteHelper>().SetImage(bingzhongIndex);
        }

    }


    public void Close()
    {
        this.gameObject.SetActive(false);
    }


    // Update is called once per frame
    void Update()
    {
        // Both checks must pass: the menu must treat this panel as the active UI, which
        // OnPressEnter switches off while its message is shown, and the object must be visible.
        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject))
        {
            return;
        }
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }


        // At most one button acts per frame; the order of the checks gives B priority over A, L
        // and R.
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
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
            AudioSEManager.GetInstance().OnCursorOK();
            // Wrap-around example: with 3 members, L at index 0 gives -1, which becomes 2; R at
            // index 2 gives 3, which becomes 0.
            this.curActorIndex--;

            if (this.curActorIndex < 0)
            {
                this.curActorIndex = this.teamCount - 1;
            }

            // Only the header and the rows are redrawn; the Atk colour keeps what RefreshCursor
            // last set.
            RefreshTop();
            RefreshCenter();
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            right.Active();
            AudioSEManager.GetInstance().OnCursorOK();
            this.curActorIndex++;

            if (this.curActorIndex >= this.teamCount)
            {
                this.curActorIndex = 0;
            }

            RefreshTop();
            RefreshCenter();
        }
    }

    IEnumerator OnFinishUI()
    {
        // Waits 0.1 seconds of scaled time before hiding this panel and handing control back to
        // the menu, bag and item list.
        yield return new WaitForSeconds(0.1f);
        Close();
        MenuPanel.GetInstance().gameObject.SetActive(true);
        BaoguoPanel.GetInstance().gameObject.SetActive(true);
        HumanItemListPanel.GetInstance().ReOpen();
    }

    private void OnPressEnter()
    {
        ActorStat a = GetActorStat();
        ItemData d = DataUtil.itemDataDic[itemInstance.id];
        ActorConfig c = DataUtil.actorConfigDic[a.id];

        // On a profession mismatch nothing is changed, and a message names the profession and the
        // item.
        if (!d.IsPropMeet(c.prof))
        {
            // Clearing activeUI stops Update and makes RefreshCursor hide the highlight while the
            // message is up. The second callback closes the message and gives input back to this
            // panel.
            MenuPanel.GetInstance().activeUI = null;
            RefreshCursor();
            AsidePanel.GetInstance().Open(StringUtil.GetPropName(c.prof) + "不能装备" + this.itemInstance.GetShowName(), delegate
            {
                return;
            }, delegate
            {
                AsidePanel.GetInstance().Close();
                MenuPanel.GetInstance().activeUI = this.gameObject;
                RefreshCursor();
                return;
            }, true);
            return;
        }


        // When ItemUtil refuses, the method returns with no message and the panel stays open.
        if (!ItemUtil.CanEquipWithoutSplitting(itemInstance))
        {
            return;
        }

        // The item already in the slot goes back to the player's items, with num reset to 1,
        // before the slot is overwritten.
        if (a.equiped[equipIndex] != null)
        {
            ItemInstance equipItem = a.equiped[equipIndex];
            equipItem.num = 1;
            ItemUtil.AddItemInstanceToPlayer(equipItem);
        }

        // A stack of one moves into the slot unchanged. For example, with num 3 a copy with num 1
        // fills the slot, the stack drops to 2, and AfterUseItem is called on it.
        if (itemInstance.num <= 1)
        {
            a.equiped[equipIndex] = itemInstance;
            SaveManager.GetSavePlayer().items.Remove(itemInstance);
        }
        else
        {
            ItemInstance item = itemInstance.Copy();
            item.num = 1;
            a.equiped[equipIndex] = item;
            itemInstance.num--;
            SaveManager.GetSavePlayer().AfterUseItem(itemInstance);
        }


        StartCoroutine(OnFinishUI());

    }

    private void RefreshCursor()
    {
        for (int i = 0; i < 1; i++)
        {
            var child = this.transform.Find("Center").Find("Equip" + (i + 1).ToString());
            // cursorIndex is always 0 here, so the single row gets the highlight whenever input is
            // enabled.
            if (i == this.cursorIndex)
            {
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    child.GetChild(0).gameObject.SetActive(true);
                    ActorStat actorStat = this.GetActorStat();
                    int targetIndex = DataUtil.GetEquipFangjuIndex(this.itemInstance);
                    // Colour rule: green if the new value is higher or the slot is empty, red if
                    // it is lower, white if they are equal. For example, 12 against 8 gives green.
                    if (actorStat.equiped[targetIndex] != null)
                    {
                        ItemData d1 = DataUtil.itemDataDic[itemInstance.id];
                        ItemData d2 = DataUtil.itemDataDic[actorStat.equiped[targetIndex].id];
                        int s1 = d1.value;
                        int s2 = d2.value;
                        if (s1 > s2)
                        {
                            this.transform.Find("Center").Find("ToEquip").Find("Atk").GetComponent<Text>().color = Color.green;
                        }
                        else if (s1 < s2)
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
                    child.GetChild(0).gameObject.SetActive(false);
                }
            }
            else
            {
                child.GetChild(0).gameObject.SetActive(false);
            }
        }
    }
}
