/*
 * A UI image that accepts raycast hits only where the point overlaps its Collider2D.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyImage : Image
{
    public override bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        // The object must have a Collider2D, and screenPoint is passed to OverlapPoint unchanged.
        return this.GetComponent<Collider2D>().OverlapPoint(screenPoint);
    }
}
