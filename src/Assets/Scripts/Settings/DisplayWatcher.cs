/*
 * Drives DisplaySetup from the frame loop. Each Update first runs any window reposition
 * DisplaySetup has requested, then calls DisplaySetup.Poll once PollInterval seconds have passed.
 * Times use realtime seconds, so they keep running when the time scale changes.
 */
using UnityEngine;

// 分辨率 **自动检测** 守护（由 DisplaySetup 启动时创建）
// 职责：
//   · 每 PollInterval 秒调一次 DisplaySetup.Poll：屏幕变化时重算窗口、玩家拖窗口时只登记不回头掰；
//   · 按 DisplaySetup.ApplyRect 的请求，到点补设一次窗口位置。
public class DisplayWatcher : MonoBehaviour
{
    public static DisplayWatcher Instance;

    private float _nextPoll;
    /// <summary>
    /// One pending position is kept; a new request overwrites the previous one.
    /// </summary>
    private int _pendingX;
    private int _pendingY;

    // 待补设位置的触发时刻（realtime 秒）；-1 表示没有待补设。
    private float _pendingAt = -1f;

    // 供 DisplaySetup.ApplyRect 登记待补设位置
    internal static void RequestPosition(int x, int y, float atTime)
    { if (Instance == null) return; Instance._pendingX = x; Instance._pendingY = y; Instance._pendingAt = atTime; }

    private void Awake()
    {
        Instance = this;
        // The first poll waits one interval after creation.
        _nextPoll = Time.realtimeSinceStartup + DisplaySetup.PollInterval;
    }

    private void Update()
    {
        try
        {
            float now = Time.realtimeSinceStartup;
            if (_pendingAt > 0f && now >= _pendingAt)
            {
                _pendingAt = -1f;
                DisplaySetup.ApplyPendingPosition(_pendingX, _pendingY);
            }
            if (now < _nextPoll) return;
            // The next poll is scheduled before Poll runs, so a failing poll is retried one
            // interval later.
            _nextPoll = now + DisplaySetup.PollInterval;
            DisplaySetup.Poll();
        }
        catch (System.Exception e)
        {
            _nextPoll = Time.realtimeSinceStartup + DisplaySetup.PollInterval;       // 推迟下一轮，防短时间接连出错日志刷屏
            Debug.Log("[Display] 轮询异常（已忽略，下轮继续）：" + e.Message);
        }
    }
}
