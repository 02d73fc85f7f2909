using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FPS.Entities
{
    /// <summary>
    /// A model placed by Position, Rotation (pitch, yaw, roll in X, Y, Z) and Scale, drawn lit and
    /// faded by Alpha. Draws without a camera argument use the gameplay camera.
    /// </summary>
    public class ModelEntity : Entity
    {
        private string assetName;
        private Model model;
        private Matrix[] modelTransforms;

        /// <summary>
        /// Rebuilt by Update when asked; identity until then.
        /// </summary>
        public Matrix worldMatrix { get; private set; }

        /// <summary>
        /// 1 is opaque, 0 invisible.
        /// </summary>
        public float Alpha { get; set; }

        public ModelEntity(string assetName)
        {
            this.assetName = assetName;
            worldMatrix = Matrix.Identity;
            Alpha = 1f;
        }

        /// <summary>
        /// The content manager hands every entity of the same asset the same Model, so only the
        /// effects' lights are set here; matrices and alpha are set at each draw.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            model = content.Load<Model>(assetName);
            modelTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(modelTransforms);

            foreach (ModelMesh mesh in model.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    if (part.Effect is BasicEffect)
                        ((BasicEffect)part.Effect).EnableDefaultLighting();
        }

        /// <summary>
        /// With updateWorld false the world matrix keeps its last value.
        /// </summary>
        public void Update(GameTime gameTime, bool updateWorld)
        {
            if (!updateWorld)
                return;
            // Scale, then rotate, then translate, as BasicModel does.
            worldMatrix = Matrix.CreateScale(Scale) * Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z) * Matrix.CreateTranslation(Position);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            DrawModel(worldMatrix, Main.FPSCamera.ViewMatrix, Main.FPSCamera.ProjectionMatrix);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Matrix view, Matrix projection)
        {
            DrawModel(worldMatrix, view, projection);
        }

        /// <summary>
        /// Draws the model with its own space taken as the given bone's world transform, seen from
        /// the gameplay camera; the entity's position, rotation and scale are not used.
        /// </summary>
        public void DrawModelAttachedToBone(Matrix bone)
        {
            DrawModel(bone, Main.FPSCamera.ViewMatrix, Main.FPSCamera.ProjectionMatrix);
        }

        /// <summary>
        /// Any effect with matrices is placed; a BasicEffect also takes Alpha. The blend state is
        /// alpha blending for the draw (BasicEffect writes premultiplied colour) and put back after.
        /// </summary>
        private void DrawModel(Matrix world, Matrix view, Matrix projection)
        {
            if (Alpha <= 0f)
                return;

            GraphicsDevice device = Main.Graphics.GraphicsDevice;
            BlendState blendState = device.BlendState;
            device.BlendState = BlendState.AlphaBlend;

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    IEffectMatrices matrices = effect as IEffectMatrices;
                    if (matrices != null)
                    {
                        matrices.World = modelTransforms[mesh.ParentBone.Index] * world;
                        matrices.View = view;
                        matrices.Projection = projection;
                    }
                    BasicEffect basicEffect = effect as BasicEffect;
                    if (basicEffect != null)
                        basicEffect.Alpha = Alpha;
                }
                mesh.Draw();
            }

            device.BlendState = blendState;
        }
    }
}
