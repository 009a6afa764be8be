/*
 * Starts a battle with enemyGroup when touched, and hides it for good after a win. The event id
 * comes from GameManager for this object, and Start shows it only while the stat is 0. Escape is
 * always banned, and isBoss is not set here.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_MapEnemyNormal : MonoBehaviour, I_Event
{
    public GameObject enemyGroup;

    UnityAction onFinish;
    string eventId;
    int eventStat;

    // Start is called before the first frame update
    void Start()
    {
        eventId = GameManager.GetInstance().GetEventId(gameObject);
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
        gameObject.SetActive(eventStat == 0);
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        GameManager.GetInstance().isPause = true;
        this.onFinish = onFinish;
        PlayerContorlNew playerContorlNew = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();

        GameManager.GetInstance().isPause = true;
        BattleParam.banEscape = true;
        // Runs only on a win: calls InitStepForEnemy, hides the object and stores stat 1.
        BattleParam.onWinBattleAction = () =>
        {
            playerContorlNew.InitStepForEnemy();
            gameObject.SetActive(false);
            SaveManager.GetSavePlayer().UpdateEventStat(eventId, 1);
        };
        GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroup);
    }
}
