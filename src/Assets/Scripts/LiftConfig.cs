/*
 * Lift definition: a list of stops that LiftContorl hands to the lift panel.
 */
using System.Collections.Generic;
using UnityEngine;
using YooAsset;

public class LiftConfig : MonoBehaviour
{
    internal string id;
    public List<LiftData> liftDatas;
}
