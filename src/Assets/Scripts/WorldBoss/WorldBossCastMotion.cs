/*
 * Plays a cast pose on a battler. Begin adds or reuses this component, and Play clones the
 * battler's visible sprite into a sibling object and hides the original. Each LateUpdate then
 * copies the original's sprite and flip onto the clone while shifting it forward and up along a
 * half-sine over the duration. Finish restores the original's enabled state, destroys the clone
 * and removes the component; disabling or destroying the component restores the same way. Visible
 * is the clone while a cast runs.
 */
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 施法动作：施法期间把施法者的可见躯体换成一份跟随的替身，按朝向前倾并微微浮起，
    /// 结束时复原。弹道与特效以 Visible（替身）为准瞄准。
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class WorldBossCastMotion : MonoBehaviour
    {
        /// <summary>
        /// These are the peak world-space offsets at mid-cast: with facing 1 the clone moves 0.12
        /// forward and 0.18 up when progress is 0.5.
        /// </summary>
        const float Lift = .18f, Lean = .12f;
        SpriteRenderer source;
        bool sourceWasEnabled;
        float started, duration, facing;

        /// <summary>施法期间实际显示的躯体；不在施法中时为 null。</summary>
        public SpriteRenderer Visible { get; private set; }

        public static void Begin(Battler actor, float duration, float facing)
        {
            if (actor == null) return;
            WorldBossCastMotion motion = actor.GetComponent<WorldBossCastMotion>();
            if (motion == null) motion = actor.gameObject.AddComponent<WorldBossCastMotion>();
            motion.Play(actor, duration, facing);
        }

        public static void Finish(Battler actor)
        {
            WorldBossCastMotion motion = actor == null ? null : actor.GetComponent<WorldBossCastMotion>();
            if (motion == null) return;
            motion.Restore();
            Destroy(motion);
        }

        void Play(Battler actor, float seconds, float direction)
        {
            started = Time.time;
            // Duration is floored at 0.05 s so the progress division in LateUpdate never divides
            // by zero. Any negative direction faces left; zero or positive faces right.
            duration = Mathf.Max(.05f, seconds);
            facing = direction < 0 ? -1 : 1;
            // A repeated Begin while a clone exists only restarts the timing and facing. It does
            // not clone again, so sourceWasEnabled keeps its first value.
            if (Visible != null) return;
            source = WorldBossArtLayers.VisibleBody(actor);
            if (source == null) return;
            var copy = new GameObject("WorldBossCastBody");
            copy.transform.SetParent(source.transform.parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            Visible = copy.AddComponent<SpriteRenderer>();
            Visible.sharedMaterial = source.sharedMaterial;
            Visible.sortingLayerID = source.sortingLayerID;
            Visible.sortingOrder = source.sortingOrder;
            Visible.color = source.color;
            sourceWasEnabled = source.enabled;
            Follow(0);
            source.enabled = false;
        }

        void LateUpdate()
        {
            if (Visible == null) return;
            // If the original sprite was destroyed mid-cast, the clone is removed instead of
            // following a missing object.
            if (source == null) { Restore(); return; }
            Follow(Mathf.Clamp01((Time.time - started) / duration));
        }

        void Follow(float progress)
        {
            // arc is 0 at the start and end and 1 at the midpoint. For example, progress 0.25
            // gives about 0.71, so the clone rises and then settles back onto the original
            // position.
            float arc = Mathf.Sin(progress * Mathf.PI);
            Visible.sprite = source.sprite;
            Visible.flipX = source.flipX;
            Visible.transform.localPosition = source.transform.localPosition;
            Visible.transform.position += new Vector3(facing * Lean * arc, Lift * arc, 0);
        }

        void Restore()
        {
            if (source != null) source.enabled = sourceWasEnabled;
            if (Visible != null) Destroy(Visible.gameObject);
            Visible = null;
            source = null;
        }

        void OnDisable() { Restore(); }
        void OnDestroy() { Restore(); }
    }
}
