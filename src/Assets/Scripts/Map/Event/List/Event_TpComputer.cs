/*
 * Lets the player pick a teleport destination and gives that target to the scene's teleport site.
 * A call made while the game is already paused is ignored. Otherwise TeleportPanel opens, and its
 * result tuple decides the rest: the second item is compared with the active scene id and stored
 * as locId, and the third item is stored as tpId.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_TpComputer : MonoBehaviour, I_Event
{

    public void ExcuteEvent(UnityAction onFinish)
    {
        if (GameManager.GetInstance().isPause)
        {
            return;
        }
        GameManager.GetInstance().isPause = true;

        TeleportPanel.GetInstance().Open(false, (ret) =>
        {
            TeleportPanel.GetInstance().Close(false);
            if (!string.IsNullOrEmpty(ret.Item1))
            {
                //传送
                GameObject[] tpComputerSiteObjs = GameObject.FindGameObjectsWithTag("TpComputerSite");
                // Only the first object tagged TpComputerSite receives the target.
                var targetObj = tpComputerSiteObjs[0];
                // Picking the scene that is already active clears the site's ids, so entering the
                // site does nothing, because its ExcuteEvent returns when either id is empty.
                if (GameManager.GetInstance().activeGameSceneId.Equals(ret.Item2))
                {
                    AsidePanel.GetInstance().Open("已经在此坐标！\n无法进行传送！", () =>
                    {


                    }, () =>
                    {
                        targetObj.GetComponent<Event_TpComputerSite>().locId = null;
                        targetObj.GetComponent<Event_TpComputerSite>().tpId = null;

                        AsidePanel.GetInstance().Close();
                        GameManager.GetInstance().isPause = false;
                    }, true);
                }
                else
                {
                    AsidePanel.GetInstance().Open("坐标已确认！\n请进入传送隧道！", () =>
                    {


                    }, () =>
                    {
                        // The site's ids are set only when the confirmation notice closes, and
                        // after that entering the site starts the teleport.
                        targetObj.GetComponent<Event_TpComputerSite>().locId = ret.Item2;
                        targetObj.GetComponent<Event_TpComputerSite>().tpId = ret.Item3;

                        AsidePanel.GetInstance().Close();
                        GameManager.GetInstance().isPause = false;
                    }, true);
                }

            }
        }, () =>
        {
            // Cancelling only clears the pause and leaves the site unchanged.
            GameManager.GetInstance().isPause = false;
        });
    }

}
