using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FPS.Effects
{
    /// <summary>
    /// Post-process glow. While Visible is false (as Main keeps it) BeginDraw and Draw leave the
    /// frame exactly as drawn. When visible, BeginDraw sends the scene to a target and Draw puts it
    /// back with a blurred copy added. No pixel shader can be built here, so the blur is a bilinear
    /// shrink and only BaseIntensity and BloomIntensity apply; threshold and saturation need one.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        SpriteBatch spriteBatch;
        RenderTarget2D sceneTarget;
        RenderTarget2D blurTarget;
        /// <summary>
        /// Set by BeginDraw, so a Draw without a captured scene (the game's own component pass)
        /// adds nothing.
        /// </summary>
        bool sceneCaptured;

        public BloomSettings Settings { get; private set; }

        public BloomComponent(Game game)
            : base(game)
        {
            Settings = new BloomSettings();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            sceneTarget = new RenderTarget2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, false, pp.BackBufferFormat, pp.DepthStencilFormat);
            blurTarget = new RenderTarget2D(GraphicsDevice, pp.BackBufferWidth / 4, pp.BackBufferHeight / 4);
        }

        public void BeginDraw()
        {
            if (!Visible)
                return;
            GraphicsDevice.SetRenderTarget(sceneTarget);
            sceneCaptured = true;
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible || !sceneCaptured)
                return;
            sceneCaptured = false;

            GraphicsDevice.SetRenderTarget(blurTarget);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null);
            spriteBatch.Draw(sceneTarget, blurTarget.Bounds, Color.White);
            spriteBatch.End();

            GraphicsDevice.SetRenderTarget(null);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.LinearClamp, null, null);
            spriteBatch.Draw(sceneTarget, GraphicsDevice.Viewport.Bounds, Color.White * Settings.BaseIntensity);
            spriteBatch.Draw(blurTarget, GraphicsDevice.Viewport.Bounds, Color.White * Settings.BloomIntensity);
            spriteBatch.End();
        }
    }
}
