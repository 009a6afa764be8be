/*
 * Drives the world boss's on-screen shield and body each frame, in one of two modes. Layered art
 * from WorldBossArtLayers is used when that asset is Ready; otherwise the single-sheet
 * WorldBossArt frames are used. Configure must run first, since it picks the mode and sets the
 * body renderer. LateUpdate reads shield state from a WorldBossRemnant on the same object, or else
 * from WorldBossBattle.Mechanics, and passes it to Present, which tracks shield start, break and
 * hit times. SetFlash, SetDissolve and Impact are called from outside to record hits and drive the
 * dissolve cutoff.
 */
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    [DisallowMultipleComponent]
    public sealed class WorldBossAppearance : MonoBehaviour
    {
        private WorldBossArt art;
        private Battler owner;
        private SpriteRenderer body, element;
        private float shieldStarted;
        private bool hadShield;
        private bool dissolving;
        private MaterialPropertyBlock flash;
        private WorldBossArtLayers layers;
        private SpriteRenderer shieldImage;
        private AttackProperty lastProperty;
        private WorldBossBattleMotionArt motionArt;
        private int round = -1;
        /// <summary>
        /// Starting at -100 makes every elapsed time large, so no hit or break animation plays
        /// before a real event.
        /// </summary>
        private float breakAt = -100, hitAt = -100, bodyHitAt = -100;

        /// <summary>
        /// FrameIndex runs 0-9 in single-sheet mode and 0-10 in layered mode.
        /// </summary>
        public int FrameIndex { get; private set; }

        public void SetFlash(bool active)
        {
            if (body == null) return;
            if (layers != null)
            {
                // In layered mode a flash becomes the body-hit animation, started only while no
                // shield is up.
                if (active && !hadShield) bodyHitAt = Time.time;
                return;
            }
            // Single-sheet mode writes _Flash through a property block, leaving the shared
            // material unchanged.
            if (flash == null) flash = new MaterialPropertyBlock();
            body.GetPropertyBlock(flash);
            flash.SetFloat("_Flash", active ? 1 : 0);
            body.SetPropertyBlock(flash);
        }

        public void SetDissolve(float height)
        {
            if (body == null) return;
            if (flash == null) flash = new MaterialPropertyBlock();
            body.GetPropertyBlock(flash);
            flash.SetFloat("_CutoffHeight", Mathf.Clamp01(height));
            body.SetPropertyBlock(flash);
            if (shieldImage != null)
            {
                shieldImage.GetPropertyBlock(flash);
                flash.SetFloat("_CutoffHeight", Mathf.Clamp01(height));
                shieldImage.SetPropertyBlock(flash);
            }
            // Any height below 1 counts as dissolving. This hides the layered shield overlay and
            // the single-sheet element marker.
            dissolving = height < 1;
            if (height < 1 && element != null) element.enabled = false;
        }

        public void Configure(Battler battler, WorldBossArt source)
        {
            owner = battler;
            art = source;
            body = GetComponent<SpriteRenderer>();
            motionArt = WorldBossBattleMotionArt.Load();
            layers = WorldBossArtLayers.Load();
            // Layers that exist but are not Ready are treated as absent, falling back to
            // single-sheet art.
            if (layers != null && !layers.Ready) layers = null;
            if (layers != null)
            {
                body.sharedMaterial = layers.material;
                body.sprite = layers.body;
                // The overlay is created once and drawn one sorting order above the body.
                if (shieldImage == null)
                {
                    GameObject overlay = new GameObject("WorldBossShieldLayer");
                    overlay.transform.SetParent(transform, false);
                    shieldImage = overlay.AddComponent<SpriteRenderer>();
                    shieldImage.sharedMaterial = layers.material;
                    shieldImage.sortingLayerID = body.sortingLayerID;
                    shieldImage.sortingOrder = body.sortingOrder + 1;
                }
                return;
            }
            body.sharedMaterial = art.material;
            body.sprite = art.frames[0];
        }

        private void LateUpdate()
        {
            if (body == null) return;
            WorldBossMechanics mechanics = WorldBossBattle.Mechanics;
            WorldBossRemnant remnant = GetComponent<WorldBossRemnant>();
            if (remnant != null)
            {
                Present(remnant.Shield > 0, remnant.Round, remnant.Weakness, Time.time);
                return;
            }
            // The shield counts as up only for the fixed boss while it is alive, not dissolving,
            // past round 0 and holding shield.
            bool up = WorldBossBattle.IsFixed(owner) && owner.enemyHp > 0
                && !dissolving && mechanics != null && mechanics.Round > 0 && mechanics.Shield > 0;
            Present(up, mechanics == null ? 0 : mechanics.Round,
                    mechanics == null ? AttackProperty.Normal : mechanics.Property, Time.time);
        }

        public void Present(bool shield, int currentRound, AttackProperty property, float clock)
        {
            if (layers != null)
            {
                PresentLayers(shield, currentRound, property, clock);
                return;
            }
            if (art == null || body == null) return;
            if (shield)
            {
                // The shield animation restarts when the shield is raised or a new round begins.
                if (!hadShield || round != currentRound) shieldStarted = clock;
            }
            hadShield = shield;
            round = currentRound;
            // For example, at 10 fps and 0.35 s after the start, floor(3.5) gives 3. The clamp
            // holds frame 9, so frame 10 is never shown here.
            FrameIndex = shield ? Mathf.Clamp(Mathf.FloorToInt((clock - shieldStarted) * art.framesPerSecond), 0, 9) : 0;
            body.sprite = art.frames[FrameIndex];
            if (element == null)
            {
                GameObject child = new GameObject("ShieldElement");
                child.transform.SetParent(transform, false);
                child.transform.localPosition = new Vector3(-.0625f, 1.65f, -.01f);
                element = child.AddComponent<SpriteRenderer>();
            }
            // The element marker appears only once the shield animation reaches its last frame.
            element.enabled = shield && FrameIndex == 9;
            element.sortingLayerID = body.sortingLayerID;
            element.sortingOrder = body.sortingOrder + 1;
            if (element.enabled)
            {
                element.sprite = SpriteUtil.GetShuxingSprite(property);
                // Preserve the source marker's world size; sprite pivots may differ.
                if (element.sprite != null)
                {
                    float largest = Mathf.Max(element.sprite.bounds.size.x, element.sprite.bounds.size.y);
                    // Scales the marker so its larger side is 0.32 units; for example, a sprite
                    // 0.64 wide gets scale 0.5.
                    element.transform.localScale = Vector3.one * (.32f / Mathf.Max(.001f, largest));
                }
            }
        }

        public void Impact(bool shieldWasUp)
        {
            if (layers == null) return;
            // Impact does nothing in single-sheet mode, because only the layered mode has hit
            // animations.
            if (shieldWasUp) hitAt = Time.time;
            else bodyHitAt = Time.time;
        }

        private void PresentLayers(bool shield, int currentRound, AttackProperty property, float clock)
        {
            if (shield)
            {
                if (!hadShield || round != currentRound)
                {
                    // Stale break and hit times are reset, so a freshly raised shield does not
                    // replay them.
                    shieldStarted = clock; breakAt = hitAt = -100;
                }
            }
            // The moment the shield drops is recorded as the start of the break animation.
            if (!shield && hadShield) breakAt = clock;
            // lastProperty is kept after the shield drops, so the break animation uses the element
            // of the shield that broke.
            if (shield) lastProperty = property;
            hadShield = shield; round = currentRound;

            WbSpriteSequence activate = layers.Select(layers.release, lastProperty);
            WbSpriteSequence impact = layers.Select(layers.shieldHit, lastProperty);
            WbSpriteSequence breaking = layers.Select(layers.shieldBreak, lastProperty);
            // The body-hit frames play for their duration. After that, the body shows the
            // breathing loop when motion art is Ready, or else the static body sprite.
            body.sprite = clock - bodyHitAt < layers.bodyHit.Duration
                ? layers.bodyHit.At(clock - bodyHitAt) : motionArt != null && motionArt.Ready
                ? motionArt.breathing.At(clock, true) : layers.body;
            if (shieldImage == null) return;
            shieldImage.enabled = !dissolving;
            // Order of precedence: break animation, then hidden when there is no shield, then hit,
            // then the idle loop after activation ends, then activation. shieldIdle is indexed by
            // property minus one.
            if (!shield && breaking != null && clock - breakAt < breaking.Duration)
                shieldImage.sprite = breaking.At(clock - breakAt);
            else if (!shield || activate == null) shieldImage.enabled = false;
            else if (impact != null && clock - hitAt < impact.Duration)
                shieldImage.sprite = impact.At(clock - hitAt);
            else if (clock - shieldStarted >= activate.Duration
                    && motionArt != null && motionArt.Ready && lastProperty >= AttackProperty.Normal
                    && lastProperty <= AttackProperty.Laser)
                shieldImage.sprite = motionArt.shieldIdle[(int)lastProperty - 1]
                    .At(clock - shieldStarted - activate.Duration, true);
            else shieldImage.sprite = activate.At(clock - shieldStarted);
            // Advances one step per 0.08 s and is capped at 10; for example, 0.5 s gives
            // floor(6.25) = 6.
            FrameIndex = shield && activate != null ? Mathf.Min(10, Mathf.FloorToInt((clock - shieldStarted) / .08f)) : 0;
        }
    }
}
