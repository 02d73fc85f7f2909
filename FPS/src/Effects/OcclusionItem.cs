using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace FPS.Effects
{
    /// <summary>
    /// Tells whether a light's position can be seen: it counts as occluded when it lies outside
    /// the camera's view frustum. Used only by LightBulbModels, which nothing constructs.
    /// </summary>
    class OcclusionItem
    {
        public bool isOccluded { get; private set; }

        /// <summary>
        /// The frustum test needs no content.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
        }

        public void Draw(GameTime gameTime, Vector3 position, FPSCamera camera)
        {
            BoundingFrustum frustum = new BoundingFrustum(camera.ViewMatrix * camera.ProjectionMatrix);
            isOccluded = frustum.Contains(position) == ContainmentType.Disjoint;
        }
    }
}
