/*
 * Starts a battle with enemyGroup using the inspector's isBoss and banEscape flags. Its eventId is
 * set in the inspector, and Start shows the object only while that stat is 0.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_MapEnemy : MonoBehaviour, I_Event
{
    public string eventId;
    public GameObject enemyGroup;

    public bool banEscape = true;
    public bool isBoss = true;

    UnityAction onFinish;
    int eventStat;

    public AreaPaoContorl areaPaoContorl;

    // Start is called before the first frame update
    void Start()
    {
        eventStat = SaveManager.GetSavePlayer().GetEventStat(eventId);
        gameObject.SetActive(eventStat == 0);
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        GameManager.GetInstance().isPause = true;
        this.onFinish = onFinish;
        PlayerContorlNew playerContorlNew = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();

        GameManager.GetInstance().isPause = true;

        // BattleParam is static, so all its values must be set before OnBattleForEnemyGroup starts
        // the fight.
        BattleParam.isBoss = isBoss;
        BattleParam.banEscape = banEscape;
        // Runs only on a win: calls InitStepForEnemy, hides this enemy, stores stat 1 and asks
        // areaPaoContorl to refresh.
        BattleParam.onWinBattleAction = () =>
        {
            Debug.Log(1111);
            playerContorlNew.InitStepForEnemy();
            gameObject.SetActive(false);
            SaveManager.GetSavePlayer().UpdateEventStat(eventId, 1);
            areaPaoContorl.RefreshByEvent();
        };
        GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroup);
    }
}
