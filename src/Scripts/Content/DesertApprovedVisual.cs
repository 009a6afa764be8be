/*
 * Replaces the tank_smzz model's sprites with a generated body built from one texture in
 * Resources, so that four barrels can recoil separately while the rest of the hull stays still.
 * The static LoadArt builds a full-image sprite and one sprite per barrel once, and these are
 * shared by every instance. Initialize records the original renderers and their enabled states,
 * then builds the body with fixed hull pieces, launcher backing and rail, barrels and muzzle ports
 * under it. EvaluateRecoil and Parts are driven from outside by weapon category and time, and
 * LateUpdate keeps the originals hidden and the facing in step. Restore, run on disable or
 * destroy, turns the originals back to their recorded states.
 */
using System.Collections;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// Replacement skin for the tank_smzz tank. The hull is cut into fixed
    /// pieces around four recoiling barrels, and the muzzle ports follow the
    /// barrels they belong to.
    [DefaultExecutionOrder(900)]
    public sealed class DesertApprovedVisual : MonoBehaviour
    {
        /// <summary>
        /// Every SpriteRenderer found under the tank when the body was built, excluding an earlier
        /// generated body; these are switched off while the visual is shown.
        /// </summary>
        private SpriteRenderer[] originals;
        private SpriteRenderer[] barrels;
        /// <summary>
        /// Parallel to originals: the enabled state each renderer had at capture time, which
        /// Restore puts back.
        /// </summary>
        private bool[] homes;
        /// <summary>
        /// Parent of all generated parts; its own renderer stays disabled, so only the hull pieces
        /// and barrels beneath it draw the full picture.
        /// </summary>
        private SpriteRenderer body;
        /// <summary>
        /// Five muzzle transforms, one per anchor, each parented to the barrel it fires from so it
        /// moves with that barrel's recoil.
        /// </summary>
        private Transform[] ports;
        /// <summary>
        /// Body local position with no recoil applied; recoil offsets are added to it, and
        /// SyncFacing captures it again when the flip changes.
        /// </summary>
        private Vector3 bodyHome;
        /// <summary>
        /// Flip state the ports and launcher parts were last laid out for; SyncFacing compares it
        /// with body.flipX to detect a change.
        /// </summary>
        private bool portFlip;
        /// <summary>
        /// Hull piece renderers, index-matched with hullHomes.
        /// </summary>
        private readonly System.Collections.Generic.List<SpriteRenderer> hullPieces =
            new System.Collections.Generic.List<SpriteRenderer>();
        /// <summary>
        /// Unflipped local position of each hull piece, in body units (texture pixels / 100,
        /// measured from the texture centre).
        /// </summary>
        private readonly System.Collections.Generic.List<Vector3> hullHomes =
            new System.Collections.Generic.List<Vector3>();
        /// <summary>
        /// Barrel rectangles in image pixels with y counted down from the top row; Cut converts
        /// them to texture coordinates.
        /// </summary>
        private static readonly Rect[] barrelCuts =
        {
            new Rect(340, 146, 450, 108),   // twin autocannon
            new Rect(330, 292, 535, 111),   // guided missile launcher
            new Rect(36, 453, 580, 140),    // upper-left flak guns
            new Rect(1530, 250, 235, 175)   // heavy cannon
        };
        /// <summary>
        /// Muzzle positions as fractions of the art width, for both x and y, measured from the body
        /// centre; x is negated when flipped.
        /// </summary>
        private static readonly Vector2[] anchors =
        {
            new Vector2(-.473f, -.008f),
            new Vector2(-.315f,  .150f),
            new Vector2(-.319f,  .084f),
            new Vector2( .2881f, .0938f),
            new Vector2( .2935f, .0664f)
        };
        /// <summary>
        /// Shared by all instances and built on first use by LoadArt.
        /// </summary>
        private static Sprite art;
        private static Sprite[] barrelArt;
        /// <summary>
        /// Full-image sprite, loaded on demand.
        /// </summary>
        public static Sprite Picture { get { LoadArt(); return art; } }
        /// <summary>
        /// Loads the texture on every call just to test that it exists.
        /// </summary>
        public static bool Available => Resources.Load<Texture2D>("VehicleSkins/ApprovedDesert/Tank") != null;

        /// <summary>
        /// Returns a world-space axis-aligned box around the sprite by transforming each
        /// half-extent axis and summing their absolute components; for example extents (1, 0.5)
        /// rotated 90° give world extents (0.5, 1).
        /// </summary>
        public static Bounds VisibleBounds(SpriteRenderer r)
        {
            var source = r.sprite.bounds;
            var center = source.center;
            // A flipped sprite mirrors around its pivot, so the local bounds centre is mirrored to
            // match what is drawn.
            if (r.flipX) center.x = -center.x;
            if (r.flipY) center.y = -center.y;
            var axisX = r.transform.TransformVector(new Vector3(source.extents.x, 0f, 0f));
            var axisY = r.transform.TransformVector(new Vector3(0f, source.extents.y, 0f));
            var axisZ = r.transform.TransformVector(new Vector3(0f, 0f, source.extents.z));
            var extents = new Vector3(
                Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x),
                Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y),
                Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z));
            return new Bounds(r.transform.TransformPoint(center), extents * 2f);
        }

        /// <summary>
        /// Converts a top-down barrel rectangle to Unity's bottom-up texture rectangle; for a
        /// texture 1000 pixels tall, barrel 0 (top 146, height 108) gets y = 1000 - 254 = 746.
        /// </summary>
        private static Rect Cut(int i, Texture2D texture)
        {
            var r = barrelCuts[i];
            return new Rect(r.x, texture.height - r.yMax, r.width, r.height);
        }

        /// <summary>
        /// Creates the full sprite with a centre pivot and one sprite per barrel cut, all at 100
        /// pixels per unit, which is why positions elsewhere divide pixels by 100.
        /// </summary>
        private static void LoadArt()
        {
            // Runs only once; later calls reuse the static sprites.
            if (art) return;
            var texture = Resources.Load<Texture2D>("VehicleSkins/ApprovedDesert/Tank");
            var rect = new Rect(0f, 0f, texture.width, texture.height);
            art = Sprite.Create(texture, rect, Vector2.one * .5f, 100f, 0,
                SpriteMeshType.FullRect);
            barrelArt = new Sprite[barrelCuts.Length];
            for (int i = 0; i < barrelCuts.Length; i++)
            {
                var cut = Cut(i, texture);
                // The heavy cannon gets a bottom-right pivot so that its rotation in
                // EvaluateRecoil turns about that corner, matching BarrelHome; the others pivot at
                // their centre.
                barrelArt[i] = Sprite.Create(texture, cut,
                    i == 3 ? new Vector2(1f, 0f) : Vector2.one * .5f, 100f, 0,
                    SpriteMeshType.FullRect);
            }
        }

        /// <summary>
        /// Works on the owner's TankInstance child and applies the skin only when the owner's stat
        /// id is tank_smzz; ApplyModel then checks the model's own id as well.
        /// </summary>
        public static void Apply(Battler owner)
        {
            var instance = owner?.transform.Find("TankInstance");
            if (!instance) return;
            if (owner.tankStat?.dipanId == "tank_smzz")
                ApplyModel(instance.gameObject);
        }

        /// Adds the visual to a tank_smzz model when its art is available and
        /// hides the normal model.
        public static void ApplyModel(GameObject tank)
        {
            // Quietly does nothing for a missing object, another tank id, or when the skin texture
            // is absent.
            if (!tank || tank.GetComponent<TankConfig>()?.id != "tank_smzz" ||
                !Available)
                return;
            var visual = tank.GetComponent<DesertApprovedVisual>();
            if (!visual)
                visual = tank.AddComponent<DesertApprovedVisual>();
            // Reuses an existing component; Initialize returns at once when it has already built a
            // body, so repeated calls only re-hide the originals.
            visual.Initialize();
            visual.Hide();
        }

        /// Adds the visual to a tank for preview.
        public static DesertApprovedVisual Preview(Transform tank)
        {
            // Unlike ApplyModel this checks neither the tank id nor the texture, and it adds a new
            // component every time.
            var visual = tank.gameObject.AddComponent<DesertApprovedVisual>();
            visual.Initialize();
            return visual;
        }

        private void Initialize()
        {
            // A built body marks the component as initialised.
            if (body) return;
            LoadArt();
            // Remove a previously generated body.
            var previous = transform.Find("ApprovedDesertBody");
            if (previous)
            {
                // Destroy takes effect only at the end of the frame, so the stale body is
                // deactivated first to stop it drawing meanwhile.
                previous.gameObject.SetActive(false);
                Destroy(previous.gameObject);
            }
            // Capture every renderer before replacing the model, except those
            // under the previously generated body.
            var renderers = GetComponentsInChildren<SpriteRenderer>(true);
            var source = new System.Collections.Generic.List<SpriteRenderer>();
            foreach (var r in renderers)
                if (previous == null || !r.transform.IsChildOf(previous))
                    source.Add(r);
            originals = source.ToArray();
            // Records which originals were enabled so Restore can put back exactly this state
            // instead of enabling all of them.
            homes = new bool[originals.Length];
            for (int i = 0; i < originals.Length; i++) homes[i] = originals[i].enabled;

            // The tank root must carry a SpriteRenderer; its visible bounds set the size and
            // placement of the new body.
            var model = GetComponent<SpriteRenderer>();
            var sourceBounds = VisibleBounds(model);
            bool flip = model.flipX;
            var go = new GameObject("ApprovedDesertBody", typeof(SpriteRenderer));
            go.transform.SetParent(transform, false);
            body = go.GetComponent<SpriteRenderer>();
            body.sprite = art;
            body.sortingOrder = 25;
            body.flipX = flip;
            // Scale to 80% of the source's visible width and align the bottoms.
            float width = sourceBounds.size.x * .8f;
            // Despite its name this is the uniform scale factor: target width divided by the
            // body's visible width before any scaling. A source 4 units wide gives a target of
            // 3.2, and with the art 16 units wide the scale is 0.2.
            float height = width / Mathf.Max(.001f, VisibleBounds(body).size.x);
            go.transform.localScale = Vector3.one * height;
            var visible = VisibleBounds(body);
            var drawPosition = sourceBounds.center;
            // Keeps the source centre horizontally but lifts the centre so the body's bottom edge
            // sits on the source's bottom edge.
            drawPosition.y = sourceBounds.min.y + visible.size.y * .5f;
            go.transform.position += drawPosition - visible.center;
            // Stored only after the move, because recoil offsets are measured from this resting
            // spot.
            bodyHome = go.transform.localPosition;

            BuildFixedHull();
            // The full image is hidden because the hull pieces and barrels together redraw it.
            body.enabled = false;

            var backingObject = new GameObject("ApprovedLauncherBacking",
                typeof(SpriteRenderer));
            backingObject.transform.SetParent(go.transform, false);
            var backing = backingObject.GetComponent<SpriteRenderer>();
            // A 90 by 70 pixel patch, taken 610 pixels from the top of the texture.
            backing.sprite = Sprite.Create(art.texture,
                new Rect(1790f, art.texture.height - 610, 90f, 70f),
                Vector2.one * .5f, 100f, 0, SpriteMeshType.FullRect);
            var cannon = Cut(3, art.texture);
            backing.transform.localPosition = new Vector3(
                (cannon.center.x - art.texture.width * .5f) * (flip ? -1 : 1) / 100f,
                (cannon.yMin + 30f - art.texture.height * .5f) / 100f, 0f);
            // At 100 pixels per unit, scaling the 90-pixel patch by cannon.width / 90 makes it as
            // wide as the cannon in texture pixels (235 for the heavy cannon), and 60 / 70 makes
            // it 60 pixels tall.
            backing.transform.localScale = new Vector3(cannon.width / 90f, 60f / 70f, 1f);
            // Order 23 draws the launcher parts under the barrels (24) and the hull pieces (25).
            backing.sortingOrder = 23;

            var railObject = new GameObject("ApprovedLauncherRail",
                typeof(SpriteRenderer));
            railObject.transform.SetParent(go.transform, false);
            var rail = railObject.GetComponent<SpriteRenderer>();
            rail.sprite = backing.sprite;
            rail.sortingOrder = 23;
            // The rail is centred 27.5 pixels in from the cannon's left edge, the middle of a
            // 55-pixel strip starting there.
            rail.transform.localPosition = new Vector3(
                (cannon.xMin + 27.5f - art.texture.width * .5f) * (flip ? -1 : 1) / 100f,
                (cannon.yMin + 70f - art.texture.height * .5f) / 100f, 0f);
            // Gives the rail 55 pixels of width and twice the patch height, 140 pixels.
            rail.transform.localScale = new Vector3(55f / 90f, 2f, 1f);

            barrels = new SpriteRenderer[barrelCuts.Length];
            for (int i = 0; i < barrels.Length; i++)
            {
                var child = new GameObject("ApprovedRecoilBarrel" + i,
                    typeof(SpriteRenderer));
                // Barrels are children of the body so that body recoil carries them along, and
                // their own offsets are added on top.
                child.transform.SetParent(body.transform, false);
                barrels[i] = child.GetComponent<SpriteRenderer>();
                barrels[i].sprite = barrelArt[i];
                barrels[i].sortingOrder = 24;
                barrels[i].sortingLayerID = body.sortingLayerID;
            }
            ports = new Transform[anchors.Length];
            for (int i = 0; i < ports.Length; i++)
            {
                var child = new GameObject("ApprovedMuzzle" + i);
                child.transform.SetParent(body.transform, false);
                ports[i] = child.transform;

            }
            portFlip = flip;
            // Barrels must be at their home positions before the ports are reparented below;
            // otherwise each port would keep the barrel's zero-position offset.
            ResetRecoil();
            for (int i = 0; i < ports.Length; i++)
            {
                // Both components scale by the art width; for example anchor 0 at x -0.473 on art
                // 16 units wide sits 7.57 units left of centre.
                ports[i].localPosition = new Vector3(
                    anchors[i].x * art.bounds.size.x * (flip ? -1 : 1),
                    anchors[i].y * art.bounds.size.x, 0);
                // Maps port 0 to barrel 2, ports 1 and 2 to barrels 0 and 1, and ports 3 and 4 to
                // barrel 3.
                int turret = i == 0 ? 2 :
                             i == 1 || i == 2 ? i - 1 :
                             3; // each port follows the barrel it fires from
                // The world position is kept, so each port keeps its current spot and afterwards
                // follows its barrel.
                ports[i].SetParent(barrels[turret].transform, true);
            }
            Hide();
        }

        private void AddHullPiece(Rect rect)
        {
            // Zero-width or zero-height bands left between touching cuts are skipped.
            if (rect.width <= 0 || rect.height <= 0) return;
            var hull = new GameObject("ApprovedHullPiece" + hullPieces.Count,
                typeof(SpriteRenderer));
            hull.transform.SetParent(body.transform, false);
            var renderer = hull.GetComponent<SpriteRenderer>();
            renderer.sprite = Sprite.Create(art.texture, rect, Vector2.one * .5f,
                100f, 0, SpriteMeshType.FullRect);
            renderer.sortingOrder = 25;
            renderer.sortingLayerID = body.sortingLayerID;
            // Texture pixels relative to the texture centre, in units; a piece centred at (100,
            // 50) in a 2000 by 1000 texture gets home (-9, -4.5).
            var home = (rect.center - new Vector2(art.texture.width,
                art.texture.height) * .5f) / 100f;
            hullHomes.Add(home);
            hullPieces.Add(renderer);
        }

        /// Splits the texture into horizontal bands at every barrel edge and
        /// adds the parts of each band that no barrel covers as fixed hull
        /// pieces.
        private void BuildFixedHull()
        {
            // Starts with the texture's top and bottom and then adds every barrel edge, so within
            // one band each cut either spans it fully or misses it.
            var boundaries = new System.Collections.Generic.List<float>
            {
                0,
                art.texture.height
            };
            for (int i = 0; i < barrelCuts.Length; i++)
            {
                var cut = Cut(i, art.texture);
                boundaries.Add(cut.yMin);
                boundaries.Add(cut.yMax);
            }
            boundaries.Sort();
            for (int i = 0; i < boundaries.Count - 1; i++)
            {
                // Equal neighbouring boundaries from shared edges would make empty bands.
                if (boundaries[i + 1] <= boundaries[i]) continue;
                float middle = (boundaries[i] + boundaries[i + 1]) * .5f;
                var crossing =
                    new System.Collections.Generic.List<Rect>();
                for (int j = 0; j < barrelCuts.Length; j++)
                {
                    var cut = Cut(j, art.texture);
                    // Testing the band's midpoint is enough because no cut edge falls inside a
                    // band.
                    if (middle > cut.yMin && middle < cut.yMax)
                        crossing.Add(cut);
                }
                // The sweep below needs the cuts in left-to-right order.
                crossing.Sort((a, b) => a.xMin.CompareTo(b.xMin));
                float cursor = 0;
                foreach (var cut in crossing)
                {
                    if (cut.xMin > cursor)
                        AddHullPiece(Rect.MinMaxRect(cursor, boundaries[i],
                            cut.xMin, boundaries[i + 1]));
                    // Taking the maximum keeps the cursor past overlapping cuts. For the image
                    // rows 292 to 403 from the top, the missile launcher (330 to 865) and heavy
                    // cannon (1530 to 1765) leave hull pieces at 0 to 330, 865 to 1530 and 1765 to
                    // the texture width.
                    cursor = Mathf.Max(cursor, cut.xMax);
                }
                // Closes the band with the part to the right of the last cut.
                if (cursor < art.texture.width)
                    AddHullPiece(Rect.MinMaxRect(cursor, boundaries[i],
                        art.texture.width, boundaries[i + 1]));
            }
            SyncHull();
        }

        private void SyncHull()
        {
            for (int i = 0; i < hullPieces.Count; i++)
            {
                var home = hullHomes[i];
                // Mirrors each piece across the body centre and flips its sprite so the assembled
                // hull matches the body's facing.
                home.x *= body.flipX ? -1 : 1;
                hullPieces[i].transform.localPosition = home;
                hullPieces[i].flipX = body.flipX;
            }
        }

        private Vector3 BarrelHome(int i)
        {
            var cut = Cut(i, art.texture);
            // The heavy cannon pivots around its bottom-right corner rather
            // than the center of its rectangle.
            var center = i == 3 ? new Vector2(cut.xMax, cut.yMin) : cut.center;
            var position = (center - new Vector2(art.texture.width,
                art.texture.height) * .5f) / 100f;
            // Positions are in body units from the texture centre and are mirrored when the body
            // is flipped.
            return new Vector3(position.x * (body.flipX ? -1 : 1), position.y, 0);
        }

        /// Re-places the hull pieces, launcher parts and muzzle ports when the
        /// body's flip has changed.
        public void SyncFacing()
        {
            // Returns at once unless the body is built and its flip differs from the layout the
            // ports were placed for.
            if (body == null || ports == null || portFlip == body.flipX) return;
            portFlip = body.flipX;
            // The current local position becomes the new rest position.
            bodyHome = body.transform.localPosition;
            SyncHull();
            foreach (var name in new[] { "ApprovedLauncherBacking",
                                         "ApprovedLauncherRail" })
            {
                var t = body.transform.Find(name);
                if (t != null)
                {
                    var p = t.localPosition;
                    // Only the sign of x changes: left of centre when flipped, right otherwise.
                    p.x = Mathf.Abs(p.x) * (portFlip ? -1 : 1);
                    t.localPosition = p;
                }
            }
            // Barrels return to home with the new flip before the ports are moved, so port offsets
            // are measured from resting barrels.
            ResetRecoil();
            for (int i = 0; i < ports.Length; i++)
            {
                var position = new Vector3(anchors[i].x * art.bounds.size.x *
                    (portFlip ? -1 : 1), anchors[i].y * art.bounds.size.x, 0);
                // Ports stay parented to their barrels; setting the world position puts them at
                // the mirrored anchor.
                ports[i].position = body.transform.TransformPoint(position);
            }
        }

        private static float Kick(float time, float launch, float strength,
                                  float life)
        {
            // Time since this shot; outside the window from zero up to life the kick is zero.
            float t = time - launch;
            if (t < 0 || t >= life) return 0;
            const float start = .045f;
            // Rises smoothly over 45 ms to full strength, then eases back to zero by the end of
            // life. With life 0.12, t = 0.0225 gives 0.5 on the way up and t = 0.0825 gives 0.5 on
            // the way down.
            return strength * (t < start ? Mathf.SmoothStep(0, 1, t / start) :
                1 - Mathf.SmoothStep(0, 1, (t - start) / (life - start)));
        }

        /// Moves the body and the barrels of the given weapon category for the
        /// shots fired at launch and after the given gaps.
        public void EvaluateRecoil(int category, float time, float launch, float gap)
        {
            // Each call starts from the resting pose, so the result depends only on the given
            // times and not on earlier calls.
            SyncFacing();
            ResetRecoil();
            if (body == null) return;
            float direction = body.flipX ? -1f : 1f;
            // Category 0 uses one long 0.6 s kick, category 1 uses three 0.12 s kicks spaced by
            // gap, and other categories use two 0.28 s kicks.
            float launcher = Kick(time, launch, 1f, .6f);
            float shell = Kick(time, launch, 1f, .12f);
            float secondShell = Kick(time, launch + gap, 1f, .12f);
            float lightning = Kick(time, launch + 2 * gap, 1f, .12f);
            float firing = category == 0 ? launcher :
                category == 1 ? Mathf.Max(shell, secondShell, lightning) :
                Mathf.Max(Kick(time, launch, 1f, .28f),
                    Kick(time, launch + gap, 1f, .28f));
            // Pushes the body along its facing by 8 units for category 0 or 3 otherwise, times the
            // body scale over 100; at full kick with scale 0.2 that is 0.016 units for category 0.
            body.transform.localPosition = bodyHome + Vector3.right * direction *
                firing * (category == 0 ? 8f :
                            3f) * body.transform.localScale.x / 100f;
            if (category == 0)
            {
                // The flak barrel slides up to 1.2 body units at the launcher's peak.
                barrels[2].transform.localPosition = BarrelHome(2) + Vector3.right *
                    direction * launcher * 1.2f;
            }
            else if (category == 1)
            {
                // Barrel 0 takes the first and third shells and barrel 1 takes the second, so the
                // two barrels alternate.
                barrels[0].transform.localPosition = BarrelHome(0) + Vector3.right *
                    direction * Mathf.Max(shell, lightning) * .85f;
                barrels[1].transform.localPosition = BarrelHome(1) + Vector3.right *
                    direction * secondShell * .85f;
            }
            else
            {
                // Charge ramps from 0 at 0.08 s to 1 at 50 ms before launch, then fades between
                // 0.16 s and 0.56 s after the second shot; the heavy cannon tilts by up to 5
                // degrees about its bottom-right pivot.
                float charge = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(
                    0.08f, launch - 0.05f, time));
                charge *= 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(
                    launch + gap + 0.16f, launch + gap + 0.56f, time));
                barrels[3].transform.localRotation =
                    Quaternion.Euler(0f, 0f, -5f * direction * charge);
                barrels[3].transform.localPosition = BarrelHome(3) +
                    Vector3.right * direction * firing * .35f;
            }
        }

        public void ResetRecoil()
        {
            // Calls before Initialize do nothing.
            if (body == null) return;
            body.transform.localPosition = bodyHome;
            // Keeps the full image hidden; only the child pieces draw it.
            body.enabled = false;
            // Returns after the body is reset if the barrels have not been created yet.
            if (barrels == null) return;
            for (int i = 0; i < barrels.Length; i++)
            {
                barrels[i].flipX = body.flipX;
                barrels[i].transform.localPosition = BarrelHome(i);
                barrels[i].transform.localRotation = Quaternion.identity;
            }
        }

        public System.Collections.Generic.IEnumerable<Transform> Parts(int category)
        {
            // As an iterator, this body (including SyncFacing) runs only when the caller starts
            // enumerating.
            SyncFacing();
            if (ports == null) yield break;
            if (category == 0) yield return ports[0];
            else if (category == 1) { yield return ports[1]; yield return ports[2]; }
            else { yield return ports[3]; yield return ports[4]; }
        }

        /// <summary>
        /// Re-hides the originals when re-enabled after Restore, but only once a body exists.
        /// </summary>
        private void OnEnable() { if (body) Hide(); }

        private void Hide()
        {
            // Show the generated body and hide the original renderers;
            // Restore turns them back on.
            if (body) body.gameObject.SetActive(true);
            // Entries may be null if an original renderer has been destroyed since capture.
            if (originals != null)
                foreach (var renderer in originals)
                    if (renderer != null) renderer.enabled = false;
        }

        /// <summary>
        /// Runs every frame so that any original renderer switched back on is turned off again, and
        /// a flip change is laid out again.
        /// </summary>
        private void LateUpdate()
        {
            SyncFacing();
            Hide();
        }

        private void Restore()
        {
            // Clears recoil so the hidden body is left in its resting pose.
            ResetRecoil();
            if (originals != null)
                for (int i = 0; i < originals.Length; i++)
                    if (originals[i] != null) originals[i].enabled = homes[i];
            if (body) body.gameObject.SetActive(false);
        }

        private void OnDisable() { Restore(); }
        private void OnDestroy()
        {
            Restore();
            // Destroying only this component would leave the generated body behind under the tank,
            // so it is removed explicitly.
            if (body) Destroy(body.gameObject);
        }
    }
}
