/*
 * One serializable lift stop, made of id, locId and tpId strings.
 */
using UnityEngine;
using YooAsset;

[System.Serializable]
public class LiftData
{
    public string id;
    public string locId;
    public string tpId;
}
