// Part of the engine stand-in: 2D shape tests (polygons and circles in world space) behind the Physics2D queries,
// and the world bounds of transformed local bounds used by renderers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A collider's world shape: a polygon (any simple polygon, corners in order) or a circle.</summary>
    internal struct Shape2D
    {
        internal Vector2[] poly;
        internal Vector2 center;
        internal float radius;

        internal static Shape2D Polygon(Vector2[] corners) { return new Shape2D { poly = corners }; }
        internal static Shape2D Circle(Vector2 c, float r) { return new Shape2D { center = c, radius = r }; }

        internal Rect Aabb
        {
            get
            {
                if (poly == null) return Rect.MinMaxRect(center.x - radius, center.y - radius, center.x + radius, center.y + radius);
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                foreach (var p in poly)
                {
                    x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y);
                    x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
                }
                return poly.Length == 0 ? new Rect(0f, 0f, 0f, 0f) : Rect.MinMaxRect(x0, y0, x1, y1);
            }
        }
    }

    internal static class Geometry
    {
        const float Eps = 1e-5f;

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds b)
        {
            var min = b.min;
            var max = b.max;
            Vector3 lo = default, hi = default;
            for (int i = 0; i < 8; i++)
            {
                var p = m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
                lo = i == 0 ? p : Vector3.Min(lo, p);
                hi = i == 0 ? p : Vector3.Max(hi, p);
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        /// <summary>A local rectangle (center, size) carried into world space by a transform.</summary>
        internal static Vector2[] WorldRect(Transform t, Vector2 center, Vector2 size)
        {
            var m = t.localToWorldMatrix;
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            return new Vector2[]
            {
                m.MultiplyPoint3x4(new Vector3(center.x - hx, center.y - hy, 0f)),
                m.MultiplyPoint3x4(new Vector3(center.x + hx, center.y - hy, 0f)),
                m.MultiplyPoint3x4(new Vector3(center.x + hx, center.y + hy, 0f)),
                m.MultiplyPoint3x4(new Vector3(center.x - hx, center.y + hy, 0f)),
            };
        }

        /// <summary>A box in world space (center, size, rotation in degrees), as Physics2D box queries take it.</summary>
        internal static Vector2[] Box(Vector2 center, Vector2 size, float angle)
        {
            float rad = angle * (float)Math.PI / 180f, c = (float)Math.Cos(rad), s = (float)Math.Sin(rad);
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            var corners = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                float x = i == 1 || i == 2 ? hx : -hx, y = i >= 2 ? hy : -hy;
                corners[i] = new Vector2(center.x + x * c - y * s, center.y + x * s + y * c);
            }
            return corners;
        }

        static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        static float SegmentPointDistance(Vector2 a, Vector2 b, Vector2 p)
        {
            var ab = b - a;
            float len2 = ab.x * ab.x + ab.y * ab.y;
            float t = len2 > 0f ? Mathf.Clamp01(((p.x - a.x) * ab.x + (p.y - a.y) * ab.y) / len2) : 0f;
            var d = a + ab * t - p;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y);
        }

        /// <summary>Where segment p0-p1 meets segment q0-q1, as a fraction along p (or -1).</summary>
        static float SegmentHit(Vector2 p0, Vector2 p1, Vector2 q0, Vector2 q1)
        {
            var r = p1 - p0;
            var s = q1 - q0;
            float denom = Cross(r, s);
            var qp = q0 - p0;
            if (Math.Abs(denom) < 1e-12f)
            {
                // parallel: collinear overlap counts at the first shared point
                if (Math.Abs(Cross(qp, r)) > Eps) return -1f;
                float rr = r.x * r.x + r.y * r.y;
                if (rr <= 0f) return SegmentPointDistance(q0, q1, p0) <= Eps ? 0f : -1f;
                float t0 = (qp.x * r.x + qp.y * r.y) / rr, t1 = ((q1 - p0).x * r.x + (q1 - p0).y * r.y) / rr;
                float lo = Math.Min(t0, t1), hi = Math.Max(t0, t1);
                if (hi < 0f || lo > 1f) return -1f;
                return Math.Max(0f, lo);
            }
            float t = Cross(qp, s) / denom, u = Cross(qp, r) / denom;
            return t >= -Eps && t <= 1f + Eps && u >= -Eps && u <= 1f + Eps ? Mathf.Clamp01(t) : -1f;
        }

        internal static bool PointInPolygon(Vector2[] poly, Vector2 p)
        {
            if (poly.Length < 3) return false;
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                if (SegmentPointDistance(poly[j], poly[i], p) <= Eps) return true;
                if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                    p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            }
            return inside;
        }

        internal static bool ContainsPoint(Shape2D s, Vector2 p)
        {
            if (s.poly == null) return (p - s.center).sqrMagnitude <= s.radius * s.radius + Eps;
            return PointInPolygon(s.poly, p);
        }

        internal static bool OverlapsCircle(Shape2D s, Vector2 c, float r)
        {
            if (s.poly == null) return (c - s.center).magnitude <= s.radius + r + Eps;
            if (PointInPolygon(s.poly, c)) return true;
            for (int i = 0, j = s.poly.Length - 1; i < s.poly.Length; j = i++)
                if (SegmentPointDistance(s.poly[j], s.poly[i], c) <= r + Eps) return true;
            return false;
        }

        internal static bool OverlapsPolygon(Shape2D s, Vector2[] poly)
        {
            if (poly.Length == 0) return false;
            if (s.poly == null) return OverlapsCircle(Shape2D.Polygon(poly), s.center, s.radius);
            if (s.poly.Length == 0) return false;
            if (PointInPolygon(poly, s.poly[0]) || PointInPolygon(s.poly, poly[0])) return true;
            for (int i = 0, j = s.poly.Length - 1; i < s.poly.Length; j = i++)
                for (int k = 0, l = poly.Length - 1; k < poly.Length; l = k++)
                    if (SegmentHit(s.poly[j], s.poly[i], poly[l], poly[k]) >= 0f) return true;
            return false;
        }

        internal static bool Overlaps(Shape2D a, Shape2D b)
        {
            if (b.poly == null) return OverlapsCircle(a, b.center, b.radius);
            return OverlapsPolygon(a, b.poly);
        }

        /// <summary>The fraction along a-b where the segment first touches the shape (0 when a is inside), or -1.</summary>
        internal static float Raycast(Shape2D s, Vector2 a, Vector2 b)
        {
            if (ContainsPoint(s, a)) return 0f;
            if (s.poly == null)
            {
                var d = b - a;
                var f = a - s.center;
                float qa = d.x * d.x + d.y * d.y, qb = 2f * (f.x * d.x + f.y * d.y), qc = f.x * f.x + f.y * f.y - s.radius * s.radius;
                if (qa <= 0f) return -1f;
                float disc = qb * qb - 4f * qa * qc;
                if (disc < 0f) return -1f;
                float t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                return t >= 0f && t <= 1f ? t : -1f;
            }
            float best = -1f;
            for (int i = 0, j = s.poly.Length - 1; i < s.poly.Length; j = i++)
            {
                float t = SegmentHit(a, b, s.poly[j], s.poly[i]);
                if (t >= 0f && (best < 0f || t < best)) best = t;
            }
            return best;
        }

        internal static Rect Union(Rect a, Rect b)
        {
            return Rect.MinMaxRect(Math.Min(a.xMin, b.xMin), Math.Min(a.yMin, b.yMin), Math.Max(a.xMax, b.xMax), Math.Max(a.yMax, b.yMax));
        }

        internal static bool AabbOverlap(Rect a, Rect b)
        {
            return a.xMin <= b.xMax + Eps && b.xMin <= a.xMax + Eps && a.yMin <= b.yMax + Eps && b.yMin <= a.yMax + Eps;
        }

        internal static Rect Inflate(Rect r, float d)
        {
            return Rect.MinMaxRect(r.xMin - d, r.yMin - d, r.xMax + d, r.yMax + d);
        }
    }
}
