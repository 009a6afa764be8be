/*
 * Drives a per-renderer shader phase from the distance travelled, so the treads animate only while
 * the object moves.
 */
using UnityEngine;

public sealed class ThunderTankTreads : MonoBehaviour
{
    private SpriteRenderer body;
    private MaterialPropertyBlock properties;
    private Vector3 previous;
    private float distance;

    private void OnEnable()
    {
        body = GetComponent<SpriteRenderer>();
        properties = new MaterialPropertyBlock();
        previous = transform.position;
    }

    private void LateUpdate()
    {
        float delta = Vector2.Distance(previous, transform.position);
        previous = transform.position;
        // Steps of 0.5 units or more are treated as jumps and not counted.
        if (delta < 0.5f)
        {
            distance += delta;
        }

        if (body == null)
        {
            return;
        }

        body.GetPropertyBlock(properties);
        // The phase cycles through 0 to 3, advancing by one every 1/180 unit of travel; distance
        // 0.01 gives floor(1.8) % 4 = 1.
        properties.SetFloat("_TrackPhase", Mathf.Floor(distance * 180) % 4);
        body.SetPropertyBlock(properties);
    }

    private void OnDisable()
    {
        if (body != null)
        {
            body.GetPropertyBlock(properties);
            properties.SetFloat("_TrackPhase", 0);
            body.SetPropertyBlock(properties);
        }

        // Reset on disable, and OnEnable resets previous, so movement while disabled never counts.
        distance = 0;
    }
}
