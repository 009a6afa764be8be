/*
 * Gathers the player's followers at a site when the player enters from a permitted side, and can
 * also replace the followers afterwards. CanGather maps the player's facing to the opening the
 * player came through. ExcuteEvent locks input and pauses, hands over to
 * GameManager.HandleTeamGather, and restores input and pause in that call's callback.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_TeamGatherSite : MonoBehaviour, I_Event
{
    public bool isDownTwoStep;
    public bool openUp;
    public bool openLeft;
    public bool openRight;
    public bool openDown;
    UnityAction onFinish;
    /// <summary>
    /// Facing is the opposite of the opening that was entered. Moving Down means arriving through
    /// the top, so Down needs openUp and Left needs openRight. Any other string, or a closed side,
    /// returns false.
    /// </summary>
    internal bool CanGather(string dire)
    {
        if (dire.Equals("Down") && openUp)
        {
            return true;
        }
        if (dire.Equals("Left") && openRight)
        {
            return true;
        }
        if (dire.Equals("Right") && openLeft)
        {
            return true;
        }
        if (dire.Equals("Up") && openDown)
        {
            return true;
        }
        return false;
    }
    public void ExcuteEvent(UnityAction onFinish)
    {
        this.onFinish = onFinish;
        PlayerContorlNew playerControler = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
        // When the side is closed nothing happens, and onFinish is not called on either path.
        if (CanGather(playerControler.directionRecord))
        {
            playerControler.iceEndFlag = true;
            playerControler.canOperate = false;
            // Speed is reset to moveSpeedOrigin and the same value is passed to the followers, so
            // they all move at one speed during the gather.
            playerControler.moveSpeed = playerControler.moveSpeedOrigin;
            GameManager.GetInstance().UpdateTeamFollowMoveSpeed(playerControler.moveSpeed);
            GameManager.GetInstance().isPause = true;
            GameManager.GetInstance().isFrozenStep = true;
            GameManager.GetInstance().HandleTeamGather(isDownTwoStep, () =>
            {
                // With isDownTwoStep, every follower is deactivated and destroyed and the list is
                // cleared before OnPlayerCreate runs.
                if (isDownTwoStep)
                {
                    //销毁队员
                    foreach (var item in GameManager.GetInstance().teamFollower)
                    {
                        if (item != null)
                        {
                            item.gameObject.SetActive(false);
                            Destroy(item.gameObject);
                        }
                    }
                    GameManager.GetInstance().teamFollower.Clear();
                    GameManager.GetInstance().OnPlayerCreate();
                }
                // Step freezing, pause and input stay on until HandleTeamGather invokes this
                // callback.
                GameManager.GetInstance().isFrozenStep = false;
                GameManager.GetInstance().isPause = false;
                playerControler.canOperate = true;
            });
        }
    }
}
