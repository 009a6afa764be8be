/*
 * Plays an equipped vehicle skin's attack for one battle command in three phases: fire (charge and
 * muzzle release), travel to each target, and impact. When the crimson secondary or thunder
 * presentation reports itself ready, each phase is handed to that presentation instead. Otherwise
 * each phase creates its own short-lived object in the user's scene, which snapshots the weapon
 * parts' local pose, animates them and its own sprites on a coroutine, calls its completion
 * callback once, and destroys itself. Replay chains the phases for a list of targets. Static state
 * holds the lazily loaded thunder sprites and the battler whose legacy impact is currently
 * suppressed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// One instance serves a single phase. It is destroyed when its coroutine ends or as soon as
    /// the command's user is gone or inactive.
    /// </summary>
    public sealed class WorldBossVehicleSkinFx : MonoBehaviour
    {
        /// <summary>
        /// Holds a part's local transform and tint as they were before animation, so that Restore
        /// can put them back exactly.
        /// </summary>
        private sealed class Pose
        {
            public Transform part;
            public Vector3 position;
            public Vector3 scale;
            public Quaternion rotation;
            public SpriteRenderer renderer;
            public Color color;
            /// <summary>
            /// Selects the muzzle anchor in PartMuzzle. It is the category for approved and no6
            /// parts, the enumeration order for desert parts, and the fixedParts index for ship
            /// parts.
            /// </summary>
            public int source;
        }

        /// <summary>
        /// Pivot for each of the 12 atlas cells, in cell pixels measured from the cell's top-left
        /// corner. Element i belongs to cell i.
        /// </summary>
        private static readonly Vector2[] anchors = {
            new Vector2(181, 181), new Vector2(181, 181), new Vector2(211, 214.5f),
            new Vector2(204, 207), new Vector2(235, 185.1f), new Vector2(112, 184),
            new Vector2(72, 187), new Vector2(115, 225), new Vector2(165, 232),
            new Vector2(145, 234), new Vector2(155, 282), new Vector2(172, 285)
        };

        /// <summary>
        /// Stays null until Art() finds the texture. After that it holds all 12 whole cells, while
        /// bolt, charge and flash are cropped views of cells 5, 2 and 4.
        /// </summary>
        internal static Sprite[] atlas;
        internal static Sprite bolt, charge, flash;

        private BattleCommand command;
        private WbVehicleSkin skin;
        private int category;
        private readonly List<Pose> poses = new();
        private readonly List<Material> materials = new();
        private UnityAction completion;
        private bool completed;
        private bool ownsPose;
        /// <summary>
        /// Set only for the duration of a PreserveOriginalHit call.
        /// </summary>
        private static Battler suppressedLegacyTarget;

        /// <summary>
        /// A null target never matches, even while no battler is suppressed.
        /// </summary>
        internal static bool SuppressingLegacyImpact(Battler target) => target != null && ReferenceEquals(target, suppressedLegacyTarget);
        /// <summary>
        /// The previous value is saved and put back in finally, so nested calls unwind correctly
        /// and an exception thrown by apply cannot leave the target suppressed.
        /// </summary>
        internal static void PreserveOriginalHit(Battler target, System.Action apply)
        {
            var previous = suppressedLegacyTarget;
            suppressedLegacyTarget = target;
            try { apply(); }
            finally { suppressedLegacyTarget = previous; }
        }

        /// <summary>
        /// Every coroutine clock below advances by deltaTime times this value, and the floor of 1
        /// stops effects from ever running slower than real time. For example, at PresentationSpeed
        /// 2 a 0.5 s charge takes 0.25 s.
        /// </summary>
        private static float Speed => Mathf.Max(1f, BattleFxReplay.PresentationSpeed);

        /// <summary>
        /// When the texture is missing this returns false and leaves atlas null, so the load is
        /// tried again on the next call.
        /// </summary>
        internal static bool Art()
        {
            if (atlas != null) return true;
            var texture = Resources.Load<Texture2D>("VehicleSkins/ThunderEffects");
            if (!texture) return false;
            atlas = new Sprite[12];
            for (int index = 0; index < 12; index++) atlas[index] = Cell(texture, index, new Rect(0, 0, 362, 362), anchors[index]);
            bolt = Cell(texture, 5, new Rect(10, 110, 340, 75), new Vector2(92, 154));
            charge = Cell(texture, 2, new Rect(95, 140, 190, 75), new Vector2(211, 199));
            flash = Cell(texture, 4, new Rect(0, 70, 362, 115), new Vector2(235, 157));
            return true;
        }

        /// <summary>
        /// The texture is a grid of 362-pixel cells, four per row, numbered from the top-left. Crop
        /// and pivot are given in cell pixels with y pointing down, and are flipped into Unity's
        /// bottom-up texture rect and normalized pivot. Example for bolt (cell 5, crop
        /// 10,110,340,75): the rect x is 362+10, and the pivot is (92-10)/340 ≈ 0.24 across and
        /// 1-(154-110)/75 ≈ 0.41 up.
        /// </summary>
        private static Sprite Cell(Texture2D t, int i, Rect crop, Vector2 pivot)
        {
            return Sprite.Create(t, new Rect(i % 4 * 362 + crop.x, t.height - (i / 4 * 362 + crop.y + crop.height), crop.width, crop.height),
                new Vector2((pivot.x - crop.x) / crop.width, 1 - (pivot.y - crop.y) / crop.height), 100f);
        }

        /// <summary>
        /// Moving the object into the user's scene ties its lifetime to that scene. command must be
        /// set before ResolveParts, because part lookup reads it.
        /// </summary>
        private static WorldBossVehicleSkinFx New(BattleCommand command, UnityAction done)
        {
            var gameObject = new GameObject("Equipped vehicle skin presentation");
            if (command.user.gameObject.scene.IsValid()) UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(gameObject, command.user.gameObject.scene);
            var fx = gameObject.AddComponent<WorldBossVehicleSkinFx>();
            fx.command = command;
            fx.skin = WorldBossVehicleSkins.For(command.user);
            fx.category = WorldBossVehicleSkins.Category(command);
            fx.completion = done;
            fx.ResolveParts();
            return fx;
        }

        /// <summary>
        /// Checked in order: approved visual for crimson or no6 (a single part); no6 layout,
        /// applied first; desert parts for the desert family; otherwise the ship's fixed parts. The
        /// list is empty when there is no TankInstance child or no branch finds anything.
        /// </summary>
        internal static List<(Transform part, int source)> VisualParts(BattleCommand command, int category)
        {
            var parts = new List<(Transform, int)>();
            var instance = command.user.transform.Find("TankInstance");
            if (!instance) return parts;
            var family = WorldBossVehicleSkins.For(command.user)?.family;
            var approved = instance.GetComponent<ApprovedVehicleVisual>();
            if (approved != null && (family == "crimson" || family == "no6"))
            {
                var owned = approved.Part(category);
                if (owned) parts.Add((owned, category));
                return parts;
            }
            if (family == "no6")
            {
                WorldBossVehicleSkinLayout.Apply(command.user);
                var arsenal = instance.GetComponent<WorldBossVehicleSkinLayout>();
                var weapon = arsenal != null ? arsenal.Part(category) : null;
                if (weapon) parts.Add((weapon, category));
                return parts;
            }
            var desert = instance.GetComponent<DesertApprovedVisual>();
            if (desert != null && WorldBossVehicleSkins.For(command.user)?.family == "desert")
            {
                int derivedSource = 0;
                foreach (var part in desert.Parts(category)) parts.Add((part, derivedSource++));
                return parts;
            }
            var ship = instance.GetComponentInChildren<DesertShipVisual>();
            if (ship == null || !ship.fixedAppearance || ship.fixedParts == null) return parts;
            // Ship part indices by category: 1 maps to {1}, 0 maps to {0, 3}, and any other
            // category maps to {2, 4}. Indices past the array or pointing at empty slots are
            // skipped below.
            int[] sources = category == 1 ? new[] { 1 } : category == 0 ? new[] { 0, 3 } : new[] { 2, 4 };
            foreach (int source in sources)
                if (source < ship.fixedParts.Length && ship.fixedParts[source]) parts.Add((ship.fixedParts[source], source));
            return parts;
        }

        private void ResolveParts()
        {
            foreach (var item in VisualParts(command, category))
                Add(item.part, item.source);
        }

        /// <summary>
        /// Gives the world point a shot leaves from, and returns false when the skin is not
        /// selected or no part resolves. The crimson rear bay's muzzle 2 takes priority, and
        /// otherwise only the first part is used.
        /// </summary>
        public static bool TryMuzzleWorld(BattleCommand command, out Vector3 muzzle)
        {
            muzzle = Vector3.zero;
            if (!WorldBossVehicleSkins.Selected(command)) return false;
            var bay = ApprovedVehicleVisual.CrimsonBayFor(command);
            if (bay) { muzzle = bay.Muzzle(2).position; return true; }
            var parts = VisualParts(command, WorldBossVehicleSkins.Category(command));
            if (parts.Count == 0) return false;
            muzzle = PartMuzzle(command.user, WorldBossVehicleSkins.For(command.user).family, parts[0].part, parts[0].source);
            return true;
        }
        /// <summary>
        /// Resolves a part's muzzle in world space and falls back to the actor's position when part
        /// is null.
        /// </summary>
        internal static Vector3 PartMuzzle(Battler actor, string family, Transform part, int source)
        {
            if (part == null) return actor.transform.position;
            var image = part.GetComponent<SpriteRenderer>();
            // Thunder anchors are pixel positions in the sprite measured from its top-left. They
            // are offset by the pivot, converted to units, mirrored for flips, then transformed to
            // world space. Example: source 0 uses (80,155), so local x = (80 - pivot.x)/ppu and y
            // = (height - 155 - pivot.y)/ppu.
            if (family == "thunder" && image?.sprite)
            {
                var sprite = image.sprite;
                // Source-to-anchor mapping: 3, 0, 2 and 1 each have their own pixel, and every
                // other source uses the last one.
                var anchor = source == 3 ? new Vector2(80, 285) : source == 0 ? new Vector2(80, 155) : source == 2 ? new Vector2(1100, 90) : source == 1 ? new Vector2(255, 428) : new Vector2(1545, 145);
                var local = new Vector3((anchor.x - sprite.pivot.x) / sprite.pixelsPerUnit,
                    (sprite.rect.height - anchor.y - sprite.pivot.y) / sprite.pixelsPerUnit, 0);
                if (image.flipX) local.x = -local.x;
                if (image.flipY) local.y = -local.y;
                return part.TransformPoint(local);
            }
            if (part.GetComponentInParent<ApprovedVehicleVisual>()) return part.GetChild(0).position;
            var palette = part.GetComponentInParent<DesertShipVisual>();
            // Without a palette, the first child stands in as the muzzle, and the part itself is
            // used if it has no children.
            return palette ? palette.MuzzleWorld(part) : (part.childCount > 0 ? part.GetChild(0).position : part.position);
        }

        /// <summary>
        /// Null or inactive parts get no pose, so they are neither animated nor restored. A part
        /// without a SpriteRenderer records white, but Restore never applies that color.
        /// </summary>
        private void Add(Transform part, int source)
        {
            if (part == null || !part.gameObject.activeInHierarchy) return;
            var image = part.GetComponent<SpriteRenderer>();
            poses.Add(new Pose
            {
                part = part, position = part.localPosition, scale = part.localScale, rotation = part.localRotation,
                renderer = image, color = image != null ? image.color : Color.white, source = source
            });
        }

        private Vector3 Muzzle(Pose pose) => pose != null ? PartMuzzle(command.user, skin.family, pose.part, pose.source) : command.user.transform.position;
        /// <summary>
        /// The index is clamped to the last pose, so extra glows reuse the last muzzle (two poses
        /// and index 5 give pose 1). With no poses the user's position is used.
        /// </summary>
        private Vector3 Source(int index = 0) => Muzzle(poses.Count > 0 ? poses[Mathf.Min(index, poses.Count - 1)] : null);

        /// <summary>
        /// Nodes are children of this object, so they are destroyed together with it.
        /// </summary>
        private SpriteRenderer SpriteNode(string label, Sprite sprite, Material material = null)
        {
            var node = new GameObject(label, typeof(SpriteRenderer));
            node.transform.SetParent(transform, false);
            var image = node.GetComponent<SpriteRenderer>();
            image.sprite = sprite;
            image.sortingOrder = 85;
            if (material != null) image.sharedMaterial = material;
            return image;
        }

        private static void Width(SpriteRenderer r, float width)
        {
            // Sets a uniform scale so the sprite spans width world units. The 0.01 floor prevents
            // division by zero; for example, a 2-unit sprite with width 1.1 gets scale 0.55.
            if (r.sprite != null) r.transform.localScale = Vector3.one * (width / Mathf.Max(0.01f, r.sprite.bounds.size.x));
        }

        /// <summary>
        /// Points the renderer's x axis along direction. leftSource turns it an extra 180 degrees,
        /// which callers request for thunder sprites.
        /// </summary>
        private static void Face(SpriteRenderer r, Vector3 direction, bool leftSource = false)
        {
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            r.transform.rotation = Quaternion.Euler(0, 0, angle - (leftSource ? 180 : 0));
        }

        /// <summary>
        /// Returns null when the actor, its stat or holes are missing, when slot is out of range,
        /// or when the slot is empty.
        /// </summary>
        public static BattleCommand ReplayCommand(Battler actor, int slot)
        {
            var holes = actor?.tankStat?.holes;
            if (holes == null || slot < 0 || slot >= holes.Length || holes[slot] == null) return null;
            return new BattleCommand { user = actor, originType = BattleCommanType.TankWeapon, itemInstance = holes[slot], originId = holes[slot].id, holeIndex = slot };
        }

        /// <summary>
        /// If firing is not handled, this ends at once and impact is never called. Every wait also
        /// ends early if the user becomes inactive.
        /// </summary>
        public static IEnumerator Replay(
            BattleCommand command,
            List<Battler> targets,
            System.Action<Battler> impact)
        {
            command.targets = targets;
            bool done = false;
            if (!TryFire(command, () => done = true)) yield break;
            while (!done && command.user != null && command.user.gameObject.activeInHierarchy) yield return null;
            foreach (var target in targets)
            {
                // Targets already at zero HP are skipped entirely, with no travel, callback or
                // impact effect.
                if (target == null || target.GetHp() <= 0) continue;
                done = false;
                TryTravel(command, target, () => done = true);
                while (!done && target != null && command.user != null && command.user.gameObject.activeInHierarchy) yield return null;
                // A target destroyed during travel gets neither the hit callback nor the impact
                // effect.
                if (target == null) continue;
                // A hit callback must occur exactly at the visible arrival, not
                // after the attribute mark has finished animating.
                impact?.Invoke(target);
                done = false;
                TryImpact(command, target, () => done = true);
                while (!done && target != null && command.user != null && command.user.gameObject.activeInHierarchy) yield return null;
            }
        }

        /// <summary>
        /// Order of precedence: crimson secondary, then thunder presentation, then this component's
        /// own charge. The result is false when the skin is not selected or a delegate declines.
        /// </summary>
        public static bool TryFire(BattleCommand command, UnityAction done)
        {
            if (!WorldBossVehicleSkins.Selected(command)) return false;
            if (CrimsonSecondaryPresentation.Ready(command))
                return CrimsonSecondaryPresentation.Fire(command, done);
            if (ThunderAttackPresentation.Ready(command))
                return ThunderAttackPresentation.Fire(command, done);
            var fx = New(command, done);
            fx.StartCoroutine(fx.Charge());
            return true;
        }

        public static bool TryTravel(BattleCommand command, Battler target, UnityAction done)
        {
            if (!WorldBossVehicleSkins.Selected(command)) return false;
            if (CrimsonSecondaryPresentation.Ready(command))
                return CrimsonSecondaryPresentation.Travel(command, target, done);
            if (ThunderAttackPresentation.Ready(command))
                return ThunderAttackPresentation.Travel(command, target, done);
            var fx = New(command, done);
            // Crimson projectiles are drawn by the nuclear shot from the first part's muzzle. Its
            // callback completes this instance and destroys it, so no coroutine runs here.
            if (fx.skin.family == "crimson")
                WorldBossNuclearShot.SkinTravel(command, target, fx.Source(), fx.category, () =>
                {
                    fx.Complete();
                    Destroy(fx.gameObject);
                });
            else
                fx.StartCoroutine(fx.Travel(target));
            return true;
        }

        public static bool TryImpact(BattleCommand command, Battler target, UnityAction done)
        {
            if (!WorldBossVehicleSkins.Selected(command)) return false;
            if (CrimsonSecondaryPresentation.Ready(command))
                return CrimsonSecondaryPresentation.Impact(command, target, done);
            if (ThunderAttackPresentation.Ready(command))
                return ThunderAttackPresentation.Impact(command, target, done);
            var fx = New(command, done);
            fx.StartCoroutine(fx.Impact(target));
            return true;
        }

        /// <summary>
        /// When a crimson rear bay is present, the parts are not animated or restored, and release
        /// waits for the SkinFire callback. Otherwise release happens at duration. Either way the
        /// loop runs 0.3 s past release for recoil and flash.
        /// </summary>
        private IEnumerator Charge()
        {
            var rearBay = ApprovedVehicleVisual.CrimsonBayFor(command);
            ownsPose = rearBay == null;
            var art = skin.family == "no6" ? WorldBossArtLayers.Load() : null;
            bool thunder = skin.family == "thunder" && Art();
            int index = WorldBossVehicleSkins.ThemeIndex(category);
            var glows = new List<SpriteRenderer>();
            // At least one glow is created even with no poses. Families other than thunder and no6
            // get a null sprite, so nothing is drawn.
            for (int i = 0; i < Mathf.Max(1, poses.Count); i++)
                glows.Add(SpriteNode("Muzzle charge", thunder ? charge : art != null ? art.skills[index].At(0, true) : null, art?.material));
            // Charge length in seconds: thunder takes 0.8, 0.3 or 0.65 for categories 0, 1 and
            // other; crimson takes 0.36; everything else takes 0.32.
            float duration = thunder ? (category == 0 ? .8f : category == 1 ? .3f : .65f) : skin.family == "crimson" ? .36f : .32f;
            bool chargeComplete = false;
            if (skin.family == "crimson")
                WorldBossNuclearShot.SkinFire(command, rearBay ? rearBay.Muzzle(2).position : Source(), category, () => chargeComplete = true);
            bool crimsonSpecial = skin.family == "crimson" && category == 2;
            // On a fixed launcher the part is only tinted and never moved.
            bool fixedLauncher = crimsonSpecial && command.user.transform.Find("TankInstance")?.GetComponent<ApprovedVehicleVisual>() != null;
            LineRenderer pressure = null;
            if (crimsonSpecial)
            {
                pressure = new GameObject("SE release pressure ring", typeof(LineRenderer)).GetComponent<LineRenderer>();
                pressure.transform.SetParent(transform, false);
                var pressureMaterial = new Material(Shader.Find("Sprites/Default"));
                materials.Add(pressureMaterial); pressure.sharedMaterial = pressureMaterial;
                // 49 points close the loop, because point 48 at angle 2π lands on point 0.
                pressure.useWorldSpace = true; pressure.positionCount = 49; pressure.sortingOrder = 90;
            }
            var target = command.targets?.FirstOrDefault(x => x != null);
            // With no live target the glow faces left.
            var direction = target ? target.GetDefAnimPos() - Source() : Vector3.left;
            bool released = false;
            float releaseAt = rearBay ? float.PositiveInfinity : duration;
            Vector3 releaseMuzzle = default;
            // With a rear bay, releaseAt stays infinite until the charge completes. Because
            // continue still runs the time increment, time keeps advancing while the loop waits.
            for (float time = 0; time < releaseAt + .3f && command.user != null && command.user.gameObject.activeInHierarchy; time += Time.deltaTime * Speed)
            {
                if (rearBay && !released)
                {
                    if (!chargeComplete) { yield return null; continue; }
                    releaseAt = time;
                }
                float t = Mathf.Clamp01(time / duration);
                float flash = time - releaseAt;
                // Recoil envelope: it rises linearly to 1 over 0.045 s after release, then falls
                // to 0 at 0.26 s. For example, flash 0.0225 gives 0.5 and flash 0.1525 gives 1 -
                // 0.1075/0.215 = 0.5.
                float strike = flash >= 0 && flash < .26f ? (flash < .045f ? flash / .045f : 1 - (flash - .045f) / .215f) : 0;
                if (!rearBay)
                    foreach (var pose in poses)
                    {
                        if (pose.part == null) continue;
                        float mirror = pose.renderer != null && pose.renderer.flipX ? -1 : 1;
                        // Recoil distance in world units by category: 0.045 for 1, 0.3 for 2, 0.2
                        // otherwise. Dividing by the parent's lossy scale converts it to local
                        // units, and mirror reverses it for flipped sprites.
                        float backward = (category == 1 ? .045f : category == 2 ? .3f : .2f) * strike;
                        float parentX = Mathf.Max(.001f, Mathf.Abs(pose.part.parent.lossyScale.x));
                        float parentY = Mathf.Max(.001f, Mathf.Abs(pose.part.parent.lossyScale.y));
                        // Before release this follows charge progress t. After release it decays
                        // from 1 to 0 over 0.22 s, driving the lift, tilt, swell and tint
                        // together.
                        float settle = flash < 0 ? t : Mathf.Clamp01(1 - flash / .22f);
                        if (!fixedLauncher)
                        {
                            pose.part.localPosition = pose.position + new Vector3(mirror * backward / parentX, crimsonSpecial ? .16f * settle / parentY : 0, 0);
                            if (category == 2)
                            {
                                pose.part.localRotation = pose.rotation * Quaternion.Euler(0, 0, -9 * mirror * settle);
                                if (crimsonSpecial) pose.part.localScale = pose.scale * (1 + .2f * settle);
                            }
                        }
                        if (pose.renderer != null)
                            pose.renderer.color = Color.Lerp(pose.color, skin.family == "crimson" ? new Color(1, .7f, .48f) : new Color(.55f, .95f, 1), settle * .65f);
                    }
                for (int i = 0; i < glows.Count; i++)
                {
                    var glow = glows[i];
                    glow.transform.position = Source(i);
                    Face(glow, direction, thunder);
                    if (thunder)
                    {
                        // Thunder switches from the charge sprite to the flash sprite at release
                        // and hides 0.12 s later. While charging it grows from 45% to 100% of its
                        // category size.
                        glow.sprite = flash < 0 ? charge : WorldBossVehicleSkinFx.flash;
                        float definitive = category == 1 ? .2f : category == 2 ? .38f : .55f;
                        glow.transform.localScale = Vector3.one * definitive * (flash < 0 ? Mathf.Lerp(.45f, 1, t) : 1);
                        glow.enabled = flash < .12f;
                    }
                    else if (art != null)
                    {
                        glow.sprite = art.skills[index].At(time, true);
                        Width(glow, category == 1 ? .7f : 1.1f);
                        glow.enabled = flash < .11f;
                    }
                }
                // The completion callback fires here at release rather than at the end of the
                // loop, so the next phase can start while the 0.3 s tail plays. Complete ignores
                // the later call.
                if (!released && flash >= 0)
                {
                    released = true; releaseMuzzle = Source(); Complete();
                }
                if (pressure != null)
                {
                    pressure.enabled = flash >= 0 && flash < .22f;
                    if (pressure.enabled)
                    {
                        // The ring grows from 0.1 to about 1.1 units over 0.22 s and is squashed
                        // to 65% horizontally, while its width and alpha fade linearly to zero.
                        float radius = .1f + flash * 4.6f;
                        var center = releaseMuzzle;
                        for (int i = 0; i < 49; i++)
                        {
                            float angle = i * Mathf.PI * 2 / 48;
                            pressure.SetPosition(i, center + new Vector3(Mathf.Cos(angle) * radius * .65f, Mathf.Sin(angle) * radius, 0));
                        }
                        pressure.startWidth = pressure.endWidth = .065f * (1 - flash / .22f);
                        pressure.startColor = pressure.endColor = new Color(1, .35f, .08f, .85f * (1 - flash / .22f));
                    }
                }
                yield return null;
            }
            Restore();
            Complete();
            Destroy(gameObject);
        }

        /// <summary>
        /// Thunder fires staggered bolts, three for category 1 and two otherwise. Other families
        /// send one art-animated projectile. The hit point is sampled once, so projectiles fly to
        /// where the target stood.
        /// </summary>
        private IEnumerator Travel(Battler target)
        {
            if (target == null) { Complete(); Destroy(gameObject); yield break; }
            bool thunder = skin.family == "thunder" && Art();
            var art = thunder ? null : WorldBossArtLayers.Load();
            int index = WorldBossVehicleSkins.ThemeIndex(category);
            int count = thunder ? (category == 1 ? 3 : 2) : 1;
            var bolts = new SpriteRenderer[count];
            var sources = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                bolts[i] = SpriteNode("Vehicle projectile", thunder ? bolt : null, art?.material);
                // Category 1 fires every bolt from the first muzzle. Other categories fire from
                // successive muzzles, clamped to the last.
                sources[i] = Source(category == 1 ? 0 : i);
            }
            var hit = target.GetDefAnimPos();
            float duration = thunder ? (category == 2 ? .95f : category == 1 ? .3f : .5f) : .5f;
            float gap = thunder ? (category == 1 ? .13f : .08f) : 0;
            // Total time is duration plus the stagger of the last bolt. For example, thunder
            // category 1 runs 0.3 + 0.13 × 2 = 0.56 s. It stops early if the target is destroyed.
            for (float time = 0; time < duration + gap * (count - 1) && target != null; time += Time.deltaTime * Speed)
            {
                for (int i = 0; i < count; i++)
                {
                    float local = time - gap * i;
                    float t = Mathf.Clamp01(local / duration);
                    var bolt = bolts[i];
                    bolt.enabled = local >= 0 && local < duration;
                    float arc = category == 2 ? (thunder ? 2.2f : 1.15f) : 0;
                    // Category 2 arcs upward by sin(πt) times arc, peaking at the midpoint.
                    var position = Vector3.Lerp(sources[i], hit, t) + Vector3.up * Mathf.Sin(t * Mathf.PI) * arc;
                    // This is the derivative of the arced position with respect to t, so each bolt
                    // faces along its path.
                    var direction = hit - sources[i] + Vector3.up * (Mathf.Cos(t * Mathf.PI) * Mathf.PI * arc);
                    bolt.transform.position = position;
                    Face(bolt, direction, thunder);
                    if (thunder) bolt.transform.localScale = Vector3.one * (category == 1 ? .25f : category == 2 ? .68f : .55f);
                    else if (art != null) { bolt.sprite = art.projectiles[index].At(local, true); Width(bolt, category == 1 ? .8f : 1.5f); }
                }
                yield return null;
            }
            Complete();
            Destroy(gameObject);
        }

        /// <summary>
        /// Crimson plays the nuclear hit prefab and no6 plays the attribute impact; both wait for
        /// their animation callback. Any other family uses thunder atlas frames when the atlas
        /// loads, and otherwise completes immediately.
        /// </summary>
        private IEnumerator Impact(Battler target)
        {
            if (target == null) { Complete(); Destroy(gameObject); yield break; }
            var hit = target.GetDefAnimPos();
            if (skin.family == "crimson")
            {
                var itemArt = Resources.Load<WorldBossRewardArt>("WorldBoss/RewardArt");
                var hitPrefab = itemArt != null ? itemArt.nuclear : null;
                if (hitPrefab != null)
                {
                    var node = Instantiate(hitPrefab, target.transform);
                    node.transform.position = hit;
                    // The category 2 hit is drawn 35% larger.
                    if (category == 2) node.transform.localScale *= 1.35f;
                    bool done = false;
                    node.GetComponent<I_Anim>().AnimStart(() => done = true);
                    while (!done && node != null && target != null) yield return null;
                    if (node != null) Destroy(node);
                }
            }
            else if (skin.family == "no6")
            {
                var art = WorldBossArtLayers.Load();
                int attribute = WorldBossVehicleSkins.ThemeIndex(category);
                if (art != null)
                {
                    var node = new GameObject("Original gift hit");
                    node.transform.SetParent(target.transform, false);
                    node.transform.position = hit;
                    bool done = false;
                    node.AddComponent<WorldBossAttributeImpact>().Play(art, attribute, () => done = true);
                    while (!done && node != null && target != null) yield return null;
                }
            }
            else if (Art())
            {
                var node = SpriteNode("Thunder impact", atlas[7]);
                node.transform.position = hit;
                float duration = category == 1 ? .22f : .95f;
                for (float time = 0; time < duration; time += Time.deltaTime * Speed)
                {
                    // Category 1 shows frames 7, 8 and then 10 within 0.22 s while fading out.
                    // Other categories step frames 7 to 11 every 0.19 s (time 0.5 gives frame 9),
                    // and the clamp keeps the index inside the 12-cell atlas.
                    int frame = category == 1 ? (time < .07f ? 7 : time < .13f ? 8 : 10)
                        : 7 + Mathf.Clamp((int)(time / .19f), 0, 4);
                    node.sprite = atlas[frame];
                    node.transform.localScale = Vector3.one * (category == 1 ? .17f : category == 2 ? .92f : .65f);
                    if (category == 1) node.color = new Color(1, 1, 1, 1 - time / duration);
                    yield return null;
                }
            }
            Complete();
            Destroy(gameObject);
        }

        /// <summary>
        /// Runs at most once. The callback is cleared before it is invoked, and it is dropped
        /// entirely if the user is gone or inactive at that moment.
        /// </summary>
        private void Complete()
        {
            if (completed) return;
            completed = true;
            var done = completion; completion = null;
            if (command?.user != null && command.user.gameObject.activeInHierarchy) done?.Invoke();
        }

        private void Restore()
        {
            // Only instances that animated the parts (no rear bay) restore them, and only the
            // first call does anything.
            if (!ownsPose) return;
            ownsPose = false;
            foreach (var pose in poses)
            {
                if (pose.part == null) continue;
                pose.part.localPosition = pose.position; pose.part.localScale = pose.scale; pose.part.localRotation = pose.rotation;
                if (pose.renderer != null) pose.renderer.color = pose.color;
            }
        }

        private void Update()
        {
            // Destroys this instance as soon as the user is gone or inactive, and OnDestroy then
            // undoes the pose.
            if (command?.user == null || !command.user.gameObject.activeInHierarchy) Destroy(gameObject);
        }

        /// <summary>
        /// Destruction at any point, including before a coroutine finishes, still restores the
        /// parts, frees the pressure-ring material and attempts the completion callback.
        /// </summary>
        private void OnDestroy()
        {
            Restore();
            foreach (var material in materials) if (material != null) Destroy(material);
            Complete();
        }
    }
}
