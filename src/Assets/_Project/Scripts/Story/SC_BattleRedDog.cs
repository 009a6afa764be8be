/*
 * Hooks the battle's end-of-big-turn callback so that, while battleWinRedDog is still 0, turn 1
 * ends with a tank sound and AddHonglang before the battle is told to continue.
 */
using UnityEngine;
public class SC_BattleRedDog : MonoBehaviour
{
    private void Awake()
    {
    }

    private void Start()
    {
        var eventStat = EventHelper.GetEventStat("battleWinRedDog");
        BattleManager.GetInstance().onBigTurnEnd = (turnNum, onfinish) =>
        {
            if (turnNum == 1 && eventStat == 0)
            {
                AudioSEManager.GetInstance().OnTankMove();
                BattleManager.GetInstance().AddHonglang(() =>
                {
                    onfinish.Invoke();
                });
            }
            else
            {
                onfinish.Invoke();
            }
        };
    }
}
