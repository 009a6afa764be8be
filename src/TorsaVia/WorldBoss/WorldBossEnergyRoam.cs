/*
 * Makes a world-boss NPC wander one grid cell at a time around the point where Configure ran.
 * Configure stores the region, a liveness check and a random generator seeded from the identity
 * string, so equal identities make the same wander choices. Update alternates idle waits with
 * single-cell moves. Each move must stay within two steps of the anchor, land on a roam cell and
 * pass CanStep. MovingTalkTarget finds a roamer that is moving near a facing point.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossEnergyRoam : MonoBehaviour
    {
        WbEnergyRegion region;
        Func<bool> current;
        System.Random random;
        Vector3 from, destination, anchor;
        float nextStep;
        bool moving;
        Vector3 facing = Vector3.down;

        public void Configure(WbEnergyRegion value, string identity, Func<bool> stillCurrent)
        {
            region = value;
            current = stillCurrent;
            anchor = transform.position;
            unchecked
            {
                // 32-bit FNV-1a over the identity's characters; unchecked lets the multiply wrap,
                // and a null identity hashes as empty.
                var hash = 2166136261U;
                foreach (var character in identity ?? "") hash = (hash ^ character) * 16777619U;
                random = new System.Random((int)hash);
            }
            nextStep = Time.time + 1f;
        }

        public static GameObject MovingTalkTarget(Vector3 facePosition)
        {
            GameObject found = null;
            var best = float.MaxValue;
            // Searches a 0.2 radius on layer 7 and keeps the nearest moving roamer that also has
            // an energy-scene or prelude-shadow component; returns null when none qualifies.
            foreach (var hit in Physics2D.OverlapCircleAll(facePosition, .2f, 1 << 7))
            {
                var roam = hit.GetComponent<WorldBossEnergyRoam>();
                if (roam == null || !roam.moving || (roam.GetComponent<WorldBossEnergyScene>() == null
                    && roam.GetComponent<WorldBossPreludeShadow>() == null))
                    continue;
                var distance = ((Vector2)hit.transform.position - (Vector2)facePosition).sqrMagnitude;
                if (distance < best) { best = distance; found = hit.gameObject; }
            }
            return found;
        }

        public static bool CanStep(Transform map, GameObject self, Vector3 start, Vector3 target)
        {
            if (!WorldBossPlacement.SafeForNpc(map, target, self)) return false;
            var direction = (Vector2)(target - start);
            // Accepts only one cardinal unit step: (1, 0) passes, diagonal (1, 1) fails the sum
            // test and (0.5, 0) fails the length test.
            if (Mathf.Abs(direction.x) + Mathf.Abs(direction.y) > 1.01f || direction.sqrMagnitude < 0.99f) return false;
            // A 0.7 box swept one unit is blocked by any enabled non-trigger collider outside the
            // roamer's own hierarchy.
            foreach (var hit in Physics2D.BoxCastAll(start, new Vector2(.7f, .7f), 0, direction, 1))
                if (!hit.collider.isTrigger && hit.collider.enabled && !hit.transform.IsChildOf(self.transform)) return false;
            return true;
        }

        void Update()
        {
            var game = GameManager.GetInstance();
            if (region == null || random == null || current == null || !current()) return;
            if (game == null || game.isPause || game.BattleSceneBusy())
            {
                // Pausing mid-move snaps the roamer back to its starting cell rather than leaving
                // it between cells.
                if (moving) { transform.position = from; moving = false; }
                return;
            }
            if (moving)
            {
                WorldBossHunterVisual.Walk(GetComponentInChildren<SpriteRenderer>(), facing, true);
                // Moves at 2 units per second and snaps onto the destination once within 0.01.
                transform.position = Vector3.MoveTowards(transform.position, destination, Time.deltaTime * 2f);
                if ((transform.position - destination).sqrMagnitude < .0001f)
                {
                    transform.position = destination; moving = false;
                    WorldBossHunterVisual.Walk(GetComponentInChildren<SpriteRenderer>(), facing, false);
                }
                return;
            }
            if (Time.time < nextStep) return;
            // The next attempt is 1.5 to 3.5 seconds later, scheduled before validation, so a
            // rejected step still waits the full delay.
            nextStep = Time.time + 1.5f + (float)random.NextDouble() * 2f;
            Vector3[] directions = { Vector3.up, Vector3.right, Vector3.down, Vector3.left };
            var direction = directions[random.Next(4)];
            var target = transform.position + direction;
            // A Manhattan distance of at most 2 from the anchor confines the roamer to a diamond
            // of 13 cells.
            if (Mathf.Abs(target.x - anchor.x) + Mathf.Abs(target.y - anchor.y) > 2.01f) return;
            // Roam cells are in the parent map's local space, so the target is converted and
            // floored to a cell index first.
            var local = transform.parent.InverseTransformPoint(target);
            if (!region.Allows(Mathf.FloorToInt(local.x), Mathf.FloorToInt(local.y))
                || !CanStep(transform.parent, gameObject, transform.position, target)) return;
            from = transform.position; destination = target; facing = direction; moving = true;
        }
    }
}
