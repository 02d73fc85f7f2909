using System;
using Microsoft.Xna.Framework;

namespace LGSE.Helpers
{
    /// <summary>
    /// A position between 0 and 1 moved at a rate of one full sweep per given time, stopping exactly
    /// at the ends, so callers can test TransitionPosition == 0 or == 1.
    /// </summary>
    public class FadeTimer
    {
        /// <summary>
        /// Direction of the next PulseTransition step: +1 up, -1 down.
        /// </summary>
        int pulseDirection = 1;

        public float TransitionPosition { get; set; }

        /// <summary>
        /// Moves toward 1 while transitionOn, toward 0 otherwise.
        /// </summary>
        public void UpdateTransition(GameTime gameTime, TimeSpan time, bool transitionOn)
        {
            UpdateTransition(gameTime, time, transitionOn ? 1 : -1);
        }

        /// <summary>
        /// Moves toward 1 for a positive direction, toward 0 for a negative one.
        /// </summary>
        public void UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            Step(gameTime.ElapsedGameTime, time, direction);
        }

        /// <summary>
        /// Moves back and forth between 0 and 1, turning at each end.
        /// </summary>
        public void PulseTransition(GameTime gameTime, TimeSpan time)
        {
            PulseTransition(gameTime.ElapsedGameTime, time);
        }

        /// <summary>
        /// As the other overload, with the elapsed time given directly (a scaled time runs the pulse
        /// faster or slower).
        /// </summary>
        public void PulseTransition(TimeSpan elapsed, TimeSpan time)
        {
            if (!Step(elapsed, time, pulseDirection))
            {
                pulseDirection = -pulseDirection;
            }
        }

        /// <summary>
        /// Moves the position by elapsed/time in the direction and clamps it; false once it rests at
        /// the end it was moving toward.
        /// </summary>
        bool Step(TimeSpan elapsed, TimeSpan time, int direction)
        {
            float delta = time == TimeSpan.Zero ? 1f : (float)(elapsed.TotalMilliseconds / time.TotalMilliseconds);
            TransitionPosition += delta * Math.Sign(direction);

            if (TransitionPosition <= 0 && direction < 0)
            {
                TransitionPosition = 0;
                return false;
            }
            if (TransitionPosition >= 1 && direction > 0)
            {
                TransitionPosition = 1;
                return false;
            }
            TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
            return true;
        }
    }
}
