/*
 * Runs a chest that releases an enemy. Every trigger pauses the game, saves this chest's state as
 * 1 and then checks the shared save flag yixingyiguikill. While the flag is 0, the message names
 * the enemy. When that message closes, the boss and no-escape battle parameters are set and a
 * battle with enemyGroup starts, and its win action sets the flag to 1. Once the flag is 1, the
 * chest reports nothing found and unpauses.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_ChestEnemy : MonoBehaviour,I_Event
{
    public string chestName;
    public string enemyId;
    public GameObject enemyGroup;
    public bool isBoss;
    public bool banEscape;
    public Sprite[] spriteArr;

    private int eventStat;
    string eventId;
    UnityAction onFinish;

    void Start()
    {
        eventId = GameManager.GetInstance().GetEventId(this.gameObject);
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
        RefreshSprite();
    }

    private void RefreshSprite()
    {
        // eventStat indexes spriteArr, so the array needs entries for 0 and 1.
        this.GetComponent<SpriteRenderer>().sprite = spriteArr[eventStat];
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;
        GameManager.GetInstance().isPause = true;
        this.GetComponent<AudioSource>().Play();
        eventStat = 1;
        SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
        RefreshSprite();

        string eventDes = "：" + this.chestName;
        if (SaveManager.GetSavePlayer().GetEventStat("yixingyiguikill") == 0)
        {
            eventDes += "\n" + StringUtil.GetNameById(enemyId) + "跳了出来！";

            AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                AsidePanel.GetInstance().Close();

                BattleParam.isBoss = isBoss;
                BattleParam.banEscape = banEscape;
                BattleParam.onWinBattleAction = delegate
                {
                    SaveManager.GetSavePlayer().UpdateEventStat("yixingyiguikill", 1);
                };
                GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroup);
            }, true);
        }
        else
        {
            eventDes += "\n：什么都没找到！";
            AsidePanel.GetInstance().Open(eventDes, () => { }, () => {
                AsidePanel.GetInstance().Close();
                GameManager.GetInstance().isPause = false;
            }, true);
        }
    }
}
