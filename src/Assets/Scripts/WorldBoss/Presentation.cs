/*
 * Holds the single-sheet world-boss shield art as a Resources asset and reshapes an enemy to match
 * it. Apply sets the enemy's sprite, trigger and polygon colliders, aim point and material. Apply
 * reads frames[0] and material without checks, so callers rely on Ready first.
 */
using System;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossArt : ScriptableObject
    {
        [Range(1, 30)]
        public float framesPerSecond = 10f;
        public Sprite[] frames; // shield-up 0-9, release 10
        public Material material;

        public static WorldBossArt Load()
        {
            return Resources.Load<WorldBossArt>("WorldBoss/ShadowArt");
        }

        public bool Ready
        {
            get
            {
                // Ready needs exactly 11 non-null frames plus a material, which covers every index
                // that Apply and WorldBossAppearance read.
                return frames != null && frames.Length == 11 && material != null
                    && Array.TrueForAll(frames, f => f != null);
            }
        }

        public void Apply(EnemyConfig config)
        {
            config.spriteArr = new[] { frames[0] };
            config.transform.localScale = Vector3.one;
            BoxCollider2D trigger = config.GetComponent<BoxCollider2D>();
            // An existing trigger is reused, so calling Apply again resizes that collider instead
            // of adding another.
            if (trigger == null) trigger = config.gameObject.AddComponent<BoxCollider2D>();
            trigger.size = new Vector2(1.875f, 2.922f);
            trigger.offset = new Vector2(-.0625f, 1.461f);
            PolygonCollider2D softBody = config.GetComponent<PolygonCollider2D>();
            // The polygon body is only reshaped when one is already present; none is added.
            if (softBody != null)
            {
                softBody.points = new[] {
                    new Vector2(-1, 0), new Vector2(.875f, 0),
                    new Vector2(.875f, 2.922f), new Vector2(-1, 2.922f)
                };
                softBody.offset = Vector2.zero;
            }
            Transform aim = config.transform.Find("centerpos");
            if (aim == null)
            {
                // A missing centerpos child is created and parented with worldPositionStays false,
                // so the localPosition set below is relative to the enemy.
                aim = new GameObject("centerpos").transform; aim.SetParent(config.transform, false);
            }
            aim.localPosition = new Vector3(0, 1.5f, 0);
            SpriteRenderer sr = config.GetComponent<SpriteRenderer>();
            if (sr != null) { sr.sprite = frames[0]; sr.sharedMaterial = material; }
        }
    }
}
