/*
 * Swaps a vehicle's built-in part sprites for standalone copies while the actor's skin family is
 * "no6". Apply is the entry point: it runs DesertApprovedVisual, finds the "TankInstance" child,
 * and then either attaches and initializes this component or restores and removes it. Initialize
 * records the sprite renderers under hole1 to hole5 with their enabled state and clones the Main,
 * Second and Special children of hole1 to hole3 onto the vehicle root. LateUpdate hides the
 * originals again each frame and removes the component once the family changes. Restore puts back
 * the recorded states and hides the copies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossVehicleSkinLayout : MonoBehaviour
    {
        /// <summary>
        /// Parallel to enabledHomes: index i in each list refers to the same renderer, which
        /// Restore relies on.
        /// </summary>
        private readonly List<SpriteRenderer> originals = new List<SpriteRenderer>();
        private readonly List<bool> enabledHomes = new List<bool>();
        /// <summary>
        /// One entry per category, null when its source is missing, so an index here equals the
        /// category number that Part receives.
        /// </summary>
        private readonly List<Transform> parts = new List<Transform>();
        private bool initialized;

        public static void Apply(Battler actor)
        {
            DesertApprovedVisual.Apply(actor);
            Transform vehicle = actor == null ? null : actor.transform.Find("TankInstance");
            if (vehicle == null)
                return;
            WorldBossVehicleSkinLayout layout = vehicle.GetComponent<WorldBossVehicleSkinLayout>();
            // The layout is removed when the vehicle has ApprovedVehicleVisual or the family is
            // anything but "no6", including when For returns null.
            if (vehicle.GetComponent<ApprovedVehicleVisual>() != null ||
                WorldBossVehicleSkins.For(actor)?.family != "no6")
            {
                if (layout != null)
                {
                    layout.Restore();
                    Destroy(layout);
                }
                return;
            }
            if (layout == null)
                layout = vehicle.gameObject.AddComponent<WorldBossVehicleSkinLayout>();
            // Initialize returns early after its first run, so repeated Apply calls only hide the
            // originals again.
            layout.Initialize();
            layout.HideOriginals();
        }

        private void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            string[] names = { "Main", "Second", "Special" };
            for (int hole = 1; hole <= 5; ++hole)
            {
                Transform home = transform.Find("hole" + hole);
                if (home == null)
                    continue;
                foreach (SpriteRenderer renderer in home.GetComponentsInChildren<SpriteRenderer>(true))
                {
                    originals.Add(renderer);
                    enabledHomes.Add(renderer.enabled);
                }
            }
            for (int category = 0; category < names.Length; ++category)
            {
                // Category 0 reads "hole1/Main", 1 reads "hole2/Second" and 2 reads
                // "hole3/Special".
                Transform source = transform.Find("hole" + (category + 1) + "/" + names[category]);
                if (source == null)
                {
                    parts.Add(null);
                    continue;
                }
                GameObject copyObject = Instantiate(source.gameObject, source.position,
                    source.rotation, transform);
                // Divides the source's world scale by the root's world scale so the reparented
                // copy keeps its world size; source (2,2,1) under a root of (0.5,0.5,1) gives a
                // local scale of (4,4,1).
                Vector3 owner = transform.lossyScale;
                copyObject.transform.localScale = new Vector3(
                    source.lossyScale.x / owner.x,
                    source.lossyScale.y / owner.y,
                    source.lossyScale.z / owner.z);
                copyObject.name = "SkinFixed" + names[category];
                copyObject.SetActive(true);
                // Turns on every renderer in the copy, whatever state the source's renderers were
                // in.
                foreach (SpriteRenderer renderer in copyObject
                         .GetComponentsInChildren<SpriteRenderer>(true))
                    renderer.enabled = true;
                parts.Add(copyObject.transform);
            }
        }

        /// <summary>
        /// The copies sit directly under the vehicle root and were made after the originals were
        /// collected, so disabling the originals leaves the copies visible.
        /// </summary>
        private void HideOriginals()
        {
            for (int i = 0; i < originals.Count; ++i)
                if (originals[i] != null)
                    originals[i].enabled = false;
            for (int i = 0; i < parts.Count; ++i)
                if (parts[i] != null)
                    parts[i].gameObject.SetActive(true);
        }

        /// <summary>
        /// Runs after each frame's updates and hides the originals again; once the Battler's family
        /// is no longer "no6", the component restores the originals and removes itself.
        /// </summary>
        private void LateUpdate()
        {
            if (WorldBossVehicleSkins.For(GetComponentInParent<Battler>())?.family != "no6")
            {
                Restore();
                Destroy(this);
                return;
            }
            HideOriginals();
        }

        /// <summary>
        /// Returns null for an out-of-range category or a category whose source was missing.
        /// </summary>
        internal Transform Part(int category)
        {
            return category < 0 || category >= parts.Count ? null : parts[category];
        }

        private void Restore()
        {
            for (int i = 0; i < originals.Count; ++i)
                if (originals[i] != null)
                    originals[i].enabled = GetComponent<ApprovedVehicleVisual>() == null && enabledHomes[i];
            for (int i = 0; i < parts.Count; ++i)
                if (parts[i] != null)
                    parts[i].gameObject.SetActive(false);
        }

        /// <summary>
        /// AddComponent triggers OnEnable before Initialize has run, so the flag guards against
        /// hiding with empty lists.
        /// </summary>
        private void OnEnable()
        {
            if (initialized)
                HideOriginals();
        }

        private void OnDisable()
        {
            Restore();
        }

        /// <summary>
        /// The copies are children of the vehicle, not of this component, so they must be destroyed
        /// explicitly here.
        /// </summary>
        private void OnDestroy()
        {
            Restore();
            for (int i = 0; i < parts.Count; ++i)
                if (parts[i] != null)
                    Destroy(parts[i].gameObject);
        }
    }
}
