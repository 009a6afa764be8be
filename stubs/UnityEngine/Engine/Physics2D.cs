// Stand-in for UnityEngine's 2D physics: colliders (box, circle, polygon; tilemap colliders live with the Tilemaps),
// Rigidbody2D, RaycastHit2D, Collision2D, LayerMask and the Physics2D queries. Nothing is simulated (no forces,
// no movement); queries are answered from the colliders of the loaded scenes, their world shapes computed from
// the transform and the collider's size/offset/points. Trigger and collision messages (OnTriggerEnter2D ...) are
// found from overlapping shapes by Physics2D.UpdateContacts, which the frame loop calls after each fixed step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        Vector2 m_Offset;
        bool m_IsTrigger;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        /// <summary>World-space bounds of the collider's shape (z at the transform's depth).</summary>
        public Bounds bounds
        {
            get
            {
                var shapes = new List<Shape2D>();
                GetShapes(shapes, null);
                if (shapes.Count == 0) return new Bounds(transform.position, Vector3.zero);
                var r = shapes[0].Aabb;
                for (int i = 1; i < shapes.Count; i++) r = Geometry.Union(r, shapes[i].Aabb);
                return new Bounds(new Vector3(r.center.x, r.center.y, transform.position.z), new Vector3(r.width, r.height, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            var shapes = new List<Shape2D>();
            GetShapes(shapes, Rect.MinMaxRect(point.x, point.y, point.x, point.y));
            return shapes.Any(s => Geometry.ContainsPoint(s, point));
        }

        /// <summary>The collider's world shapes; region (world AABB) lets big colliders (tilemaps) return only nearby parts.</summary>
        internal virtual void GetShapes(List<Shape2D> shapes, Rect? region) { }

        internal Rigidbody2D attachedBody { get { return GetComponentInParent<Rigidbody2D>(true); } }
        internal bool Active { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        Vector2 m_Size = new Vector2(1f, 1f);
        BoxCollider2D() { }

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override void GetShapes(List<Shape2D> shapes, Rect? region)
        {
            shapes.Add(Shape2D.Polygon(Geometry.WorldRect(transform, offset, m_Size)));
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        float m_Radius = 0.5f;
        CircleCollider2D() { }

        internal override void GetShapes(List<Shape2D> shapes, Rect? region)
        {
            var s = transform.lossyScale;
            shapes.Add(Shape2D.Circle(transform.TransformPoint(offset), m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y))));
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        Vector2[] m_Points = new Vector2[0];
        PolygonCollider2D() { }

        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        internal override void GetShapes(List<Shape2D> shapes, Rect? region)
        {
            if (m_Points.Length < 3) return;
            var m = transform.localToWorldMatrix;
            var world = new Vector2[m_Points.Length];
            for (int i = 0; i < world.Length; i++) world[i] = m.MultiplyPoint3x4(m_Points[i] + offset);
            shapes.Add(Shape2D.Polygon(world));
        }
    }

    public sealed class Rigidbody2D : Component
    {
        Rigidbody2D() { }

        /// <summary>Moves the body (and its transform) to the position; no other body pushes back here.</summary>
        public void MovePosition(Vector2 position)
        {
            // The transform is set at once here, so the object is already at the new position on
            // the next line of the caller; in Unity, MovePosition moves the body there during the
            // next physics step instead.
            var p = transform.position;
            transform.position = new Vector3(position.x, position.y, p.z);
        }
    }

    public class Collision2D
    {
        readonly Collider2D m_Other;
        internal Collision2D(Collider2D other) { m_Other = other; }

        /// <summary>The other object in the collision.</summary>
        public GameObject gameObject { get { return m_Other != null ? m_Other.gameObject : null; } }
    }

    public struct RaycastHit2D
    {
        Collider2D m_Collider;
        internal float m_Fraction;
        internal RaycastHit2D(Collider2D collider, float fraction) { m_Collider = collider; m_Fraction = fraction; }

        public Collider2D collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public struct LayerMask
    {
        // The project's layer names, as its colliders and comparisons show them (Unity's built-in layers plus the
        // named layers the code asks for: Player = 3, TpSite = 10, TriggerObj = 15, InteractionTrigger = 21).
        static readonly string[] s_Names = BuildNames();
        static string[] BuildNames()
        {
            var names = new string[32];
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[3] = "Player";
            names[4] = "Water"; names[5] = "UI"; names[10] = "TpSite"; names[15] = "TriggerObj"; names[21] = "InteractionTrigger";
            return names;
        }

        public int value;
        public static int NameToLayer(string layerName) { return Array.IndexOf(s_Names, layerName); }
    }

    public static class Physics2D
    {
        /// <summary>Every layer but "Ignore Raycast" (Unity's Physics2D.DefaultRaycastLayers).</summary>
        const int DefaultRaycastLayers = ~(1 << 2);

        static List<Collider2D> Colliders(int layerMask)
        {
            var list = new List<Collider2D>();
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) list.Add(c);
            return list;
        }

        static List<Shape2D> ShapesOf(Collider2D c, Rect region)
        {
            var shapes = new List<Shape2D>();
            c.GetShapes(shapes, region);
            return shapes;
        }

        /// <summary>Transforms are read live here, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        public static Collider2D[] OverlapPointAll(Vector2 point) { return OverlapPointAll(point, DefaultRaycastLayers); }
        static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
        {
            var region = Rect.MinMaxRect(point.x, point.y, point.x, point.y);
            return Colliders(layerMask).Where(c => ShapesOf(c, region).Any(s => Geometry.ContainsPoint(s, point))).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, DefaultRaycastLayers); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            var region = Rect.MinMaxRect(point.x - radius, point.y - radius, point.x + radius, point.y + radius);
            return Colliders(layerMask).Where(c => ShapesOf(c, region).Any(s => Geometry.OverlapsCircle(s, point, radius))).ToArray();
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle) { return OverlapBoxAll(point, size, angle, DefaultRaycastLayers); }
        static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            var box = Geometry.Box(point, size, angle);
            var region = Shape2D.Polygon(box).Aabb;
            return Colliders(layerMask).Where(c => ShapesOf(c, region).Any(s => Geometry.OverlapsPolygon(s, box))).ToArray();
        }

        /// <summary>All colliders the ray meets, nearest first. A ray that starts inside a collider hits it at its origin,
        /// so a zero direction finds the colliders under the point.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
        static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            float len = direction.magnitude;
            var dir = len > 0f ? direction / len : Vector2.zero;
            foreach (var c in Colliders(layerMask))
            {
                float best = -1f;
                if (len == 0f)
                {
                    var region = Rect.MinMaxRect(origin.x, origin.y, origin.x, origin.y);
                    if (ShapesOf(c, region).Any(s => Geometry.ContainsPoint(s, origin))) best = 0f;
                }
                else
                {
                    var all = ShapesOf(c, Rect.MinMaxRect(float.MinValue, float.MinValue, float.MaxValue, float.MaxValue));
                    if (all.Count == 0) continue;
                    var extent = all.Select(s => s.Aabb).Aggregate(Geometry.Union);
                    // a finite segment long enough to cross the collider when the distance is unlimited
                    float reach = float.IsInfinity(distance)
                        ? (extent.center - origin).magnitude + extent.size.magnitude + 1f
                        : distance;
                    var end = origin + dir * reach;
                    var seg = Rect.MinMaxRect(Math.Min(origin.x, end.x), Math.Min(origin.y, end.y), Math.Max(origin.x, end.x), Math.Max(origin.y, end.y));
                    foreach (var s in ShapesOf(c, seg))
                    {
                        float t = Geometry.Raycast(s, origin, end);
                        if (t >= 0f && (best < 0f || t * reach < best)) best = t * reach;
                    }
                }
                if (best >= 0f) hits.Add(new RaycastHit2D(c, best));
            }
            return hits.OrderBy(h => h.m_Fraction).ToArray();
        }

        /// <summary>A box swept along the direction: each collider is hit at the first distance where the box touches it
        /// (found by stepping and then bisecting), nearest first.</summary>
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance)
        {
            var hits = new List<RaycastHit2D>();
            float len = direction.magnitude;
            var dir = len > 0f ? direction / len : Vector2.zero;
            // An unlimited distance is cut to 1000 units here, so colliders farther along the
            // sweep are never hit; Unity's BoxCastAll accepts an infinite distance and casts
            // without that limit.
            if (float.IsInfinity(distance)) distance = 1000f;
            float step = Math.Max(0.01f, Math.Min(Math.Abs(size.x), Math.Abs(size.y)) * 0.25f);
            var startBox = Geometry.Box(origin, size, angle);
            var endBox = Geometry.Box(origin + dir * distance, size, angle);
            var sweep = Geometry.Union(Shape2D.Polygon(startBox).Aabb, Shape2D.Polygon(endBox).Aabb);
            foreach (var c in Colliders(DefaultRaycastLayers))
            {
                var shapes = ShapesOf(c, sweep);
                if (shapes.Count == 0) continue;
                Func<float, bool> touches = d => shapes.Any(s => Geometry.OverlapsPolygon(s, Geometry.Box(origin + dir * d, size, angle)));
                float prev = 0f, hit = -1f;
                for (float d = 0f; ; d = Math.Min(distance, d + step))
                {
                    if (touches(d)) { hit = d; break; }
                    prev = d;
                    if (d >= distance || len == 0f) break;
                }
                if (hit < 0f) continue;
                if (hit > 0f)
                {
                    float lo = prev, hi = hit;
                    for (int i = 0; i < 20; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (touches(mid)) hi = mid; else lo = mid;
                    }
                    hit = hi;
                }
                hits.Add(new RaycastHit2D(c, hit));
            }
            return hits.OrderBy(h => h.m_Fraction).ToArray();
        }

        // ---- trigger and collision messages ----
        struct Contact
        {
            internal Collider2D a, b;
            internal bool trigger;
        }

        static readonly List<Contact> s_Contacts = new List<Contact>();

        /// <summary>Finds the pairs of overlapping colliders (one of them on a Rigidbody2D, as Unity requires) and sends
        /// OnTriggerEnter2D/Stay2D/Exit2D (when either is a trigger) or OnCollisionEnter2D/Stay2D/Exit2D to the scripts
        /// of both objects. Called by the frame loop after each fixed step.</summary>
        internal static void UpdateContacts()
        {
            var all = Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();
            var bodies = new Dictionary<Collider2D, Rigidbody2D>();
            var shapes = new Dictionary<Collider2D, List<Shape2D>>();
            var boxes = new Dictionary<Collider2D, Rect>();
            var everywhere = Rect.MinMaxRect(float.MinValue, float.MinValue, float.MaxValue, float.MaxValue);
            foreach (var c in all)
            {
                bodies[c] = c.attachedBody;
                if (c is Tilemaps.TilemapCollider2D && bodies[c] == null) continue;   // static tilemaps: only the cells near a body
                var list = ShapesOf(c, everywhere);
                shapes[c] = list;
                if (list.Count > 0) boxes[c] = list.Select(x => x.Aabb).Aggregate(Geometry.Union);
            }

            var now = new List<Contact>();
            foreach (var a in all)
            {
                var ra = bodies[a];
                if (ra == null || !boxes.TryGetValue(a, out var boxA)) continue;
                var sa = shapes[a];
                var region = Geometry.Inflate(boxA, 0.01f);
                foreach (var b in all)
                {
                    if (b == a || bodies[b] == ra) continue;
                    // a pair of two bodies is looked at once, from the collider with the lower id
                    if (bodies[b] != null && b.GetInstanceID() < a.GetInstanceID()) continue;
                    List<Shape2D> sb;
                    if (shapes.TryGetValue(b, out sb))
                    {
                        if (!boxes.TryGetValue(b, out var boxB) || !Geometry.AabbOverlap(region, boxB)) continue;
                    }
                    else sb = ShapesOf(b, region);
                    if (!sa.Any(x => sb.Any(y => Geometry.Overlaps(x, y)))) continue;
                    now.Add(new Contact { a = a, b = b, trigger = a.isTrigger || b.isTrigger });
                }
            }

            var before = new List<Contact>(s_Contacts);
            s_Contacts.Clear();
            s_Contacts.AddRange(now);
            foreach (var c in before)
                if (!now.Any(n => Same(n, c))) Send(c, "Exit2D");
            foreach (var c in now)
                Send(c, before.Any(o => Same(o, c)) ? "Stay2D" : "Enter2D");
        }

        static bool Same(Contact x, Contact y) { return x.a == y.a && x.b == y.b && x.trigger == y.trigger; }

        static void Send(Contact c, string phase)
        {
            string message = (c.trigger ? "OnTrigger" : "OnCollision") + phase;
            SendTo(c.a, c.b, message, c.trigger);
            SendTo(c.b, c.a, message, c.trigger);
        }

        static void SendTo(Collider2D self, Collider2D other, string message, bool trigger)
        {
            if (!Object.IsAlive(self) || self.gameObject == null) return;
            object arg = trigger ? (object)other : new Collision2D(other);
            var targets = new List<GameObject> { self.gameObject };
            var body = self.attachedBody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (var go in targets)
            {
                foreach (var mb in go.GetComponents<MonoBehaviour>())
                {
                    if (!Object.IsAlive(mb)) continue;
                    var m = Lifecycle.FindMethod(mb.GetType(), message);
                    if (m == null) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && !ps[0].ParameterType.IsInstanceOfType(arg)) continue;
                    try { m.Invoke(mb, ps.Length == 0 ? null : new[] { arg }); }
                    catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
                }
            }
        }
    }
}
