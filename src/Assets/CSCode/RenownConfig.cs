/*
 * Inspector data for one renown entry: its id, a sort value, and the value at which its bar counts
 * as full.
 */
using UnityEngine;
 

public class RenownConfig : MonoBehaviour
{
    public string id;
    public int sort;
    public int maxValue = 10;
}
