/*
 * Renders the controlling player's avatar head from a fixed camera into the 640x360 target
 * sceneMap, then draws that image at half size on the HUD over a square tinted by health.
 * LoadContent must run first, since it creates sceneMap, the white texture and the camera lens.
 * After that, each frame calls Update, then PreDraw to paint sceneMap, then Draw inside an open
 * SpriteBatch. PreDraw leaves sceneMap bound as the render target, so the caller has to switch
 * targets before Draw samples it as a texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using LGSE.Helpers;
using LGSE;
using LGSE.Globals;
using FPS.Avatars;

namespace FPS
{
    public class AvatarHead
    {

        BasicAvatar head = new BasicAvatar();

        Camera camera = new Camera();
        public RenderTarget2D sceneMap = null;

        Texture2D white;

        public AvatarHead()
        {

        }

        public AvatarEye Eyes
        {
            set { head.eyes = value; }
        }

        public void LoadContent(ContentManager content)
        {
            head.LoadContent(content);
            // ControllingPlayer must hold a value here; reading Value of an empty nullable throws.
            head.GetGamersAvatar(SignedInGamer.SignedInGamers[GameHelper.ControllingPlayer.Value]);


            PresentationParameters pp = Main.Graphics.GraphicsDevice.PresentationParameters;

            SurfaceFormat format = pp.BackBufferFormat;

            // The lens takes the back buffer's aspect ratio, not the ratio of the 640x360 target.
            float aspectRatio = (float)Main.Graphics.PreferredBackBufferWidth / (float)Main.Graphics.PreferredBackBufferHeight;
            sceneMap = new RenderTarget2D(Main.Graphics.GraphicsDevice, 640, 360, false, format, DepthFormat.Depth16);

            white = content.Load<Texture2D>("Menu/White");

            camera.SetLens(0.45f, aspectRatio, 1, 10);
            // The camera's up vector points along negative Y.
            camera.Place(
            new Vector3(-0.04881293f, 1.234918f, -1.812808f),
            new Vector3(-0.03605816f, -0.1698066f, -0.9848175f),
            new Vector3(0, -1, 0));
            camera.isStatic = true;

        }

        public void Update(GameTime gameTime, int Health, bool isDead)
        {

            // Talking state is copied only while a network session exists, and only from the first
            // local gamer.
            if (Main.Live.NetworkSession != null)
            {
                head.isTalking = Main.Live.NetworkSession.LocalGamers[0].IsTalking;
            }

            camera.Update(gameTime);

            head.Position.Y = 1.66f - head.Height;
            head.Update(gameTime, camera.ProjectionMatrix, camera.ViewMatrix, Health, isDead);
        }

        public void PreDraw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Main.Graphics.GraphicsDevice.SetRenderTarget(sceneMap);
            Main.Graphics.GraphicsDevice.Clear(Color.Transparent);

            head.Draw(gameTime, spriteBatch);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, int health)
        {

            // Worked: health 100 gives red 0 at 0.6 opacity, health 50 gives red 127 at 0.8, and
            // health 0 gives full red at full opacity.
            float red = MathHelper.Lerp(255, 0, health / 100f);

            spriteBatch.Draw(white, new Rectangle(130, 560, 85, 80), new Color((int)red, 0, 0) * MathHelper.Lerp(1, 0.6f, health / 100f));
            // With the origin at the target's centre and scale 0.5, a 320x180 image is centred on
            // (165, 550).
            spriteBatch.Draw(sceneMap, new Vector2(165f, 550f), new Rectangle(0, 0, sceneMap.Width, sceneMap.Height), Color.White, 0f, new Vector2(sceneMap.Width / 2, sceneMap.Height / 2), 0.5f, SpriteEffects.None, 0f);
        }

    }
}
