/*
 * Defines a Unity component whose Awake method is empty, so attaching it changes nothing.
 */
using UnityEngine;

public class CameraFix : MonoBehaviour
{
    private void Awake()
    {
    }
}
