/*
 * Gives BattleManager a readiness check that stays false until this component and its scene, the
 * battle camera, the battle canvas and the message panel singleton are all live.
 */
using UnityEngine;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// 战斗画面是否已经就位：战斗场景已激活（切场闪屏回调里才放行），战斗相机与战斗画布在场，消息面板已可用。
    /// 逐个入场的演出要等它为真再开演。
    /// </summary>
    private bool BattleScreenInPlace()
    {
        if (!isActiveAndEnabled || !gameObject.scene.isLoaded)
        {
            return false;
        }
        if (battleCamera == null || !battleCamera.isActiveAndEnabled)
        {
            return false;
        }
        if (battleCanvas == null || !battleCanvas.gameObject.activeInHierarchy)
        {
            return false;
        }
        // Reached only after the component, camera and canvas checks pass, so the panel singleton
        // is the last gate.
        return BattleMsgPanel.GetInstance() != null;
    }
}
