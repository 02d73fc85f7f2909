/*
 * Shows the title image and waits for a player to start. While Main.isLoadingGame is set, input is
 * ignored and "loading..." is drawn. Otherwise a new Start or A press picks the controlling pad
 * and passes control to SignIn. SignIn opens the sign-in guide when that pad has no signed-in
 * gamer, clearing the controlling player so a later press retries. When a gamer is signed in it
 * calls Start, which loads the gamer's avatar, sets presence to the main menu and asks for a
 * storage device.
 */
using EasyStorage;
using LGSE.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FPS
{
    class LoadingScreen
    {
        Texture2D loading;
        SpriteFont font;        

        public void LoadContent(ContentManager content)
        {
            loading = content.Load<Texture2D>("Menu/Loading");
            font = content.Load<SpriteFont>("Fonts/HUDFont");
        }

        public void Update(GameTime gameTime, SharedSaveDevice sharedSaveDevice)
        {
            if (Main.isLoadingGame)
                return;

            PlayerIndex playerIndex;
            if (LGSE.Globals.InputState.IsNewButtonPress(Buttons.Start, null, out playerIndex)
                || LGSE.Globals.InputState.IsNewButtonPress(Buttons.A, null, out playerIndex))
            {
                // SignIn and Start read this back through ControllingPlayer.Value, so it must be
                // set before they run.
                GameHelper.ControllingPlayer = playerIndex;

                SignIn(sharedSaveDevice);
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            spriteBatch.Draw(loading, Vector2.Zero, Color.White);

            if (Main.isLoadingGame)
            {
                // Each caption is drawn in black, then in white two pixels up and left, so the
                // black shows as a shadow; both are centred on x = 640.
                spriteBatch.DrawString(font, "loading...", new Vector2(640 - font.MeasureString("loading...").X / 2, 560), Color.Black);                
                spriteBatch.DrawString(font, "loading...", new Vector2(640 - font.MeasureString("loading...").X / 2, 560) - new Vector2(2), Color.White);
            }
            else
            {
                spriteBatch.DrawString(font, "press start", new Vector2(640 - font.MeasureString("press start").X / 2, 560), Color.Black);                
                spriteBatch.DrawString(font, "press start", new Vector2(640 - font.MeasureString("press start").X / 2, 560) - new Vector2(2), Color.White);
            }

            spriteBatch.End();
        }

        public void SignIn(SharedSaveDevice sharedSaveDevice)
        {
            if (Gamer.SignedInGamers[GameHelper.ControllingPlayer.Value] == null)
            {
                GameHelper.ControllingPlayer = null;

                if (!Guide.IsVisible)
                {
                    // Skipped while the guide is already on screen; one sign-in pane is requested.
                    Guide.ShowSignIn(1, false);
                }
            }
            else
            {
                Start(sharedSaveDevice);
            }
        }

        /// <summary>
        /// Needs ControllingPlayer set to a pad with a signed-in gamer; a null ControllingPlayer
        /// throws when .Value is read.
        /// </summary>
        public void Start(SharedSaveDevice sharedSaveDevice)
        {
            Main.menuAvatar.GetGamersAvatar(Gamer.SignedInGamers[GameHelper.ControllingPlayer.Value]);

            Gamer.SignedInGamers[GameHelper.ControllingPlayer.Value].Presence.PresenceMode = GamerPresenceMode.AtMainMenu;

            sharedSaveDevice.PromptForDevice();           
        }
    }
}
