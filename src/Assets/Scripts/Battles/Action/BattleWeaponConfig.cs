using UnityEngine;

/// <summary>
/// 武器演出配置：挂在 Prefab/BattleWeaponConfig/&lt;物品id&gt; 预制体上（该预制体本身就是手持武器的外观）。
/// ActionUtil.PlayerHoldWeapon 把它实例化成出手者身上的 "holdWeapon"。
/// </summary>
public class BattleWeaponConfig : MonoBehaviour
{
    public Vector3 weaponPos;       //手持武器相对出手者的位置
    public GameObject fireFly;      //开火（枪口）动画
    public GameObject fireFly2;     //弹道飞行动画
    public GameObject defAnim;      //命中动画
    public Sprite[] nearAtkArr;     //近战挥击两帧：[0]举起 [1]劈下
}
