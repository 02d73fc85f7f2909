using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using LGSE.MessageBoxes;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using EasyStorage;
using System.Xml.Serialization;
using FPS.Avatars;
using LGSE.Helpers;
using LGSE;
using FPS.Components;
using FPS.Live;
using System.Threading;
using Globals = LGSE.Globals;

namespace FPS
{
    public class Main : Microsoft.Xna.Framework.Game
    {
        #region Fields (37)
        /// <summary>
        /// Screens the main loop switches between. Update and Draw each branch on the current
        /// value, and Fade_HasFaded reacts to the state a fade was aimed at.
        /// </summary>
        public enum GameState { loading, start, mainMenu, menuGames, menuRewards, menuOnline, menuOptions, gameplay, exit };
        internal static LGSE.MessageBoxes.MessageBoxManager MessageBoxManager = new LGSE.MessageBoxes.MessageBoxManager();
        internal static Camera Camera = new Camera();
        internal static FPS.Effects.Fade Fade = new FPS.Effects.Fade();
        internal static LIVE Live = new LIVE(NetworkSessionType.PlayerMatch);
        internal static GraphicsDeviceManager Graphics;
        internal static GameSettings gameSettings = new GameSettings();
        internal static FPSCamera FPSCamera;
        /// <summary>
        /// Cleared by the loading thread once gameplay content is in, and again whenever play is
        /// sent back to the start screen.
        /// </summary>
        internal static bool isLoadingGame = true;
        internal static MusicEngine musicEngine = new MusicEngine();
        internal static Vector3 Rumble = new Vector3();
        internal static bool isNetworkInvite = false;
        internal static bool hasSentPositionData = false;
        internal static byte[] AvatarDescription;
        internal static bool purchaseGun = false;
        internal static bool isHit = false;
        internal static MenuAvatar menuAvatar = new MenuAvatar();
        internal static IAsyncSaveDevice SaveDevice;
        internal static FPS.Effects.BloomComponent BloomComponent;
        internal static ScoreMessageDisplayComponent ScoreMessageDisplay;
        internal static ILiveMessageDisplay LiveDisplayMessage;
        SpriteBatch spriteBatch;
        Gameplay gameplay = new Gameplay();
        LoadingScreen loadingScreen = new LoadingScreen();
        bool drawOnce = true;
        FadeTimer fadeGamesMenu = new FadeTimer(), fadeRewardsMenu = new FadeTimer();
        MenuManager menuManager = new MenuManager();
        Menu menuMainMenu = new Menu(), menuPlayOnline = new Menu(), menuOptions = new Menu(), availableList = new Menu();
        AvailableSessionMenu availableSessionMenu = new AvailableSessionMenu();
        /// <summary>
        /// Written both by the loading thread and by the main loop, so the first change away from
        /// loading happens off the game thread.
        /// </summary>
        internal static GameState gameState = GameState.loading;
        GamesMenu gamesMenu = new GamesMenu();
        Unlockables rewardsMenu = new Unlockables();
        LGSE.MessageBoxes.MessageBox searching = new LGSE.MessageBoxes.MessageBox("Searching", "Searching for sessions...", MessageBoxButtons.None, new Color(78, 146, 224));
        LGSE.MessageBoxes.MessageBox creatingMessage = new LGSE.MessageBoxes.MessageBox("Creating Session", "Creating a new session...", MessageBoxButtons.None, new Color(78, 146, 224));
        LGSE.MessageBoxes.MessageBox joiningMessage = new LGSE.MessageBoxes.MessageBox("Join", "Attempting to join the session...", MessageBoxButtons.None, new Color(78, 146, 224));
        ThreadStart threadStarter;
        LGSE.Components.FrameRateCounter fps;
        SharedSaveDevice sharedSaveDevice;
        bool hasPurchased;
        InviteAcceptedEventArgs inviteArgs;
        /// <summary>
        /// Set once an invite has started the storage and load sequence, so Update does not start
        /// it again every frame.
        /// </summary>
        bool launchInvite;
        SpriteFont font;
        /// <summary>
        /// True only when storage selection was started because of an invite. DeviceSelected uses
        /// it to go straight on to the invited session.
        /// </summary>
        bool loadAfterStorage;
        /// <summary>
        /// Guards the invite join in Fade_HasFaded, so one accepted invite is joined once even if
        /// menuOnline is faded to again.
        /// </summary>
        bool joinInviteOnceOnly;
        #endregion

        #region Constructor
        public Main()
        {
            Graphics = new GraphicsDeviceManager(this);

            if (GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height >= 720)
            {
                Globals.ScreenSize.Width = 1280;
                Globals.ScreenSize.Height = 720;
            }
            else
            {
                Globals.ScreenSize.Width = 1280;
                Globals.ScreenSize.Height = 720;
            }

            Graphics.PreferredBackBufferWidth = Globals.ScreenSize.Width;
            Graphics.PreferredBackBufferHeight = Globals.ScreenSize.Height;
            Content.RootDirectory = "Content";

            // Storage prompts and messages are set up for English only.
            EasyStorageSettings.SetSupportedLanguages(Language.English);
            sharedSaveDevice = new SharedSaveDevice();
            // Added in the constructor so the save device is a component before Initialize runs
            // base.Initialize and starts it.
            Components.Add(sharedSaveDevice);
        }
        #endregion

