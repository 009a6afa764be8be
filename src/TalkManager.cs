/*
 * Singleton that starts dialogues. It resolves a talk id to a prefab through HotRes, or, for ids
 * registered in HotStoryRegistry, to a generic TalkData prefab. The prefab is instantiated and
 * started, and the live object is recorded in nowTalk along with whether it was instantiated.
 * Every failure path logs an error and still invokes onfinish, so callers waiting on it continue.
 */
using UnityEngine;
using UnityEngine.Events;


public class TalkManager : MonoBehaviour
{
    static TalkManager instance;
    internal bool isInstantiate;
    GameObject nowTalk;

    public static TalkManager GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        // The most recently awakened instance replaces the static one; GetInstance returns null
        // until some Awake has run.
        instance = this;
    }

    public void StartTalk(string talkId, UnityAction onfinish = null)
    {
        if (string.IsNullOrEmpty(talkId)) return;
        GameObject talkPrefab = HotRes.LoadPrefab("Prefab/Talk", talkId);
        // 热更配置的对话台本运行（通用 TalkData prefab）
        if (talkPrefab == null && HotStoryRegistry.Has(talkId))
        {
            talkPrefab = HotRes.LoadPrefab("Prefab/Talk", "TalkData", true);
            if (talkPrefab == null)
            {
                Debug.LogError("[Story] 剧情 " + talkId + " 需要通用 prefab（HotfixRes/TalkData，挂 TalkData 组件），未找到");
                onfinish?.Invoke();
                return;
            }
            GameObject goData = Instantiate(talkPrefab);
            TalkData data = goData.GetComponent<TalkData>();
            if (data == null)
            {
                Debug.LogError("[Story] HotfixRes/TalkData prefab 上没有挂 TalkData 组件");
                Destroy(goData);
                onfinish?.Invoke();
                return;
            }
            // storyId is assigned before StartTalk is called on the component.
            data.storyId = talkId;
            isInstantiate = true;
            nowTalk = goData;
            data.StartTalk(onfinish);
            return;
        }
        if (talkPrefab == null)
        {
            Debug.LogError("[Talk] 找不到对话资源（热更包与内置都没有）：" + talkId);
            onfinish?.Invoke();
            return;
        }
        StartTalk(talkPrefab, onfinish);
    }

    public void StartTalk(GameObject prefab, UnityAction onfinish = null)
    {
        if (prefab == null)
        {
            Debug.LogError("[Talk] StartTalk 收到空 prefab（对话资源缺失）");
            onfinish?.Invoke();
            return;
        }

        isInstantiate = true;
        nowTalk = Instantiate(prefab);
        nowTalk.GetComponent<TalkBase>().StartTalk(onfinish);
    }


    /// <summary>
    /// Runs a dialogue on an existing object without copying it; isInstantiate is set to false to
    /// record that.
    /// </summary>
    public void StartTalkNotInstantiate(GameObject prefab, UnityAction onfinish = null)
    {
        isInstantiate = false;
        nowTalk = prefab;
        nowTalk.GetComponent<TalkBase>().StartTalk(onfinish);
    }
}
