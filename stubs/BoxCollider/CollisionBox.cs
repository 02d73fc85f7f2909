// Replacement for the BoxCollider collision library's CollisionBox.
using Microsoft.Xna.Framework;

namespace BoxCollider
{
    /// <summary>
    /// An axis-aligned box given as offsets around a position: it spans position + Min to
    /// position + Max.
    /// </summary>
    public class CollisionBox
    {
        internal readonly Vector3 Min;
        internal readonly Vector3 Max;

        public CollisionBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }
    }
}
