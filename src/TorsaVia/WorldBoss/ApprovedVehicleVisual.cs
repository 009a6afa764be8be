/*
 * Replaces a tank's sprite with a vehicle picture cut from a Resources texture, chosen by the
 * tank's TankConfig.id. ApplyModel loads the shared Art for that id, then attaches or reuses this
 * component. Initialize builds child renderers under one root: hull slices, three part sprites
 * with muzzle points, and a tinted recess. HideOriginals then disables the original renderers. Art
 * objects are static and shared, so each id's sprites are created once. For the "ApprovedCrimson"
 * art a rear bay is also built. Its hatch swings open and a launcher tube rises (OpenCrimsonBay),
 * LateUpdate closes it later, and RearLaunchPath gives the projectile's curved route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    internal sealed class ApprovedVehicleVisual : MonoBehaviour
    {
        /// <summary>
        /// Rectangles and points are in image pixels with y growing downward; SpriteFor and
        /// Position convert them. Frame is the whole vehicle, Cuts are three part regions and Ports
        /// are muzzle pixels, one per cut.
        /// </summary>
        private sealed class Art
        {
            internal readonly string Root;
            internal readonly RectInt Frame;
            internal readonly RectInt[] Cuts;
            internal readonly Vector2[] Ports;
            internal readonly float WorldWidth;
            internal Sprite Picture;
            internal Sprite RearLiftGuide;
            internal Sprite[] Parts;
            internal List<(Sprite Sprite, Vector3 Home)> Hull;
            private Texture2D texture;

            internal Art(string root, RectInt frame, RectInt[] cuts, Vector2[] ports, float worldWidth = 0f)
            {
                Root = root; Frame = frame; Cuts = cuts; Ports = ports; WorldWidth = worldWidth;
            }

            /// <summary>
            /// Load is idempotent: a non-null Picture marks a finished load, so later calls return
            /// at once. It fails when the texture is missing or smaller than Frame.
            /// </summary>
            internal bool Load()
            {
                if (Picture != null) return true;
                texture = Resources.Load<Texture2D>("VehicleSkins/" + Root + "/Tank");
                if (texture == null || texture.width < Frame.xMax || texture.height < Frame.yMax) return false;
                Picture = SpriteFor(Frame);
                Parts = new Sprite[Cuts.Length];
                Hull = new List<(Sprite, Vector3)>();
                for (int index = 0; index < Cuts.Length; index++) Parts[index] = SpriteFor(Cuts[index]);

                // The hull is the frame minus the cuts. The frame is split into horizontal bands
                // at every y edge, so each cut covers a band fully or misses it. In tank_xslm,
                // band 265..317 meets only the cut at x 239..699. That gives a zero-width left
                // gap, which is skipped, and one slice from x 699 to 1554.
                var orderedCuts = Cuts.OrderBy(cut => cut.xMin).ToArray();
                var rows = new SortedSet<int> { Frame.yMin, Frame.yMax };
                foreach (var cut in Cuts) { rows.Add(cut.yMin); rows.Add(cut.yMax); }
                var band = rows.ToArray();
                for (int row = 1; row < band.Length; row++)
                {
                    int top = band[row - 1], bottom = band[row], left = Frame.xMin;
                    foreach (var cut in orderedCuts)
                    {
                        // Ranges are half-open, so a cut that only touches a band edge is not
                        // counted in that band.
                        if (cut.yMin >= bottom || cut.yMax <= top) continue;
                        AddSlice(left, top, cut.xMin - left, bottom - top);
                        // Mathf.Max keeps left from moving back when cuts overlap horizontally.
                        left = Mathf.Max(left, cut.xMax);
                    }
                    AddSlice(left, top, Frame.xMax - left, bottom - top);
                }
                return true;
            }

            /// <summary>
            /// Image y is flipped into Unity's bottom-up texture space. The pivot is the centre, at
            /// 100 pixels per unit.
            /// </summary>
            internal Sprite SpriteFor(RectInt rect) => Sprite.Create(texture,
                new Rect(rect.x, texture.height - rect.yMax, rect.width, rect.height), Vector2.one * .5f, ApprovedVehicleVisual.PixelsPerUnit,
                0, SpriteMeshType.FullRect);

            /// <summary>
            /// Gives the offset from the frame centre in root units, with y negated. For tank_xslm
            /// the centre is (896.5, 434), so port (246, 311) maps to (-6.505, 1.23, 0).
            /// </summary>
            internal Vector3 Position(Vector2 pixel) => new Vector3((pixel.x - Frame.center.x) / PixelsPerUnit,
                (Frame.center.y - pixel.y) / PixelsPerUnit, 0f);

            private void AddSlice(int x, int y, int width, int height)
            {
                if (width <= 0 || height <= 0) return;
                var rect = new RectInt(x, y, width, height);
                Hull.Add((SpriteFor(rect), Position(rect.center)));
            }
        }

        private const float PixelsPerUnit = 100f;

        /// <summary>
        /// Every entry needs exactly three cuts and three ports, because parts and muzzles have
        /// three slots and Initialize reads index 2. A WorldWidth of 0 means the vehicle takes the
        /// chassis's visible width.
        /// </summary>
        private static readonly Dictionary<string, Art> vehicles = new Dictionary<string, Art>
        {
            ["tank_xslm"] = new Art("ApprovedCrimson", new RectInt(239, 132, 1315, 604), new[]
            {
                new RectInt(239, 265, 460, 92), new RectInt(274, 399, 181, 55), new RectInt(1348, 317, 112, 40)
            }, new[] { new Vector2(246, 311), new Vector2(281, 426), new Vector2(1407, 323) }),
            ["no6"] = new Art("ApprovedHu", new RectInt(265, 88, 1240, 684), new[]
            {
                new RectInt(467, 222, 296, 115), new RectInt(265, 427, 166, 48), new RectInt(915, 477, 158, 40)
            }, new[] { new Vector2(474, 274), new Vector2(274, 450), new Vector2(985, 487) }, worldWidth: 1.26f)
        };

        /// <summary>
        /// Homes are stored unflipped so SetFacing can mirror them at any time.
        /// </summary>
        private readonly List<(SpriteRenderer Sprite, Vector3 Home)> hull = new List<(SpriteRenderer, Vector3)>();
        private readonly Transform[] parts = new Transform[3], muzzles = new Transform[3];
        private readonly Vector3[] partHomes = new Vector3[3], muzzleHomes = new Vector3[3];
        private Art art;
        private SpriteRenderer chassis;
        private Transform root;
        private bool flipped;
        private SpriteRenderer rearTube, rearLiftGuide;
        private float rearTubeScale;
        private Vector3 rearSocket, hinge;
        /// <summary>
        /// bayOpening runs from 0 (closed) to 1 (open). closeAfter is the Time.time when closing
        /// begins, and closingFrom is the opening it eases down from.
        /// </summary>
        private float bayOpening, closeAfter, closingFrom;

        /// <summary>
        /// Returns null for a null or unknown id, or when the texture fails to load.
        /// </summary>
        internal static Sprite Picture(string chassis) => chassis != null &&
            vehicles.TryGetValue(chassis, out var art) && art.Load() ? art.Picture : null;

        /// <summary>
        /// All four corners of the picture's local bounds go through root, so scale, rotation and
        /// position all count. It fails when root is missing or inactive, or when either side is
        /// .01 or less.
        /// </summary>
        internal bool TryGetHullBounds(out Bounds bounds)
        {
            bounds = default;
            if (root == null || !root.gameObject.activeInHierarchy || art?.Picture == null) return false;
            var source = art.Picture.bounds;
            bounds = new Bounds(root.TransformPoint(source.center), Vector3.zero);
            var min = source.min; var max = source.max;
            bounds.Encapsulate(root.TransformPoint(new Vector3(min.x, min.y)));
            bounds.Encapsulate(root.TransformPoint(new Vector3(min.x, max.y)));
            bounds.Encapsulate(root.TransformPoint(new Vector3(max.x, min.y)));
            bounds.Encapsulate(root.TransformPoint(new Vector3(max.x, max.y)));
            return bounds.size.x > .01f && bounds.size.y > .01f;
        }

        /// <summary>
        /// art must be set before Initialize. If Initialize builds no root, HideOriginals does
        /// nothing and the originals stay visible. On repeat calls the component is reused and
        /// Initialize returns early.
        /// </summary>
        internal static void ApplyModel(GameObject tank)
        {
            var config = tank != null ? tank.GetComponent<TankConfig>() : null;
            if (config == null || !vehicles.TryGetValue(config.id, out var art) || !art.Load()) return;
            var visual = tank.GetComponent<ApprovedVehicleVisual>();
            if (visual == null) visual = tank.AddComponent<ApprovedVehicleVisual>();
            visual.art = art;
            visual.Initialize();
            visual.HideOriginals();
        }

        private void Initialize()
        {
            if (root != null) return;
            chassis = GetComponent<SpriteRenderer>();
            if (chassis == null || chassis.sprite == null) return;
            // A leftover child with the root's name is deactivated first because Destroy only
            // takes effect at the end of the frame.
            var staleSlot = transform.Find(art.Root);
            if (staleSlot != null)
            {
                staleSlot.gameObject.SetActive(false);
                Destroy(staleSlot.gameObject);
            }
            var bounds = DesertApprovedVisual.VisibleBounds(chassis);
            root = Make(art.Root, transform);
            float width = art.WorldWidth > 0f ? art.WorldWidth : bounds.size.x;
            // Divides the target width by the picture's world width, so root ends up exactly that
            // wide. For no6 the picture is 12.4 units and the target 1.26, giving a scale of about
            // 0.1016 at parent scale 1.
            float scale = width / (art.Picture.bounds.size.x * Mathf.Abs(transform.lossyScale.x));
            root.localScale = Vector3.one * scale;
            // Centres the picture over the chassis horizontally and rests its bottom on the
            // chassis's visible bottom.
            root.position = new Vector3(bounds.center.x,
                bounds.min.y + art.Picture.bounds.extents.y * Mathf.Abs(root.lossyScale.y), bounds.center.z);

            // Sorting depths above the chassis are: recess 0, parts 1, hull 2, lift guide 3, tube
            // 4, and the hatch is raised to 5 in SetBayPose. Hull slices never overlap the parts
            // because they are cut around them.
            foreach (var piece in art.Hull) hull.Add((MakeSprite("Hull", root, piece.Sprite, 2), piece.Home));
            var recess = MakeSprite("SE port recess", root, art.Parts[2], 0);
            recess.transform.localPosition = art.Position(art.Cuts[2].center);
            // WorldWidth is 0 only for the tank_xslm entry, so that is the one that gets the first
            // tint.
            recess.color = art.WorldWidth == 0f ? new Color(.42f, .22f, .25f) : new Color(.30f, .36f, .45f);
            for (int i = 0; i < parts.Length; i++)
            {
                var renderer = MakeSprite(i == 0 ? "Main cannon" : i == 1 ? "Secondary gun" : "SE port", root, art.Parts[i], 1);
                parts[i] = renderer.transform; partHomes[i] = art.Position(art.Cuts[i].center);
                muzzles[i] = Make("Muzzle", parts[i]);
                // Muzzle homes are relative to their part because each muzzle is a child of its
                // part.
                muzzleHomes[i] = art.Position(art.Ports[i]) - partHomes[i];
            }
            if (art.Root == "ApprovedCrimson") BuildRearBay();
            SetFacing(chassis.flipX);
        }

        /// <summary>
        /// The launcher sprite comes from Resources, or else from FixedVisualSlot3's renderer. With
        /// neither, rearTube stays null and every bay step elsewhere is skipped. The lift-guide
        /// sprite is cut once and cached on the shared Art.
        /// </summary>
        private void BuildRearBay()
        {
            var slot = transform.Find("FixedVisualSlot3");
            var source = Resources.Load<Sprite>("VehicleSkins/ApprovedCrimson/Launcher");
            if (source == null) source = slot?.GetComponent<SpriteRenderer>()?.sprite;
            if (source == null) return;
            rearTube = MakeSprite("Crimson SE launcher", root, source, 4);
            if (art.RearLiftGuide == null) art.RearLiftGuide = art.SpriteFor(new RectInt(1294, 411, 28, 65));
            rearLiftGuide = MakeSprite("Crimson SE lift guide", root, art.RearLiftGuide, 3);
            rearTubeScale = 2.85f / source.bounds.size.x;
            // rearSocket, the tube's muzzle point, is the slot's first child position, or a fixed
            // default.
            rearSocket = slot != null && slot.childCount > 0 ? slot.GetChild(0).localPosition
                : new Vector3(-.31666666f, .08444445f, 0f);
            hinge = art.Position(new Vector2(1450, 343));
            // Muzzle 2 moves onto the tube. The "Closed muzzle reference" left on the hatch stands
            // in for it while the bay is shut.
            muzzles[2].SetParent(rearTube.transform, false);
            Make("Closed muzzle reference", parts[2]).localPosition = muzzleHomes[2];
        }

        private static Transform Make(string name, Transform parent)
        {
            var item = new GameObject(name) { layer = parent.gameObject.layer };
            item.transform.SetParent(parent, false);
            return item.transform;
        }

        /// <summary>
        /// Sorting order is relative to the chassis, so the new visual keeps the chassis's layer
        /// and draw position.
        /// </summary>
        private SpriteRenderer MakeSprite(string name, Transform parent, Sprite art, int depth)
        {
            var renderer = Make(name, parent).gameObject.AddComponent<SpriteRenderer>();
            renderer.sprite = art;
            renderer.sortingLayerID = chassis.sortingLayerID;
            renderer.sortingOrder = chassis.sortingOrder + depth;
            return renderer;
        }

        /// <summary>
        /// Mirrors x about the root origin, which is the picture centre.
        /// </summary>
        private static Vector3 Face(Vector3 home, bool flip) => new Vector3(flip ? -home.x : home.x, home.y, home.z);

        /// <summary>
        /// Resets every part's rotation and scale, including the hatch, so SetBayPose must reapply
        /// the current opening afterwards.
        /// </summary>
        private void SetFacing(bool flip)
        {
            flipped = flip;
            foreach (var piece in hull)
            {
                piece.Sprite.flipX = flip;
                piece.Sprite.transform.localPosition = Face(piece.Home, flip);
            }
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].localPosition = Face(partHomes[i], flip); parts[i].localRotation = Quaternion.identity;
                parts[i].localScale = Vector3.one; parts[i].GetComponent<SpriteRenderer>().flipX = flip;
                muzzles[i].localPosition = Face(muzzleHomes[i], flip);
            }
            var recess = root.Find("SE port recess").GetComponent<SpriteRenderer>();
            recess.flipX = flip; recess.transform.localPosition = Face(partHomes[2], flip);
            if (rearTube != null) SetBayPose(bayOpening);
        }

        /// <summary>
        /// The hatch rotates up to 78 degrees about the hinge, with the sign following facing. The
        /// tube starts emerging only after the opening passes .26. At opening .63, emerge is .5:
        /// the tube rises 1.025 units, turns 30 degrees and is drawn at .93 of full scale. The lift
        /// guide is stretched between its base and .24 above the tube.
        /// </summary>
        private void SetBayPose(float opening)
        {
            bayOpening = opening;
            var hatch = parts[2];
            float side = flipped ? -1f : 1f;
            var rotation = Quaternion.Euler(0f, 0f, -78f * side * opening);
            var mountedHinge = Face(hinge, flipped);
            hatch.localRotation = rotation;
            hatch.localPosition = mountedHinge + rotation * Face(partHomes[2] - hinge, flipped);
            hatch.GetComponent<SpriteRenderer>().sortingOrder = chassis.sortingOrder + 5;
            float emerge = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.26f, 1f, opening));
            rearTube.enabled = emerge > .01f;
            rearTube.flipX = flipped;
            var tube = rearTube.transform;
            tube.localPosition = Face(art.Position(new Vector2(1415, 350)), flipped) + Vector3.up * (2.05f * emerge);
            tube.localRotation = Quaternion.Euler(0f, 0f, -60f * side * emerge);
            tube.localScale = Vector3.one * (rearTubeScale * Mathf.Lerp(.86f, 1f, emerge));
            var liftBase = Face(art.Position(new Vector2(1415, 352)), flipped);
            var liftTop = tube.localPosition + Vector3.up * .24f;
            rearLiftGuide.enabled = rearTube.enabled;
            rearLiftGuide.flipX = flipped;
            rearLiftGuide.transform.localPosition = (liftBase + liftTop) * .5f;
            rearLiftGuide.transform.localScale = new Vector3(1.6f,
                (liftTop.y - liftBase.y) / rearLiftGuide.sprite.bounds.size.y, 1f);
            muzzles[2].localPosition = Face(rearSocket, flipped);
            hatch.Find("Closed muzzle reference").localPosition = Face(muzzleHomes[2], flipped);
        }

        /// <summary>
        /// The close deadline is 1.65 seconds of game time and is not scaled by speed. The opening
        /// eases from its current value to 1 over .28 seconds, divided by PresentationSpeed (at
        /// least 1).
        /// </summary>
        internal System.Collections.IEnumerator OpenCrimsonBay()
        {
            closeAfter = Time.time + 1.65f; closingFrom = 1f;
            float initial = bayOpening;
            float speed = Mathf.Max(1f, BattleFxReplay.PresentationSpeed);
            for (float time = 0f; time < .28f; time += Time.deltaTime * speed)
            {
                SetBayPose(Mathf.SmoothStep(initial, 1f, time / .28f));
                yield return null;
            }
            SetBayPose(1f);
        }

        /// <summary>
        /// Starts closing sooner, from whatever opening the bay has now.
        /// </summary>
        internal void CloseCrimsonBayAfterLaunch()
        {
            closingFrom = bayOpening;
            closeAfter = Time.time + .16f / Mathf.Max(1f, BattleFxReplay.PresentationSpeed);
        }

        /// <summary>
        /// Needs rearTube to exist. CrimsonBayFor only returns visuals that have one.
        /// </summary>
        internal Vector3 CrimsonLaunchDirection => rearTube.transform.TransformDirection(Face(Vector3.left, flipped));

        /// <summary>
        /// Returns the bay only for a tank_xslm user on category 2 whose TankInstance child carries
        /// a built bay.
        /// </summary>
        internal static ApprovedVehicleVisual CrimsonBayFor(BattleCommand command)
        {
            var tank = command?.user;
            if (tank?.tankStat?.dipanId != "tank_xslm" || WorldBossVehicleSkins.Category(command) != 2) return null;
            var visual = tank.transform.Find("TankInstance")?.GetComponent<ApprovedVehicleVisual>();
            return visual?.rearTube != null ? visual : null;
        }

        /// <summary>
        /// Reapplies facing whenever chassis.flipX differs from the facing last applied.
        /// </summary>
        private void SyncFacing()
        {
            if (root != null && chassis.flipX != flipped) SetFacing(chassis.flipX);
        }

        /// <summary>
        /// With a bay, category 2 means the tube, not the hatch. An index out of range, or a call
        /// before Initialize, gives null.
        /// </summary>
        internal Transform Part(int category)
        {
            SyncFacing();
            if (category == 2 && rearTube != null) return rearTube.transform;
            return root != null && category >= 0 && category < parts.Length ? parts[category] : null;
        }

        /// <summary>
        /// While the bay is fully closed the tube is hidden, so the hatch's closed reference serves
        /// as the muzzle.
        /// </summary>
        internal Transform Muzzle(int category)
        {
            if (Part(category) == null) return null;
            return category == 2 && rearTube != null && bayOpening <= 0f
                ? parts[2].Find("Closed muzzle reference") : muzzles[category];
        }

        /// <summary>
        /// clearance is the rise from the muzzle to the hull roof plus .42, with a minimum of .65.
        /// For a roof at y 2.0 and a muzzle at 1.5 it is .92.
        /// </summary>
        internal static bool TryCrimsonRearLaunch(BattleCommand command, out float clearance, out float hullWidth)
        {
            clearance = hullWidth = 0f;
            var tank = command?.user;
            if (tank?.tankStat?.dipanId != "tank_xslm" || WorldBossVehicleSkins.Category(command) != 2) return false;
            var visual = tank.transform.Find("TankInstance")?.GetComponent<ApprovedVehicleVisual>();
            var muzzle = visual?.Muzzle(2);
            if (muzzle == null) return false;
            var scale = visual.root.lossyScale;
            var bounds = visual.art.Picture.bounds;
            hullWidth = bounds.size.x * Mathf.Abs(scale.x);
            float roof = visual.root.position.y + bounds.extents.y * Mathf.Abs(scale.y);
            clearance = Mathf.Max(.65f, roof - muzzle.position.y + .42f);
            return true;
        }

        /// <summary>
        /// The first 24% of progress runs straight along launchDirection, scaled so it rises by
        /// clearance; y is clamped to at least .25. The rest is a cubic Bezier, evaluated by
        /// repeated lerps, from there to hit. Its second knee is 77% of the way across and above
        /// the higher end. The tangent is not normalized. For example, with an upward direction and
        /// clearance 1, progress .12 gives the muzzle plus .5 up.
        /// </summary>
        internal static (Vector3 Position, Vector3 Tangent) RearLaunchPath(Vector3 muzzle, Vector3 hit, float clearance,
            float progress, Vector3 launchDirection = default)
        {
            if (launchDirection == Vector3.zero) launchDirection = Vector3.up;
            var vertical = launchDirection * (clearance / Mathf.Max(.25f, launchDirection.y));
            if (progress <= .24f) return (muzzle + vertical * (progress / .24f), launchDirection);
            float travel = Mathf.InverseLerp(.24f, 1f, progress);
            var start = muzzle + vertical;
            var firstKnee = start + vertical * .40f;
            var secondKnee = new Vector3(Mathf.Lerp(start.x, hit.x, .77f),
                Mathf.Max(start.y, hit.y) + clearance * .65f, hit.z);
            var firstA = Vector3.Lerp(start, firstKnee, travel);
            var firstB = Vector3.Lerp(firstKnee, secondKnee, travel);
            var firstC = Vector3.Lerp(secondKnee, hit, travel);
            var secondA = Vector3.Lerp(firstA, firstB, travel);
            var secondB = Vector3.Lerp(firstB, firstC, travel);
            return (Vector3.Lerp(secondA, secondB, travel), secondB - secondA);
        }

        /// <summary>
        /// Original renderers are disabled, not destroyed, including inactive ones. root and
        /// children whose names start with the given prefix are left alone.
        /// </summary>
        private void HideOriginals()
        {
            if (root == null) return;
            chassis.enabled = false;
            foreach (Transform child in transform)
            {
                if (child == root || child.name.StartsWith("Anim_maoyan", StringComparison.Ordinal)) continue;
                foreach (var renderer in child.GetComponentsInChildren<SpriteRenderer>(true)) renderer.enabled = false;
            }
        }

        /// <summary>
        /// Once closeAfter has passed, eases from closingFrom to 0 over .32 seconds divided by
        /// speed. SmoothStep clamps, so the bay settles at 0, and bayOpening 0 then stops further
        /// updates.
        /// </summary>
        private void LateUpdate()
        {
            SyncFacing();
            if (rearTube == null || bayOpening <= 0f || Time.time < closeAfter) return;
            float speed = Mathf.Max(1f, BattleFxReplay.PresentationSpeed);
            float progress = (Time.time - closeAfter) * speed;
            SetBayPose(Mathf.SmoothStep(closingFrom, 0f, progress / .32f));
        }

        /// <summary>
        /// Snaps the bay shut and hides the tube whenever the component is disabled.
        /// </summary>
        private void OnDisable() { if (rearTube != null) SetBayPose(0f); }
    }
}
