using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 地图 prefab（Prefab/GameScene/&lt;locId&gt;）根节点上的场景配置：
/// 所属城镇、背景音乐（步行/乘车）、副本返回点，以及遇敌闪烁时使用的地图物体。
/// </summary>
public class GameSceneControl : MonoBehaviour {
    /// <summary>城镇 id（空 = 野外/迷宫）；到达时记入已到达城镇，菜单显示城镇名，商店声望折扣按它算</summary>
    public string townId;
    /// <summary>步行时的背景音乐</summary>
    public AudioClip bgm;
    /// <summary>有人乘车时的背景音乐（空 = 同 bgm）</summary>
    public AudioClip bgmIfOnTank;
    /// <summary>传真/返回入口的目标地图（迷宫内填写，野外为空）</summary>
    public string returnLocId;
    /// <summary>传真/返回入口的目标 TP_END 名</summary>
    public string returnTpId;
    /// <summary>遇敌演出时闪烁的地图物体（代码生成的地图在生成后填入自己的地面层）</summary>
    public List<GameObject> flashObjs = new List<GameObject>();
}
