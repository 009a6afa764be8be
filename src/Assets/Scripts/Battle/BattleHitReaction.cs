/*
 * Plays a short hit reaction on enemy monsters. It draws proxy copies of their body renderers that
 * slide sideways and tilt about a foot anchor, while the real renderers are forced off. Static
 * Present, Commit and Replay filter damage events and queue a Pending entry on a per-target
 * component that is added on demand. Present flags a hit so that the matching Commit for the same
 * DamageInput does not queue it a second time, while a Commit with no flag queues the hit itself.
 * LateUpdate counts down waits, starts due hits as impulses on two damped springs, steps them, and
 * mirrors each source's look onto its proxy and a flash overlay. The reaction ends after a time
 * cap or once the springs settle, and each source's earlier forceRenderingOff value is put back.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TorsaVia.WorldBoss;
using UnityEngine;

/// <summary>
/// Hit response: compact. The monster's visible stance slides
/// backward while torquing in the impact direction, then settles by physics.
/// Runs after BattlerAttackAnim.LateUpdate, so attack poses remain intact.
/// </summary>
[DefaultExecutionOrder(10000)]
[DisallowMultipleComponent]
public sealed class BattleHitReaction : MonoBehaviour
{
    /// <summary>
    /// Per-hit flag stored beside each DamageInput in a weak table, so its entry goes away when the
    /// DamageInput is collected.
    /// </summary>
    private sealed class HitState
    {
        public bool PendingCommit;
    }
    static readonly ConditionalWeakTable<DamageInput, HitState> states = new ConditionalWeakTable<DamageInput, HitState>();
    /// <summary>
    /// Factory handed to GetValue so that the first lookup for a DamageInput creates a cleared
    /// HitState.
    /// </summary>
    static readonly ConditionalWeakTable<DamageInput, HitState>.CreateValueCallback makeState = _ => new HitState();

    /// <summary>
    /// A monster here is an enemy-team battler with an enemy config and no actor stat.
    /// </summary>
    internal static bool IsMonster(Battler target) => target != null && target.battlerTeam == BattlerTeam.Enemy
        && target.enemyConfig != null && target.actorStat == null;

    /// <summary>
    /// Live target: a monster that is active in the hierarchy and has HP above zero.
    /// </summary>
    static bool Valid(Battler target) => IsMonster(target) && target.gameObject.activeInHierarchy && target.GetHp() > 0;
    /// <summary>
    /// Shielded targets get no reaction. This applies to a remnant with shield left, or to a fixed
    /// world boss while the battle mechanics still report shield.
    /// </summary>
    static bool Guarded(Battler target)
    {
        var remnant = target.GetComponent<WorldBossRemnant>();
        if (remnant != null && remnant.Shield > 0) return true;
        // Keep-damage fixed-boss shots still strike the newly revealed primary body.
        return WorldBossBattle.IsFixed(target) && WorldBossBattle.Mechanics != null && WorldBossBattle.Mechanics.Shield > 0;
    }

    /// <summary>
    /// Rejects misses, non-positive damage, heals and hits that still await a heal target, and
    /// requires the hit's defer battler to be a live monster.
    /// </summary>
    static bool Valid(DamageInput hit) => hit != null && !hit.isMiss && hit.damage > 0
        && hit.type != DamageType.Heal && hit.healTargetPending <= 0 && Valid(hit.defer);

    public static void Present(DamageInput hit)
    {
        // Targets carrying WorldBossAppearance are skipped here, so their reaction is left to
        // Commit, which queues it with no delay.
        if (!Valid(hit) || hit.defer.GetComponent<WorldBossAppearance>() != null) return;
        var state = states.GetValue(hit, makeState);
        // A second Present for the same hit adds nothing while the first is still unmatched.
        if (state.PendingCommit) return;

        float delay = 0f;
        // For one specific item whose hit effect selects the nuclear shot, the reaction waits 0.18
        // seconds.
        if (hit.bc?.itemInstance?.id == "lqc_pao815" && WorldBossNuclearShot.Selected(WorldBossRewards.HitEffect(hit.bc, null)))
            delay = 0.18f;

        // The flag is set only if Show queued something, so a refused hit (guarded or dead) can
        // still be tried again by Commit.
        if (Show(hit.defer, hit.atker, hit.isBaoji, delay))
            state.PendingCommit = true;
    }

    /// <summary>Commit any reaction withheld by Present, then recover unmatched calls.</summary>
    public static void Commit(DamageInput hit)
    {
        if (hit == null) return;
        var state = states.GetValue(hit, makeState);
        // Consumes one Present: a Commit after a flagged Present only clears the flag, so each
        // flagged hit plays once.
        if (state.PendingCommit) { state.PendingCommit = false; return; }
        // An unmatched Commit shows the hit now, with no delay.
        if (Valid(hit)) Show(hit.defer, hit.atker, hit.isBaoji, 0f);
    }

    /// <summary>Explicit effects replayed visually after the authoritative host frame.</summary>
    public static void Replay(Battler target, Battler attacker, int damage, bool miss, bool critical = false, float delay = 0f)
    {
        // Bypasses the DamageInput filters and the flag table; Show still checks target validity
        // and shields.
        if (damage > 0 && !miss) Show(target, attacker, critical, delay);
    }

    static bool Show(Battler target, Battler attacker, bool critical, float delay)
    {
        // Returning false tells Present not to set its flag.
        if (!Valid(target) || Guarded(target)) return false;
        var reaction = target.GetComponent<BattleHitReaction>();
        // The component is added lazily on the first hit a monster takes.
        if (reaction == null) reaction = target.gameObject.AddComponent<BattleHitReaction>();
        // Criticals push 1.55 times harder. With no attacker, From is the target itself, so side
        // becomes 0 and only the flash plays.
        reaction.pending.Add(new Pending
        {
            Wait = Mathf.Max(0f, delay),
            Force = critical ? 1.55f : 1f,
            From = attacker != null ? attacker.transform.position : target.transform.position
        });
        return true;
    }

    /// <summary>
    /// One View for each body renderer, kept across reactions and pruned when its source or proxy
    /// is destroyed.
    /// </summary>
    readonly List<View> views = new List<View>();
    readonly List<Pending> pending = new List<Pending>();
    Battler actor;
    Material flashMaterial;
    /// <summary>
    /// Spring state: offset is a world x shift, angle is a z tilt in degrees. flashTime counts down
    /// the flash, age is the time since the last hit, and scanAt is the delay until the next
    /// renderer rescan.
    /// </summary>
    float offset, velocity, angle, angularVelocity, flashTime, flashPeak, age, scanAt;
    bool playing;
    /// <summary>
    /// Also true while hits are still waiting out their delay.
    /// </summary>
    public bool IsPlaying => playing || pending.Count > 0;

    public float VisualOffset => offset;

    public float VisualAngle => angle;

    /// <summary>
    /// Counts every hit that actually started, including hits that land while one is already
    /// playing.
    /// </summary>
    public int TriggerCount { get; private set; }

    void Awake()
    {
        actor = GetComponent<Battler>();
        // If this material fails to load, Sync keeps every flash overlay disabled.
        flashMaterial = Resources.Load<Material>("Battle/HitReactionFlash");
    }

    /// <summary>
    /// Accepts only sprite renderers and mesh renderers that have a mesh filter. Proxies, text,
    /// target cursor and flag children, and anything under shield-named nodes, canvases, I_Anim or
    /// particle systems up to this object are excluded.
    /// </summary>
    bool BodyRenderer(Renderer renderer)
    {
        if (renderer == null || renderer is LineRenderer
            || renderer.GetComponent<BattleHitReactionProxy>() != null) return false;
        // Names/details are unrelated UI. Marks, fire and particles are attached
        // service visuals; they are not excluded by their material/mesh shape.
        if (renderer.GetComponent<TMPro.TMP_Text>() != null) return false;
        if (actor != null && ((actor.targetCursor != null && renderer.transform.IsChildOf(actor.targetCursor.transform))
            || (actor.currentFlag != null && renderer.transform.IsChildOf(actor.currentFlag.transform)))) return false;
        // Sync reads the source's MeshFilter, so a mesh renderer without one cannot be mirrored.
        if (!(renderer is SpriteRenderer) && !(renderer is MeshRenderer && renderer.GetComponent<MeshFilter>() != null)) return false;
        for (var walk = renderer.transform; walk != null && walk != transform; walk = walk.parent)
        {
            if (walk.name == "WorldBossShieldLayer" || walk.name == "ShieldElement") return false;
            if (walk.GetComponent<Canvas>() != null || walk.GetComponent<I_Anim>() != null
                || walk.GetComponent<ParticleSystem>() != null) return false;
        }
        return true;
    }

    void RefreshViews()
    {
        // Walks backward so RemoveAt keeps the remaining indices valid, destroying any proxy whose
        // source has gone.
        for (var walk = views.Count - 1; walk >= 0; walk--)
            if (views[walk].Source == null || views[walk].Root == null)
            {
                if (views[walk].Root != null) Destroy(views[walk].Root);
                views.RemoveAt(walk);
            }

        // Includes inactive renderers so a proxy exists before they appear; Sync decides
        // visibility each frame.
        foreach (var renderer in GetComponentsInChildren<Renderer>(true))
        {
            if (!BodyRenderer(renderer)) continue;
            bool known = false;
            foreach (var v in views) if (v.Source == renderer) { known = true; break; }
            if (known) continue;

            var root = new GameObject("HitFeedbackVisual");
            root.layer = renderer.gameObject.layer;
            // Parented under the source without keeping world position, so the proxy inherits the
            // source's transform and Sync only adjusts it.
            root.transform.SetParent(renderer.transform, false);
            root.transform.SetAsFirstSibling();
            root.AddComponent<BattleHitReactionProxy>(); // our display does not recapture itself
            var view = new View { Source = renderer, Root = root };
            if (renderer is SpriteRenderer)
            {
                view.Image = root.AddComponent<SpriteRenderer>();
                // The flash child repeats the same shape with the flash material and draws one
                // sorting order above the image.
                var flash = new GameObject("HitFlash");
                flash.layer = root.layer;
                flash.transform.SetParent(root.transform, false);
                flash.AddComponent<BattleHitReactionProxy>();
                view.Flash = flash.AddComponent<SpriteRenderer>();
            }
            else
            {
                root.AddComponent<MeshFilter>();
                view.Image = root.AddComponent<MeshRenderer>();
                var flash = new GameObject("HitFlash");
                flash.layer = root.layer;
                flash.transform.SetParent(root.transform, false);
                flash.AddComponent<BattleHitReactionProxy>();
                flash.AddComponent<MeshFilter>();
                view.Flash = flash.AddComponent<MeshRenderer>();
            }
            view.Flash.sharedMaterial = flashMaterial;
            // Stays hidden until Sync activates it during a reaction.
            root.SetActive(false);
            views.Add(view);
        }
    }

    void StartHit(Pending hit)
    {
        // Springs are zeroed only when a reaction starts fresh; a hit during playback adds to the
        // current motion.
        if (!playing)
        {
            RefreshViews(); // stationary/absent body list cannot change mid-impact
            offset = velocity = angle = angularVelocity = 0f;
        }
        // Boss class reacts with half the weight of ordinary monsters.
        float weight = actor.enemyConfig != null && actor.enemyConfig.isBoss ? .5f : 1f;
        // WorldBossAppearance overrides the weight to 0.45, even for a boss.
        if (actor.GetComponent<WorldBossAppearance>() != null) weight = .45f;
        // An attacker to the right gives side -1, pushing left, away from it. Example: an ordinary
        // monster hit critically from the right gets velocity -5.2·1.55 = -8.06 (clamp ±9) and
        // spin +224.75 (clamp ±245).
        float side = hit.From.x > transform.position.x ? -1f : hit.From.x < transform.position.x ? 1f : 0f;
        velocity = Mathf.Clamp(velocity + side * 5.2f * hit.Force * weight, -9f, 9f);
        angularVelocity = Mathf.Clamp(angularVelocity - side * 145f * hit.Force * weight, -245f, 245f);
        // Keeps the brighter of the ongoing peak and the new one. A hit whose force is above 1.2
        // (a critical) peaks at 0.95, others at 0.78.
        flashPeak = Mathf.Max(playing ? flashPeak : 0f, hit.Force > 1.2f ? .95f : .78f);
        flashTime = .07f;
        age = 0f;
        // Zero forces a renderer rescan on the next LateUpdate.
        scanAt = 0f;
        playing = true;
        TriggerCount++;
    }

    void LateUpdate()
    {
        if (!playing && pending.Count == 0) return;
        // If the target died or was deactivated, queued hits are dropped and the sources restored.
        if (!Valid(actor)) { ResetVisual(); return; }
        // Presentation speed can only speed the reaction up, since the factor never goes below 1.
        float realDt = Mathf.Max(0f, Time.deltaTime)
            * Mathf.Max(1f, BattleFxReplay.PresentationSpeed);
        // Iterates backward so RemoveAt is safe; Pending is a struct, so the decremented copy is
        // written back.
        for (int due = pending.Count - 1; due >= 0; due--)
        {
            var hit = pending[due];
            hit.Wait -= realDt;
            if (hit.Wait <= 0f) { pending.RemoveAt(due); StartHit(hit); }
            else pending[due] = hit;
        }
        if (!playing) return;

        // A long frame is capped at 0.16 seconds and stepped in 1/240-second substeps: a
        // 0.016-second frame runs three full substeps and one of about 0.0035 seconds.
        float remaining = Mathf.Min(realDt, .16f);
        while (remaining > 0f)
        {
            float dt = Mathf.Min(remaining, 1f / 240f);
            // Semi-implicit damped spring. Stiffness 600 gives a natural frequency near 24.5, and
            // damping 31 is about 0.63 of critical, so the body overshoots slightly before
            // settling.
            velocity += (-600f * offset - 31f * velocity) * dt;
            // The slide is clamped to ±0.23 world units and the tilt to ±5.8 degrees.
            offset = Mathf.Clamp(offset + velocity * dt, -.23f, .23f);
            angularVelocity += (-700f * angle - 35f * angularVelocity) * dt;
            angle = Mathf.Clamp(angle + angularVelocity * dt, -5.8f, 5.8f);
            remaining -= dt;
        }
        age += realDt;
        flashTime = Mathf.Max(0f, flashTime - realDt);
        scanAt -= realDt;
        // Rescans every 0.08 seconds so renderers added mid-reaction get proxies.
        if (scanAt <= 0f) { RefreshViews(); scanAt = .08f; }

        // The flash eases from its peak to zero over the 0.07 seconds set in StartHit.
        float flash = flashPeak * Mathf.SmoothStep(0f, 1f, flashTime / .07f);
        var foot = actor.GetDefAnimPos(true);
        var turn = Quaternion.Euler(0, 0, angle);
        foreach (var view in views) Sync(view, foot, turn, flash);

        // Stops at 0.48 seconds at the latest, or after 0.2 seconds once slide, speed and tilt are
        // all near zero.
        if (age >= .48f || age > .2f && Mathf.Abs(offset) < .001f && Mathf.Abs(velocity) < .04f && Mathf.Abs(angle) < .04f)
            StopVisual();
    }

    void Sync(View v, Vector3 foot, Quaternion turn, float flash)
    {
        if (v.Source == null || v.Root == null) return;
        // The first Sync of a reaction records the source's own forced-off value before taking it
        // over.
        if (!v.Owned)
        {
            // Hide the source while the proxy draws, remembering its prior
            // forced-off state so it can be restored.
            v.PriorForceOff = v.Source.forceRenderingOff;
            v.Source.forceRenderingOff = true;
            v.Owned = true;
        }
        v.Root.SetActive(true);

        // A source that was already forced off before the reaction keeps its proxy hidden as well.
        bool visible = v.Source.enabled && v.Source.gameObject.activeInHierarchy && !v.PriorForceOff;
        v.Image.enabled = visible;
        v.Flash.enabled = visible && flash > .001f && flashMaterial != null;

        // Rotate the source's stance about the foot anchor and slide it sideways.
        v.Root.transform.position = foot + turn * (v.Source.transform.position - foot)
            + Vector3.right * offset;
        // Rotates the source's world right axis by the tilt, then expresses it in source space.
        // Because the proxy is a child of the source, its local z angle then matches the world
        // tilt even under source rotation or scale.
        var drawnLocal = v.Source.transform.InverseTransformVector(turn * v.Source.transform.TransformVector(Vector3.right));
        v.Root.transform.localRotation = Quaternion.Euler(0f, 0f,
            Mathf.Atan2(drawnLocal.y, drawnLocal.x) * Mathf.Rad2Deg);
        // Unit local scale makes the proxy match the source's size.
        v.Root.transform.localScale = Vector3.one;

        v.Image.sharedMaterials = v.Source.sharedMaterials;
        v.Image.sortingLayerID = v.Source.sortingLayerID;
        v.Image.sortingOrder = v.Source.sortingOrder;
        v.Flash.sortingLayerID = v.Source.sortingLayerID;
        v.Flash.sortingOrder = v.Source.sortingOrder + 1;

        // The source's property block is copied onto the image so that runtime overrides carry
        // over.
        v.Source.GetPropertyBlock(v.Properties);
        v.Image.SetPropertyBlock(v.Properties); // preserves fade/recolour
        if (v.Source is SpriteRenderer)
        {
            var sprite = v.Source as SpriteRenderer;
            var image = v.Image as SpriteRenderer;
            var flashImage = v.Flash as SpriteRenderer;
            foreach (var copy in new[] { image, flashImage })
            {
                copy.sprite = sprite.sprite;
                copy.flipX = sprite.flipX;
                copy.flipY = sprite.flipY;
                copy.drawMode = sprite.drawMode;
                copy.size = sprite.size;
                copy.maskInteraction = sprite.maskInteraction;
                copy.spriteSortPoint = sprite.spriteSortPoint;
            }
            // The flash needs the sprite texture and any split alpha texture explicitly, falling
            // back to white.
            v.FlashProperties.SetTexture("_MainTex", sprite.sprite != null ? sprite.sprite.texture : Texture2D.whiteTexture);
            var flashAlpha = sprite.sprite != null ? sprite.sprite.associatedAlphaSplitTexture : null;
            v.FlashProperties.SetTexture("_AlphaTex", flashAlpha != null ? flashAlpha : Texture2D.whiteTexture);
            v.FlashProperties.SetFloat("_EnableExternalAlpha", flashAlpha != null ? 1f : 0f);
            image.color = sprite.color;
            // Flash alpha is the sprite alpha times the material _Color alpha, and a _Color in the
            // property block takes precedence.
            float materialAlpha = v.Source.sharedMaterial != null && v.Source.sharedMaterial.HasProperty("_Color") ? v.Source.sharedMaterial.GetColor("_Color").a : 1f;
            if (v.Properties.HasColor("_Color")) materialAlpha = v.Properties.GetColor("_Color").a;
            flashImage.color = new Color(1f, 1f, 1f, sprite.color.a * materialAlpha);
        }
        else
        {
            var mesh = v.Source.GetComponent<MeshFilter>().sharedMesh;
            v.Image.GetComponent<MeshFilter>().sharedMesh = mesh;
            v.Flash.GetComponent<MeshFilter>().sharedMesh = mesh;
            // Without a _MainTex on the source, the flash keeps whatever texture its block already
            // holds.
            if (v.Source.sharedMaterial != null && v.Source.sharedMaterial.HasProperty("_MainTex"))
                v.FlashProperties.SetTexture("_MainTex", v.Source.sharedMaterial.GetTexture("_MainTex") ?? Texture2D.whiteTexture);
        }
        // Copy the source's _CutoffHeight (material value, overridden by its
        // property block) and pick the flash surface mode from the source shader.
        float hitCut = v.Source.sharedMaterial != null && v.Source.sharedMaterial.HasProperty("_CutoffHeight")
            ? v.Source.sharedMaterial.GetFloat("_CutoffHeight") : 1f;
        if (v.Properties.HasFloat("_CutoffHeight")) hitCut = v.Properties.GetFloat("_CutoffHeight");
        var shaderName = v.Source.sharedMaterial != null && v.Source.sharedMaterial.shader != null
            ? v.Source.sharedMaterial.shader.name : "";
        // Surface mode is 1 or 2 for the two named shaders and 0 for any other or a missing
        // shader.
        v.FlashProperties.SetFloat("_SurfaceMode",
            shaderName == "Hunter/WorldBossOriginalColorKey" ? 1f :
            shaderName == "Hunter/BossOriginalGunPixels" ? 2f : 0f);
        v.FlashProperties.SetFloat("_CutoffHeight", hitCut);
        v.FlashProperties.SetFloat("_HitFlash", flash);
        v.Flash.SetPropertyBlock(v.FlashProperties);
    }

    void StopVisual()
    {
        playing = false;
        offset = velocity = angle = angularVelocity = flashTime = flashPeak = 0f;
        foreach (var v in views)
        {
            // Puts back the forced-off value recorded in Sync, only for views this reaction took
            // over.
            if (v.Owned && v.Source != null) v.Source.forceRenderingOff = v.PriorForceOff;
            v.Owned = false;
            if (v.Root != null) v.Root.SetActive(false);
        }
    }

    /// <summary>
    /// Public entry that drops waiting hits as well as stopping the current one.
    /// </summary>
    public void ResetVisual()
    {
        pending.Clear();
        StopVisual();
    }

    void OnDisable() { ResetVisual(); }

    void OnDestroy()
    {
        ResetVisual();
        // Proxies live under the sources, so they are destroyed explicitly along with this
        // component.
        foreach (var v in views) if (v.Root != null) Destroy(v.Root);
        views.Clear();
    }

    sealed class View
    {
        public Renderer Source, Image, Flash;
        public GameObject Root;
        public bool PriorForceOff;
        public bool Owned;
        /// <summary>
        /// Properties receives the source's block; FlashProperties is built up separately for the
        /// overlay.
        /// </summary>
        public readonly MaterialPropertyBlock Properties = new MaterialPropertyBlock();
        public readonly MaterialPropertyBlock FlashProperties = new MaterialPropertyBlock();
    }

    struct Pending
    {
        /// <summary>
        /// Seconds left before the hit starts, counted down in LateUpdate.
        /// </summary>
        public float Wait;
        public float Force;
        public Vector3 From;
    }
}

/// <summary>
/// Marker that lets BodyRenderer skip proxy renderers so they are never mirrored again.
/// </summary>
public sealed class BattleHitReactionProxy : MonoBehaviour { }