        #region Initialize (1)
        protected override void Initialize()
        {
            Globals.InputState.useCircular = true;

            Components.Add(new GamerServicesComponent(this));
            ScoreMessageDisplay = new FPS.Components.ScoreMessageDisplayComponent(this);
            Components.Add(ScoreMessageDisplay);

            // Both handlers are static events, so they stay attached for the life of the process.
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);

            SaveDevice = sharedSaveDevice;

            // Forcing the response makes the device selector come back instead of letting the
            // player go on without storage.
            sharedSaveDevice.DeviceSelectorCanceled += delegate(object s, SaveDeviceEventArgs e)
            {
                e.Response = SaveDeviceEventResponse.Force;
            };

            // Added before the handler below, so the forced response is already set when
            // SignedOutFired disconnects.
            sharedSaveDevice.DeviceDisconnected += delegate(object s, SaveDeviceEventArgs e)
            {
                e.Response = SaveDeviceEventResponse.Force;
            };

            sharedSaveDevice.DeviceDisconnected += new EventHandler<SaveDeviceEventArgs>(sharedSaveDevice_DeviceDisconnected);
            SaveDevice.SaveCompleted +=new SaveCompletedEventHandler(SaveDevice_SaveCompleted);
            SaveDevice.LoadCompleted += new LoadCompletedEventHandler(SaveDevice_LoadCompleted);
            // Runs when the player picks a storage device. It loads that profile's settings, or
            // goes straight to the main menu when no settings file exists yet.
            sharedSaveDevice.DeviceSelected += delegate(object s, EventArgs e)
            {
                try
                {
                    if (SaveDevice.IsReady)
                    {

                        // Without a controlling player there is no gamertag to use as the
                        // container name, so the device is released.
                        if (GameHelper.ControllingPlayer == null)
                        {
                            sharedSaveDevice.Disconnect();
                            return;
                        }

                        gameplay.LoadAvatarHead();
                        // Settings are kept per gamertag, in a container named after the profile,
                        // under the file Settings.xml.
                        if (SaveDevice.FileExists(Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].Gamertag, "Settings.xml"))
                        {
                            // When the load completes, SaveDevice_LoadCompleted shows the main
                            // menu. The menu is only shown directly in the branch without a file.
                            SaveDevice.LoadAsync(Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].Gamertag, "Settings.xml", delegate(System.IO.Stream stream)
                            {
                                using (StreamWriter writer = new StreamWriter(stream))
                                {
                                    XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));
                                    gameSettings = (GameSettings)serializer.Deserialize(stream);
                                }
                            });
                        }
                        else
                        {
                            gameState = GameState.mainMenu;
                            menuMainMenu.isVisible = true;
                            menuMainMenu.isEnabled = true;
                        }

