using UnityEngine;

/// <summary>
/// 状态（buff）配置：挂在 Prefab/Buff/&lt;id&gt; 预制体上，由 PrefabUtil.GetBattleBuff 按 id 读取。
/// </summary>
public class BuffConfig : MonoBehaviour
{
    public string id;
    public int maxIntensity;                    //强度上限（AddBuffWithIntensity 叠加时封顶；0 = 不封顶）
    public int maxTurnLeft;                     //剩余回合上限（同上）
    public float damageTransIntensityRate;      //伤害转强度比例：燃烧等按本次伤害×比例得到强度
    public string animId;                       //挂在单位身上的状态动画 Prefab/Anim/<animId>
    public BuffRemoveType buffRemoveType = BuffRemoveType.BigTurnEnd;   //何时递减回合数
}
