/*
 * Drives a hull's moving visuals from LateUpdate. When fixedAppearance is set, each frame hides
 * every renderer under hole1..hole5 and shows the fixedParts instead. It then advances the queued
 * recoil shots and picks a track frame from the distance moved since the last frame. Fire queues a
 * recoil that Step plays and then resets to the part's recorded local position. MuzzleWorld gives
 * the point a shot leaves from. Both go through VisiblePart, so they act on the object that is
 * actually shown. OnDisable returns every recoiling part to its home position.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>沙漠船体：仅 DesertShip 挂载。不改动原坦克演出组件；一侧 5 个孔。</summary>
public sealed class DesertShipVisual : MonoBehaviour
{
    private const float ShotDuration = 0.22f;
    private const float KickUp = 0.045f;
    private const float RecoilDistance = 0.011111111f;
    private const float PhaseScale = 180f;
    private const float MaximumTravel = 0.5f;

    private readonly List<Shot> shots = new List<Shot>();
    private readonly Dictionary<Transform, Vector3> muzzleHomes = new Dictionary<Transform, Vector3>();
    private Vector3 previous;
    private float phase;
    public bool fixedAppearance;
    /// <summary>hole1..5 对应槽位的预制水印块（hole5 为 dog）。</summary>
    public Transform[] fixedParts;
    public Sprite[] trackFrames;
    public SpriteRenderer tracks;
    private struct Shot { public Transform part; public Vector3 home; public float time; }

    public Transform VisiblePart(Transform part)
    {
        if (!fixedAppearance || part == null || fixedParts == null) return part;
        Transform hole = part.parent;
        int id;
        // The hole number is parsed from the parent's name after "hole", so "hole3" maps to
        // fixedParts[2]. Non-numeric suffixes, 0, or numbers above the array length fall back to
        // the original part.
        if (hole != null && hole.name.StartsWith("hole") && int.TryParse(hole.name.Substring(4), out id) &&
            id > 0 && id <= fixedParts.Length && fixedParts[id - 1] != null)
        {
            return fixedParts[id - 1];
        }
        return part;
    }

    public void ApplyFixedAppearance()
    {
        if (!fixedAppearance) return;
        for (int i = 1; i <= 5; i++)
        {
            Transform h = transform.Find("hole" + i);
            if (h == null) continue;
            var renderers = h.GetComponentsInChildren<SpriteRenderer>(true);
            for (int j = 0; j < renderers.Length; j++) renderers[j].enabled = false;
        }
        if (fixedParts != null)
        {
            for (int i = 0; i < fixedParts.Length; i++)
            {
                if (fixedParts[i] == null) continue;
                fixedParts[i].gameObject.SetActive(true);
                SpriteRenderer r = fixedParts[i].GetComponent<SpriteRenderer>();
                if (r != null) r.enabled = true;
            }
        }
    }

    public Vector3 MuzzleWorld(Transform part)
    {
        part = VisiblePart(part);
        if (part == null) return transform.position;
        // A part with no children fires from its own position; otherwise its first child is
        // treated as the muzzle.
        if (part.childCount == 0) return part.position;
        Transform muzzle = part.GetChild(0);
        Vector3 home;
        // The first local position seen for each muzzle is remembered, so mirroring always starts
        // from the unflipped offset; otherwise every flipped call would negate an x that is
        // already negated.
        if (!muzzleHomes.TryGetValue(muzzle, out home))
        {
            home = muzzle.localPosition;
            muzzleHomes[muzzle] = home;
        }
        SpriteRenderer sr = part.GetComponent<SpriteRenderer>();
        muzzle.localPosition = new Vector3(sr != null && sr.flipX ? -home.x : home.x, home.y, home.z);
        return muzzle.position;
    }

    private void OnEnable()
    {
        previous = transform.position;
        ApplyFixedAppearance();
    }

    public void Fire(Transform part)
    {
        part = VisiblePart(part);
        if (part == null || !part.IsChildOf(transform)) return;
        // A part that is already recoiling is ignored, so repeated fire neither stacks offsets nor
        // records a displaced position as its home.
        for (int i = 0; i < shots.Count; i++) if (shots[i].part == part) return;
        shots.Add(new Shot { part = part, home = part.localPosition, time = 0f });
    }

    public void Step(float dt, float travel)
    {
        for (int i = shots.Count - 1; i >= 0; i--)
        {
            Shot shot = shots[i];
            shot.time += dt;
            if (shot.part == null) { shots.RemoveAt(i); continue; }
            if (shot.time >= ShotDuration || !shot.part.gameObject.activeInHierarchy)
            {
                shot.part.localPosition = shot.home;
                shots.RemoveAt(i);
                continue;
            }
            // t rises from 0 to 1 over the first 0.045 s, then falls linearly back to 0 at 0.22 s.
            // For example, at time 0.1325 t = 1 - 0.0875/0.175 = 0.5, giving half of
            // RecoilDistance.
            float t = shot.time < KickUp ? shot.time / KickUp : 1f - (shot.time - KickUp) / (ShotDuration - KickUp);
            SpriteRenderer sr = shot.part.GetComponent<SpriteRenderer>();
            // The recoil pushes along +x for an unflipped sprite and along -x when flipX is set.
            float direction = sr != null && sr.flipX ? -1f : 1f;
            shot.part.localPosition = shot.home + Vector3.right * direction * RecoilDistance * Mathf.Clamp01(t);
            shots[i] = shot;
        }
        if (tracks != null && trackFrames != null && trackFrames.Length > 0)
        {
            // Phase grows by distance times 180, so moving 0.01 units adds 1.8. The frame is the
            // truncated phase modulo the frame count, which means the tracks only animate while
            // the hull moves.
            phase += Mathf.Abs(travel) * PhaseScale;
            tracks.sprite = trackFrames[(int)phase % trackFrames.Length];
        }
    }

    private void LateUpdate()
    {
        ApplyFixedAppearance();
        Vector3 now = transform.position;
        float speed = Vector2.Distance(now, previous);
        // A jump of 0.5 units or more in a single frame counts as zero travel, so teleports do not
        // spin the tracks.
        Step(Time.deltaTime, speed < MaximumTravel ? speed : 0f);
        previous = now;
    }

    private void OnDisable()
    {
        // Parts are restored before the list is cleared; a part disabled mid-shot would otherwise
        // stay displaced.
        for (int i = 0; i < shots.Count; i++) if (shots[i].part != null) shots[i].part.localPosition = shots[i].home;
        shots.Clear();
        if (tracks != null && trackFrames != null && trackFrames.Length > 0) tracks.sprite = trackFrames[0];
    }
}
