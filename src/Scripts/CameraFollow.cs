/*
 * Tracks the target half a unit left of its x and at its y, keeping the camera's own z.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public GameObject target;

    void LateUpdate()
    {
        if (target != null)
        {
            transform.position = new Vector3(target.transform.position.x - 0.5f, target.transform.position.y, transform.position.z);
        }

    }
}
