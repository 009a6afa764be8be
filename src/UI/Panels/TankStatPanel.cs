/*
 * Shows one tank's details in a menu panel: its name, a line-art or portrait image, SP, three
 * weight figures and a buff marker. Open loads the tank's TankStat from the save, makes this panel
 * MenuPanel's active UI, fills every field through RefreshAll and then shows the panel. While this
 * panel is the enabled UI, Update lets the B button close it and reopen StatPanel. The L and R
 * buttons step to the previous or next tank by calling Open again with the neighbouring id.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

public class TankStatPanel : MonoBehaviour
{
    /// <summary>
    /// The single instance is set in Awake; GetInstance returns null until that Awake has run.
    /// </summary>
    static private TankStatPanel instance;

    private string tankId;
    private TankStat tankStat;

    static public TankStatPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        // The panel starts hidden and appears only through Open.
        gameObject.SetActive(false);
    }

    public void Open(string tankId)
    {
        this.tankId = tankId;
        // tankStat is cached here and read by RefreshAll and RefreshBuff, so neither of them may
        // run before Open.
        tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
        MenuPanel.GetInstance().activeUI = gameObject;
        RefreshAll();
        gameObject.SetActive(true);
    }

    void Update()
    {
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            StatPanel.GetInstance().ReOpen();
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.lBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // GetNextTankId with -1 or 1 gives the neighbouring tank, and running Open again
            // rebuilds every field for it.
            Open(SaveManager.GetSavePlayer().GetNextTankId(tankId,-1));
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.rBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            Open(SaveManager.GetSavePlayer().GetNextTankId(tankId,1));
            return;
        }
    }

    void RefreshAll()
    {
        transform.Find("Main").Find("Huizhang").gameObject.SetActive(false);

        transform.Find("Main").Find("TankName").GetComponent<Text>().text = StringUtil.GetTankName(tankId);
        transform.Find("Main").Find("GaizaoValue").GetComponent<Text>().text = "0";
        transform.Find("Main").Find("GaizaoValue").GetComponent<Text>().text = "0";

        RefreshBuff();
        
        string dipanId = StringUtil.GetDipanIdByTankId(tankId);
        TankConfig tankConfig = DataUtil.tankConfigDic[dipanId];
        // Diamond tanks, and the tank with id no6, use Portrait when it returns a sprite and fall
        // back to lookLine when it returns null.
        bool isDiamond = DiamondTankPresentation.IsDiamond(tankConfig.id) || tankConfig.id == "no6";
        Sprite sprite = null;
        if (!isDiamond)
        {
            sprite = tankConfig.lookLine;
        }
        else
        {
            sprite = DiamondTankPresentation.Portrait(tankConfig) ?? tankConfig.lookLine;
        }
        Image image = transform.Find("Main/TankLookLine").GetComponent<Image>();
        image.sprite = sprite;
        image.preserveAspect = isDiamond;
        // Diamond images go into a fixed 440 x 175 box with their aspect kept. Other sprites are
        // sized at 2.5 times their pixel rect, so a 64 x 32 sprite becomes 160 x 80. With no
        // sprite, the previous size stays.
        if (isDiamond)
        {
            image.rectTransform.sizeDelta = new Vector2(440f, 175f);
        }
        else if (sprite != null)
        {
            image.rectTransform.sizeDelta = sprite.rect.size * 2.5f;
        }

        float weightNow = tankStat.GetWeightNow(true);
        float weightMax = tankStat.GetWeightMax();
        // Remaining weight is max minus current, so max 10 and current 7.25 show 2.75t; it goes
        // negative when current exceeds max.
        float weightRest = weightMax - weightNow;
        // Children 0 to 3 of the TankStat node are the SP, current weight, max weight and
        // remaining weight rows; each value is written to the row's second child.
        for(int i = 0;i < 4;i++)
        {
            Transform tmp = transform.Find("Main").Find("TankStat").GetChild(i);
            if(i == 0)
            {
                tmp.GetChild(1).GetComponent<Text>().text = string.Format("{0}/{1}",tankStat.sp,tankStat.GetSpMax());
            }
            else if(i == 1)
            {
                tmp.GetChild(1).GetComponent<Text>().text = string.Format("{0}t",weightNow.ToString("0.00"));
            }
            else if(i == 2)
            {
                tmp.GetChild(1).GetComponent<Text>().text = string.Format("{0}t",weightMax.ToString("0.00"));
            }
            else if(i == 3)
            {
                tmp.GetChild(1).GetComponent<Text>().text = string.Format("{0}t",weightRest.ToString("0.00"));
            }
        }
    }

    void RefreshBuff()
    {
        Transform t = transform.Find("Main").Find("Buff");
        // Every buff marker is hidden first. The zhongsuan marker then shows when zhongsuan is
        // above zero, otherwise the good marker shows.
        foreach(Transform t1 in t)
        {
            t1.gameObject.SetActive(false);
        }

        bool good = true;
        if(tankStat.zhongsuan > 0)
        {
            good = false;
            t.Find("zhongsuan").gameObject.SetActive(true);
        }
        if (good)
        {
            t.Find("good").gameObject.SetActive(true);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
