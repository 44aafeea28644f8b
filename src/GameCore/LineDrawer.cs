/*
 * Draws a polyline with a particle system. SetLinePoints offsets the given points, subdivides each
 * segment, and sizes the emitter to one particle per resulting point. Each frame, UpdateParticles
 * pins particle i onto point i with that point's color.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static GameCore.LocalizationExtension;

namespace GameCore
{
    public struct LineDrawerPoint
    {
        public Vector3 position;
        public Color color;

        public LineDrawerPoint Clone()
        {
            return (LineDrawerPoint)this.MemberwiseClone();
        }
    }

    public class LineDrawer : ParticleController
    {
        public int iterationCount = 3;
        private LineDrawerPoint[] points;
        public Vector3 offset;

        protected override void UpdateParticles(ParticleSystem.Particle[] particles, int particleCount)
        {
            if ((points?.Length ?? 0) == 0) return;

            var count = Mathf.Min(points?.Length ?? 0, particleCount);
            for (var i = 0; i < count; i++)
            {
                var particle = particles[i];
                var point = points[i];
                // The offset is already in the points, added by SetLinePoints.
                particle.position = point.position;
                particle.startColor = point.color;
                // Lifetime is kept just past one frame, so particles refreshed every frame
                // persist, while any beyond the current point count expire on their own.
                particle.remainingLifetime = Time.deltaTime + 0.1f;
                particles[i] = particle;
            }
        }

        public void Clear()
        {
            SetLinePoints(null);
        }

        public void SetLinePoints(LineDrawerPoint[] points)
        {
            if (points == null) points = new LineDrawerPoint[0];

            for (int i = 0; i < points.Length; i++)
            {
                // Works by reference, so the caller's array elements are shifted by offset in
                // place.
                ref var point = ref points[i];
                point.position += offset;
            }

            // With n points and an iterationCount of c this yields (n-1)*c points; a single point
            // or none gives an empty line.
            points = SplitLine(points, iterationCount).ToArray();

            this.points = points;
            ps.emission.Do(x => x.rateOverTime = (points?.Length).Value);
            ps.main.Do(x => x.maxParticles = (points?.Length).Value);
            ps.Simulate(0);
        }

        private static IEnumerable<LineDrawerPoint> SplitLine(LineDrawerPoint[] points, int count)
        {
            for (int i = 0; i < points.Length - 1; i++)
            {
                var start = points[i];
                var end = points[i + 1];

                foreach (var e in SplitLine(start, end, count))
                {
                    yield return e;
                }
            }
        }

        private static IEnumerable<LineDrawerPoint> SplitLine(LineDrawerPoint start, LineDrawerPoint end, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var newValue = start.Clone();
                // t runs 0, 1/c, up to (c-1)/c, so each segment's end point is left to the next
                // segment and the line's very last point is never emitted. Each copy keeps the
                // start point's color.
                newValue.position = Vector3.Lerp(start.position, end.position, (float)i / (float)count);
                yield return newValue;
            }
        }
    }
}
