using System;
using System.Collections.Concurrent;
using UnityEngine;

/// <summary>
/// 主线程信箱：Post 进来的动作不立刻执行，由常驻的 MainThreadMailbox 对象在下一帧 Update 里按投递顺序执行。
/// 可以从任何线程投递；动作抛异常只记日志，不影响后面的动作。
/// </summary>
public class MainThreadMailbox : MonoBehaviour
{
    private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Boot()
    {
        GameObject go = new GameObject("MainThreadMailbox");
        DontDestroyOnLoad(go);
        go.AddComponent<MainThreadMailbox>();
    }

    public static void Post(Action action)
    {
        if (action != null)
        {
            queue.Enqueue(action);
        }
    }

    private void Update()
    {
        int count = queue.Count;
        while (count-- > 0 && queue.TryDequeue(out Action action))
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
