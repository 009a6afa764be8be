/*
 * Bounty notice data on a prefab whose copy WantedPanel.Open shows as the notice art; sort orders
 * display.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 悬赏布告配置。
/// </summary>
public class WantedConfig : MonoBehaviour
{
    public string id;
    public int gold;
    [TextArea(2, 3)]
    public string description;
    public List<IdValue> renownRewards;

    /// <summary>
    /// 显示顺序。
    /// </summary>
    public int sort = 1;
}
