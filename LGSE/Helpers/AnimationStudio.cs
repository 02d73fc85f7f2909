using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace LGSE.Helpers
{
    /// <summary>
    /// How a camera path segment eases between its keys.
    /// </summary>
    public enum AnimCurve
    {
        /// <summary>
        /// Starts and ends slowly (smooth step).
        /// </summary>
        Smooth
    }

    /// <summary>
    /// A camera path of keyed segments played one after another, each moving the position and the
    /// look vector from its start keys to its end keys. At the end of the path it stops, or with
    /// isReverseLooping it plays back to the start and forward again.
    /// </summary>
    public class AnimationStudio
    {
        /// <summary>
        /// One segment of the path.
        /// </summary>
        class Segment
        {
            public float Duration;
            public AnimCurve Curve;
            public Vector3 StartPosition, EndPosition, StartLook, EndLook;
        }

        List<Segment> segments = new List<Segment>();
        float totalDuration;

        /// <summary>
        /// Seconds into the path; runs backward while direction is -1.
        /// </summary>
        float time;
        int direction = 1;

        public bool isReverseLooping { get; set; }

        public int Count
        {
            get { return segments.Count; }
        }

        /// <summary>
        /// Appends a segment lasting duration seconds.
        /// </summary>
        public void Add(float duration, AnimCurve curve, Vector3 startPosition, Vector3 endPosition, Vector3 startLook, Vector3 endLook)
        {
            segments.Add(new Segment
            {
                Duration = duration,
                Curve = curve,
                StartPosition = startPosition,
                EndPosition = endPosition,
                StartLook = startLook,
                EndLook = endLook
            });
            totalDuration += duration;
        }

        /// <summary>
        /// Advances the path by the frame's time and writes the position and look it has reached.
        /// </summary>
        public void Update(GameTime gameTime, ref Vector3 position, ref Vector3 look)
        {
            if (segments.Count == 0)
            {
                return;
            }

            time += (float)gameTime.ElapsedGameTime.TotalSeconds * direction;
            if (time >= totalDuration)
            {
                if (isReverseLooping)
                {
                    time = MathHelper.Max(0, 2 * totalDuration - time);
                    direction = -1;
                }
                else
                {
                    time = totalDuration;
                }
            }
            else if (time <= 0)
            {
                time = MathHelper.Min(totalDuration, -time);
                direction = 1;
            }

            // Find the segment holding the time; the last one also takes the very end.
            float start = 0;
            int index = 0;
            while (index < segments.Count - 1 && time >= start + segments[index].Duration)
            {
                start += segments[index].Duration;
                index++;
            }
            Segment segment = segments[index];

            float amount = segment.Duration > 0 ? MathHelper.Clamp((time - start) / segment.Duration, 0, 1) : 1;
            if (segment.Curve == AnimCurve.Smooth)
            {
                amount = MathHelper.SmoothStep(0, 1, amount);
            }

            position = Vector3.Lerp(segment.StartPosition, segment.EndPosition, amount);
            look = Vector3.Lerp(segment.StartLook, segment.EndLook, amount);
        }
    }
}
