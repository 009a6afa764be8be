/*
 * Plays a boss shotgun attack by swapping the caster's sprite for a mesh rig: a torso plus an arm
 * rotating about a shoulder pivot. Play builds the rig and runs Sequence, which raises the arm,
 * aims and fires one tracer per living target in list order, then lowers the arm. When the art is
 * not ready, it falls back to the generic skill visual. The rig's existence is the Active flag.
 * ResetVisual destroys the rig and restores the sprite; it runs before building, after the
 * sequence, and on disable or destroy, and any running sequence stops at its next Active check.
 */
using System.Collections;
using System.Collections.Generic;
using TorsaVia.WorldBoss;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// <summary>枪手猎枪动作、弹道与命中。按几何目标列表生成若干弹道。</summary>
    public sealed class WorldBossGunMotion : MonoBehaviour
    {
        SpriteRenderer original;
        Transform root, pivot, arm;
        MeshRenderer torso, hand;
        bool restore;

        /// <summary>
        /// Every loop in Sequence checks this, so ResetVisual from anywhere ends the animation.
        /// </summary>
        public bool Active { get { return root != null; } }

        /// <summary>按 targets 的顺序与数量生成猎枪弹道序列。</summary>
        public static IEnumerator Play(Battler caster,
            IList<Battler> targets)
        {
            var art = WorldBossBattleMotionArt.Load();
            if (caster == null || art == null || !art.Ready)
            {
                if (caster != null)
                    yield return WorldBossSkillVisual.Play(caster, targets, 1);
                yield break;
            }
            var motion = caster.GetComponent<WorldBossGunMotion>();
            if (motion == null)
                motion = caster.gameObject.AddComponent<WorldBossGunMotion>();
            // Clears any rig left over from an earlier call before a new one is built.
            motion.ResetVisual();
            motion.Create(art);
            // The finally runs when the nested sequence completes or the enumerator is disposed,
            // so the sprite is restored either way.
            try { yield return motion.Sequence(targets, art); }
            finally { if (motion != null) motion.ResetVisual(); }
        }

        void Create(WorldBossBattleMotionArt art)
        {
            original = GetComponent<SpriteRenderer>();
            // Remembers whether the sprite was visible, so ResetVisual returns it to that state
            // instead of forcing it on.
            restore = original != null && original.enabled;
            root = new GameObject("Boss original shotgun motion").transform;
            root.SetParent(transform, false);
            root.localPosition = new Vector3(0f, 1.5f);
            // 枪组与上半身同像素单位。
            root.localScale = Vector3.one / 64f;
            torso = Part(root, "Body", art.body, art.gunMaterial);
            pivot = new GameObject("Shoulder").transform;
            pivot.SetParent(root, false);
            // Mesh coordinates are pixels under the 1/64 scale, so the shoulder sits 6/64 ≈ 0.094
            // and 38/64 ≈ 0.594 units from the rig origin.
            pivot.localPosition = new Vector3(6f, 38f);
            hand = Part(pivot, "Original arm and gun", art.gunArm,
                art.gunMaterial);
            arm = hand.transform;
            // Offsetting the arm by minus the pivot puts the arm mesh's origin back on the rig
            // origin at angle 0, so it lines up with the torso while rotating about the shoulder.
            arm.localPosition = -(Vector3)pivot.localPosition;
            // 射击演出不能让木偶在枪组旁残留一份静止上半身。
            if (original != null) original.enabled = false;
        }

        /// <summary>
        /// Builds a mesh child on the caster's layer, copying the sprite's sorting layer and order
        /// so the rig draws where the sprite did.
        /// </summary>
        MeshRenderer Part(Transform parent, string name, Mesh mesh,
            Material mat)
        {
            var go = new GameObject(name, typeof(MeshFilter),
                typeof(MeshRenderer));
            go.layer = gameObject.layer;
            go.transform.SetParent(parent, false);
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = go.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = mat;
            if (original != null)
            {
                renderer.sortingLayerID = original.sortingLayerID;
                renderer.sortingOrder = original.sortingOrder;
            }
            return renderer;
        }

        float Angle
        {
            // localEulerAngles returns z in the 0–360 range, which is why the interpolations below
            // use LerpAngle rather than plain Lerp.
            get { return pivot.localEulerAngles.z; }
            set { pivot.localRotation = Quaternion.Euler(0f, 0f, value); }
        }

        /// <summary>
        /// Muzzle tip and barrel direction are given in arm-mesh pixels and transformed into world
        /// space, so both follow the arm's rotation.
        /// </summary>
        Vector3 Muzzle { get { return arm.TransformPoint(
            new Vector3(55f, -60f)); } }
        Vector3 Forward { get { return arm.TransformVector(
            new Vector3(31f, -53f)).normalized; } }

        static bool Alive(Battler b)
        {
            return b != null && b.gameObject.activeInHierarchy &&
                b.GetHp() > 0;
        }

        IEnumerator Sequence(IList<Battler> targets,
            WorldBossBattleMotionArt art)
        {
            float start = Time.time;
            while (Active && Time.time - start < 0.7f)
            {
                float p = Mathf.SmoothStep(0f, 1f, (Time.time - start) /
                    0.7f);
                // The arm is raised from 0° to 62° over 0.7 s with smoothstep easing.
                Angle = 62f * p;
                yield return null;
            }
            foreach (Battler target in targets)
            {
                if (!Active || !gameObject.activeInHierarchy) yield break;
                // Targets that are dead, inactive or null are skipped without firing.
                if (!Alive(target)) continue;
                var targetBody = WorldBossArtLayers.VisibleBody(target);
                // Aims at the visible body's bounds centre, or 0.4 units above the target's
                // position when there is no body.
                Vector3 end = targetBody == null ? target.transform.position
                    + Vector3.up * 0.4f : targetBody.bounds.center;
                float desired = Angle;
                // The muzzle is off the pivot, so rotating the arm also moves the muzzle. Each
                // pass applies the angle, measures the signed error between the barrel and the
                // muzzle-to-target line, and adds it; four passes shrink the remaining error.
                for (int pass = 0; pass < 4; pass++)
                {
                    Angle = desired;
                    desired += Vector2.SignedAngle(
                        Forward, end - Muzzle);
                }
                float from = Angle;
                start = Time.time;
                // A 0.1 s swing to the solved angle by the shortest path.
                while (Active && Time.time - start < 0.1f)
                {
                    float p = (Time.time - start) / 0.1f;
                    Angle = Mathf.LerpAngle(from, desired, p);
                    yield return null;
                }
                if (!Active) yield break;
                Angle = desired;
                // The null-conditional operator skips the sound when no audio manager exists.
                AudioSEManager.GetInstance()?.PlaySE(art.gunshot);
                var origin = Muzzle;
                LineRenderer flash = Line("Shotgun muzzle",
                    new Color(1f, 0.9f, 0.45f), 0.12f);
                LineRenderer trail = Line("Shotgun flight",
                    new Color(1f, 0.78f, 0.35f), 0.025f);
                Vector3 direction = (end - origin).normalized;
                flash.SetPosition(0, origin);
                // The muzzle flash is a fixed 0.36-unit segment from the muzzle toward the target.
                flash.SetPosition(1, origin + direction * 0.36f);
                start = Time.time;
                try
                {
                    while (Active && Time.time - start < 0.2f)
                    {
                        // Over 0.2 s the tracer head moves from muzzle to target with a 0.18-unit
                        // tail. The flash shows only in the first half, and the arm kicks by
                        // 2·sin(pπ), peaking at +2° when p = 0.5.
                        float p = (Time.time - start) / 0.2f;
                        Vector3 head = Vector3.Lerp(origin, end, p);
                        // 弹道头到命中点形成短线段。
                        trail.SetPosition(0, head - direction * 0.18f);
                        trail.SetPosition(1, head);
                        flash.enabled = p < 0.5f;
                        Angle = desired + 2f * Mathf.Sin(
                            Mathf.Clamp01(p) * Mathf.PI);
                        yield return null;
                    }
                }
                finally
                {
                    // The line objects are destroyed even when the enumerator is disposed
                    // mid-flight.
                    if (flash != null)
                        Destroy(flash.gameObject);
                    if (trail != null)
                        Destroy(trail.gameObject);
                }
                if (!Active) yield break;
                Angle = desired;
                // No damage is applied here; the impact sound plays only if the target is still
                // alive after the tracer arrives.
                if (Alive(target))
                    AudioSEManager.GetInstance()?.PlaySE(art.impact);
            }
            // 最后一次射击后回位。
            float initial = Angle;
            start = Time.time;
            while (Active && Time.time - start < 0.75f)
            {
                float p = Mathf.SmoothStep(0f, 1f, (Time.time - start) /
                    0.75f);
                Angle = Mathf.LerpAngle(initial, 0f, p);
                yield return null;
            }
        }

        LineRenderer Line(string name, Color color, float width)
        {
            var obj = new GameObject(name);
            // Parented to the rig, so destroying the rig also removes any line still present;
            // positions are in world space and the order is fixed at 80.
            obj.transform.SetParent(root, false);
            var line = obj.AddComponent<LineRenderer>();
            line.sharedMaterial = WorldBossGunLineMaterial.Value;
            line.useWorldSpace = true;
            line.startColor = line.endColor = color;
            line.startWidth = line.endWidth = width;
            line.positionCount = 2;
            line.sortingOrder = 80;
            return line;
        }

        void LateUpdate()
        {
            if (!Active || original == null) return;
            // The sprite is hidden again every frame, and its property block is copied to both
            // meshes so per-renderer material values set on the sprite also reach the rig.
            original.enabled = false;
            var block = new MaterialPropertyBlock();
            original.GetPropertyBlock(block);
            torso.SetPropertyBlock(block);
            hand.SetPropertyBlock(block);
        }

        public void ResetVisual()
        {
            if (root != null)
            {
                // Deactivating first hides the rig at once, because Destroy only takes effect
                // later in the frame.
                root.gameObject.SetActive(false);
                Destroy(root.gameObject);
            }
            root = pivot = arm = null;
            if (original != null) original.enabled = restore;
        }
        /// <summary>
        /// A disabled or destroyed caster drops its rig, and Active becoming false ends any running
        /// sequence.
        /// </summary>
        void OnDisable() { ResetVisual(); }
        void OnDestroy() { ResetVisual(); }
    }

    static class WorldBossGunLineMaterial
    {
        /// <summary>
        /// One shared material is created lazily with the Sprites/Default shader, and created again
        /// if it has been destroyed.
        /// </summary>
        static Material value;
        public static Material Value
        { get { return value == null ? value = new Material(Shader.Find(
            "Sprites/Default")) : value; } }
    }
}
