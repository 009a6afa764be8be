/*
 * Starts the hotfix check and the asset update together, shows the update panel as a gate, and
 * polls it once per frame. It returns once the panel is settled and closed, hides the panel and
 * returns on a settled failure, or hides it once the deadline passes so the player is not locked
 * out.
 */
namespace TorsaVia
{
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// 启动时卡住游戏入口：等热更检查与资源更新全部落地再放行，
    /// 防止客户端"表面正常但行为是旧的"。超时兜底不锁死玩家。
    /// </summary>
    public static class HotfixStartupGate
    {
        /// <summary>显示更新面板，等待检查结束或超时后放行。</summary>
        public static IEnumerator WaitGate(float timeoutSec = 15f)
        {
            HotfixBootstrap.BeginCheck();
            AssetBootstrapper.Begin();                  // 并行启动资源更新
            HotfixUpdatePanel.ShowGate();               // 显示检查更新面板直到检查结束或超时
            // Unscaled time is used, so a paused or slowed timeScale does not stretch the wait.
            float deadline = Time.unscaledTime + timeoutSec;
            long lastDownloadBytes = HotfixUpdatePanel.DownloadedBytes;
            bool extendedByDownload = false;
            while (true)
            {
                if (HotfixUpdatePanel.IsSettled)
                {
                    if (!HotfixUpdatePanel.GateSucceeded)
                    {
                        HotfixUpdatePanel.HideGate(true);
                        yield break;
                    }
                    // On success the panel closes through its own auto-close timer, and the loop
                    // simply waits for that.
                    if (HotfixUpdatePanel.IsClosed)
                        yield break;
                }

                long currentBytes = HotfixUpdatePanel.DownloadedBytes;
                // Any growth in downloaded bytes restarts the full timeout. With 15s, a download
                // that advances every 10s keeps the gate open until it stops growing. The log line
                // is written only once.
                if (currentBytes > lastDownloadBytes)
                {
                    lastDownloadBytes = currentBytes;
                    deadline = Time.unscaledTime + timeoutSec;
                    if (!extendedByDownload)
                    {
                        extendedByDownload = true;
                        Debug.Log("[Res] 资源下载中：热更门暂停超时计时，下载完成后才放行登录");
                    }
                }
                if (Time.unscaledTime >= deadline)
                    break;
                yield return null;
            }
            HotfixUpdatePanel.HideGate(true);
        }
    }
}
