/*
 * A persistent singleton that exposes the joystick controller and, on start and after every scene
 * load, runs a routine that hides the on-screen joystick on PC.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InputManager : MonoBehaviour
{
    private static InputManager instance;
    public MyJoystickController myJoystickController;

    public static InputManager GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        // Kept across scene loads so that the scene-loaded subscription below stays alive.
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        StartCoroutine(InputPlatform.HideJoystickForPcRoutine());
        SceneManager.sceneLoaded += OnSceneLoaded;   // 监听所有场景加载完成
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        StartCoroutine(InputPlatform.HideJoystickForPcRoutine());
    }
}
