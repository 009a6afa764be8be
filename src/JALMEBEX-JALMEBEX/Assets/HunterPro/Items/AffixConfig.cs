/*
 * Per-affix settings: an id, which equipment kinds it applies to, and a maximum star level.
 */
using UnityEngine;

public class AffixConfig : MonoBehaviour
{
    public string id;
    public bool isWeapon;
    public bool isComputer;
    public bool isEngine;
    public bool isFangju;
    public int maxStar = 9999;
}
