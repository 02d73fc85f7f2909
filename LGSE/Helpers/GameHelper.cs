using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace LGSE.Helpers
{
    /// <summary>
    /// Game-wide helpers: the controlling player, one shared random source, the purchase offer and
    /// the device states for 3D drawing.
    /// </summary>
    public static class GameHelper
    {
        /// <summary>
        /// The pad that started the game; null until one does and after a sign-out.
        /// </summary>
        public static PlayerIndex? ControllingPlayer { get; set; }

        /// <summary>
        /// Shared random source; the game reseeds it to keep shots alike on every machine.
        /// </summary>
        public static Random Random { get; set; } = new Random();

        public static float RandomNumberBetween(float min, float max)
        {
            return min + (float)Random.NextDouble() * (max - min);
        }

        /// <summary>
        /// Opens the marketplace offer for the controlling player (pad one when none is set).
        /// </summary>
        public static void Purchase()
        {
            if (!Guide.IsVisible)
            {
                Guide.ShowMarketplace(ControllingPlayer ?? PlayerIndex.One);
            }
        }

        /// <summary>
        /// Puts back the states 3D drawing needs after a SpriteBatch changed them: depth test and
        /// write, no blending, back faces culled, wrapping texture coordinates.
        /// </summary>
        public static void Enable3DDrawing(GraphicsDevice graphicsDevice)
        {
            graphicsDevice.DepthStencilState = DepthStencilState.Default;
            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            graphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
        }

        /// <summary>
        /// The gamertag of the profile signed in on the controlling player's pad.
        /// </summary>
        public static string GetSignedInGamerTag()
        {
            return Gamer.SignedInGamers[ControllingPlayer.Value].Gamertag;
        }
    }
}
