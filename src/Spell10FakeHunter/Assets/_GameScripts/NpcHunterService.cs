/*
 * Holds an inspector-edited list of strings, wantedList; defines no behaviour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 悬赏令NPC
/// </summary>
public class NpcHunterService : MonoBehaviour {
    public List<string> wantedList = new List<string>();
}
