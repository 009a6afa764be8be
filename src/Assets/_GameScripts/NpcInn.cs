/*
 * Stores a gold cost (default 10) and the locId and tpId strings; defines no behaviour.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 驿站
/// </summary>
public class NpcInn : MonoBehaviour {
    //花费的金币
    public int gold = 10;
    public string locId = "";
    public string tpId = "";

}
