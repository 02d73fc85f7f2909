/*
 * Plain data for powerups placed in a 3D scene: a list of entries, each pairing a kind with a
 * position and rotation, with no behavior or checks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
namespace Powerups
{
    public class Powerups
    {

        /// <summary>
        /// Starts empty, so entries can be added right away.
        /// </summary>
        public List<PowerupEntity> PowerupEntities = new List<PowerupEntity>();
    }
    public class PowerupEntity
    {
        public powerupType PowerupType;

        public Vector3 Position;
        public Vector3 Rotation;

        /// <summary>
        /// Leaves PowerupType at GodMode, the enum's zero value, and both vectors at zero.
        /// </summary>
        public PowerupEntity()
        {

        }
        public PowerupEntity(powerupType type, Vector3 pos, Vector3 rot)
        {
            PowerupType = type;
            Position = pos;
            Rotation = rot;
        }
    }
    /// <summary>
    /// Members are numbered from zero in declaration order, so reordering them changes any stored
    /// numeric values.
    /// </summary>
    public enum powerupType
    {
        GodMode,
        Health,
        Shotgun,
        Chaingun,
        SpeedBoost,
        RapidFire,
        Ammo,
        SpawnPoint,
        Crossbow,
        RocketLaunchcher,
    }
}
