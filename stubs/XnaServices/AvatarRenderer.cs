// Stands in for XNA 4.0's AvatarRenderer and AvatarRendererState (Microsoft.Xna.Framework.GamerServices).
// The Xbox drew the profile's avatar; this stand-in has its own plain humanoid skeleton of 71 bones and
// draws the posed skeleton as coloured boxes (limbs, a head with eyes and mouth) so a player can be seen.
// The GraphicsDevice is the running Game's (its IGraphicsDeviceService), found at the first Draw.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarRendererState
    {
        Ready,
    }

    /// <summary>
    /// Draws one avatar. A bone's world matrix is BoneTransforms[i] * BindPose[i] * (the parent's world
    /// matrix, or World for the root). The figure faces -Z, its right hand towards +X, its feet at the
    /// origin and the top of its head at the description's Height.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        const float StandardHeight = 1.75f;
        const int Head = 19;
        const int EyeLeft = 22, EyeRight = 23, LipUpper = 28, LipLower = 29;
        const int Skin = 0, Shirt = 1, Trousers = 2, Shoes = 3;

        /// <summary>
        /// The skeleton for a 1.75 high avatar: parent, offset from the parent (bind pose), thickness of
        /// the box drawn from the parent to the bone (0: none) and its colour. Parents come first.
        /// </summary>
        static readonly (int Parent, Vector3 Offset, float Radius, int Part)[] skeleton =
        {
            (-1, new Vector3(0, 0.95f, 0), 0, Trousers),            // 0 root (pelvis)
            (0, new Vector3(0, 0.10f, 0), 0.13f, Shirt),            // 1 back lower
            (0, new Vector3(-0.10f, -0.05f, 0), 0.08f, Trousers),   // 2 hip left
            (0, new Vector3(0.10f, -0.05f, 0), 0.08f, Trousers),    // 3 hip right
            (1, new Vector3(0, 0.25f, 0), 0.15f, Shirt),            // 4 back upper
            (2, new Vector3(0, -0.42f, 0), 0.07f, Trousers),        // 5 knee left
            (3, new Vector3(0, -0.42f, 0), 0.07f, Trousers),        // 6 knee right
            (4, new Vector3(-0.05f, 0.12f, 0), 0.07f, Shirt),       // 7 clavicle left
            (4, new Vector3(0.05f, 0.12f, 0), 0.07f, Shirt),        // 8 clavicle right
            (5, new Vector3(0, -0.40f, 0), 0.055f, Trousers),       // 9 ankle left
            (6, new Vector3(0, -0.40f, 0), 0.055f, Trousers),       // 10 ankle right
            (7, new Vector3(-0.14f, -0.02f, 0), 0.06f, Shirt),      // 11 shoulder left
            (8, new Vector3(0.14f, -0.02f, 0), 0.06f, Shirt),       // 12 shoulder right
            (9, new Vector3(0, -0.05f, -0.14f), 0.04f, Shoes),      // 13 toe left
            (10, new Vector3(0, -0.05f, -0.14f), 0.04f, Shoes),     // 14 toe right
            (11, new Vector3(-0.02f, -0.28f, 0), 0.05f, Shirt),     // 15 elbow left
            (12, new Vector3(0.02f, -0.28f, 0), 0.05f, Shirt),      // 16 elbow right
            (4, new Vector3(0, 0.15f, 0), 0.05f, Skin),             // 17 neck
            (15, new Vector3(0, -0.25f, -0.02f), 0.04f, Skin),      // 18 wrist left
            (17, new Vector3(0, 0.09f, 0), 0.045f, Skin),           // 19 head (its box is drawn apart)
            (16, new Vector3(0, -0.25f, -0.02f), 0.04f, Skin),      // 20 wrist right
            (19, new Vector3(0, 0.03f, -0.04f), 0, Skin),           // 21 jaw
            (19, new Vector3(-0.035f, 0.12f, -0.11f), 0, Skin),     // 22 eye left
            (19, new Vector3(0.035f, 0.12f, -0.11f), 0, Skin),      // 23 eye right
            (22, new Vector3(0, 0.01f, 0), 0, Skin),                // 24 eyelid left
            (23, new Vector3(0, 0.01f, 0), 0, Skin),                // 25 eyelid right
            (19, new Vector3(-0.035f, 0.15f, -0.11f), 0, Skin),     // 26 eyebrow left
            (19, new Vector3(0.035f, 0.15f, -0.11f), 0, Skin),      // 27 eyebrow right
            (19, new Vector3(0, 0.06f, -0.11f), 0, Skin),           // 28 upper lip
            (21, new Vector3(0, 0.01f, -0.07f), 0, Skin),           // 29 lower lip
            (19, new Vector3(-0.06f, 0.08f, -0.09f), 0, Skin),      // 30 cheek left
            (19, new Vector3(0.06f, 0.08f, -0.09f), 0, Skin),       // 31 cheek right
            (19, new Vector3(0, 0.09f, -0.11f), 0, Skin),           // 32 nose
            (18, new Vector3(0, -0.05f, 0), 0.04f, Skin),           // 33 hand left; 34-48 its fingers
            (33, new Vector3(0, -0.01f, -0.04f), 0, Skin), (34, new Vector3(0, -0.025f, -0.01f), 0, Skin), (35, new Vector3(0, -0.025f, -0.01f), 0, Skin),
            (33, new Vector3(0, -0.04f, -0.03f), 0, Skin), (37, new Vector3(0, -0.025f, 0), 0, Skin), (38, new Vector3(0, -0.025f, 0), 0, Skin),
            (33, new Vector3(0, -0.045f, -0.01f), 0, Skin), (40, new Vector3(0, -0.025f, 0), 0, Skin), (41, new Vector3(0, -0.025f, 0), 0, Skin),
            (33, new Vector3(0, -0.04f, 0.01f), 0, Skin), (43, new Vector3(0, -0.025f, 0), 0, Skin), (44, new Vector3(0, -0.025f, 0), 0, Skin),
            (33, new Vector3(0, -0.035f, 0.03f), 0, Skin), (46, new Vector3(0, -0.02f, 0), 0, Skin), (47, new Vector3(0, -0.02f, 0), 0, Skin),
            (20, new Vector3(0, -0.05f, 0), 0.04f, Skin),           // 49 hand right (the game attaches guns here); 50-64 its fingers
            (49, new Vector3(0, -0.01f, -0.04f), 0, Skin), (50, new Vector3(0, -0.025f, -0.01f), 0, Skin), (51, new Vector3(0, -0.025f, -0.01f), 0, Skin),
            (49, new Vector3(0, -0.04f, -0.03f), 0, Skin), (53, new Vector3(0, -0.025f, 0), 0, Skin), (54, new Vector3(0, -0.025f, 0), 0, Skin),
            (49, new Vector3(0, -0.045f, -0.01f), 0, Skin), (56, new Vector3(0, -0.025f, 0), 0, Skin), (57, new Vector3(0, -0.025f, 0), 0, Skin),
            (49, new Vector3(0, -0.04f, 0.01f), 0, Skin), (59, new Vector3(0, -0.025f, 0), 0, Skin), (60, new Vector3(0, -0.025f, 0), 0, Skin),
            (49, new Vector3(0, -0.035f, 0.03f), 0, Skin), (62, new Vector3(0, -0.02f, 0), 0, Skin), (63, new Vector3(0, -0.02f, 0), 0, Skin),
            (11, new Vector3(-0.01f, -0.14f, 0), 0, Shirt),         // 65 upper arm twist left
            (12, new Vector3(0.01f, -0.14f, 0), 0, Shirt),          // 66 upper arm twist right
            (15, new Vector3(0, -0.12f, -0.01f), 0, Skin),          // 67 forearm twist left
            (16, new Vector3(0, -0.12f, -0.01f), 0, Skin),          // 68 forearm twist right
            (2, new Vector3(0, -0.21f, 0), 0, Trousers),            // 69 thigh twist left
            (3, new Vector3(0, -0.21f, 0), 0, Trousers),            // 70 thigh twist right
        };

        static readonly Vector3[] axes = { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
        static GraphicsDevice device;
        static BasicEffect effect;

        readonly float scale;
        readonly Color[] colors;
        readonly Matrix[] boneWorld = new Matrix[BoneCount];
        readonly VertexPositionColor[] vertices = new VertexPositionColor[(BoneCount + 4) * 36];
        int vertexCount;
        bool disposed;

        public AvatarRenderer(AvatarDescription avatarDescription)
            : this(avatarDescription, false)
        {
        }

        /// <summary>
        /// The stand-in is ready at once, so useLoadingEffect has nothing to show.
        /// </summary>
        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
            scale = avatarDescription.Height / StandardHeight;
            colors = new Color[] { avatarDescription.SkinColor, avatarDescription.ShirtColor, avatarDescription.TrousersColor, new Color(avatarDescription.TrousersColor.ToVector3() * 0.4f) };

            int[] parents = new int[BoneCount];
            Matrix[] bindPose = new Matrix[BoneCount];
            for (int i = 0; i < BoneCount; i++)
            {
                parents[i] = skeleton[i].Parent;
                bindPose[i] = Matrix.CreateTranslation(skeleton[i].Offset * scale);
            }
            ParentBones = new ReadOnlyCollection<int>(parents);
            BindPose = new ReadOnlyCollection<Matrix>(bindPose);

            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
            AmbientLightColor = new Vector3(0.55f);
            LightDirection = new Vector3(-0.3f, -1f, -0.5f);
            LightColor = new Vector3(0.5f);
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }

        /// <summary>
        /// The direction the light travels; zero leaves only the ambient light.
        /// </summary>
        public Vector3 LightDirection { get; set; }
        public Vector3 LightColor { get; set; }

        public AvatarRendererState State
        {
            get { return AvatarRendererState.Ready; }
        }

        /// <summary>
        /// Each bone's parent, -1 for the root.
        /// </summary>
        public ReadOnlyCollection<int> ParentBones { get; private set; }

        /// <summary>
        /// Each bone's transform relative to its parent when not animated.
        /// </summary>
        public ReadOnlyCollection<Matrix> BindPose { get; private set; }

        /// <summary>
        /// Draws the skeleton posed by bones (BoneCount local transforms) with the face's eyes and mouth.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(AvatarRenderer));
            }

            for (int i = 0; i < BoneCount; i++)
            {
                Matrix parent = skeleton[i].Parent == -1 ? World : boneWorld[skeleton[i].Parent];
                boneWorld[i] = bones[i] * BindPose[i] * parent;
            }

            // Limbs are boxes between world-space joints, so their thickness takes the World scale too.
            float thickness = scale * World.Right.Length();
            vertexCount = 0;
            for (int i = 1; i < BoneCount; i++)
            {
                if (skeleton[i].Radius > 0)
                {
                    AddLimb(boneWorld[skeleton[i].Parent].Translation, boneWorld[i].Translation, skeleton[i].Radius * thickness, colors[skeleton[i].Part]);
                }
            }
            AddBox(boneWorld[Head], new Vector3(0, 0.1f, -0.01f) * scale, new Vector3(0.095f, 0.11f, 0.1f) * scale, colors[Skin]);

            // Eyes: open, narrowed or shut; the mouth: shut, a little or wide open.
            float eyeHeight = EyeOpening(expression.LeftEye);
            AddBox(boneWorld[EyeLeft], Vector3.Zero, new Vector3(0.014f, eyeHeight, 0.012f) * scale, Color.Black);
            eyeHeight = EyeOpening(expression.RightEye);
            AddBox(boneWorld[EyeRight], Vector3.Zero, new Vector3(0.014f, eyeHeight, 0.012f) * scale, Color.Black);
            Matrix mouth = boneWorld[LipUpper];
            mouth.Translation = (boneWorld[LipUpper].Translation + boneWorld[LipLower].Translation) / 2;
            AddBox(mouth, Vector3.Zero, new Vector3(0.03f, MouthOpening(expression.Mouth), 0.012f) * scale, new Color(90, 20, 20));

            GraphicsDevice graphics = Device();
            effect.View = View;
            effect.Projection = Projection;
            BlendState blend = graphics.BlendState;
            DepthStencilState depth = graphics.DepthStencilState;
            RasterizerState rasterizer = graphics.RasterizerState;
            graphics.BlendState = BlendState.Opaque;
            graphics.DepthStencilState = DepthStencilState.Default;
            graphics.RasterizerState = RasterizerState.CullNone;
            effect.CurrentTechnique.Passes[0].Apply();
            graphics.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, vertexCount / 3);
            graphics.BlendState = blend;
            graphics.DepthStencilState = depth;
            graphics.RasterizerState = rasterizer;
        }

        public void Dispose()
        {
            disposed = true;
        }

        /// <summary>
        /// The running Game's device (MonoGame keeps the running Game in its internal Game.Instance),
        /// and one vertex-coloured BasicEffect for every avatar.
        /// </summary>
        static GraphicsDevice Device()
        {
            if (device == null)
            {
                PropertyInfo instance = typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static);
                Game game = (Game)instance.GetValue(null);
                device = ((IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
                effect = new BasicEffect(device) { VertexColorEnabled = true, World = Matrix.Identity };
            }
            return device;
        }

        static float EyeOpening(AvatarEye eye)
        {
            switch (eye)
            {
                case AvatarEye.Blink:
                case AvatarEye.Sleepy:
                    return 0.002f;
                case AvatarEye.Happy:
                case AvatarEye.Laughing:
                case AvatarEye.Angry:
                case AvatarEye.Sheepish:
                    return 0.006f;
                case AvatarEye.Shocked:
                case AvatarEye.Surprised:
                    return 0.018f;
                default:
                    return 0.012f;
            }
        }

        static float MouthOpening(AvatarMouth mouth)
        {
            switch (mouth)
            {
                case AvatarMouth.Neutral:
                case AvatarMouth.Sad:
                case AvatarMouth.Angry:
                    return 0.004f;
                case AvatarMouth.Shocked:
                case AvatarMouth.Surprised:
                case AvatarMouth.Laughing:
                case AvatarMouth.PhoneticO:
                case AvatarMouth.PhoneticAi:
                    return 0.02f;
                default:
                    return 0.01f;
            }
        }

        /// <summary>
        /// A square box of half-width radius from one joint to the other.
        /// </summary>
        void AddLimb(Vector3 from, Vector3 to, float radius, Color color)
        {
            Vector3 along = to - from;
            float length = along.Length();
            if (length < 1e-5f)
            {
                return;
            }
            along /= length;
            Vector3 side = Vector3.Normalize(Vector3.Cross(along, Math.Abs(along.Y) < 0.9f ? Vector3.Up : Vector3.Forward));
            Matrix frame = Matrix.Identity;
            frame.Right = side;
            frame.Up = along;
            frame.Backward = Vector3.Cross(side, along);
            frame.Translation = (from + to) / 2;
            AddBox(frame, Vector3.Zero, new Vector3(radius, length / 2, radius), color);
        }

        /// <summary>
        /// A box given in the frame's space as 12 triangles, each face lit by the renderer's lights.
        /// </summary>
        void AddBox(Matrix frame, Vector3 center, Vector3 half, Color color)
        {
            for (int a = 0; a < 3; a++)
            {
                Vector3 n = axes[a], u = axes[(a + 1) % 3], v = axes[(a + 2) % 3];
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    Vector3 faceCenter = center + sign * n * half;
                    Vector3 du = u * half, dv = v * half;
                    Vector3 normal = Vector3.Normalize(Vector3.TransformNormal(sign * n, frame));
                    Color lit = Light(color, normal);
                    Vector3 p0 = Vector3.Transform(faceCenter - du - dv, frame);
                    Vector3 p1 = Vector3.Transform(faceCenter + du - dv, frame);
                    Vector3 p2 = Vector3.Transform(faceCenter + du + dv, frame);
                    Vector3 p3 = Vector3.Transform(faceCenter - du + dv, frame);
                    vertices[vertexCount++] = new VertexPositionColor(p0, lit);
                    vertices[vertexCount++] = new VertexPositionColor(p1, lit);
                    vertices[vertexCount++] = new VertexPositionColor(p2, lit);
                    vertices[vertexCount++] = new VertexPositionColor(p0, lit);
                    vertices[vertexCount++] = new VertexPositionColor(p2, lit);
                    vertices[vertexCount++] = new VertexPositionColor(p3, lit);
                }
            }
        }

        Color Light(Color color, Vector3 normal)
        {
            Vector3 light = AmbientLightColor;
            if (LightDirection != Vector3.Zero)
            {
                light += LightColor * Math.Max(0, Vector3.Dot(normal, -Vector3.Normalize(LightDirection)));
            }
            return new Color(color.ToVector3() * Vector3.Min(light, Vector3.One));
        }
    }
}