                        // An invite accepted before storage was picked resumes here, after
                        // settings are chosen, so the join uses this profile's storage.
                        if (isNetworkInvite && loadAfterStorage)
                        {
                            DisableAllMenus();
                            JoinInvitedSession();
                        }
                    }
                }
                catch (Exception ex)
                {
                    gameState = GameState.mainMenu;
                    menuMainMenu.isVisible = true;
                    menuMainMenu.isEnabled = true;
                }
            };

            BloomComponent = new FPS.Effects.BloomComponent(this);
            BloomComponent.Settings.BlurAmount = 3.351351f;
            BloomComponent.Settings.BloomIntensity = 0.8216216f;
            BloomComponent.Settings.BloomSaturation = 1f;
            BloomComponent.Settings.BloomThreshold = 0.2162162f;
            BloomComponent.Settings.BaseIntensity = 1f;
            BloomComponent.Settings.BaseSaturation = 1f;
            BloomComponent.Visible = false;
            Components.Add(BloomComponent);

            Globals.InputState.useCircular = true;
            // The aspect ratio comes from the fixed screen size: 1280 / 720 ≈ 1.78.
            FPSCamera = new FPSCamera(new Vector3(0, 1, 0) + new Vector3(0, 1, 0), new Vector3(0, 1, 0) + new Vector3(0, 1, 1) + new Vector3() * -1, MathHelper.ToRadians(45), (float)Globals.ScreenSize.Width / (float)Globals.ScreenSize.Height, 0.7f, 1.5f, 0.4f, 1.4f, 0f, 19.6f, 0.75f);
            float aspectRatio = (float)Main.Graphics.PreferredBackBufferWidth / (float)Main.Graphics.PreferredBackBufferHeight;
            Camera.SetLens(0.9f, aspectRatio, 1.0f, 300.0f);
            // Opening pose of the menu camera. It matches the first position and direction keys of
            // the animation below, so the animation starts without a jump.
            Camera.Place(new Vector3(-17.69917f, 13.48027f, -32.01635f), new Vector3(0.8097455f, -0.03640493f, 0.5856509f), new Vector3(0.0f, -1.0f, 0.0f));

            Camera.Animation = new AnimationStudio();
            Camera.Animation.Add(32f, AnimCurve.Smooth,
                new Vector3(-17.69917f, 13.48027f, -32.01635f),
                new Vector3(-18.56377f, 13.30818f, -32.28253f),
                new Vector3(0.8097455f, -0.03640493f, 0.5856509f),
                new Vector3(0.7658973f, -0.1701046f, 0.6200532f));

            // The animation plays forward and then backward between the two keys, so the menu
            // camera sways instead of snapping back to the start.
            Camera.Animation.isReverseLooping = true;
            Camera.isStatic = true;

            // Gameplay content loads on a second thread while the main thread keeps drawing the
            // loading screen.
            threadStarter = new ThreadStart(
                delegate
                {
                    // Pins the loader to hardware thread 4 so it competes less with the game
                    // loop's thread.
#if XBOX
                    System.Threading.Thread.CurrentThread.SetProcessorAffinity(new Int32[] { 4 });
#endif
                    LoadThreaded();
                });

            base.Initialize();
        }

        /// <summary>
        /// Any completed load, including the settings file, ends on the main menu.
        /// </summary>
        void SaveDevice_LoadCompleted(object sender, FileActionCompletedEventArgs args)
        {
            gameState = GameState.mainMenu;
            menuMainMenu.isVisible = true;
            menuMainMenu.isEnabled = true;
        }

        void SaveDevice_SaveCompleted(object sender, FileActionCompletedEventArgs args)
        {
        }

        void sharedSaveDevice_DeviceDisconnected(object sender, SaveDeviceEventArgs e)
        {
            SignedOutFired();
        }
        #endregion

        #region LoadContent (1)
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            Fade.LoadContent(this);
            // The fade-in transition starts at 1, its far end.
            Fade.fadeIn.TransitionPosition = 1f;
            Fade.HasFaded += new FPS.Effects.Fade.FiredEvent(Fade_HasFaded);
            musicEngine.LoadContent(this);
            loadingScreen.LoadContent(Content);
            menuAvatar.LoadContent(Content);
            menuAvatar.Position = new Vector3(-20.30589f, 12.36095f, -33.85501f);
            menuAvatar.Rotation.Y = -2.469207f;
            menuAvatar.Scale = 1.3f;

            MessageBoxManager.LoadContent(Content, "Fonts/MessageBox");

            font = Content.Load<SpriteFont>("Fonts/PointsFont");
            LoadMenu();

            // Started last, after every menu and font it relies on is loaded on this thread.
            new Thread(threadStarter) { Name = "Loading_Thread" }.Start();
        }

        /// <summary>
        /// Runs on Loading_Thread. Setting gameState to start is the signal to the main loop that
        /// content is ready.
        /// </summary>
        private void LoadThreaded()
        {
            gameplay.LoadContent(Content);

            LiveDisplayMessage = (ILiveMessageDisplay)Services.GetService(typeof(ILiveMessageDisplay));
            
            gameState = Main.GameState.start;
            isLoadingGame = false;
        }

        /// <summary>
        /// Called when a fade reaches the screen it was aimed at; each check here tests that target.
        /// </summary>
        void Fade_HasFaded(GameState targetState)
        {
            if (targetState == Main.GameState.start)
            {
                // A fade to the start screen (B on the main menu) goes through the full sign-out
                // reset.
                SignedOutFired();
            }
            if (targetState == GameState.mainMenu)
            {
                musicEngine.PlaySong("MenuMusic", 1f);
                menuMainMenu.isVisible = true;
                menuMainMenu.isEnabled = true;
                // Arriving at the main menu always leaves any network session.
                Live.LeaveSession();
            }
            if (targetState == GameState.menuOnline)
            {
                // Last step of the invite chain: InviteAccepted, then storage, then
                // JoinInvitedSession, then a fade to menuOnline, then the join here.
                if (isNetworkInvite && !joinInviteOnceOnly)
                {
                    joinInviteOnceOnly = true;
                    // The invite is handled: later storage choices go to the main menu again.
                    isNetworkInvite = false;
                    // Gameplay is reset before joining, so the invited match does not start from
                    // the previous round's state.
                    gameplay.Reset();
                    // The joining box goes first, so a join that fails at once can take it down.
                    MessageBoxManager.AddMessageBox(joiningMessage);
                    Live.AcceptInvite(inviteArgs);
                }
            }
        }

        /// <summary>
        /// Reacts only when the signed-out profile is the controlling player, or when there is no
        /// controlling player yet.
        /// </summary>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            try
            {
                if (GameHelper.ControllingPlayer != null)
                {
                    if (e.Gamer.PlayerIndex == (PlayerIndex)GameHelper.ControllingPlayer)
                    {
                        GameHelper.ControllingPlayer = null;
                        SignedOutFired();
                    }
                }
                else
                {
                    GameHelper.ControllingPlayer = null;
                    SignedOutFired();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Full reset to the start screen: message boxes, storage, controlling player and network
        /// session are all dropped.
        /// </summary>
        void SignedOutFired()
        {
            MessageBoxManager.ClearAllMessageBoxes();
            sharedSaveDevice.Disconnect();
            GameHelper.ControllingPlayer = null;
            Live.LeaveSession();

            if (gameState == GameState.mainMenu || gameState == GameState.menuGames || gameState == GameState.menuOnline || gameState == GameState.menuOptions)
            {
                // Menus are disabled only when a menu screen was showing. In gameplay they are
                // already off.
                DisableAllMenus();
            }

            // While the loading thread still loads the gameplay content, the loading screen stays;
            // that thread moves on to start once it is done.
            if (gameState != Main.GameState.loading)
            {
                gameState = Main.GameState.start;
                isLoadingGame = false;
            }
            musicEngine.PlaySong("MenuMusic", 1f);
        }

        /// <summary>
        /// Only records the invite here. Update acts on it on the next frame, depending on which
        /// screen is showing.
        /// </summary>
        void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            loadAfterStorage = false;
            joinInviteOnceOnly = false;
            launchInvite = false;
            isNetworkInvite = true;
            inviteArgs = e;
            // The invited profile becomes the controlling player even if another profile was
            // playing.
            GameHelper.ControllingPlayer = e.Gamer.PlayerIndex;
        }

        void JoinInvitedSession()
        {
            // Trial players get a message box instead of the join fade.
            if (Guide.IsTrialMode)
            {
                MessageBoxManager.AddMessageBox(new LGSE.MessageBoxes.MessageBox("Trial Mode", "This is only available in the full version", LGSE.MessageBoxes.MessageBoxButtons.OK));
                isNetworkInvite = false;
                return;
            }
            Fade.FadeTo(GameState.menuOnline, 0.25f);
        }
        #endregion

        #region Draw (1)
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            switch (gameState)
            {
                case GameState.loading:
                    loadingScreen.Draw(gameTime, spriteBatch);
                    break;
                case GameState.start:
                    loadingScreen.Draw(gameTime, spriteBatch);
                    break;
                case GameState.mainMenu:
                    DrawMenuScene(gameTime);
                    break;
                case GameState.menuOnline:
                    DrawMenuScene(gameTime);
                    break;
                case GameState.menuOptions:
                    DrawMenuScene(gameTime);
                    break;
                case GameState.menuGames:
                    DrawMenuScene(gameTime);
                    gamesMenu.Draw(gameTime, spriteBatch, fadeGamesMenu.TransitionPosition);
                    break;
                case GameState.menuRewards:
                    DrawMenuScene(gameTime);
                    rewardsMenu.Draw(gameTime, spriteBatch, fadeRewardsMenu.TransitionPosition);
                    break;
                case GameState.gameplay:
                    gameplay.PreRender(gameTime, spriteBatch);
                    // The gameplay pre-render can leave a render target set. Resetting it to the
                    // back buffer first lets bloom capture the scene correctly.
                    Graphics.GraphicsDevice.SetRenderTarget(null);
                    BloomComponent.BeginDraw();
                    GraphicsDevice.Clear(Color.Black);
                    gameplay.Draw(gameTime, spriteBatch, FPSCamera.ProjectionMatrix, FPSCamera.ViewMatrix, FPSCamera.WorldMatrix.Translation);
                    DrawBloom(gameTime);
                    gameplay.Draw2D(gameTime, spriteBatch);
                    break;
                case GameState.exit:
                    break;
            }

            // Every screen except gameplay draws the menu layers and the fade over the 3D scene,
            // all in one sprite batch.
            if (gameState != GameState.gameplay)
            {
                Camera.Update(gameTime);

                spriteBatch.Begin();
                menuManager.Draw(gameTime, spriteBatch);

                if (gameState == GameState.mainMenu)
                {
                    // While the first main-menu button ("Play Online" in both layouts) is
                    // highlighted, a note is shown under it.
                    if (menuMainMenu.Buttons[0].isSelected)
                    {
                        spriteBatch.DrawString(font, "*GOLD Live Account required to play online", new Vector2(615, 590), Color.White);
                    }
                }

                availableSessionMenu.Draw(gameTime, spriteBatch);
                Fade.Draw(gameTime, spriteBatch);
                spriteBatch.End();
            }

            // Message boxes are drawn after everything else so they sit on top in every state,
            // gameplay included.
            MessageBoxManager.Draw(gameTime, spriteBatch);
            base.Draw(gameTime);
        }

        /// <summary>
        /// The 3D level also serves as the menu backdrop, drawn from the animated menu camera
        /// instead of the player's camera.
        /// </summary>
        private void DrawMenuScene(GameTime gameTime)
        {
            gameplay.PreRender(gameTime, spriteBatch);
            BloomComponent.BeginDraw();
            GraphicsDevice.Clear(Color.Black);
            gameplay.Draw(gameTime, spriteBatch, Camera.ProjectionMatrix, Camera.ViewMatrix, Camera.Position);
            DrawBloom(gameTime);
        }

        private void DrawBloom(GameTime gameTime)
        {
            spriteBatch.Begin();
            BloomComponent.Draw(gameTime);
            spriteBatch.End();
        }
        #endregion

        #region Update (1)
        protected override void Update(GameTime gameTime)
        {
            // Checked every frame so the menu is rebuilt as soon as trial mode ends, even
            // mid-session.
            CheckForPurchase();
            Live.Update(this, gameTime);
            musicEngine.Update(gameTime);
            Globals.InputState.Update();

            BloomComponent.Update(gameTime);

            // An invite accepted on the start screen begins storage selection, and DeviceSelected
            // then joins the session.
            if (gameState == GameState.start && isNetworkInvite && !launchInvite)
            {
                loadAfterStorage = true;
                loadingScreen.Start(sharedSaveDevice);
                launchInvite = true;
            }

            // An invite accepted from a menu or from gameplay first resets to the start screen.
            // SignedOutFired clears the controlling player, so it is set back to the invited
            // profile afterwards.
            if (gameState != GameState.loading && gameState != GameState.start && isNetworkInvite && !launchInvite)
            {
                SignedOutFired();
                GameHelper.ControllingPlayer = inviteArgs.Gamer.PlayerIndex;
                loadAfterStorage = true;
                loadingScreen.Start(sharedSaveDevice);
                launchInvite = true;
            }

            switch (gameState)
            {
                case GameState.loading:
                    loadingScreen.Update(gameTime, sharedSaveDevice);
                    // Skips drawing only the first frame spent in loading.
                    if (drawOnce)
                    {
                        SuppressDraw();
                        drawOnce = false;
                    }
                    break;
                case GameState.start:
                    loadingScreen.Update(gameTime, sharedSaveDevice);
                    break;
                case GameState.mainMenu:
                    musicEngine.UpdateVolume(1f, 2f);

                    if (!MessageBoxManager.isMessageDisplayed)
                    {
                        if (Globals.InputState.IsNewButtonPress(Buttons.B, GameHelper.ControllingPlayer))
                        {
                            menuMainMenu.isEnabled = false;
                            // The main menu is disabled before the fade so input cannot start a
                            // second action during it. Reaching start triggers the sign-out reset.
                            Fade.FadeTo(GameState.start, 0.25f);
                        }
                    }
                    gameplay.Update(gameTime);
                    break;
                case GameState.menuOnline:
                    gameplay.Update(gameTime);
                    if (!MessageBoxManager.isMessageDisplayed)
                    {
                        if (Globals.InputState.IsNewButtonPress(Buttons.B, GameHelper.ControllingPlayer))
                        {
                            menuMainMenu.isEnabled = true;
                            availableSessionMenu.isEnabled = false;
                            availableList.isEnabled = false;
                            gameState = GameState.mainMenu;
                            // Presence is set through the controlling player, so this path relies
                            // on that player still being set.
                            Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].Presence.PresenceMode = GamerPresenceMode.AtMenu;
                        }
                    }
                    break;
                case GameState.menuOptions:

                    if (Globals.InputState.IsNewButtonPress(Buttons.B, GameHelper.ControllingPlayer))
                    {
                        menuMainMenu.isEnabled = true;
                        menuOptions.isEnabled = false;
                        gameState = GameState.mainMenu;
                        Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].Presence.PresenceMode = GamerPresenceMode.AtMenu;
                        // Settings are saved only when leaving Options with B. Toggling alone does
                        // not write them.
                        SaveOptions();
                    }
                    break;
                case GameState.menuGames:
                    if (Globals.InputState.IsNewButtonPress(Buttons.B, (PlayerIndex)GameHelper.ControllingPlayer))
                    {
                        menuMainMenu.isEnabled = true;
                        gameState = GameState.mainMenu;
                    }
                    gameplay.Update(gameTime);
                    gamesMenu.Update(gameTime);
                    break;
                case GameState.menuRewards:
                    if (Globals.InputState.IsNewButtonPress(Buttons.B, (PlayerIndex)GameHelper.ControllingPlayer))
                    {
                        menuMainMenu.isEnabled = true;
                        gameState = GameState.mainMenu;
                    }
                    gameplay.Update(gameTime);
                    rewardsMenu.Update(gameTime);
                    break;
                case GameState.gameplay:
                    // Menu music is faded toward silence during gameplay and back to full on the
                    // main menu.
                    musicEngine.UpdateVolume(0f, 2f);
                    gameplay.Update(gameTime);

                    if (purchaseGun)
                    {
                        if (Globals.InputState.IsNewButtonPress(Buttons.Y, (PlayerIndex)GameHelper.ControllingPlayer))
                        {
                            GameHelper.Purchase();
                        }
                    }
                    break;
                case GameState.exit:
                    Exit();
                    break;
            }

            // Menu fades and menu input run only outside gameplay. Each overlay eases toward shown
            // only while its own state is active, over 0.5 s either way.
            if (gameState != GameState.gameplay)
            {
                if (gameState != GameState.menuGames)
                {
                    fadeGamesMenu.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.5f), false);
                }
                else
                {
                    fadeGamesMenu.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.5f), true);
                }

                if (gameState != GameState.menuRewards)
                {
                    fadeRewardsMenu.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.5f), false);
                }
                else
                {
                    fadeRewardsMenu.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.5f), true);
                }

                menuAvatar.Update(gameTime, Camera.ProjectionMatrix, Camera.ViewMatrix);
                menuManager.Update(gameTime);
                availableSessionMenu.Update(gameTime);
            }

            Fade.Update(gameTime);
            MessageBoxManager.Update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// Writes the settings under the controlling player's gamertag. Nothing is saved when no
        /// storage device is ready.
        /// </summary>
        public static void SaveOptions()
        {
            if (SaveDevice.IsReady)
            {
                SaveDevice.SaveAsync(Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].Gamertag, "Settings.xml",
                delegate(System.IO.Stream stream)
                {
                    using (StreamWriter SWriter = new StreamWriter(stream))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));
                        serializer.Serialize(stream, gameSettings);
                    }
                });
            }
        }

        private static void TellYourFriends()
        {
            try
            {
                // The guide window is opened only for a signed-in Live profile that is not a guest
                // and only when the guide is not already showing. Other cases show a message box
                // instead.
                if (Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].IsSignedInToLive == true)
                {
                    if (Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].IsGuest == false)
                    {
                        if (Guide.IsVisible == false)
                        {
                            Guide.ShowComposeMessage((PlayerIndex)GameHelper.ControllingPlayer, "Download Avatar Deathmatch CITY, it's an awesome" +
                                " Xbox Live First Person Shooter that you can play with your avatars!",
                                Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].GetFriends());
                        }
                    }
                    else
                    {
                        MessageBoxManager.AddMessageBox(new LGSE.MessageBoxes.MessageBox("Unavailable", "Not available to Guest profiles", MessageBoxButtons.OK));
                    }
                }
                else
                {
                    MessageBoxManager.AddMessageBox(new LGSE.MessageBoxes.MessageBox("Oops!", "This is only available to Xbox Live Profiles :(", MessageBoxButtons.OK));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs once per process. The first time trial mode is off, the main menu drops "Purchase",
        /// so Unlockables moves from index 6 to 5 and Exit from 7 to 6.
        /// </summary>
        private void CheckForPurchase()
        {
            if (!hasPurchased)
            {
                if (!Guide.IsTrialMode)
                {
                    hasPurchased = true;
                    menuMainMenu.Buttons.Clear();
                    menuMainMenu.Buttons.Add(new Button("Play Online", 0));
                    menuMainMenu.Buttons.Add(new Button("Free Roam", 1));
                    menuMainMenu.Buttons.Add(new Button("Tell your friends", 2));
                    menuMainMenu.Buttons.Add(new Button("Options", 3));
                    menuMainMenu.Buttons.Add(new Button("Games", 4));
                    menuMainMenu.Buttons.Add(new Button("Unlockables", 5));

                    menuMainMenu.Buttons.Add(new Button("Exit", 6));
                }
            }
        }
        #endregion

        #region Load Menu (1)
        private void LoadMenu()
        {
            gamesMenu.LoadContent(this);
            rewardsMenu.LoadContent(this);
            
            menuManager.LoadContent(this);
            menuManager.Menus.Add(menuMainMenu);
            menuManager.Menus.Add(menuPlayOnline);
            menuManager.Menus.Add(menuOptions);
            menuManager.Menus.Add(availableList);

            menuMainMenu.Buttons.Add(new Button("Play Online", 0));
            menuMainMenu.Buttons.Add(new Button("Free Roam", 1));
            menuMainMenu.Buttons.Add(new Button("Tell your friends", 2));
            menuMainMenu.Buttons.Add(new Button("Options", 3));
            menuMainMenu.Buttons.Add(new Button("Games", 4));
            menuMainMenu.Buttons.Add(new Button("Purchase", 5));
            menuMainMenu.Buttons.Add(new Button("Unlockables", 6));
            menuMainMenu.Buttons.Add(new Button("Exit", 7));
            menuMainMenu.LoadContent(this, menuManager);
            menuMainMenu.Click += new Menu.FiredEvent(mainMenu_Click);

            menuOptions.Buttons.Add(new Button("Invert Y-Axis: Off", 0));
            menuOptions.Buttons.Add(new Button("Rumble: On", 1));
            menuOptions.LoadContent(this, menuManager);

            menuOptions.Click += new Menu.FiredEvent(menuOptions_Click);

            availableList.Buttons.Clear();
            availableList.isEnabled = false;
            availableList.isVisible = false;
            availableList.LoadContent(this, menuManager);
            availableList.MaxWidth = 650;
            availableList.Scale = 0.55f;
            availableList.PositionY = 80;
            availableList.Click += new Menu.FiredEvent(availableList_Click);

            availableSessionMenu.LoadContent(this);
            availableSessionMenu.Message = "Select a Gamertag from the list above";
            availableSessionMenu.createSession.ClickEnd += new LGSE.MessageBoxes.Button.FiredEvent(createSession_ClickEnd);
            availableSessionMenu.createPrivateSession.ClickEnd += new LGSE.MessageBoxes.Button.FiredEvent(createPrivateSession_ClickEnd);

            Live.StartSearchingForSessionEvent += new LIVE.FiredStartSearchForSessionEvent(Live_StartSearchingForSessionEvent);
            Live.SearchResults += new LIVE.FiredNetworkSearchResults(Live_SearchResults);
            Live.StartCreateSessionEvent += new LIVE.FiredCreateSessionEvent(Live_StartCreateSessionEvent);
            Live.CreateSessionEvent += new LIVE.FiredSessionCreatedEvent(Live_CreateSessionEvent);
            Live.JoinSessionEvent += new LIVE.FiredJoiningSessionEvent(Live_JoinSessionEvent);
            Live.SearchFailed += new LIVE.FiredNetworkSearchFail(Live_SearchFailed);
        }
        #endregion

        #region Load Menu Events (13)
        /// <summary>
        /// Only disables input on the menus. Visibility is left unchanged.
        /// </summary>
        private void DisableAllMenus()
        {
            menuMainMenu.isEnabled = false;
            menuPlayOnline.isEnabled = false;
            menuOptions.isEnabled = false;
            availableList.isEnabled = false;
        }

        void Live_SearchFailed(object sender, string message)
        {
            // The searching box is removed before the error box is queued, so only one is
            // displayed.
            searching.Delete = true;
            LGSE.MessageBoxes.MessageBox errorBox = new LGSE.MessageBoxes.MessageBox("Searching for Session Error", message, MessageBoxButtons.OK, new Color(78, 146, 224));
            errorBox.ButtonPressed += new LGSE.MessageBoxes.MessageBox.buttonPressed(searchError_ButtonPressed);
            MessageBoxManager.AddMessageBox(errorBox);
        }

        void searchError_ButtonPressed(object sender, Microsoft.Xna.Framework.Input.Buttons button)
        {
            availableSessionMenu.isEnabled = false;
            availableList.isEnabled = false;
            menuMainMenu.isEnabled = true;
        }

        /// <summary>
        /// On success the join goes straight into gameplay. On failure the error box restarts the
        /// search when it is dismissed.
        /// </summary>
        void Live_JoinSessionEvent(object sender, bool Success, string message)
        {
            joiningMessage.Delete = true;
            Fade.FadeToBlack = false;
            if (!Success)
            {
                LGSE.MessageBoxes.MessageBox errorBox = new LGSE.MessageBoxes.MessageBox("Error", message, MessageBoxButtons.OK, new Color(78, 146, 224));
                errorBox.ButtonPressed += new LGSE.MessageBoxes.MessageBox.buttonPressed(sessionError_ButtonPressed);
                MessageBoxManager.AddMessageBox(errorBox);
            }
            else
            {
                availableSessionMenu.isEnabled = false;
                availableList.isEnabled = false;
                gameState = GameState.gameplay;
                Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].Presence.PresenceMode = GamerPresenceMode.Multiplayer;
            }
        }

        /// <summary>
        /// On success gameplay is reset before entering it. Failure restarts the search the same
        /// way as a failed join.
        /// </summary>
        void Live_CreateSessionEvent(object sender, bool Success, string message)
        {
            creatingMessage.Delete = true;
            if (!Success)
            {
                LGSE.MessageBoxes.MessageBox errorBox = new LGSE.MessageBoxes.MessageBox("Error", message, MessageBoxButtons.OK, new Color(78, 146, 224));
                errorBox.ButtonPressed += new LGSE.MessageBoxes.MessageBox.buttonPressed(sessionError_ButtonPressed);
                MessageBoxManager.AddMessageBox(errorBox);
            }
            else
            {
                Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].Presence.PresenceMode = GamerPresenceMode.Multiplayer;
                availableSessionMenu.isEnabled = false;
                availableList.isEnabled = false;
                gameplay.Reset();
                gameState = GameState.gameplay;
            }
        }

        /// <summary>
        /// Shared by the join and create error boxes: it clears the stale list and searches again.
        /// </summary>
        void sessionError_ButtonPressed(object sender, Microsoft.Xna.Framework.Input.Buttons button)
        {
            availableList.Buttons.Clear();
            Live.SearchForSession();
        }

        void Live_StartCreateSessionEvent(object sender)
        {
            MessageBoxManager.AddMessageBox(creatingMessage);
        }

        void availableList_Click(object sender, int SelectedIndex, PlayerIndex playerIndex)
        {
            availableSessionMenu.isEnabled = false;
            if (!MessageBoxManager.isMessageDisplayed)
            {
                if (!Guide.IsTrialMode)
                {
                   
                    gameplay.Reset();
                    // SelectedIndex is the Button index set in Live_SearchResults, which is the
                    // position in AvailableSessions.
                    Live.JoinSession(Live.AvailableSessions[SelectedIndex]);
                    MessageBoxManager.AddMessageBox(joiningMessage);
                }
                else
                {
                    Fade.FadeToBlack = false;
                    availableSessionMenu.isEnabled = false;
                    availableList.isEnabled = false;
                    gameState = GameState.gameplay;
                }
            }
        }

        /// <summary>
        /// Rebuilds the session list from the latest results. With no results the list stays empty
        /// and the search box is still removed.
        /// </summary>
        void Live_SearchResults(object sender)
        {
            searching.Delete = true;
            availableList.Buttons.Clear();
            if (Live.AvailableSessions.Count > 0)
            {
                availableList.Buttons.Clear();
                availableSessionMenu.isEnabled = true;
                for (int i = 0; i < Live.AvailableSessions.Count; i++)
                {
                    // Label format is host, players, then capacity. For example, 2 in the session
                    // plus 6 open public slots shows "Host 2/8".
                    availableList.Buttons.Add(new Button(Live.AvailableSessions[i].HostGamertag + " " + Live.AvailableSessions[i].CurrentGamerCount + "/" + (Live.AvailableSessions[i].OpenPublicGamerSlots + Live.AvailableSessions[i].CurrentGamerCount), i));
                    // The check runs after adding, so at most nine sessions are listed (indices 0
                    // to 8).
                    if (i > 7)
                    {
                        break;
                    }
                }
                availableList.isEnabled = true;
                availableList.isVisible = true;
            }
        }

        void Live_StartSearchingForSessionEvent(object sender)
        {
            MessageBoxManager.AddMessageBox(searching);
        }

        void createPrivateSession_ClickEnd(object sender, PlayerIndex playerIndex)
        {
            Live.CreateSession(3);
        }

        void createSession_ClickEnd(object sender, PlayerIndex playerIndex)
        {
            Live.CreateSession();
        }

        void menuOptions_Click(object sender, int SelectedIndex, PlayerIndex playerIndex)
        {
            switch (SelectedIndex)
            {
                case 0: //Invert
                    // Each option flips its setting and then renames its button to match the new
                    // value.
                    if (gameSettings.isInverted == true)
                    {
                        gameSettings.isInverted = false;
                    }
                    else
                    {
                        gameSettings.isInverted = true;
                    }

                    if (gameSettings.isInverted == true)
                    {
                        menuOptions.Buttons[0].Name = "Invert Y-Axis: On";
                    }
                    else
                    {
                        menuOptions.Buttons[0].Name = "Invert Y-Axis: Off";
                    }
                    break;
                case 1: //Rumble
                    if (gameSettings.Rumble == true)
                    {
                        gameSettings.Rumble = false;
                    }
                    else
                    {
                        gameSettings.Rumble = true;
                    }

                    if (gameSettings.Rumble == true)
                    {
                        menuOptions.Buttons[1].Name = "Rumble: On";
                    }
                    else
                    {
                        menuOptions.Buttons[1].Name = "Rumble: Off";
                    }
                    break;
            }
        }

        /// <summary>
        /// The cases follow the trial layout built in LoadMenu. Cases 5 and 6 check hasPurchased
        /// because after purchase the same indices mean Unlockables and Exit.
        /// </summary>
        void mainMenu_Click(object sender, int SelectedIndex, PlayerIndex playerIndex)
        {
            // A new box is built on every click, and its handler is attached only in the branches
            // that show it.
            LGSE.MessageBoxes.MessageBox exitMessage = new LGSE.MessageBoxes.MessageBox("Exit", "Exit back to the dashboard?", MessageBoxButtons.OKCancel, new Color(78, 146, 224));
            switch (SelectedIndex)
            {
                case 0:  //Play Online
                    // Trial players are sent to the purchase flow instead of the online search.
                    if (!Guide.IsTrialMode)
                    {
                        menuMainMenu.isEnabled = false;
                        gameState = GameState.menuOnline;
                        Live.SearchForSession();
                        Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].Presence.PresenceMode = GamerPresenceMode.LookingForGames;
                    }
                    else
                    {
                        GameHelper.Purchase();
                    }
                    break;
                case 1:  //Freeroam Game
                    menuMainMenu.isEnabled = false;
                    gameState = GameState.gameplay;
                    gameplay.Reset();
                    Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].Presence.PresenceMode = GamerPresenceMode.FreePlay;
                    break;
                case 2:  //Tell your friends
                    TellYourFriends();
                    break;
                case 3:  //Options
                    menuMainMenu.isEnabled = false;
                    menuOptions.isEnabled = true;
                    menuOptions.isVisible = true;
                    gameState = GameState.menuOptions;
                    // Button labels are refreshed from the saved settings every time Options
                    // opens.
                    if (gameSettings.isInverted)
                    {
                        menuOptions.Buttons[0].Name = "Invert Y-Axis: On";
                    }
                    else
                    {
                        menuOptions.Buttons[0].Name = "Invert Y-Axis: Off";
                    }

                    if (gameSettings.Rumble)
                    {
                        menuOptions.Buttons[1].Name = "Rumble: On";
                    }
                    else
                    {
                        menuOptions.Buttons[1].Name = "Rumble: Off";
                    }

                    Gamer.SignedInGamers[(PlayerIndex)GameHelper.ControllingPlayer].Presence.PresenceMode = GamerPresenceMode.ConfiguringSettings;
                    break;
                case 4: //Games
                    menuMainMenu.isEnabled = false;
                    gameState = GameState.menuGames;
                    break;
                // In the full version index 5 is Unlockables.
                case 5: //Purchase
                    if (!hasPurchased)
                    {
                        GameHelper.Purchase();
                    }
                    else
                    {
                        menuMainMenu.isEnabled = false;
                        gameState = GameState.menuRewards;
                    }
                    break;
                // In the full version index 6 is Exit, so it asks for confirmation. In the trial
                // it is Unlockables.
                case 6:  //Rewards
                    if (hasPurchased)
                    {
                        exitMessage.ButtonPressed += new LGSE.MessageBoxes.MessageBox.buttonPressed(exitMessage_ButtonPressed);
                        MessageBoxManager.AddMessageBox(exitMessage);
                    }
                    else
                    {
                        menuMainMenu.isEnabled = false;
                        gameState = GameState.menuRewards;
                    }
                    break;
                // Only reachable in the trial layout, which has eight buttons.
                case 7: //exit
                    exitMessage.ButtonPressed += new LGSE.MessageBoxes.MessageBox.buttonPressed(exitMessage_ButtonPressed);
                    MessageBoxManager.AddMessageBox(exitMessage);
                    break;
            }
        }

        void exitMessage_ButtonPressed(object sender, Microsoft.Xna.Framework.Input.Buttons button)
        {
            // Only A confirms. Any other button just closes the box.
            if (button == Buttons.A)
            {
                Fade.FadeTo(GameState.exit, 1.0f);
            }
        }
        #endregion
    }
}
