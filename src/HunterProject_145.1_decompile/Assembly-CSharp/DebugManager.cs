using UnityEngine;

/// <summary>调试信息出口：战斗里的诊断行统一带 [Debug] 前缀写进日志。</summary>
public static class DebugManager
{
    public static void DebugMsg(string msg)
    {
        Debug.Log("[Debug] " + msg);
    }
}
