/*
 * Adds an entrance component to the world-map object and, in Awake, builds its pieces as children
 * of that map. These are two TP_END anchors and a TP_START trigger root. The root carries a
 * teleport site plus two portal interaction children that share the door's portal settings. Start
 * registers the tower content once the scene starts. The entrance root is shown only while a save
 * exists and its guanglouhuihuai event stat is zero.
 */
using UnityEngine;

/// <summary>
/// 在“大地图”场景上挂一个进入光环大楼外部的入口。
/// 只添加自己的坐标锚点和入口触发器。
/// </summary>
public sealed class GuanghuanWorldEntrance : MonoBehaviour
{
    /// <summary>
    /// Only objects named after the world map or its (Clone) instance qualify, and the component is
    /// added only when absent, so repeated calls leave at most one per map.
    /// </summary>
    public static void Ensure(GameObject map)
    {
        if (map != null && (map.name == "大地图" || map.name == "大地图(Clone)") &&
            map.GetComponent<GuanghuanWorldEntrance>() == null)
            map.AddComponent<GuanghuanWorldEntrance>();
    }

    void Start()
    {
        GuanghuanTowerMission.RegisterContent();
    }

    void Awake()
    {
        // Anchors are children of the map in local space, so their positions follow the map
        // transform.
        Anchor("ghl-world-return", new Vector3(151.5f, 209.5f, 0f));
        Anchor("ghl-world-next", new Vector3(147.5f, 208.5f, 0f));

        var root = new GameObject("光环大楼入口");
        root.transform.SetParent(transform, false);
        root.transform.localPosition = new Vector3(151.5f, 210.5f, 0f);
        root.layer = 10;
        root.tag = "TP_START";
        var rootCollider = root.AddComponent<BoxCollider2D>();
        rootCollider.isTrigger = true;
        rootCollider.size = new Vector2(0.85f, 0.85f);
        var tp = root.AddComponent<TpsiteControl>();
        tp.locId = "光环大楼外部";
        tp.tpId = "entry";

        var hit = new GameObject("光环大楼门口交互");
        hit.transform.SetParent(root.transform, false);
        hit.layer = 12;
        var hitCollider = hit.AddComponent<BoxCollider2D>();
        hitCollider.isTrigger = true;
        hitCollider.size = new Vector2(0.85f, 0.85f);
        var interaction = hit.AddComponent<GuanghuanInteraction>();
        interaction.kind = "portal";
        interaction.portal = new GuanghuanPortal { kind = "door", targetMap = "光环大楼外部", targetAnchor = "entry" };

        var walkHit = new GameObject("光环大楼步行入口");
        walkHit.transform.SetParent(root.transform, false);
        // One unit below the door trigger, giving a second, walk-in trigger that leads to the same
        // destination.
        walkHit.transform.localPosition = new Vector3(0f, -1f, 0f);
        walkHit.layer = 21;
        var walkCollider = walkHit.AddComponent<BoxCollider2D>();
        walkCollider.isTrigger = true;
        walkCollider.size = new Vector2(0.85f, 0.85f);
        var walkInteraction = walkHit.AddComponent<GuanghuanInteraction>();
        walkInteraction.kind = "portal";
        walkInteraction.portal = interaction.portal;

        var save = SaveManager.GetSavePlayer();
        // Deactivating the root also hides both interaction children; with no save loaded the
        // entrance stays hidden.
        root.SetActive(save != null && save.GetEventStat("guanglouhuihuai") == 0);
    }

    void Anchor(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.SetParent(transform, false);
        go.transform.localPosition = position;
        go.tag = "TP_END";
        go.layer = 11;
    }
}
