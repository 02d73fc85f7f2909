/*
 * Holds an object's position, rotation, visibility flag and scale, with scale starting at one.
 */
using Microsoft.Xna.Framework;

namespace FPS.Entities
{
    public class Entity
    {
        public Vector3 Position;
        public Vector3 Rotation;
        public bool isVisible;
        public float Scale = 1;
    }
}
