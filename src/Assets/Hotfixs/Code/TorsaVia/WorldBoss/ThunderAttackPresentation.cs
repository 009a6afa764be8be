/*
 * Plays a timed vehicle attack (thunder or desert family) from a battle command's user to one
 * target: charge glow, muzzle flash, projectile flight, impact burst and a sound clip. The static
 * Fire, Travel and Impact entry points find or create an instance in the shared active list,
 * starting its timeline at 0, LaunchTime or ImpactTime, and store the caller's callback. Each
 * frame Update advances elapsed, following the clip's sample clock once audio plays, and Evaluate
 * redraws every sprite and poses the vehicle parts from that single time value. Callbacks fire
 * once as elapsed passes LaunchTime, ImpactTime and EndTime. ReleasePose then restores part
 * transforms and materials, and OnDestroy frees the created materials.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace TorsaVia.WorldBoss {
    public sealed class ThunderAttackPresentation : MonoBehaviour {
        /// <summary>
        /// Instances that are still alive, in creation order; Find searches it from the end and
        /// OnDestroy removes entries.
        /// </summary>
        static readonly List<ThunderAttackPresentation> active = new List<ThunderAttackPresentation>();
        static readonly string[] clipPaths = { "ThunderMainSequence", "ThunderSecondarySequence", "ThunderSpecialSequence" };
        static readonly string[] desertPaths = { "DesertMain", "DesertSecondary", "DesertSpecial" };
        /// <summary>
        /// Per-category cache of sliced desert frames, filled lazily by DesertArt; a failed load
        /// leaves the slot null, so the next call tries again.
        /// </summary>
        static readonly Sprite[][] desertFrames = new Sprite[3][];
        /// <summary>
        /// parts keeps each vehicle part's rest transform and original material for ReleasePose;
        /// ownedMaterials holds every material created here, which OnDestroy destroys.
        /// </summary>
        readonly List<Part> parts = new List<Part>(); readonly List<Material> ownedMaterials = new List<Material>();
        BattleCommand command; Battler target; AudioSource sound, actorSound; AudioClip clip;
        /// <summary>
        /// Pending completion callbacks; Signal clears each one before invoking it, so each fires
        /// at most once.
        /// </summary>
        UnityAction launched, arrived, finished;
        SpriteRenderer[] flashes, bolts, hits, glows, desertSandHits; DesertApprovedVisual approvedRig; LineRenderer[] trails; SpriteRenderer[,] sandTrails; Vector3[] origins; Vector3 hit, targetStart;
        static Sprite[] mainImpactFrames; static readonly Vector2 MainImpactSize = new Vector2(2.65f, 1.45f);
        Camera impactCamera; float targetHullWidth;
        float size = 1f;
        /// <summary>
        /// category indexes the three-entry path arrays, so it must be 0, 1 or 2; pausedSample is
        /// the clip position saved while the game is paused.
        /// </summary>
        int category, pausedSample;
        /// <summary>
        /// elapsed is the timeline position in seconds; travelClaimed means a Travel callback is
        /// already bound, so a second Travel makes a fresh instance; shuttingDown hides the
        /// instance from Find.
        /// </summary>
        float elapsed; bool desert, audioStarted, paused, travelClaimed, shuttingDown, poseReleased;
        public float Elapsed => elapsed;
        /// <summary>
        /// Time at which the first shot fires and the launched callback runs, e.g. 0.8 s for
        /// category 0.
        /// </summary>
        public float LaunchTime => category == 0 ? .8f : category == 1 ? .3f : .4f;
        /// <summary>
        /// Time at which the first projectile reaches the target; later shots arrive Gap seconds
        /// apart after it.
        /// </summary>
        public float ImpactTime => category == 0 ? (desert ? 1.12f : .955f) : category == 1 ? .6f : 1.35f;
        /// <summary>
        /// Only non-desert category 1 starts its clip late, by 0.255 s; every other case starts the
        /// clip at time 0.
        /// </summary>
        float AudioDelay => desert || category != 1 ? 0f : .255f;
        float Gap => category == 0 ? 0f : category == 1 ? .13f : .18f;
        float HitLife => category == 1 ? .22f : .95f;
        /// <summary>
        /// Ends at the later of clip end and the last hit fading out. Example, non-desert category
        /// 1 with three hits: 0.6 + 0.13 × 2 + 0.22 = 1.08 s, unless 0.255 s plus the clip length
        /// runs longer.
        /// </summary>
        float EndTime => Mathf.Max(AudioDelay + (clip ? clip.length : 0f), ImpactTime + Gap * (hits.Length - 1) + HitLife);
        /// <summary>
        /// Playback never runs slower than real time, even if the replay speed is below 1.
        /// </summary>
        static float Speed => Mathf.Max(1f, BattleFxReplay.PresentationSpeed);
        /// <summary>
        /// True only when a skin is selected, its family is "thunder" or "desert", and both that
        /// family's art and its clip for the command's category load; any other family returns
        /// false.
        /// </summary>
        public static bool Ready(BattleCommand command) {
            if (!WorldBossVehicleSkins.Selected(command)) return false;
            int category = WorldBossVehicleSkins.Category(command);
            switch (WorldBossVehicleSkins.For(command.user)?.family) {
                case "thunder": return WorldBossVehicleSkinFx.Art() && LoadClip(category, false) != null;
                case "desert": return DesertArt(category) != null && LoadClip(category, true) != null;
            }
            return false;
        }
        static AudioClip LoadClip(int category, bool desert) => Resources.Load<AudioClip>("VehicleSkins/" + (desert ? desertPaths[category] + "Sequence" : clipPaths[category]));
        /// <summary>
        /// Cuts the texture into a grid four square cells wide and takes the first eight cells in
        /// reading order from the top. Example: frame 5 is column 1, row 1, at x = size and y =
        /// height − 2 × size, since texture rects count y from the bottom. Pixels-per-unit of size
        /// / 1.92 makes each frame 1.92 world units wide. Frames 3 and up get a pivot just below
        /// centre.
        /// </summary>
        static Sprite[] DesertArt(int category) {
            if (desertFrames[category] != null) return desertFrames[category];
            // The approved texture is used when present; otherwise the older effects sheet for the
            // same category is loaded.
            var texture = Resources.Load<Texture2D>("VehicleSkins/ApprovedDesert/" + new[] { "Main", "Secondary", "Special" }[category]) ?? Resources.Load<Texture2D>("VehicleSkins/" + desertPaths[category] + "Effects");
            if (texture == null) return null;
            int size = texture.width / 4;
            var frames = new Sprite[8];
            for (int i = 0; i < frames.Length; i++) {
                var rect = new Rect(i % 4 * size, texture.height - (i / 4 + 1) * size, size, size);
                var pivot = i < 3 ? new Vector2(.5f, .5f) : new Vector2(.5f, .492f);
                frames[i] = Sprite.Create(texture, rect, pivot, size / 1.92f);
            }
            return desertFrames[category] = frames;
        }
        /// <summary>
        /// Returns the newest live instance for this command and target that is not shutting down,
        /// or null.
        /// </summary>
        static ThunderAttackPresentation Find(BattleCommand command, Battler target) => active.LastOrDefault(x => x && !x.shuttingDown && x.command == command && x.target == target);
        /// <summary>
        /// With no live target the callback runs at once. Otherwise a new instance starts at time 0
        /// and reports when the shot leaves. Always returns true.
        /// </summary>
        public static bool Fire(BattleCommand command, UnityAction done) {
            var target = command.targets?.FirstOrDefault(x => x);
            if (!target) { done?.Invoke(); return true; }
            Create(command, target, 0).launched = done;
            return true;
        }
        /// <summary>
        /// Reuses the instance Fire started unless another Travel already claimed it. Otherwise it
        /// starts a new one at LaunchTime, so flight and impact still play. If the reused instance
        /// is already past ImpactTime, the callback runs immediately.
        /// </summary>
        public static bool Travel(BattleCommand command, Battler target, UnityAction done) {
            if (!target) { done?.Invoke(); return true; }
            var instance = Find(command, target);
            if (!instance || instance.travelClaimed) instance = Create(command, target, -1);
            instance.travelClaimed = true; instance.arrived = done;
            if (instance.elapsed >= instance.ImpactTime) instance.Signal(ref instance.arrived);
            return true;
        }
        /// <summary>
        /// Joins a running instance or starts one at ImpactTime, so only the hit plays; a callback
        /// set after EndTime runs immediately.
        /// </summary>
        public static bool Impact(BattleCommand command, Battler target, UnityAction done) {
            if (!target) { done?.Invoke(); return true; }
            var instance = Find(command, target) ?? Create(command, target, -2);
            instance.finished = done;
            if (instance.elapsed >= instance.EndTime) instance.Signal(ref instance.finished);
            return true;
        }
        /// <summary>
        /// start is either a real time or one of the markers -1 (LaunchTime) and -2 (ImpactTime).
        /// The order matters: category and desert feed InitializeParts; parts and size feed
        /// InitializeSprites' muzzle positions and scales; the start time must exist before
        /// InitializeAudio and the first Evaluate, so the first frame is already posed.
        /// </summary>
        static ThunderAttackPresentation Create(BattleCommand command, Battler target, float start) {
            bool desert = WorldBossVehicleSkins.For(command.user)?.family == "desert";
            var go = new GameObject(desert ? "Desert skin synchronized attack" : "Thunder skin synchronized attack");
            // The helper object lives in the attacker's scene, so it shares that scene's lifetime.
            SceneManager.MoveGameObjectToScene(go, command.user.gameObject.scene);
            var instance = go.AddComponent<ThunderAttackPresentation>();
            instance.command = command; instance.target = target;
            instance.category = WorldBossVehicleSkins.Category(command); instance.desert = desert;
            instance.clip = LoadClip(instance.category, desert);
            instance.InitializeParts(); instance.InitializeSprites();
            instance.elapsed = start == -1 ? instance.LaunchTime : start == -2 ? instance.ImpactTime : start;
            instance.InitializeAudio();
            active.Add(instance); instance.Evaluate(instance.elapsed);
            return instance;
        }
        /// <summary>
        /// A separate 2D AudioSource plays the clip. When the attacker has its own source, its
        /// routing, volume, mute and priority are copied, and Update keeps volume and mute in step.
        /// </summary>
        void InitializeAudio() {
            actorSound = command.user.GetComponent<AudioSource>();
            sound = gameObject.AddComponent<AudioSource>();
            sound.playOnAwake = false; sound.clip = clip; sound.spatialBlend = 0;
            if (actorSound) { // Preserve external volume, mute and mixer policy while replacing only vehicle SFX.
                sound.outputAudioMixerGroup = actorSound.outputAudioMixerGroup; sound.volume = actorSound.volume; sound.mute = actorSound.mute; sound.priority = actorSound.priority;
            }
        }
        /// <summary>
        /// Records every visual part's rest state. For the thunder family it swaps in a per-part
        /// copy of the part's material that uses the charge shader, with _Part set to source + 1 so
        /// the shader can tell parts apart.
        /// </summary>
        void InitializeParts() {
            // Thunder-only recolor shader; desert cannon art has fixed colors.
            var shader = desert ? null : Resources.Load<Shader>("VehicleSkins/ThunderCharge");
            foreach (var x in WorldBossVehicleSkinFx.VisualParts(command, category)) {
                var r = x.part.GetComponent<SpriteRenderer>();
                var part = new Part { transform = x.part, renderer = r, position = x.part.localPosition, scale = x.part.localScale, rotation = x.part.localRotation, source = x.source, original = r ? r.sharedMaterial : null };
                if (r && shader) {
                    part.charge = part.original ? new Material(part.original) : new Material(shader);
                    part.charge.shader = shader; part.charge.SetFloat("_Part", x.source + 1);
                    r.sharedMaterial = part.charge; ownedMaterials.Add(part.charge);
                }
                parts.Add(part);
            }
            // Use the first visible part as the actor-size reference.
            var reference = parts.FirstOrDefault(x => x.renderer && x.renderer.sprite);
            // Scale factor for all effects: the reference sprite's world width divided by 7,
            // floored at 0.05. Example: a 3.5-unit sprite with lossy x scale 2 gives 7 / 7 = 1.
            if (reference != null) size = Mathf.Max(.05f, reference.renderer.sprite.bounds.size.x * Mathf.Abs(reference.transform.lossyScale.x) / 7f);
            if (desert) size = Mathf.Max(.85f, size); // Desert art is drawn at a larger native scale.
            // Default aim point, replaced by the hull centre when PrepareMainImpact finds visible
            // renderers.
            hit = target.GetDefAnimPos();
            if (category != 1) PrepareMainImpact();
        }
        /// <summary>
        /// Stores the target's starting position so impacts can follow later movement. The hull
        /// footprint is the union of bounds of enabled sprite renderers, taken from the active
        /// TankInstance child when present, otherwise from the target's own renderers.
        /// </summary>
        void PrepareMainImpact() {
            targetStart = target.transform.position;
            impactCamera = BattleManager.GetInstance()?.battleCamera;
            // Exclude hit-reaction proxies and animated models from the target's footprint.
            Transform tank = target.tankStat != null ? target.transform.Find("TankInstance") : null;
            SpriteRenderer[] renderers = tank && tank.gameObject.activeInHierarchy
                ? tank.GetComponentsInChildren<SpriteRenderer>() : target.GetComponents<SpriteRenderer>();
            Bounds bounds = default; bool valid = false;
            foreach (SpriteRenderer renderer in renderers) {
                if (!renderer.enabled || renderer.sprite == null || renderer.GetComponent<BattleHitReactionProxy>() || renderer.GetComponentInParent<I_Anim>() != null) continue;
                if (valid) bounds.Encapsulate(renderer.bounds); else { bounds = renderer.bounds; valid = true; }
            }
            if (valid) { hit = bounds.center; targetHullWidth = bounds.size.x; }
        }
        /// <summary>
        /// Builds five frames once from atlas entries 7 to 11, each a fixed sub-rectangle offset by
        /// that entry's own rect inside the shared texture. Frame 0 uses a smaller rect and an
        /// off-centre pivot; the rest are centred.
        /// </summary>
        static Sprite MainImpactArt(int frame) {
            if (mainImpactFrames == null) {
                mainImpactFrames = new Sprite[5];
                for (int i = 0; i < mainImpactFrames.Length; i++) {
                    var source = WorldBossVehicleSkinFx.atlas[7 + i];
                    var rect = i == 0 ? new Rect(42, 80, 266, 155) : new Rect(24, 64, 306, 281);
                    rect.position += source.rect.position;
                    var pivot = i == 0 ? new Vector2(73f / 266f, 57f / 155f) : Vector2.one * .5f;
                    mainImpactFrames[i] = Sprite.Create(source.texture, rect, pivot, source.pixelsPerUnit);
                }
            }
            return mainImpactFrames[frame];
        }
        /// <summary>
        /// Picks a frame by age, e.g. age 0.4 gives frame 2, and flips it when the shot came from
        /// the left. The sprite is scaled so its world size equals MainImpactSize times a per-frame
        /// factor: frame 0 is 2.65 × 0.72 ≈ 1.91 units wide. Alpha falls from 0.92 to about 0.11
        /// between age 0.7 and HitLife.
        /// </summary>
        void ShowMainImpact(SpriteRenderer renderer, float age, Vector3 origin) {
            int kind = age < .1f ? 0 : age < .29f ? 1 : age < .57f ? 2 : age < .77f ? 3 : 4;
            renderer.sprite = MainImpactArt(kind); renderer.flipX = origin.x < hit.x;
            float volume = kind == 0 ? .72f : kind == 1 ? .94f : 1f;
            Vector2 desiredSize = MainImpactSize * volume;
            // Keep the art's pivot on the hit target, following its movement since the impact started.
            renderer.transform.SetPositionAndRotation(hit + (target.transform.position - targetStart) + Vector3.up * (kind == 0 ? 0 : desiredSize.y * .09f),
                Quaternion.identity);
            Vector2 artSize = renderer.sprite.bounds.size;
            renderer.transform.localScale = new Vector3(desiredSize.x / artSize.x, desiredSize.y / artSize.y, 1);
            renderer.color = new Color(1, 1, 1, .92f * (1 - Mathf.InverseLerp(.7f, HitLife, age) * .88f));
            // Screen clamping only runs for an orthographic battle camera.
            if (!impactCamera || !impactCamera.orthographic) return;
            // Keep the burst fully inside the camera view.
            Bounds bounds = renderer.bounds;
            Vector3 center = impactCamera.WorldToViewportPoint(bounds.center);
            Vector3 topRight = impactCamera.WorldToViewportPoint(bounds.max);
            // Half extents are capped at 0.48 so the clamp ranges below stay valid; 0.01 + 0.48 is
            // still below 0.99 − 0.48.
            float halfWidth = Mathf.Min(Mathf.Abs(topRight.x - center.x), .48f);
            float halfHeight = Mathf.Min(Mathf.Abs(topRight.y - center.y), .48f);
            center.x = Mathf.Clamp(center.x, .01f + halfWidth, .99f - halfWidth);
            center.y = Mathf.Clamp(center.y, .02f + halfHeight, .98f - halfHeight);
            renderer.transform.position += impactCamera.ViewportToWorldPoint(center) - bounds.center;
        }
        /// <summary>
        /// Creates a child sprite renderer under this object, so it is destroyed together with the
        /// presentation.
        /// </summary>
        SpriteRenderer Node(string name, Sprite sprite, int order) {
            var go = new GameObject(name, typeof(SpriteRenderer)); go.transform.SetParent(transform, false);
            var r = go.GetComponent<SpriteRenderer>(); r.sprite = sprite; r.sortingOrder = order; return r;
        }
        /// <summary>
        /// Index past the last part falls back to the last part; with no parts the user's position
        /// is used. Parts named ApprovedMuzzle mark the muzzle directly.
        /// </summary>
        Vector3 Muzzle(int index) {
            if (parts.Count == 0) return command.user.transform.position;
            var part = parts[Mathf.Min(index, parts.Count - 1)];
            if (part.transform.name.StartsWith("ApprovedMuzzle")) return part.transform.position;
            return WorldBossVehicleSkinFx.PartMuzzle(command.user, desert ? "desert" : "thunder", part.transform, part.source);
        }

        /// <summary>
        /// Midpoint of the first two muzzles; with a single part both calls return the same point.
        /// </summary>
        Vector3 MainMuzzle() => (Muzzle(0) + Muzzle(1)) * .5f;

        /// <summary>
        /// Shot count is 1 for category 0 (2 for desert without the approved visual), 3 for
        /// category 1 and 2 for category 2. Sorting orders stack trail 83, glow 84, flash 85,
        /// projectile 86, impact 87 and sand 88. f stays null for thunder and is only indexed on
        /// desert paths.
        /// </summary>
        void InitializeSprites() {
            int count = category == 0 ? (desert && !DesertApprovedVisual.Available ? 2 : 1) : category == 1 ? 3 : 2;
            flashes = new SpriteRenderer[count]; bolts = new SpriteRenderer[count]; hits = new SpriteRenderer[count];
            trails = new LineRenderer[count]; origins = new Vector3[count];
            glows = new SpriteRenderer[category == 2 || (desert && category == 1 && DesertApprovedVisual.Available) || (desert && category == 0 && !DesertApprovedVisual.Available) ? 2 : 1]; var f = desert ? DesertArt(category) : null;
            if (desert && category == 2 && DesertApprovedVisual.Available) desertSandHits = new SpriteRenderer[count];
            // Five wake sprites per shot, only for desert without the approved visual and outside
            // category 1.
            if (desert && !DesertApprovedVisual.Available && category != 1) sandTrails = new SpriteRenderer[count, 5];
            // Desert category 0 with the approved visual borrows category 1's charge and flash
            // frames.
            for (int i = 0; i < glows.Length; i++) glows[i] = Node("Weapon charge", desert ? (category == 0 && DesertApprovedVisual.Available ? DesertArt(1)[0] : f[0]) : WorldBossVehicleSkinFx.charge, 84);
            for (int i = 0; i < count; i++) {
                flashes[i] = Node("Muzzle flash " + i, desert ? (category == 0 && DesertApprovedVisual.Available ? DesertArt(1)[1] : f[1]) : WorldBossVehicleSkinFx.flash, 85);
                // Rotated so the streamline matches the round's flight direction (Place).
                bolts[i] = Node("Projectile " + i, desert ? f[2] : WorldBossVehicleSkinFx.bolt, 86);
                hits[i] = Node("Impact " + i, desert ? f[3] : WorldBossVehicleSkinFx.atlas[7], 87);
                if (desertSandHits != null) desertSandHits[i] = Node("S-E sand impact " + i, f[4], 88);
                // Initial launch points; Evaluate keeps refreshing them until each shot fires.
                origins[i] = (category == 0 && (!desert || DesertApprovedVisual.Available)) ? MainMuzzle() : Muzzle(category == 1 && desert && DesertApprovedVisual.Available ? i % 2 : category == 1 ? 0 : i);
                if (sandTrails != null)
                    for (int j = 0; j < sandTrails.GetLength(1); j++) sandTrails[i, j] = Node("Sand wake", f[0], 83);
                else if (category == 2) {
                    // Generated electrical exhaust that follows the parabolic rocket arc.
                    var line = new GameObject("Thunder electric exhaust " + i, typeof(LineRenderer)); line.transform.SetParent(transform, false);
                    var trail = line.GetComponent<LineRenderer>();
                    var shader = Shader.Find("Sprites/Default");
                    var material = new Material(shader);
                    ownedMaterials.Add(material); trail.sharedMaterial = material;
                    trail.sortingOrder = 83; trail.useWorldSpace = true; trail.startWidth = .075f * size; trail.endWidth = .006f * size;
                    trail.startColor = desert ? new Color(.92f, .45f, .14f, .7f) : new Color(.25f, .8f, 1, .55f);
                    trail.endColor = desert ? new Color(.52f, .25f, .1f, 0) : new Color(.05f, .4f, .9f, 0); trail.positionCount = 16; trails[i] = trail;
                }
            }
        }
        /// <summary>
        /// Triangle pulse: rises linearly over the first 0.025 s, then falls to zero at life.
        /// Example: strength 0.08, life 0.14, age 0.0825 gives 0.08 × (1 − 0.0575 / 0.115) = 0.04.
        /// </summary>
        static float Pulse(float time, float shot, float strength, float life = .14f) {
            float age = time - shot; if (age < 0 || age >= life) return 0;
            return strength * (age < .025f ? age / .025f : 1 - (age - .025f) / (life - .025f));
        }
        /// <summary>
        /// A desert rig with DesertApprovedVisual drives its own recoil and skips the per-part
        /// code. Otherwise every part is reposed from its rest state each call, so the result
        /// depends only on time.
        /// </summary>
        void Pose(float time) {
            if (desert && parts.Count > 0) {
                if (approvedRig == null && parts[0].transform) approvedRig = parts[0].transform.GetComponentInParent<DesertApprovedVisual>();
                if (approvedRig != null) { approvedRig.EvaluateRecoil(category, time, LaunchTime, Gap); return; }
            }
            foreach (var part in parts) {
                if (!part.transform) continue;
                // burst 1 marks the part that fires second: source 3 in category 0 (0.08 s later)
                // and source 4 in category 2 (Gap later).
                int burst = category == 0 ? (part.source == 3 ? 1 : 0) : category == 2 ? (part.source == 4 ? 1 : 0) : 0;
                float shot = LaunchTime + (category == 0 ? .08f * burst : Gap * burst);
                // Charge rises from 0 at 0.1 s to 1 at the part's shot, then decays to 0 over the
                // next 0.1 s.
                float energy = Mathf.Clamp01((time - .1f) / Mathf.Max(.01f, shot - .1f));
                float age = time - shot;
                if (age >= 0) energy = Mathf.Clamp01(1 - age / .1f);
                float kick;
                if (category == 0)
                    kick = time < .1f ? 0 : age < 0 ? -.028f * energy : age < .06f ? Mathf.Lerp(-.028f, .2f, Mathf.SmoothStep(0, 1, age / .06f)) : age < .36f ? .2f * (1 - Mathf.SmoothStep(0, 1, (age - .06f) / .3f)) : 0;
                else if (category == 1) {
                    energy = time < LaunchTime ? Mathf.Clamp01((time - .08f) / .22f) : 0;
                    kick = Pulse(time, LaunchTime, .045f) + Pulse(time, LaunchTime + Gap, .045f) + Pulse(time, LaunchTime + Gap * 2, .045f);
                } else kick = Pulse(time, shot, .08f);
                float side = part.renderer != null && part.renderer.flipX ? -1 : 1;
                Vector3 direction = Vector3.right * side;
                // Kick is in world units scaled by size; dividing by the parent's x scale turns it
                // into local units, and flipped parts recoil the other way.
                Vector3 localKick = direction * kick * size / Mathf.Max(.001f, Mathf.Abs(part.transform.parent.lossyScale.x));
                part.transform.localPosition = part.position + localKick;
                part.transform.localRotation = part.rotation;
                if (!desert && category == 2) {
                    // Tilt the cannon about its muzzle pivot, keeping that pivot in place.
                    var sprite = part.renderer != null ? part.renderer.sprite : null;
                    if (sprite != null) {
                        // Fixed pixel point on the sprite, counted from its top edge, turned into
                        // local units relative to the pivot.
                        Vector2 source = burst == 0 ? new Vector2(1200, 150) : new Vector2(1650, 220);
                        Vector3 anchor = new Vector3((source.x - sprite.pivot.x) / sprite.pixelsPerUnit, (sprite.rect.height - source.y - sprite.pivot.y) / sprite.pixelsPerUnit, 0);
                        if (part.renderer.flipX) anchor.x = -anchor.x;
                        if (part.renderer.flipY) anchor.y = -anchor.y;
                        // Tilts up to 7 degrees with charge. Adding rotation × (anchor − tilt ×
                        // anchor) keeps the anchor point fixed while the sprite rotates around its
                        // pivot.
                        Quaternion localTilt = Quaternion.Euler(0, 0, -7 * side * energy);
                        part.transform.localRotation = part.rotation * localTilt;
                        part.transform.localPosition += part.rotation * Vector3.Scale(anchor - localTilt * anchor, part.scale);
                    }
                }
                if (part.charge) {
                    part.charge.SetFloat("_Charge", energy);
                    // Category 1 flash follows the summed kick pulses divided by their strength;
                    // other categories flash fully at the shot and fade over 0.1 s.
                    part.charge.SetFloat("_Flash", category == 1 ? kick / .045f : age >= 0 && age < .1f ? 1 - age / .1f : 0);
                }
            }
        }
        /// <summary>
        /// Cubic Bézier from start to hit with control points raised above both ends, so the shot
        /// arcs up and comes down on the target. At progress 0.5 the weights are 1/8, 3/8, 3/8 and
        /// 1/8.
        /// </summary>
        Vector3 Curve(Vector3 start, float progress) {
            float side = hit.x < start.x ? -1 : 1;
            Vector3 c1 = start + new Vector3(side * 1.4f, 2.2f, 0) * size, c2 = hit + new Vector3(-side * 1.6f, 1.65f, 0) * size;
            float inv = 1 - progress;
            return inv * inv * inv * start + 3 * inv * inv * progress * c1 + 3 * inv * progress * progress * c2 + progress * progress * progress * hit;
        }
        /// <summary>
        /// Rotation subtracts 180 degrees, so art drawn pointing along negative x faces along
        /// direction; scale is multiplied by the actor size.
        /// </summary>
        void Place(SpriteRenderer renderer, Vector3 position, float scale, Vector3 direction, float alpha = 1) {
            renderer.transform.position = position; renderer.transform.localScale = Vector3.one * scale * size;
            renderer.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 180);
            renderer.color = new Color(1, 1, 1, alpha);
        }
        /// <summary>
        /// Draws every effect for the given time. It can run from any start point because nearly
        /// everything is derived from time alone.
        /// </summary>
        internal void Evaluate(float time) {
            Pose(time);
            for (int i = 0; i < glows.Length; i++) {
                float shot = LaunchTime + Gap * i;
                Vector3 origin = (category == 0 && (!desert || DesertApprovedVisual.Available)) ? MainMuzzle() : Muzzle(category == 1 && desert && DesertApprovedVisual.Available ? i % 2 : category == 1 ? 0 : i);
                // Each glow shows from 0.1 s until its own shot, except for desert category 2 with
                // the approved visual.
                glows[i].enabled = time >= .1f && time < shot && !(desert && category == 2 && DesertApprovedVisual.Available);
                // Glow grows from 45% to full size as time approaches its shot.
                Place(glows[i], origin, (category == 1 ? .2f : category == 2 ? .38f : .55f) * Mathf.Lerp(.45f, 1f, Mathf.Clamp01(time / shot)), hit - origin, .8f);
            }
            for (int i = 0; i < bolts.Length; i++) {
                float shot = LaunchTime + Gap * i;
                float end = ImpactTime + Gap * i;
                float age = time - shot;
                float duration = ImpactTime - LaunchTime;
                Vector3 origin = (category == 0 && (!desert || DesertApprovedVisual.Available)) ? MainMuzzle() : Muzzle(category == 1 && desert && DesertApprovedVisual.Available ? i % 2 : category == 1 ? 0 : i);
                // Origins follow the muzzle only until the shot fires, so a projectile in flight
                // does not move with a recoiling gun.
                if (age < 0) origins[i] = origin;
                flashes[i].enabled = age >= 0 && age < (category == 1 ? .08f : .14f) &&
                    !(desert && category == 2 && DesertApprovedVisual.Available);
                Place(flashes[i], origin, category == 1 ? .24f : category == 2 ? .45f : .65f, hit - origin);
                if (!desert && category == 0) {
                    // Atlas rows 2..4 play once before launch, scaled to the distance between the twin cannons.
                    int row = time < .6f ? 2 : time < .8f ? 3 : 4;
                    flashes[i].sprite = WorldBossVehicleSkinFx.atlas[row];
                    flashes[i].enabled = time >= .4f && time < LaunchTime;
                    float gunChord = Vector3.Distance(Muzzle(0), Muzzle(1));
                    float width = gunChord * 100f / 48f;
                    float source = row == 3 ? 41.7f : row == 2 ? 31.4f : 55.45f, height = gunChord * 100f / source;
                    flashes[i].transform.localScale = new Vector3(width, height, 1);
                }
                // Every shot flies for ImpactTime − LaunchTime; shot i starts Gap × i later, so it
                // also lands Gap × i later.
                float progress = Mathf.Clamp01(age / duration);
                Vector3 position = category == 2 ? Curve(origins[i], progress) : Vector3.Lerp(origins[i], hit, progress);
                // On the arc, direction is a central difference around progress, so the projectile
                // points along its path.
                Vector3 direction = category == 2 ? Curve(origins[i], Mathf.Min(1, progress + .005f)) - Curve(origins[i], Mathf.Max(0, progress - .005f)) : hit - origins[i];
                bolts[i].enabled = age >= 0 && time < end;
                float boltScale = category == 1 ? (desert ? .39f : .25f) : category == 2 ? .68f : .85f;
                if (sandTrails != null) boltScale *= 1.22f;
                Place(bolts[i], position, boltScale, direction);
                if (desert && category == 2 && DesertApprovedVisual.Available) bolts[i].sprite = DesertArt(category)[progress < .5f ? 2 : 3];
                // The round swaps to its second frame at the midpoint of its flight.
                if (!desert && category == 0) bolts[i].sprite = WorldBossVehicleSkinFx.atlas[progress < .5f ? 5 : 6];
                if (sandTrails != null) {
                    for (int j = 0; j < sandTrails.GetLength(1); j++) {
                        SpriteRenderer trail = sandTrails[i, j];
                        // Wake j trails (j + 1) × 0.03 s behind, sits 0.027 × j lower and starts
                        // fainter. Example: j = 2 lags 0.09 s at alpha 0.5. All wakes fade over
                        // 0.14 s after the shot's end.
                        float trailAge = age - (j + 1) * .03f;
                        float trailProgress = Mathf.Clamp01(trailAge / duration);
                        trail.enabled = trailAge >= 0 && trailAge < duration && time < end + .14f;
                        if (!trail.enabled) continue;
                        Vector3 point = category == 2 ? Curve(origins[i], trailProgress) : Vector3.Lerp(origins[i], hit, trailProgress);
                        point += Vector3.down * (.027f * j);
                        float alpha = (.74f - j * .12f) * Mathf.Clamp01(1 - (time - end) / .14f);
                        Place(trail, point, .34f + j * .065f, direction, alpha);
                    }
                }
                if (trails[i]) {
                    trails[i].enabled = bolts[i].enabled;
                    // Sixteen points sampled back along the arc in steps of 0.012 progress,
                    // clamped at the start point.
                    if (trails[i].enabled) for (int j = 0; j < 16; j++) trails[i].SetPosition(j, Curve(origins[i], Mathf.Max(0, progress - j * .012f)));
                }
                // Each hit lasts HitLife after its shot lands; desert category 0 draws only the
                // first shot's impact.
                float impactAge = time - end; bool showHit = impactAge >= 0 && impactAge < HitLife && !(desert && category == 0 && i != 0);
                hits[i].enabled = showHit;
                if (desert) {
                    if (desertSandHits != null) desertSandHits[i].enabled = showHit;
                    if (showHit) {
                        float t = Mathf.Clamp01(impactAge / HitLife);
                        bool dualExplosion = category == 2 && DesertApprovedVisual.Available;
                        // Steps through frames 3 to 7 over HitLife, e.g. t = 0.5 gives frame 5;
                        // the dual explosion uses category 0's frames.
                        hits[i].sprite = DesertArt(dualExplosion ? 0 : category)[3 + Mathf.Min(4, Mathf.FloorToInt(t * 5))];
                        float boomScale = category == 0 || dualExplosion ? 2.55f : category == 1 ? 1.06f : 1.85f;
                        Vector3 blastPos = target.GetDefAnimPos();
                        if (category != 1) {
                            blastPos = hit + target.transform.position - targetStart;
                            // Grow the blast towards the target's hull width.
                            float peak = Mathf.Clamp(targetHullWidth * 1.6f, 3, category == 0 || dualExplosion ? 4.5f : 4.1f);
                            boomScale = Mathf.Lerp(boomScale * .76f, peak, Mathf.SmoothStep(0, 1, t * 2.15f));
                        }
                        hits[i].transform.SetPositionAndRotation(blastPos, Quaternion.identity);
                        // Dividing by the sprite's world width makes the blast exactly boomScale
                        // units wide.
                        hits[i].transform.localScale = Vector3.one * boomScale / hits[i].sprite.bounds.size.x;
                        hits[i].color = new Color(1, 1, 1, 1 - t * t);
                        // The sand cloud is a separate layer behind the flame.
                        if (desertSandHits != null) {
                            SpriteRenderer dirt = desertSandHits[i]; dirt.sprite = DesertArt(category)[4 + Mathf.Min(3, Mathf.FloorToInt(t * 4))];
                            dirt.transform.SetPositionAndRotation(blastPos + Vector3.down * .2f, Quaternion.identity);
                            dirt.transform.localScale = Vector3.one * boomScale / dirt.sprite.bounds.size.x;
                            dirt.color = new Color(1, 1, 1, .8f * (1 - t * t));
                        }
                    }
                } else if (category != 1) {
                    if (hits[i].enabled) ShowMainImpact(hits[i], impactAge, origins[i]);
                } else {
                    // Non-desert category 1 shows atlas entries 7, 8 and then 10, fading linearly
                    // over HitLife.
                    int row = impactAge < .07f ? 0 : impactAge < .13f ? 1 : 3;
                    hits[i].sprite = WorldBossVehicleSkinFx.atlas[7 + row];
                    Place(hits[i], hit, .17f, hit - origins[i], Mathf.Clamp01(1 - impactAge / HitLife));
                }
            }
        }
        void Update() {
            // If the attacker or target is gone or inactive the object is destroyed; Signal then
            // drops pending callbacks when the attacker is gone or inactive.
            if (!command?.user || !command.user.gameObject.activeInHierarchy || !target) { Destroy(gameObject); return; }
            float deltaTime = Time.deltaTime * Speed;
            if (sound) {
                if (actorSound) { sound.volume = actorSound.volume; sound.mute = actorSound.mute; }
                // While time scale is 0, the clip position is saved and playback paused. The early
                // return also freezes the timeline and callbacks.
                if (Time.timeScale == 0) { if (!paused && audioStarted) { pausedSample = sound.timeSamples; sound.Pause(); paused = true; } return; }
                // Pitch tracks game time scale times replay speed, clamped to 0.01–3, so audio
                // keeps pace with the visuals.
                sound.pitch = Mathf.Clamp(Time.timeScale * Speed, .01f, 3);
                if (paused) { sound.UnPause(); sound.timeSamples = pausedSample; paused = false; }
                // Audio starts when the timeline passes AudioDelay and seeks into the clip, so
                // instances that start at LaunchTime or ImpactTime stay in sync. Example:
                // non-desert category 1 starting at 0.6 s begins about 0.345 s into the clip.
                if (!audioStarted && elapsed + deltaTime >= AudioDelay) {
                    audioStarted = true; sound.time = Mathf.Clamp(elapsed + deltaTime - AudioDelay, 0, Mathf.Max(0, clip.length - .001f)); sound.Play();
                }
            }
            elapsed += deltaTime;
            if (audioStarted && sound && sound.isPlaying) {
                // Follow the playing clip's own clock.
                elapsed = Mathf.Max(elapsed - deltaTime, AudioDelay + sound.timeSamples / (float)clip.frequency);
            }
            Evaluate(elapsed);
            if (elapsed >= LaunchTime) Signal(ref launched);
            if (elapsed >= ImpactTime) Signal(ref arrived);
            if (elapsed >= EndTime) { shuttingDown = true; ReleasePose(); Signal(ref finished); Destroy(gameObject); }
        }
        /// <summary>
        /// Clears the callback before invoking it, so a re-entrant call or a later Signal cannot
        /// run it twice; it is skipped when the attacker is gone or inactive.
        /// </summary>
        void Signal(ref UnityAction callback) { var x = callback; callback = null; if (command?.user && command.user.gameObject.activeInHierarchy) x?.Invoke(); }
        /// <summary>
        /// Marks the instance as ending so Find stops returning it, and restores the parts right
        /// away.
        /// </summary>
        void OnDisable() { shuttingDown = true; ReleasePose(); }
        /// <summary>
        /// Runs only once; puts every part back to its recorded transform and original material
        /// before the created materials are destroyed.
        /// </summary>
        void ReleasePose() {
            if (poseReleased) return; poseReleased = true;
            if (approvedRig != null) approvedRig.ResetRecoil();
            if (sound) sound.Stop();
            foreach (var part in parts) {
                if (!part.transform) continue;
                part.transform.localPosition = part.position; part.transform.localRotation = part.rotation; part.transform.localScale = part.scale;
                if (part.renderer) part.renderer.sharedMaterial = part.original;
            }
        }
        /// <summary>
        /// Frees the created materials and fires any callbacks still pending, subject to Signal's
        /// attacker check.
        /// </summary>
        void OnDestroy() { active.Remove(this); foreach (var x in ownedMaterials) if (x) Destroy(x); Signal(ref launched); Signal(ref arrived); Signal(ref finished); }
        /// <summary>
        /// Rest state of one vehicle part: transform values, original material, optional charge
        /// material and its source index.
        /// </summary>
        sealed class Part { public Transform transform; public SpriteRenderer renderer; public Material original, charge; public Vector3 position, scale; public Quaternion rotation; public int source; }
    }
}
