using Microsoft.Xna.Framework;

namespace FPS
{
    /// <summary>
    /// Matrix helpers shared by the guns, darts and the position packets.
    /// </summary>
    static class GameOptions
    {
        /// <summary>
        /// Euler angles of a matrix's rotation, as LIVE computes them: X is the heading (about Y),
        /// Y the bank (about X), Z the attitude (about Z), in radians.
        /// </summary>
        public static Vector3 GetMatrixRotation(ref Matrix matrix)
        {
            Vector3 scale;
            Quaternion orientation;
            Vector3 translation;

            matrix.Decompose(out scale, out orientation, out translation);
            return Main.Live.QuaternionToEuler(orientation);
        }
    }
}
