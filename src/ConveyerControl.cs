/*
 * Holds the belt setting curValue that conveyor tiles read; OnClickBtn plays a sound and
 * overwrites it.
 */
using UnityEngine;

public class ConveyerControl : MonoBehaviour
{
    public int curValue;
    internal void OnClickBtn(int value)
    {
        AudioSEManager.GetInstance().OnUpdownTank();
        curValue = value;
    }
}
