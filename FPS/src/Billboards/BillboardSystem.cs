/*
 * Draws a fixed set of camera-facing textured quads, one per position given at construction, from
 * a single vertex buffer, index buffer and effect. The constructor builds both buffers once.
 * updateIsVisible later rewrites one quad in the kept CPU-side vertex array and uploads the whole
 * array again to hide or show it. Draw and PreDraw bind the buffers, push the camera's matrices
 * and axes into the effect, and draw every quad either in one blended pass or in two alpha-tested
 * passes. Both then restore opaque blending and default depth state and unbind the buffers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FPS.Billboards
{
    public class BillboardSystem
    {
        /// <summary>
        /// Spherical uses the camera's own up axis; Cylindrical substitutes world up in
        /// setEffectParameters, so quads stay upright and only turn about the vertical.
        /// </summary>
        public enum BillboardMode { Cylindrical, Spherical }     

        GraphicsDevice graphicsDevice;
        Effect effect;
        VertexBuffer verts;
        IndexBuffer ints;
        /// <summary>
        /// CPU copy of the four vertices per billboard, kept after upload so updateIsVisible can
        /// edit one quad and send the array again.
        /// </summary>
        VertexPositionTexture[] particles;
        int[] indices;

        Texture2D texture;
        protected Texture2D dirtTexture;
        /// <summary>
        /// updateIsVisible reads these centres back to rebuild a quad, so the array must keep its
        /// length of nBillboards.
        /// </summary>
        Vector3[] particlePositions;

        Vector2 flow = new Vector2();
        int nBillboards;

        /// <summary>
        /// True selects a depth-writing pass for fully opaque pixels followed by a depth-read-only
        /// pass for the rest; false selects one blended pass with no alpha test and no depth
        /// writes.
        /// </summary>
        public bool EnsureOcclusion = true;
        public BillboardMode Mode = BillboardMode.Spherical;
        /// <summary>
        /// Full width and height of each quad; the effect receives half of it, e.g. (2, 4) is sent
        /// as (1, 2).
        /// </summary>
        public Vector2 billboardSize;        
        public Vector3 Color = new Vector3(1);
       
        public BillboardSystem(GraphicsDevice graphicsDevice, ContentManager content, Texture2D texture, Texture2D dirtTexture, Vector2 billboardSize, Vector3[] particlePositions)
        {
            // The billboard count is fixed here by the array length; a null array throws before
            // any buffer is made.
            this.nBillboards = particlePositions.Length;
            this.billboardSize = billboardSize;
            this.graphicsDevice = graphicsDevice;
            this.texture = texture;
            this.particlePositions = particlePositions;
            this.dirtTexture = dirtTexture;

            effect = content.Load<Effect>("Effects/BillboardEffect");

            generateParticles(particlePositions);
        }

        /// <summary>
        /// All four vertices of a billboard sit at the same centre and differ only in texture
        /// coordinate, so a quad gains area only if the effect spreads each corner out using that
        /// coordinate with Size, Up and Side.
        /// </summary>
        void generateParticles(Vector3[] particlePositions)
        {
            particles = new VertexPositionTexture[nBillboards * 4];
            indices = new int[nBillboards * 6];

            int i = 0;
            for (int index = 0; index < nBillboards * 4; index += 4)
            {
                // index / 4 maps the first vertex of each group back to its billboard, e.g. index
                // 8 belongs to billboard 2.
                Vector3 billboardPos = particlePositions[index / 4];

                particles[index] = new VertexPositionTexture(billboardPos, new Vector2(0, 0));
                particles[index + 1] = new VertexPositionTexture(billboardPos, new Vector2(0, 1));
                particles[index + 2] = new VertexPositionTexture(billboardPos, new Vector2(1, 1));
                particles[index + 3] = new VertexPositionTexture(billboardPos, new Vector2(1, 0));

                // Two triangles, corners 0-3-2 and 2-1-0, cover the quad; for billboard 1
                // (vertices 4 to 7) this writes 4, 7, 6, 6, 5, 4 into indices 6 to 11.
                indices[i++] = index;
                indices[i++] = index + 3;
                indices[i++] = index + 2;

                indices[i++] = index + 2;
                indices[i++] = index + 1;
                indices[i++] = index;
            }

            // Buffers are sized exactly to the arrays, which the draw calls rely on: 4 vertices
            // and 2 triangles per billboard.
            verts = new VertexBuffer(graphicsDevice, typeof(VertexPositionTexture), nBillboards * 4, BufferUsage.WriteOnly);
            verts.SetData<VertexPositionTexture>(particles);

            ints = new IndexBuffer(graphicsDevice, IndexElementSize.ThirtyTwoBits, nBillboards * 6, BufferUsage.WriteOnly);
            ints.SetData<int>(indices);
        }

        /// <summary>
        /// i must lie in 0 to nBillboards - 1; its quad starts at vertex i * 4, e.g. i = 3 edits
        /// vertices 12 to 15.
        /// </summary>
        public void updateIsVisible(int i, bool isVisible)
        {
            Vector3 billboardPos = particlePositions[i];
            int pos = i * 4; //4 vertice per billboard

            if (isVisible)
            {
                particles[pos] = new VertexPositionTexture(billboardPos, new Vector2(0, 0));
                particles[pos + 1] = new VertexPositionTexture(billboardPos, new Vector2(0, 1));
                particles[pos + 2] = new VertexPositionTexture(billboardPos, new Vector2(1, 1));
                particles[pos + 3] = new VertexPositionTexture(billboardPos, new Vector2(1, 0));
            }
            else
            {
                // Hiding keeps the centre but gives all four corners texture coordinate (0, 0), so
                // with corners spread by that coordinate the quad collapses to a zero-area point.
                particles[pos] = new VertexPositionTexture(billboardPos, new Vector2(0, 0));
                particles[pos + 1] = new VertexPositionTexture(billboardPos, new Vector2(0, 0));
                particles[pos + 2] = new VertexPositionTexture(billboardPos, new Vector2(0, 0));
                particles[pos + 3] = new VertexPositionTexture(billboardPos, new Vector2(0, 0));
            }

            // The whole array is uploaded, not only the four edited vertices, so each call
            // rewrites all nBillboards * 4 vertices.
            verts.SetData<VertexPositionTexture>(particles);
        }
        
        void setEffectParameters(Matrix View, Matrix Projection, Vector3 Up, Vector3 Right)
        {
            effect.Parameters["ParticleTexture"].SetValue(texture);
            effect.Parameters["DirtTexture"].SetValue(dirtTexture);
            effect.Parameters["View"].SetValue(View);
            effect.Parameters["Projection"].SetValue(Projection);
            effect.Parameters["Size"].SetValue(billboardSize / 2f);
            // Side always stays the camera's right vector; only Up changes with Mode.
            effect.Parameters["Up"].SetValue((Mode == BillboardMode.Spherical) ? Up : Vector3.Up);
            effect.Parameters["Side"].SetValue(Right);
            effect.Parameters["Color"].SetValue(Color);
        }

        public void Draw(GameTime gameTime, FPSCamera camera)
        {
            graphicsDevice.SetVertexBuffer(verts);
            graphicsDevice.Indices = ints;

            graphicsDevice.BlendState = BlendState.AlphaBlend;

            setEffectParameters(camera.ViewMatrix, camera.ProjectionMatrix, camera.Up, camera.Right);

            // The opaque pass writes depth so billboards hide one another by distance; the
            // remaining pixels are then blended against that depth without writing it, so soft
            // edges do not block what lies behind them.
            if (EnsureOcclusion)
            {
                drawOpaquePixels();
                drawTransparentPixels();
            }
            else
            {
                // Nothing writes depth here, so overlapping billboards blend in index order
                // regardless of distance.
                graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                effect.Parameters["AlphaTest"].SetValue(false);
                drawBillboards();
            }

            // Later drawing would otherwise inherit alpha blending and possibly a depth state with
            // writes off.
            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.DepthStencilState = DepthStencilState.Default;

            // clear
            graphicsDevice.SetVertexBuffer(null);
            graphicsDevice.Indices = null;
        }

        /// <summary>
        /// Same draws as Draw, except no depth-stencil state is set before drawing, so every pass
        /// uses the device's current one; it is reset to Default only afterwards.
        /// </summary>
        public void PreDraw(GameTime gameTime, FPSCamera camera)
        {
            graphicsDevice.SetVertexBuffer(verts);
            graphicsDevice.Indices = ints;

            graphicsDevice.BlendState = BlendState.AlphaBlend;

            setEffectParameters(camera.ViewMatrix, camera.ProjectionMatrix, camera.Up, camera.Right);

            if (EnsureOcclusion)
            {
                effect.Parameters["AlphaTest"].SetValue(true);
                effect.Parameters["AlphaTestGreater"].SetValue(true);
                effect.CurrentTechnique.Passes[0].Apply();

                graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4 * nBillboards, 0, nBillboards * 2);

                effect.Parameters["AlphaTest"].SetValue(true);
                effect.Parameters["AlphaTestGreater"].SetValue(false);
                effect.CurrentTechnique.Passes[0].Apply();

                graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4 * nBillboards, 0, nBillboards * 2);
            }
            else
            {
                effect.Parameters["AlphaTest"].SetValue(false);
                effect.CurrentTechnique.Passes[0].Apply();

                graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4 * nBillboards, 0, nBillboards * 2);
            }
            
            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.DepthStencilState = DepthStencilState.Default;

            // clear
            graphicsDevice.SetVertexBuffer(null);
            graphicsDevice.Indices = null;
        }
        
        void drawOpaquePixels()
        {
            //Enable depth buffer compare and write
            graphicsDevice.DepthStencilState = DepthStencilState.Default;

            //Only pixels with alpha = 1
            effect.Parameters["AlphaTest"].SetValue(true);
            effect.Parameters["AlphaTestGreater"].SetValue(true);

            drawBillboards();
        }

        void drawTransparentPixels()
        {
            //Enable depth buffer compare
            graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            //Only pixels with alpha != 1
            effect.Parameters["AlphaTest"].SetValue(true);
            effect.Parameters["AlphaTestGreater"].SetValue(false);

            drawBillboards();
        }

        /// <summary>
        /// Draws all nBillboards * 2 triangles from vertex 0; the caller must already have bound
        /// verts and ints and set the effect parameters.
        /// </summary>
        void drawBillboards()
        {
            //Apply effect and draw
            effect.CurrentTechnique.Passes[0].Apply();
            graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4 * nBillboards, 0, nBillboards * 2);
        }
    }
}
