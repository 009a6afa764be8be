/*
 * Touch controls follow Application.isMobilePlatform; off mobile, a scene coroutine waits one
 * frame and then deactivates every joystick object it finds.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 虚拟摇杆只在手机上使用；PC 上把场景里的摇杆隐藏，手机照旧显示。
/// </summary>
public static class InputPlatform {
    public static bool UseTouchControls => Application.isMobilePlatform;

    /// <summary>进场景协程里用；PC 上把残留的摇杆拨片/底框关掉。要在场景里所有会显示摇杆的代码之后跑，
    /// 所以协程里先让出一帧；手机直接退出，不影响原逻辑。</summary>
    public static IEnumerator HideJoystickForPcRoutine() {
        yield return null;
        if (UseTouchControls) yield break;
        // Passing true makes FindObjectsOfType include inactive joysticks, so ones not shown yet
        // are switched off too.
        foreach (MyJoystickController joystick in Object.FindObjectsOfType<MyJoystickController>(true)) {
            if (joystick != null && joystick.gameObject != null) joystick.gameObject.SetActive(false);
        }
    }
}
