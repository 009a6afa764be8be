/*
 * Implements a spot that yields one "zhaozehuami" item or, sometimes, a boss fight. Start hides it
 * once its stat is nonzero. While "Wanted_0003" is 0, the chance of a fight is 0.25 times the
 * "maijihuami" counter, which this event raises by one when either path completes. A counter of 0
 * never fights, 2 gives 50% and 4 or more is certain. Both paths set this object's stat to 1 only
 * after the player finishes.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_MapNote豌霸花 : MonoBehaviour, I_Event
{
    UnityAction onFinish;
    public Sprite[] spriteArr;
    int spriteIndex = 0;
    int eventStat;
    string eventId;

    // Start is called before the first frame update
    void Start()
    {
        eventId = GameManager.GetInstance().GetEventId(gameObject);
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
        gameObject.SetActive(eventStat == 0);
    }

    float timer = 0;

    void FixedUpdate()
    {
        timer += Time.deltaTime;
        if (timer > 0.3f)
        {
            timer = 0;
            spriteIndex++;
            spriteIndex %= spriteArr.Length;
            GetComponent<SpriteRenderer>().sprite = spriteArr[spriteIndex];
        }
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        GameManager.GetInstance().isPause = true;
        PlayerContorlNew playerContorlNew = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();

        if (SaveManager.GetSavePlayer().GetEventStat("Wanted_0003") == 0)
        {
            int probBonus = SaveManager.GetSavePlayer().GetEventStat("maijihuami");
            // Example: with the counter at 1 the threshold is 0.25, so a roll of 0.2 starts the
            // fight and 0.3 gives the item.
            if (Random.Range(0f, 1f) < 0.25f * probBonus)
            {
                string content = "突然！伴随着剧烈震动，\n霸王花破土而出！！\n到处都是藤蔓，难以逃出！";
                // Hidden at once so it cannot trigger again during the message and battle; if the
                // battle is lost, the stat stays 0.
                gameObject.SetActive(false);
                AsidePanel.GetInstance().Open(content, () => { }, () =>
                {
                    AsidePanel.GetInstance().Close();

                    BattleParam.isBoss = true;
                    BattleParam.banEscape = true;
                    // Runs only on a win: resets the step count, stores stat 1 and raises the
                    // counter.
                    BattleParam.onWinBattleAction = () =>
                    {
                        playerContorlNew.InitStepForEnemy();

                        SaveManager.GetSavePlayer().UpdateEventStat(eventId, 1);
                        SaveManager.GetSavePlayer().PlusEventStat("maijihuami", 1);
                    };
                    GameObject enemyGroup = PrefabUtil.GetEnemyGroupObj("EG_20002");
                    GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroup);
                }, true);
                return;
            }
            else
            {
                HandleCommon();
                return;
            }
        }
        else
        {
            HandleCommon();
            return;
        }
    }

    void HandleCommon()
    {
        gameObject.SetActive(false);
        string itemId = "zhaozehuami";
        string actorName = StringUtil.GetNameById("zhaozehuami");
        string content = "：看了看脚下";
        content += "\n：找到了" + actorName + "！";
        // The item is added before the message opens, while the stat and counter change only when
        // the message is closed.
        ItemUtil.AddItemInstanceToPlayer(new ItemInstance(DataUtil.itemDataDic[itemId].id, 1, false, 0, 0));
        content += "\n放进了包裹！";
        AsidePanel.GetInstance().Open(content, () => { }, () =>
        {
            AsidePanel.GetInstance().Close();
            GameManager.GetInstance().isPause = false;

            SaveManager.GetSavePlayer().UpdateEventStat(eventId, 1);
            SaveManager.GetSavePlayer().PlusEventStat("maijihuami", 1);
        }, true);
    }
}
