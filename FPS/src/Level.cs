using System.Collections.Generic;
using BoxCollider;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FPS
{
    /// <summary>
    /// The level: the model Level/Level, drawn lit and fogged under a plain sky of the fog colour,
    /// and the collision scene built from the same triangles, so what is seen is what is hit.
    /// </summary>
    class Level
    {
        private Model model;
        private Matrix[] modelTransforms;

        /// <summary>
        /// Every triangle of the level model in world space; ready once LoadContent returns.
        /// </summary>
        public CollisionScene LevelCollisionMask { get; private set; }

        /// <summary>
        /// Runs on the loading thread. Every part must use a BasicEffect and hold triangle lists.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            model = content.Load<Model>("Level/Level");
            modelTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(modelTransforms);

            List<Vector3> triangleVertices = new List<Vector3>();
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    AddTriangles(part, modelTransforms[mesh.ParentBone.Index], triangleVertices);

                    BasicEffect effect = (BasicEffect)part.Effect;
                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;
                    effect.FogEnabled = true;
                    effect.FogColor = GlobalSettings.FogColor;
                    effect.FogStart = GlobalSettings.FogStart;
                    effect.FogEnd = GlobalSettings.FogEnd;
                }
            }
            LevelCollisionMask = new CollisionScene(triangleVertices);
        }

        /// <summary>
        /// Appends the part's triangles, three vertices each, moved into world space by the
        /// part's bone. Indices count from the part's VertexOffset.
        /// </summary>
        private static void AddTriangles(ModelMeshPart part, Matrix transform, List<Vector3> triangleVertices)
        {
            int[] indices = new int[part.PrimitiveCount * 3];
            if (part.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
            {
                ushort[] shortIndices = new ushort[indices.Length];
                part.IndexBuffer.GetData(part.StartIndex * 2, shortIndices, 0, shortIndices.Length);
                for (int i = 0; i < indices.Length; i++)
                    indices[i] = shortIndices[i];
            }
            else
                part.IndexBuffer.GetData(part.StartIndex * 4, indices, 0, indices.Length);

            int vertexCount = 0;
            foreach (int index in indices)
                vertexCount = MathHelper.Max(vertexCount, index + 1);

            VertexDeclaration declaration = part.VertexBuffer.VertexDeclaration;
            int positionOffset = 0;
            foreach (VertexElement element in declaration.GetVertexElements())
                if (element.VertexElementUsage == VertexElementUsage.Position)
                    positionOffset = element.Offset;

            Vector3[] positions = new Vector3[vertexCount];
            part.VertexBuffer.GetData(part.VertexOffset * declaration.VertexStride + positionOffset, positions, 0, vertexCount, declaration.VertexStride);

            foreach (int index in indices)
                triangleVertices.Add(Vector3.Transform(positions[index], transform));
        }

        /// <summary>
        /// The level does not move or change; nothing to update.
        /// </summary>
        public void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// The first thing drawn each frame, in gameplay and behind the menus: the sky is the
        /// whole target cleared to the fog colour, so far geometry fades into it.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Matrix projection, Matrix view, Vector3 cameraPosition)
        {
            GraphicsDevice device = spriteBatch.GraphicsDevice;
            device.Clear(new Color(GlobalSettings.FogColor));
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World = modelTransforms[mesh.ParentBone.Index];
                    effect.View = view;
                    effect.Projection = projection;
                }
                mesh.Draw();
            }
        }
    }
}
