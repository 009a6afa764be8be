/*
 * Plays a crimson charge at a muzzle and a missile that flies to a target, both drawn from
 * coloured one-pixel sprite quads. A second class widens a battle camera's render texture so it
 * fills a wider parent. Static entry points build a throwaway runner on its own GameObject in the
 * actor's scene and start the Charge or Fly coroutine. That coroutine ends through Finish, which
 * frees spawned objects and materials, clears any recoil offset and calls the caller's callback at
 * most once. The Replay methods wrap the same runner in a coroutine a caller can wait on, while
 * WorldBossNuclearSurface widens the view each frame from Begin until End restores it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// The static entry points create a fresh instance for each shot, and Finish destroys its
    /// GameObject after that one run.
    /// </summary>
    public sealed class WorldBossNuclearShot : MonoBehaviour
    {
        /// <summary>
        /// SkinFire and SkinTravel set these scales; the defaults of 1 and an arc of 0 give the
        /// plain look used by TryFire and TryTravel. A launch scale above 1 or any arc also
        /// switches matching quads to the skin shader in Quad.
        /// </summary>
        public float skinLaunchScale = 1f;
        public float skinArc;
        public float skinFlightScale = 1f;
        public float skinRecoilScale = 1f;
        /// <summary>
        /// These are set only for category 2 skins, through the out parameters of
        /// TryCrimsonRearLaunch. A positive clearance turns Charge's flash toward the launch
        /// direction and sends Fly along RearLaunchPath with rear piece hiding.
        /// </summary>
        float rearClearance;
        float rearHullWidth;
        ApprovedVehicleVisual rearBay;
        /// <summary>
        /// Zero means unset, and Charge then falls back to Vector3.up.
        /// </summary>
        Vector3 rearDirection;
        /// <summary>
        /// Holds the per-shot materials made for skin quads and the spawned root objects; Finish
        /// destroys both, so an interrupted shot leaves nothing behind.
        /// </summary>
        readonly List<Material> skinMaterials = new List<Material>();
        readonly List<GameObject> spawned = new List<GameObject>();
        public AudioClip sound;
        System.Action completion;
        Battler caster;
        /// <summary>
        /// completed lets Finish run only once. ownsOffset records that this runner moved the
        /// caster, so only it resets the caster's offset.
        /// </summary>
        bool completed, ownsOffset;
        /// <summary>
        /// A shared 1x1 white sprite, created on first use in Quad.
        /// </summary>
        static Sprite pixel;
        /// <summary>
        /// True only when the effect is the very object stored as nuclear in the
        /// WorldBoss/RewardArt resource; a null effect or a missing asset yields false.
        /// </summary>
        public static bool Selected(GameObject effect)
        { return effect != null && effect == Resources.Load<WorldBossRewardArt>("WorldBoss/RewardArt")?.nuclear; }
        public static bool TryFire(BattleCommand command, Vector3 muzzle, System.Action done)
        {
            // Returns false when there is no user or the hit effect is not the nuclear art,
            // leaving the caller to draw its usual effect.
            if (command?.user == null || !Selected(WorldBossRewards.HitEffect(command)))
                return false;
            var runner = Carrier(command.user, done);
            // Finish is passed as the coroutine's callback; it cleans up first and then forwards
            // to done.
            runner.Fire(command, muzzle, runner.Finish);
            return true;
        }
        public static bool TryTravel(BattleCommand command, Battler target, Vector3 muzzle, System.Action done)
        {
            if (command?.user == null || target == null ||
                !Selected(WorldBossRewards.HitEffect(command)))
                return false;
            var runner = Carrier(command.user, done);
            runner.Travel(muzzle, target.GetDefAnimPos(), runner.Finish);
            return true;
        }

        /// <summary>
        /// Unlike TryFire, this skips the Selected check. Category 2 gives launch scale 2, no
        /// recoil and a rear bay; category 1 gives .4 and .35; any other value keeps 1 and 1.
        /// </summary>
        public static bool SkinFire(BattleCommand command, Vector3 muzzle, int category,
            System.Action done)
        {
            if (command?.user == null)
                return false;
            var runner = Carrier(command.user, done);
            runner.skinLaunchScale = category == 2 ? 2f
                : category == 1 ? .4f : 1f;
            runner.skinRecoilScale = category == 2 ? 0f
                : category == 1 ? .35f : 1f;
            if (category == 2)
            {
                // The bay may be null. Charge then uses the given muzzle, but a positive rear
                // clearance from the next call still turns the flash.
                runner.rearBay = ApprovedVehicleVisual.CrimsonBayFor(command);
                ApprovedVehicleVisual.TryCrimsonRearLaunch(command, out runner.rearClearance,
                    out runner.rearHullWidth);
            }
            runner.Fire(command, muzzle, runner.Finish);
            return true;
        }

        public static bool SkinTravel(BattleCommand command, Battler target, Vector3 muzzle,
            int category, System.Action done)
        {
            if (command?.user == null || target == null)
                return false;
            var runner = Carrier(command.user, done);
            // Category 2 flies at scale 2.1 along a 1.85 arc and takes its launch direction from
            // the bay when there is one. Category 1 shrinks to .4 with no arc, and other values
            // keep 1 and 0.
            runner.skinFlightScale = category == 2 ? 2.1f
                : category == 1 ? .4f : 1f;
            runner.skinArc = category == 2 ? 1.85f : 0f;
            if (category == 2)
            {
                var bay = ApprovedVehicleVisual.CrimsonBayFor(command);
                if (bay != null) runner.rearDirection = bay.CrimsonLaunchDirection;
                ApprovedVehicleVisual.TryCrimsonRearLaunch(command, out runner.rearClearance,
                    out runner.rearHullWidth);
            }
            runner.Travel(muzzle, target.GetDefAnimPos(), runner.Finish);
            return true;
        }
        static WorldBossNuclearShot Carrier(Battler actor, System.Action done)
        {
            // Moving the holder into the actor's scene ties its lifetime to that scene: unloading
            // the scene destroys the runner, and OnDestroy then runs Finish.
            var holder = new GameObject("815 active presentation");
            if (actor.gameObject.scene.IsValid())
                SceneManager.MoveGameObjectToScene(holder, actor.gameObject.scene);
            var runner = holder.AddComponent<WorldBossNuclearShot>();
            // Loaded for each runner; Charge plays it and Fly does not.
            runner.sound = Resources.Load<AudioClip>("WorldBoss/NuclearV5/Launch");
            runner.completion = done;
            runner.caster = actor;
            return runner;
        }
        /// <summary>
        /// Lets a replay wait on the charge until Finish sets the done flag, or until the runner or
        /// actor is destroyed. The finally block removes the runner even when the enumerator is
        /// stopped early.
        /// </summary>
        public static IEnumerator ReplayCharge(Battler actor, Vector3 muzzle)
        {
            if (actor == null)
                yield break;
            bool done = false;
            var runner = Carrier(actor, () => done = true);
            // A bare command holding only the user is enough, since Charge reads nothing else from
            // it.
            runner.Fire(new BattleCommand { user = actor }, muzzle, runner.Finish);
            try
            {
                while (!done && runner != null && actor != null)
                    yield return null;
            }
            finally
            {
                if (runner != null)
                    Destroy(runner.gameObject);
            }
        }
        /// <summary>
        /// Uses the same waiting pattern as ReplayCharge and also stops if the target is destroyed.
        /// </summary>
        public static IEnumerator ReplayTravel(Battler actor, Battler target, Vector3 muzzle)
        {
            if (actor == null || target == null)
                yield break;
            bool done = false;
            var runner = Carrier(actor, () => done = true);
            runner.Travel(muzzle, target.GetDefAnimPos(), runner.Finish);
            try
            {
                while (!done && runner != null && actor != null && target != null)
                    yield return null;
            }
            finally
            {
                if (runner != null)
                    Destroy(runner.gameObject);
            }
        }

        /// <summary>
        /// Cleanup reached either from a coroutine's callback or from OnDestroy. The callback is
        /// detached before it is invoked so it cannot fire twice, and it is skipped when the caster
        /// is gone or inactive. The runner's GameObject is destroyed last.
        /// </summary>
        void Finish()
        {
            if (completed)
                return;
            completed = true;
            foreach (var item in spawned)
                if (item != null)
                    Destroy(item);
            spawned.Clear();
            foreach (var material in skinMaterials)
                if (material != null)
                    Destroy(material);
            skinMaterials.Clear();
            if (ownsOffset && caster != null)
                caster.Offset(Vector3.zero);
            ownsOffset = false;
            var done = completion;
            completion = null;
            if (caster != null && caster.gameObject.activeInHierarchy)
                done?.Invoke();
            Destroy(gameObject);
        }

        /// <summary>
        /// Covers destruction that happens before a coroutine finishes, such as a scene unload.
        /// </summary>
        void OnDestroy()
        {
            if (!completed)
                Finish();
        }

        /// <summary>
        /// Builds a child quad whose localScale equals its size in units, because the sprite is one
        /// pixel at one pixel per unit: size (.72, .27) gives a .72 by .27 rectangle. A higher
        /// order draws on top.
        /// </summary>
        SpriteRenderer Quad(Transform parent, string label, Vector3 position, Vector2 size,
            Color color, int order = 45)
        {
            if (pixel == null)
                pixel = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 1, 1),
                    new Vector2(.5f, .5f), 1f);
            var quad = new GameObject(label, typeof(SpriteRenderer));
            quad.transform.SetParent(parent, false);
            quad.transform.localPosition = position;
            quad.transform.localScale = new Vector3(size.x, size.y, 1f);
            var renderer = quad.GetComponent<SpriteRenderer>();
            renderer.sprite = pixel;
            renderer.color = color;
            renderer.sortingOrder = order;
            // The skin shader applies only to the charge quads and to quads whose label starts
            // with "SE ", and each one gets its own material tracked for Finish. If the shader
            // resource is missing, the default sprite material stays.
            if (skinLaunchScale > 1f || skinArc > 0f)
            {
                var shader = Resources.Load<Shader>("VehicleSkins/SeEnergy");
                var targeted = label == "Crimson charge core" || label == "Dark red charge" ||
                    label == "Charge mote" || label.StartsWith("SE ");
                if (shader != null && targeted)
                {
                    var material = new Material(shader);
                    skinMaterials.Add(material);
                    renderer.sharedMaterial = material;
                }
            }
            return renderer;
        }

        public void Fire(BattleCommand command, Vector3 muzzle, System.Action done)
        { StartCoroutine(Charge(command, muzzle, done)); }
        IEnumerator Charge(BattleCommand command, Vector3 muzzle, System.Action done)
        {
            // With a bay, the charge waits for it to open and stops if the caster disappeared in
            // the meantime. It then launches from the bay's muzzle 2, in the bay's direction.
            if (rearBay != null)
            {
                yield return rearBay.OpenCrimsonBay();
                if (caster == null || !caster.gameObject.activeInHierarchy)
                    yield break;
                muzzle = rearBay.Muzzle(2).position;
                rearDirection = rearBay.CrimsonLaunchDirection;
            }
            var shell = new GameObject("815 muzzle charge");
            shell.transform.position = muzzle;
            // The whole charge scales with skinLaunchScale, for example 2 for category 2 skins.
            shell.transform.localScale = Vector3.one * skinLaunchScale;
            spawned.Add(shell);
            var core = Quad(shell.transform, "Crimson charge core", Vector3.zero, Vector2.one * .12f,
                new Color(1f, .32f, .22f));
            var aura = Quad(shell.transform, "Dark red charge", new Vector3(0, 0, .01f),
                Vector2.one * .25f, new Color(.8f, .025f, .025f, .45f), 44);
            // Eight motes, spaced 45 degrees apart, start wide and spiral inward.
            var motes = new SpriteRenderer[8];
            for (int i = 0; i < motes.Length; i++)
                motes[i] = Quad(shell.transform, "Charge mote", Vector3.zero,
                    Vector2.one * .045f, new Color(1f, .08f, .025f));
            WorldBossNuclearAudio.Play(sound, .85f);
            // Runs for .36 s of presentation time. The speed is floored at 1, so a replay can
            // hurry the charge but never slow it. The loop ends early if the caster is destroyed
            // or deactivated.
            for (float elapsed = 0f; elapsed < .36f && caster != null && caster.gameObject.activeInHierarchy;
                elapsed += Time.deltaTime * Mathf.Max(1f, BattleFxReplay.PresentationSpeed))
            {
                float t = elapsed / .36f;
                // At t = .5 this gives a core scale of .22, an aura scale of .418 and an aura
                // alpha of .39.
                float scale = .1f + .24f * t;
                core.transform.localScale = new Vector3(scale, scale, 1f);
                aura.transform.localScale = Vector3.one * scale * 1.9f;
                aura.color = new Color(.9f, .025f, .025f, .28f + .22f * t);
                for (int i = 0; i < motes.Length; i++)
                {
                    // The offset i·π/4 spaces the eight motes. Their radius falls from .82 to .12,
                    // and y is squashed to .65 for an elliptical swirl.
                    float angle = i * Mathf.PI / 4f + t * .9f;
                    float radius = .12f + (1f - t) * .7f;
                    motes[i].transform.localPosition = new Vector3(Mathf.Cos(angle) * radius,
                        Mathf.Sin(angle) * radius * .65f, 0);
                }
                yield return null;
            }
            foreach (var mote in motes)
                mote.enabled = false;
            // Recoil pushes the user .2 × skinRecoilScale along x for one frame; category 2 skips
            // it.
            if (command.user != null && skinRecoilScale > 0f)
            {
                command.user.Offset(new Vector3(.2f * skinRecoilScale, 0, 0));
                ownsOffset = true;
            }
            // The core and aura stretch into a flash for the launch frame.
            core.transform.localScale = new Vector3(.75f, .11f, 1f);
            aura.transform.localScale = new Vector3(.27f, .65f, 1f);
            // For rear launches, the flash rotates to the launch direction and moves .34 along it.
            if (rearClearance > 0f)
            {
                var direction = rearDirection == Vector3.zero ? Vector3.up : rearDirection;
                core.transform.localRotation = Quaternion.Euler(0, 0,
                    Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
                core.transform.localPosition = direction * .34f;
            }
            yield return null;
            // The offset is cleared on the next frame; if the runner is destroyed first, Finish
            // clears it instead.
            if (ownsOffset && command.user != null)
                command.user.Offset(Vector3.zero);
            ownsOffset = false;
            if (rearBay != null)
                rearBay.CloseCrimsonBayAfterLaunch();
            Destroy(shell);
            done?.Invoke();
        }

        public void Travel(Vector3 muzzle, Vector3 hit, System.Action done)
        { StartCoroutine(Fly(muzzle, hit, done)); }
        IEnumerator Fly(Vector3 muzzle, Vector3 hit, System.Action done)
        {
            var missile = new GameObject("815 dedicated warhead");
            missile.transform.position = muzzle;
            spawned.Add(missile);
            // The x scale follows skinFlightScale. Above 1, the height is held at 1.25, so
            // category 2 gives 2.1 by 1.25.
            missile.transform.localScale = new Vector3(skinFlightScale,
                skinFlightScale > 1f ? 1.25f : skinFlightScale, 1f);
            var delta = hit - muzzle;
            // The initial heading points from the muzzle to the hit point; only rear and arcing
            // flights re-aim later.
            float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
            missile.transform.rotation = Quaternion.Euler(0, 0, angle);
            var t = missile.transform;
            // Front is local +X.
            Quad(t, "Warhead outline", Vector3.zero, new Vector2(.72f, .27f),
                new Color(.06f, .05f, .065f), 46);
            Quad(t, "Basalt shell", new Vector3(.02f, 0f, -.01f), new Vector2(.64f, .19f),
                new Color(.26f, .2f, .22f), 47);
            Quad(t, "Hot white center", new Vector3(.07f, 0f, -.02f), new Vector2(.47f, .085f),
                new Color(.95f, .065f, .02f), 48);
            Quad(t, "Nose step", new Vector3(.38f, 0f, 0f), new Vector2(.14f, .15f),
                new Color(.48f, .12f, .1f), 47);
            Quad(t, "Nose tip", new Vector3(.48f, 0f, 0f), new Vector2(.1f, .075f),
                new Color(1f, .38f, .19f), 48);
            Quad(t, "Upper fin", new Vector3(-.24f, .17f, 0f), new Vector2(.19f, .1f),
                new Color(.16f, .12f, .14f), 47);
            Quad(t, "Lower fin", new Vector3(-.24f, -.17f, 0f), new Vector2(.19f, .1f),
                new Color(.16f, .12f, .14f), 47);
            Quad(t, "Rear dark band", new Vector3(-.12f, 0f, -.03f), new Vector2(.075f, .2f),
                new Color(.055f, .045f, .06f), 49);
            Quad(t, "Upper chipped facet", new Vector3(.01f, .065f, -.035f), new Vector2(.26f, .035f),
                new Color(.44f, .36f, .37f), 49);
            Quad(t, "Red fracture", new Vector3(-.15f, .015f, -.04f), new Vector2(.035f, .16f),
                new Color(1f, .07f, .025f), 50);
            // Thirteen exhaust steps sit behind the body. As q goes from 0 to 1 they thin from .19
            // to .025, shift toward pure red and fade from .95 alpha to clear.
            var trail = new SpriteRenderer[13];
            for (int i = 0; i < trail.Length; i++)
            {
                float q = i / (float)(trail.Length - 1);
                trail[i] = Quad(t, "Stepped exhaust", new Vector3(-.42f - i * .105f, 0f, .01f),
                    new Vector2(.12f, Mathf.Lerp(.19f, .025f, q)),
                    new Color(1f, Mathf.Lerp(.28f, .015f, q), .025f, Mathf.Lerp(.95f, 0f, q)), 44);
            }
            if (skinArc > 0f)
            {
                Quad(t, "SE engine flame", new Vector3(-.48f, 0f, .04f), new Vector2(.8f, .27f),
                    new Color(1f, .2f, .02f, .85f), 43);
                Quad(t, "SE warhead hot corona", new Vector3(.36f, 0f, -.06f),
                    new Vector2(.36f, .22f), new Color(1f, .45f, .15f, .8f), 51);
            }
            // Shifts every piece back by .53, so the nose tip's front edge (.48 + .05) sits on the
            // origin and the position tracks the warhead's front.
            foreach (Transform child in t)
            {
                var p = child.localPosition;
                p.x -= .53f;
                child.localPosition = p;
            }
            bool rearLaunch = rearClearance > 0f;
            bool arcing = skinArc > 0f;
            // Pieces are collected only for arcing flights; for other flights the array is empty
            // and nothing is hidden.
            var shellPieces = arcing ? missile.GetComponentsInChildren<SpriteRenderer>() :
                System.Array.Empty<SpriteRenderer>();
            // The direction of travel in x, used to mirror the tail and cannon tests for leftward
            // flights.
            float forward = delta.x < 0f ? -1f : 1f;
            for (float elapsed = 0f; elapsed < .55f && caster != null && caster.gameObject.activeInHierarchy;
                elapsed += Time.deltaTime * Mathf.Max(1f, BattleFxReplay.PresentationSpeed))
            {
                float u = elapsed / .55f;
                // The easing starts at .65 speed and ends at 1.35: u = .5 gives .4125, and u = 1
                // still gives 1.
                float eased = u * u * .35f + u * .65f;
                // press is 0 at both ends and 1 at the midpoint, so the arc adds up to skinArc
                // units of height, for example 1.85 for category 2.
                float press = Mathf.Sin(eased * Mathf.PI);
                missile.transform.position = Vector3.Lerp(muzzle, hit, eased) +
                    Vector3.up * (press * press * skinArc);
                if (rearLaunch)
                {
                    // Rear launches take both position and heading from RearLaunchPath, overriding
                    // the arc.
                    var launch = ApprovedVehicleVisual.RearLaunchPath(muzzle, hit,
                        rearClearance, eased, rearDirection);
                    missile.transform.SetPositionAndRotation(launch.Position,
                        Quaternion.Euler(0, 0, Mathf.Atan2(launch.Tangent.y, launch.Tangent.x) *
                            Mathf.Rad2Deg));
                }
                else if (arcing)
                {
                    // The heading follows the derivative of the arced path with respect to eased.
                    // Because the arc term is skinArc·sin²(π·eased), the derivative is delta plus
                    // up × skinArc × π × sin(2π·eased).
                    var analytic = delta + Vector3.up * (Mathf.Sin(2f * eased * Mathf.PI) *
                        Mathf.PI * skinArc);
                    missile.transform.rotation = Quaternion.Euler(0, 0,
                        Mathf.Atan2(analytic.y, analytic.x) * Mathf.Rad2Deg);
                }
                for (int i = 0; i < trail.Length; i++)
                {
                    var p = trail[i].transform.localPosition;
                    // The wobble is snapped to sixteenths. With an amplitude of .04, the result
                    // can only be -1/16, 0 or 1/16, which gives a stepped look.
                    p.y = Mathf.Round(Mathf.Sin(elapsed * 60f - i * 1.3f) * .04f * 16f) / 16f;
                    trail[i].transform.localPosition = p;
                    var s = trail[i].transform.localScale;
                    // Each step's height shrinks by .013 from .19 and pulses by up to 15 percent.
                    s.y = (.19f - i * .013f) * (1f + Mathf.Sin(elapsed * 75f + i) * .15f);
                    trail[i].transform.localScale = s;
                }
                // Hides any piece still behind the cannon, so the missile seems to slide out of
                // the barrel; tail is the piece's rearmost edge in the direction of travel. For
                // rear launches, a piece also shows once it rises above the muzzle or clears the
                // hull width less .09.
                foreach (var piece in shellPieces)
                {
                    var bounds = piece.bounds;
                    float tail = forward > 0f ? bounds.min.x : -bounds.max.x;
                    float cannon = muzzle.x * forward;
                    piece.enabled = rearLaunch
                        ? bounds.min.y >= muzzle.y - .02f || tail >= cannon + rearHullWidth - .09f
                        : tail >= cannon - .02f;
                }
                yield return null;
            }
            // Snaps to the hit point and holds for a frame before removal, so the last drawn
            // position is the target even if the loop stopped short.
            missile.transform.position = hit;
            yield return null;
            Destroy(missile);
            done?.Invoke();
        }
    }

    /// <summary>
    /// While active, each LateUpdate resizes the camera's render texture and the RawImage showing
    /// it to the parent's width. It scales the camera aspect by the same factor, and End puts the
    /// saved values back.
    /// </summary>
    public sealed class WorldBossNuclearSurface : MonoBehaviour
    {
        Camera source;
        RawImage image;
        RenderTexture originalTexture, wideTexture;
        Texture originalImageTexture;
        Vector2 originalSize;
        float originalWidth, originalAspect;
        bool active;
        /// <summary>
        /// Reuses a component already on the manager and returns it unchanged if it is active.
        /// Returns null without activating when the camera has no target texture, is not
        /// orthographic, or the image has no width yet.
        /// </summary>
        public static WorldBossNuclearSurface Begin(BattleManager manager)
        {
            if (manager == null || manager.battleCamera == null || manager.battleCanvas == null)
                return null;
            var surface = manager.GetComponent<WorldBossNuclearSurface>();
            if (surface == null)
                surface = manager.gameObject.AddComponent<WorldBossNuclearSurface>();
            if (surface.active) return surface;
            // Forces a layout pass so that the rect width read below is current.
            Canvas.ForceUpdateCanvases();
            surface.source = manager.battleCamera;
            surface.image = manager.battleCanvas;
            surface.originalTexture = surface.source.targetTexture;
            if (surface.originalTexture == null || !surface.source.orthographic)
                return null;
            surface.originalImageTexture = surface.image.texture;
            surface.originalSize = surface.image.rectTransform.sizeDelta;
            surface.originalWidth = surface.image.rectTransform.rect.width;
            surface.originalAspect = surface.source.aspect;
            if (surface.originalWidth <= 0f)
                return null;
            surface.active = true;
            surface.Refresh();
            return surface;
        }

        void LateUpdate()
        {
            if (active)
                Refresh();
        }

        void Refresh()
        {
            if (source == null || image == null || originalTexture == null)
                return;
            var rect = image.rectTransform;
            var parent = rect.parent as RectTransform;
            if (parent == null)
                return;
            // Guards against a zero x scale before dividing.
            float displayWidth = Mathf.Max(1e-3f, Mathf.Abs(rect.localScale.x));
            // The width is never narrower than the original. For example, an original width of 800
            // and a parent of 1200 at scale 1 give a factor of 1.5, so a 1024-pixel texture
            // becomes 1536, capped at 4096 or the device limit.
            float wideWidth = Mathf.Max(originalWidth, parent.rect.width / displayWidth);
            float factor = wideWidth / originalWidth;
            int width = Mathf.Clamp(
                Mathf.CeilToInt(originalTexture.width * factor),
                originalTexture.width, Mathf.Min(4096, SystemInfo.maxTextureSize));
            // Rebuilds the texture only when its size changes, and releases the old one after the
            // camera and image point at the new one.
            if (wideTexture == null || wideTexture.width != width ||
                wideTexture.height != originalTexture.height)
            {
                var replacement = new RenderTexture(width, originalTexture.height,
                    originalTexture.depth, originalTexture.format);
                replacement.name = "815 wide battle surface";
                replacement.filterMode = originalTexture.filterMode;
                replacement.Create();
                var old = wideTexture;
                wideTexture = replacement;
                source.targetTexture = wideTexture;
                image.texture = wideTexture;
                if (old != null)
                {
                    old.Release();
                    Destroy(old);
                }
            }
            else
            {
                // Recreates a lost render texture and reassigns it every frame, so the camera and
                // image keep pointing at it.
                if (!wideTexture.IsCreated()) wideTexture.Create();
                source.targetTexture = wideTexture;
                image.texture = wideTexture;
            }
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, wideWidth);
            // With an orthographic camera, a wider aspect shows more width at the same height,
            // which matches the wider image.
            source.aspect = originalAspect * factor;
        }

        /// <summary>
        /// Restores the camera target, the aspect, the image texture and the image size; the wide
        /// texture stays allocated until OnDestroy. Calling End while inactive does nothing.
        /// </summary>
        public void End()
        {
            if (!active)
                return;
            active = false;
            if (source != null)
            {
                source.targetTexture = originalTexture;
                source.aspect = originalAspect;
            }
            if (image != null)
            {
                image.texture = originalImageTexture;
                image.rectTransform.sizeDelta = originalSize;
            }
        }

        /// <summary>
        /// Restores the saved values first, then frees the wide texture.
        /// </summary>
        void OnDestroy()
        {
            End();
            if (wideTexture != null)
            {
                wideTexture.Release();
                Destroy(wideTexture);
                wideTexture = null;
            }
        }
    }
}
