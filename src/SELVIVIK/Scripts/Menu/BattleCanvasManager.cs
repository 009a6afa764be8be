/*
 * Registers the battle canvas as a singleton. On Awake it shows the BattleMsgPanel child, and on
 * Start it hides the target name box and gives its joystick controller to InputManager for later
 * input reads.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleCanvasManager : MonoBehaviour
{
    private static BattleCanvasManager instance;
    public GameObject battleTargetName;

    public MyJoystickController joystickController;

    public static BattleCanvasManager GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        // 打开Msg打开字墙
        transform.Find("BattleMsgPanel").gameObject.SetActive(true);
    }

    void Start()
    {
        // A null name hides the target box until a target is shown.
        GetInstance().ShowTargetName(null);
        InputManager.GetInstance().myJoystickController = joystickController;
    }

    void Update()
    {
    }

    public void ShowTargetName(string targetName, Battler user = null, Battler target = null)
    {
        // A null or empty name hides the box. Otherwise child 0/0 receives the name and child 1's
        // TargetRuodianControl receives user and target, which default to null.
        if (string.IsNullOrEmpty(targetName))
        {
            battleTargetName.SetActive(false);
        }
        else
        {
            battleTargetName.SetActive(true);
            battleTargetName.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = targetName;
            battleTargetName.transform.GetChild(1).GetComponent<TargetRuodianControl>().InitUserAndTarget(user, target);
        }
    }
}
