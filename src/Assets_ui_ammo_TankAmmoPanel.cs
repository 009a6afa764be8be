/*
 * Shows the ammunition screen for one tank: a strip of weapon slots with their ammo, a paged list
 * of up to ten item rows, and a loaded-over-maximum ammo total. Open stores the tank id, reads its
 * TankStat from the save, returns to the first page, takes focus through MenuPanel.activeUI and
 * calls RefreshAll. Update then polls the joystick each frame. B closes the panel and reopens
 * AmmoPanel, left and right flip pages with wraparound, and L and R call Open again on a
 * neighbouring tank. Each refresh rebuilds every text from the save data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class TankAmmoPanel : MonoBehaviour
{
    static TankAmmoPanel instance;
    static public TankAmmoPanel GetInstance()
    {
        return instance;
    }
    private void Awake()
    {
        instance = this;
        // Hiding the panel after storing the instance keeps GetInstance usable while the panel
        // stays closed until Open.
        gameObject.SetActive(false);
    }

    public BtnAnim pageleft;
    public BtnAnim pageright;
    /// <summary>
    /// pageIndex is zero-based; pageMax is the page count from the last RefreshList, and
    /// curPageMaxCount is the number of rows on that page.
    /// </summary>
    int pageIndex = 0;
    int curPageMaxCount = 0;
    int pageMax = 0;
    string tankId;
    TankStat tankStat;
    public void Open(string tankId)
    {
        // Reassigning the id and rereading the stat is what lets L and R switch tanks by calling
        // Open again.
        this.tankId = tankId;
        tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
        pageIndex = 0;
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        RefreshAll();

    }
    void RefreshAll()
    {
        RefreshTop();
        RefreshList();
    }
    List<ItemInstance> lsit = new List<ItemInstance>();

    // Update is called once per frame
    void Update()
    {
        // Only one input is handled per frame, because the else-if chain gives B priority over the
        // arrows and shoulder buttons.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            AmmoPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageleft.Active();
            pageIndex--;
            // Wraps backward: with pageMax 3, pressing left on page 0 gives -1 and lands on page
            // 2.
            if (pageIndex < 0)
            {
                pageIndex = pageMax - 1;
            }
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageright.Active();
            pageIndex++;
            // Wraps forward: with pageMax 3, pressing right on page 2 gives 3 and returns to page
            // 0.
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // -1 asks GetNextTankId for the neighbour in the opposite direction from R; Open then
            // resets the page and redraws everything.
            Open(SaveManager.GetSavePlayer().GetNextTankId(tankId, -1));
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            Open(SaveManager.GetSavePlayer().GetNextTankId(tankId, 1));
        }
    }

    private void RefreshList()
    {
        int loadedAmmo;
        // The tuple is read as items on this page, page count and loaded ammo, with a page size of
        // 10 to match the ten row objects under Main/List.
        var pageRes =
        SaveManager.GetSavePlayer().GetTankAmmoList(pageIndex, 10, tankId);
        loadedAmmo = pageRes.Item3;
        lsit = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;
        // Rows past the items on this page are hidden, so a last page with 4 items shows rows 0 to
        // 3 only.
        for (int i = 0; i < 10; i++)
        {
            Transform child = transform.Find("Main").Find("List").GetChild(i);
            if (i < curPageMaxCount)
            {
                child.gameObject.SetActive(true);
                RenderListItem(child, pageRes, i);
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }
        // The page number is shown one-based, so pageIndex 1 of 3 reads "2/3".
        transform.Find("Main").Find("Page").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());
        transform.Find("Main").Find("Center").Find("Value").GetComponent<Text>().text = string.Format("{0}/{1}", loadedAmmo, tankStat.ammoMax);
    }

    private void RenderListItem(Transform child, (List<ItemInstance>, int, int) pageRes, int i)
    {
        var it = pageRes.Item1[i];
        child.GetChild(0).GetComponent<Text>().text = StringUtil.GetNameById(it.id);
        child.GetChild(1).GetComponent<Text>().text = (it.num) + "";
    }

    private void RefreshTop()
    {
        transform.Find("Main").Find("Top").Find("TankName").GetComponent<Text>().text = StringUtil.GetTankName(tankId);
        Transform parent = transform.Find("Main").Find("Top").Find("Weapon");
        // 默认全部隐藏
        for (int i = 0; i < 5; i++)
        {
            parent.GetChild(i).gameObject.SetActive(false);
        }
        int curIndex = 0;
        // Only indices present in both arrays are visited, and a null array counts as length 0.
        // For example, 3 hole types and 2 holes visit two slots.
        int check = Mathf.Min(
            tankStat.holeTypes == null ? 0 : tankStat.holeTypes.Length,
            tankStat.holes == null ? 0 : tankStat.holes.Length
        );
        for (int i = 0; i < check; i++)
        {
            TankWeaponType _tankWeaponType = tankStat.holeTypes[i];
            // None slots are skipped without advancing curIndex, so the visible slots pack
            // together at the front of the five slot objects.
            if (_tankWeaponType == TankWeaponType.None) continue;
            ItemType itemType = GetItemTypeByTankWeaponType(_tankWeaponType);
            // An equipped slot shows its item's icon and name. An empty slot is still shown, with
            // the generic icon for its weapon type and blank texts.
            if (DataUtil.IsNotNull(tankStat.holes[i]))
            {
                parent.GetChild(curIndex).gameObject.SetActive(true);
                ItemData itemData = DataUtil.itemDataDic[tankStat.holes[i].id];
                parent.GetChild(curIndex).Find("Icon").GetComponent<Image>().sprite = SpriteUtil.GetTankEquipIcon(tankStat.holes[i].itemType);
                parent.GetChild(curIndex).Find("Title").GetComponent<Text>().text = tankStat.holes[i].GetShowName();
                string str = null;
                // A negative ammoNum in the item's data shows "∞"; otherwise the text is current
                // ammo over capacity, such as "12/20".
                if (itemData.ammoNum < 0)
                {
                    str = "∞";
                }
                else
                {
                    str = string.Format("{0}/{1}", tankStat.holes[i].ammoNum, tankStat.holes[i].GetAmmoCapacity(itemData));
                }
                parent.GetChild(curIndex).Find("Value1").GetComponent<Text>().text = str;
            }
            else
            {
                parent.GetChild(curIndex).gameObject.SetActive(true);
                parent.GetChild(curIndex).Find("Icon").GetComponent<Image>().sprite = SpriteUtil.GetTankEquipIcon(itemType);
                parent.GetChild(curIndex).Find("Title").GetComponent<Text>().text = "";
                parent.GetChild(curIndex).Find("Value1").GetComponent<Text>().text = "";
            }
            curIndex++;
        }

    }
    /// <summary>
    /// Maps a weapon type to the item type used for an empty slot's icon; any other value falls
    /// back to TankMain.
    /// </summary>
    ItemType GetItemTypeByTankWeaponType(TankWeaponType ht)
    {
        switch (ht)
        {
            case TankWeaponType.Main:
                return ItemType.TankMain;
            case TankWeaponType.Second:
                return ItemType.TankSecond;
            case TankWeaponType.Special:
                return ItemType.TankSpecial;
        }
        return ItemType.TankMain;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
