/*
 * Defines the layered world-boss art asset and the timed sprite sequences it is built from.
 * WorldBossArtLayers groups per-element sequences indexed by AttackProperty value minus one,
 * checks completeness through Ready, and finds the renderer that currently shows a battler.
 * WbSpriteSequence maps an elapsed time to a frame using per-frame durations in milliseconds.
 */
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// <summary>Layered presentation; absent art keeps the single-sheet art.</summary>
    public sealed class WorldBossArtLayers : ScriptableObject
    {
        public Sprite body;
        public Material material;
        public WbSpriteSequence[] release, shieldHit, shieldBreak; // indexed Normal..Laser
        public WbSpriteSequence bodyHit, freeze, thaw;
        public WbSpriteSequence[] skills, projectiles; // laser, electric, ice
        /// <summary>
        /// The per-element arrays each need six Ready sequences, and skills and projectiles need
        /// three each. Every single sequence must also be Ready.
        /// </summary>
        public bool Ready => body != null && material != null && Six(release) && Six(shieldHit)
            && Six(shieldBreak) && bodyHit != null && bodyHit.Ready && freeze != null && freeze.Ready
            && thaw != null && thaw.Ready && Three(skills) && Three(projectiles);

        private static bool Six(WbSpriteSequence[] a) { return a != null && a.Length == 6 && System.Array.TrueForAll(a, s => s != null && s.Ready); }
        private static bool Three(WbSpriteSequence[] a) { return a != null && a.Length == 3 && System.Array.TrueForAll(a, s => s != null && s.Ready); }
        public WbSpriteSequence Select(WbSpriteSequence[] sequences, AttackProperty property)
        {
            // An AttackProperty with value n maps to index n-1. Values below Normal or past the
            // array length give null.
            return sequences != null && property >= AttackProperty.Normal
                && (int)property <= sequences.Length ? sequences[(int)property - 1] : null;
        }

        public static WorldBossArtLayers Load()
        { return Resources.Load<WorldBossArtLayers>("WorldBoss/LayeredArt"); }

        /// <summary>Prefer the active TankInstance skin over its hidden shared body.</summary>
        public static SpriteRenderer VisibleBody(Battler actor)
        {
            if (actor == null) return null;
            WorldBossCastMotion flight = actor.GetComponent<WorldBossCastMotion>();
            // The renderer chosen by cast motion wins. Next comes the first enabled child with a
            // sprite under an active TankInstance, and last the actor's own renderer if it is
            // enabled and has a sprite.
            if (flight != null && flight.Visible != null) return flight.Visible;
            Transform instance = actor.transform.Find("TankInstance");
            if (instance != null && instance.gameObject.activeInHierarchy)
            {
                foreach (SpriteRenderer child in instance.GetComponentsInChildren<SpriteRenderer>())
                    if (child.enabled && child.sprite != null) return child;
            }
            SpriteRenderer body = actor.GetComponent<SpriteRenderer>();
            return body != null && body.enabled && body.sprite != null ? body : null;
        }
    }

    [System.Serializable]
    public sealed class WbSpriteSequence
    {
        public Sprite[] frames;
        public float[] milliseconds;
        public bool Ready => frames != null && frames.Length > 0 && System.Array.TrueForAll(frames, f => f != null)
            && milliseconds != null && milliseconds.Length == frames.Length && System.Array.TrueForAll(milliseconds, t => t > 0);
        /// <summary>
        /// Sums the millisecond entries as seconds; for example, {100, 200} gives 0.3.
        /// </summary>
        public float Duration { get { float total = 0; foreach (float t in milliseconds ?? new float[0]) total += t / 1000f; return total; } }
        public Sprite At(float elapsed, bool loop = false)
        {
            if (!Ready) return null;
            float remaining = Mathf.Max(0, elapsed);
            // Ready guarantees positive durations, so Duration is above 0 and the modulo is
            // defined.
            if (loop) remaining %= Duration;
            for (int i = 0; i < frames.Length; i++)
            {
                // For example, with {100, 200} and an elapsed time of 0.25, the remainder goes
                // 0.15 and then -0.05, giving frame 1. Without looping, a time past the end
                // returns the last frame.
                remaining -= milliseconds[i] / 1000f;
                if (remaining < 0) return frames[i];
            }
            return frames[frames.Length - 1];
        }
    }
}
