/*
 * Shifts a battle sprite sideways so it stays within the battle camera's view. This runs one frame
 * after Start, and only when the sprite sits under a Battler and the arena is not local.
 */
using UnityEngine;

public sealed class ThunderBattleFrame : MonoBehaviour
{
    private System.Collections.IEnumerator Start()
    {
        yield return null;
        if (BattleRules.LocalArena || GetComponentInParent<Battler>() == null)
        {
            yield break;
        }

        var battle = BattleManager.GetInstance();
        if (battle != null)
        {
            KeepInFrame(battle.battleCamera, 0.04f);
        }
    }

    internal void KeepInFrame(Camera camera, float margin)
    {
        var sprite = GetComponent<SpriteRenderer>();
        if (camera == null || sprite == null || sprite.sprite == null)
        {
            return;
        }

        var bounds = sprite.bounds;
        float left = camera.WorldToViewportPoint(bounds.min).x,
            right = camera.WorldToViewportPoint(bounds.max).x;
        // A sprite wider than the viewport minus both margins cannot fit, so it is left in place.
        if (right - left > 1 - 2 * margin)
        {
            return;
        }

        // Mathf.Clamp(value, min, max) pins 0 into [margin - left, 1 - margin - right]. Example:
        // margin 0.04, left 0.01 and right 0.3 give a shift of 0.03; a sprite already inside gives
        // 0.
        float correction = Mathf.Clamp(0, margin - left, 1 - margin - right);
        if (correction == 0)
        {
            return;
        }

        var center = camera.WorldToViewportPoint(bounds.center);
        center.x += correction;
        transform.position += camera.ViewportToWorldPoint(center) - bounds.center;
    }
}
