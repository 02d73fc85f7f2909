/*
 * Player options with defaults: non-inverted look, rumble and music on, aim speed 1.
 */
namespace FPS
{
    public class GameSettings
    {
        public bool isInverted = false;
        public bool Rumble = true;
        public bool Music = true;

        public int AimSpeed = 1;
    }
}
