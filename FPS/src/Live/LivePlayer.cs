/*
 * Plain data for one networked player; Id starts at -1 and Score at 0.
 */
using Microsoft.Xna.Framework;

namespace FPS.Live
{
    class LivePlayer
    {
        public int Score = 0;    
        public int Id = -1;
        public float Rotation;
        public Vector3 LookAt;
        public Vector2 ThumbstickLeft;
        public bool isDead = false;
    }
}
