// Replacement for the BoxCollider collision library's CollisionScene.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BoxCollider
{
    /// <summary>
    /// The static level geometry as a list of world-space triangles, tested by brute force with a
    /// bounding-box prefilter. Segments and swept axis-aligned boxes report the first triangle
    /// they meet; distances are lengths along the segment in world units, not fractions.
    /// </summary>
    public class CollisionScene
    {
        /// <summary>
        /// Gap BoxMove leaves between a box and the surface that stopped it.
        /// </summary>
        private const float Skin = 0.005f;

        /// <summary>
        /// How far PointIntersect's point stays in front of the surface, so a segment starting
        /// there and leaving does not meet it again.
        /// </summary>
        private const float PointSkin = 0.001f;

        private struct Triangle
        {
            public Vector3 A, B, C, Normal;
            public BoundingBox Bounds;
        }

        private readonly List<Triangle> triangles = new List<Triangle>();

        /// <summary>
        /// Every three consecutive vertices are one triangle in world space; degenerate ones are
        /// dropped.
        /// </summary>
        public CollisionScene(IList<Vector3> triangleVertices)
        {
            for (int i = 0; i + 2 < triangleVertices.Count; i += 3)
            {
                Triangle t = new Triangle { A = triangleVertices[i], B = triangleVertices[i + 1], C = triangleVertices[i + 2] };
                Vector3 cross = Vector3.Cross(t.B - t.A, t.C - t.A);
                float length = cross.Length();
                if (length < 1e-8f)
                    continue;
                // Divided rather than normalized so a flat triangle's normal is exactly (0, ±1, 0).
                t.Normal = new Vector3(cross.X / length, cross.Y / length, cross.Z / length);
                t.Bounds = new BoundingBox(Vector3.Min(t.A, Vector3.Min(t.B, t.C)), Vector3.Max(t.A, Vector3.Max(t.B, t.C)));
                triangles.Add(t);
            }
        }

        /// <summary>
        /// The first triangle the segment from start to end meets (either face). distance is the
        /// length from start to point, point lies just in front of the surface, normal is the
        /// triangle's unit normal turned against the segment.
        /// </summary>
        public bool PointIntersect(Vector3 start, Vector3 end, out float distance, out Vector3 point, out Vector3 normal)
        {
            distance = 0f;
            point = Vector3.Zero;
            normal = Vector3.Zero;

            Vector3 d = end - start;
            BoundingBox span = new BoundingBox(Vector3.Min(start, end), Vector3.Max(start, end));
            float best = float.MaxValue;
            int hit = -1;
            for (int i = 0; i < triangles.Count; i++)
            {
                Triangle t = triangles[i];
                if (!t.Bounds.Intersects(span))
                    continue;
                float denom = Vector3.Dot(t.Normal, d);
                if (denom == 0f)
                    continue;
                float s = Vector3.Dot(t.Normal, t.A - start) / denom;
                if (s < 0f || s > 1f || s >= best)
                    continue;
                Vector3 q = start + d * s;
                if (Inside(t.A, t.B, q, t.Normal) && Inside(t.B, t.C, q, t.Normal) && Inside(t.C, t.A, q, t.Normal))
                {
                    best = s;
                    hit = i;
                }
            }
            if (hit < 0)
                return false;

            float length = d.Length();
            float back = Math.Min(PointSkin, best * length);
            distance = best * length - back;
            point = start + d * (distance / length);
            normal = Vector3.Dot(triangles[hit].Normal, d) < 0f ? triangles[hit].Normal : -triangles[hit].Normal;
            return true;
        }

        /// <summary>
        /// The first triangle the box meets when swept from start to end. distance is the length
        /// travelled until contact, point the box position at contact, normal the unit contact
        /// normal facing the box. A box that already overlaps a triangle meets it at distance 0
        /// only if it moves deeper into it. The refs are left alone when nothing is met.
        /// </summary>
        public bool BoxIntersect(CollisionBox box, Vector3 start, Vector3 end, ref float distance, ref Vector3 point, ref Vector3 normal)
        {
            float time;
            Vector3 contactNormal;
            if (!Sweep(box, start, end - start, out time, out contactNormal))
                return false;
            distance = time * (end - start).Length();
            point = start + (end - start) * time;
            normal = contactNormal;
            return true;
        }

        /// <summary>
        /// Moves the box from start towards end as far as it can, stopping Skin short of what it
        /// meets; the rest of the move is then split along the surface: the part along it is
        /// scaled by frictionFactor (1 slides fully, 0 stops), the part into it is reflected
        /// and scaled by bumpFactor (0 no bounce). That repeats at most recurseLevel times.
        /// </summary>
        public void BoxMove(CollisionBox box, Vector3 startPosition, Vector3 endPosition, float frictionFactor, float bumpFactor, uint recurseLevel, ref Vector3 finalPosition)
        {
            Vector3 position = startPosition;
            Vector3 move = endPosition - startPosition;
            for (uint i = 0; ; i++)
            {
                float time;
                Vector3 normal;
                if (!Sweep(box, position, move, out time, out normal))
                {
                    position += move;
                    break;
                }

                float length = move.Length();
                // Backing off Skin / cos along the path leaves a gap of Skin along the normal.
                float approach = -Vector3.Dot(move, normal) / length;
                float travel = Math.Max(0f, time * length - Skin / approach);
                position += move * (travel / length);
                if (i >= recurseLevel)
                    break;

                // What is left of the move (the backed-off part included, so none of the motion
                // along the surface is lost).
                Vector3 rest = move * (1f - travel / length);
                Vector3 into = normal * Vector3.Dot(rest, normal);
                move = (rest - into) * frictionFactor - into * bumpFactor;
            }
            finalPosition = position;
        }

        /// <summary>
        /// Whether q lies on the inner side of the edge from p0 to p1 (or on it, within rounding).
        /// </summary>
        private static bool Inside(Vector3 p0, Vector3 p1, Vector3 q, Vector3 normal)
        {
            Vector3 edge = p1 - p0;
            return Vector3.Dot(Vector3.Cross(edge, q - p0), normal) >= -1e-5f * edge.Length();
        }

        /// <summary>
        /// Sweeps the box at position along move against every triangle; time is the fraction of
        /// move at the first contact.
        /// </summary>
        private bool Sweep(CollisionBox box, Vector3 position, Vector3 move, out float time, out Vector3 normal)
        {
            time = float.MaxValue;
            normal = Vector3.Zero;
            Vector3 center = position + (box.Min + box.Max) * 0.5f;
            Vector3 half = (box.Max - box.Min) * 0.5f;
            BoundingBox span = new BoundingBox(Vector3.Min(center, center + move) - half - new Vector3(Skin),
                                               Vector3.Max(center, center + move) + half + new Vector3(Skin));
            for (int i = 0; i < triangles.Count; i++)
            {
                Triangle t = triangles[i];
                if (!t.Bounds.Intersects(span))
                    continue;
                float tTime;
                Vector3 tNormal;
                if (SweepTriangle(ref t, center, half, move, out tTime, out tNormal) && tTime < time)
                {
                    time = tTime;
                    normal = tNormal;
                }
            }
            return time <= 1f;
        }

        /// <summary>
        /// Separating-axis test of a box (centre, half extents) moving along move against one
        /// triangle. The box meets the triangle when its projections overlap on all 13 axes
        /// (the triangle's normal, the box's three axes, the nine box-edge × triangle-edge
        /// crosses) at once; contact is the latest entry over the axes, and that axis, turned
        /// against the move, is the normal. On ties the earlier axis wins, so flat ground gives
        /// the triangle's own normal.
        /// </summary>
        private static bool SweepTriangle(ref Triangle t, Vector3 center, Vector3 half, Vector3 move, out float time, out Vector3 normal)
        {
            time = 0f;
            normal = Vector3.Zero;
            float enter = float.MinValue, exit = float.MaxValue;
            float leastDepth = float.MaxValue;
            Vector3 leastAxis = Vector3.Zero;

            for (int i = 0; i < 13; i++)
            {
                Vector3 axis;
                if (i == 0)
                    axis = t.Normal;
                else if (i < 4)
                    axis = i == 1 ? Vector3.UnitX : i == 2 ? Vector3.UnitY : Vector3.UnitZ;
                else
                {
                    int k = i - 4;
                    Vector3 boxAxis = k / 3 == 0 ? Vector3.UnitX : k / 3 == 1 ? Vector3.UnitY : Vector3.UnitZ;
                    Vector3 edge = k % 3 == 0 ? t.B - t.A : k % 3 == 1 ? t.C - t.B : t.A - t.C;
                    axis = Vector3.Cross(boxAxis, edge);
                    float length = axis.Length();
                    if (length < 1e-6f * edge.Length())
                        continue;
                    axis /= length;
                }

                float c = Vector3.Dot(center, axis);
                float r = half.X * Math.Abs(axis.X) + half.Y * Math.Abs(axis.Y) + half.Z * Math.Abs(axis.Z);
                float p0 = Vector3.Dot(t.A, axis), p1 = Vector3.Dot(t.B, axis), p2 = Vector3.Dot(t.C, axis);
                float lo = Math.Min(p0, Math.Min(p1, p2)), hi = Math.Max(p0, Math.Max(p1, p2));

                // How far the box reaches past the triangle's low and high ends (overlap if both > 0).
                float below = c + r - lo;
                float above = hi - (c - r);
                float v = Vector3.Dot(move, axis);
                if (v == 0f)
                {
                    if (below <= 0f || above <= 0f)
                        return false;
                }
                else
                {
                    float t0 = v > 0f ? -below / v : above / v;
                    float t1 = v > 0f ? above / v : -below / v;
                    if (t0 > enter)
                    {
                        enter = t0;
                        normal = v > 0f ? -axis : axis;
                    }
                    if (t1 < exit)
                        exit = t1;
                    if (enter >= exit)
                        return false;
                }

                float depth = Math.Min(below, above);
                if (depth < leastDepth)
                {
                    leastDepth = depth;
                    leastAxis = below < above ? -axis : axis;
                }
            }

            if (enter > 1f || exit <= 0f)
                return false;
            if (enter >= 0f)
            {
                time = enter;
                return true;
            }

            // Already overlapping: blocked only when moving deeper along the shallowest axis.
            if (Vector3.Dot(move, leastAxis) >= 0f)
                return false;
            normal = leastAxis;
            return true;
        }
    }
}
