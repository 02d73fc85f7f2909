using Microsoft.Xna.Framework;

namespace FPS.Entities
{
    /// <summary>
    /// Where a player may enter the level. Rotation is a look direction: the camera looks along
    /// its negated X and Z.
    /// </summary>
    public class SpawnPoint : Entity
    {
        public SpawnPoint(Vector3 position, Vector3 rotation)
        {
            Position = position;
            Rotation = rotation;
        }
    }
}
