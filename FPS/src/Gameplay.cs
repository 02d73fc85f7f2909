/*
 * Runs the client side of one networked first-person match: loading the level, the local player,
 * three enemy slots, power-ups, sounds and the camera, then driving them each frame and drawing
 * the 3D scene and the 2D overlay. LoadContent must run before Update or either draw method,
 * because it creates the enemies, the sound instances, the spawn list and the first camera.
 * Network session events from Main.Live are routed to handlers that change scores, power-up
 * visibility, enemy flags and HUD time. State is shared with other code through Main (FPSCamera,
 * Live, Rumble, gameState, gameSettings) and through the static listener and menu.
 */
namespace FPS
{
    using BoxCollider;
    using FPS.Entities;
    using FPS.Live;
    using LGSE;
    using LGSE.Helpers;
    using LGSE.MessageBoxes;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Net;
    using Powerups;
    using System;
    using System.Collections.Generic;
    using Globals = LGSE.Globals;
    using MessageBox = LGSE.MessageBoxes.MessageBox;

    internal class Gameplay
    {
        private Level level = new Level();
        /// <summary>
        /// Wraps all three texture coordinates so textures tile rather than clamp; Draw binds it to
        /// sampler slot 0 after the level is drawn, so it applies to the player, enemies and
        /// power-ups.
        /// </summary>
        private SamplerState mySamplerState = new SamplerState
        {
            AddressU = TextureAddressMode.Wrap,
            AddressV = TextureAddressMode.Wrap,
            AddressW = TextureAddressMode.Wrap,
        };
        private Player localPlayer = new Player();
        /// <summary>
        /// Starts at (1, 0) and is replaced by UpdateNoiseVariables with a random pair in the 20 to
        /// 22 range.
        /// </summary>
        private Vector2 noiseOffset = new Vector2(1f, 0f);
        private HUD hud = new HUD();
        /// <summary>
        /// Fixed at three slots, and Draw draws indices 0, 1 and 2 by hand. Player ids coming from
        /// the network are used directly as indices into this array.
        /// </summary>
        private Enemy[] enemies = new Enemy[3];
        /// <summary>
        /// For entries built from the power-up asset, the list index equals the Id set in
        /// SetupPowerupsAndSpawnPoints, which is why Live_ItemPickedup can use a network id as an
        /// index.
        /// </summary>
        private List<Powerup> Powerups = new List<Powerup>();
        /// <summary>
        /// Filled from the power-up asset; LoadContent and Spawn pick a random index into it, so an
        /// empty list makes them throw.
        /// </summary>
        private List<FPS.Entities.SpawnPoint> SpawnPoints = new List<FPS.Entities.SpawnPoint>();
        private Texture2D target;
        private RenderTarget2D postProcess;
        private RenderTarget2D lightDirtScreenPass;
        private Effect postProcessEffect;
        /// <summary>
        /// Counts calls to UpdateNoiseVariables and goes back to 0 on the fifth.
        /// </summary>
        private int noiseFrameCount;
        private Texture2D glass;
        private Texture2D noise;
        private Texture2D hairpin;
        /// <summary>
        /// Passed by reference to the HUD in Update and Draw2D, so the HUD can change it. While
        /// true, Update runs only the HUD.
        /// </summary>
        private bool isRoundEnded;
        /// <summary>
        /// Static, so every Gameplay shares it. SetupPowerupsAndSpawnPoints replaces it with the
        /// loaded asset, and isLevelCollisions appends placed entries to its list.
        /// </summary>
        private static global::Powerups.Powerups PowerupEntities = new global::Powerups.Powerups();
        private SpriteFont debugFont;
        private ContentManager content;
        private SoundEffectInstance sfxGodMode;
        private SoundEffectInstance sfxHealth;
        private SoundEffectInstance sfxSpeedMode;
        private SoundEffectInstance sfxWeaponPickup;
        private SoundEffectInstance sfxHealth3D;
        private SoundEffectInstance sfxWeaponPickup3D;
        private SoundEffectInstance sfxGodModePickup3D;
        private SoundEffectInstance sfxSpeedRunPickup3D;
        private SoundEffectInstance sfxKill;
        /// <summary>
        /// Static so the static PlaySwoosh can reach it; it stays null until LoadContent creates
        /// the instance.
        /// </summary>
        private static SoundEffectInstance sfxSwoosh;
        /// <summary>
        /// Static listener, moved onto the camera in every Update and again just before each 3D
        /// pickup sound is positioned.
        /// </summary>
        internal static AudioListener listener = new AudioListener();
        private FPS.Entities.ModelEntity gun = new FPS.Entities.ModelEntity("Weapons/HandGunMesh");
        /// <summary>
        /// Static menu instance; LoadContent subscribes menu_Clicked to its Clicked event.
        /// </summary>
        internal static InGameMenu menu = new InGameMenu();
        private Vector3 rotation;
        /// <summary>
        /// LoadContent sizes this to one more than the enemy count, giving four entries.
        /// </summary>
        private Vector3[] position;
        /// <summary>
        /// The power-up type that isLevelCollisions places on the floor.
        /// </summary>
        private global::Powerups.powerupType selectedType = powerupType.Health;
        /// <summary>
        /// Three instances of the same hit sound, handed to the local player and to each enemy's
        /// Update.
        /// </summary>
        private SoundEffectInstance[] sfxPop = new SoundEffectInstance[3];
        private AudioEmitter bulletPosition = new AudioEmitter();
        /// <summary>
        /// Aim speed as it was at load time or at the last save; menu_Clicked compares it with the
        /// live setting to decide whether options need saving.
        /// </summary>
        private int aimSpeed = 1;
        private FPS.Effects.Lightning lightning = new FPS.Effects.Lightning();

        /// <summary>
        /// Starts the swoosh only when it is fully stopped, so calls made while it plays are
        /// ignored instead of restarting it. Each start picks a new random volume between 0 and
        /// 0.8.
        /// </summary>
        public static void PlaySwoosh()
        {
            if (sfxSwoosh.State == SoundState.Stopped)
            {
                sfxSwoosh.Volume = GameHelper.RandomNumberBetween(0f, 0.8f);
                sfxSwoosh.Play();
            }
        }

        public void LoadContent(ContentManager content)
        {
            // Kept so LoadAvatarHead and isLevelCollisions can load assets after loading has
            // finished.
            this.content = content;
            level.LoadContent(content);
            localPlayer.LoadContent(content, true);


            hud.LoadContent(content);

            #region Load Sounds

            SoundEffect godMode = content.Load<SoundEffect>("SFX/GodMode");
            SoundEffect health = content.Load<SoundEffect>("SFX/Health");
            SoundEffect speedBoost = content.Load<SoundEffect>("SFX/SpeedBoost");
            SoundEffect weaponChange = content.Load<SoundEffect>("SFX/ChangeGuns1");
            SoundEffect godModepickup = content.Load<SoundEffect>("SFX/GodModePickup");
            SoundEffect speedRunpickup = content.Load<SoundEffect>("SFX/SpeedRunPickup");
            SoundEffect swoosh = content.Load<SoundEffect>("SFX/Whoosh1");
            SoundEffect kill = content.Load<SoundEffect>("SFX/Kill");
            SoundEffect hit = content.Load<SoundEffect>("SFX/Hit1");

            // Separate instances let up to three hit sounds play together, since one instance can
            // only play once at a time.
            sfxPop[0] = hit.CreateInstance();
            sfxPop[1] = hit.CreateInstance();
            sfxPop[2] = hit.CreateInstance();
            sfxKill = kill.CreateInstance();
            sfxSwoosh = swoosh.CreateInstance();

            // The 2D instances below serve the local player's own pickups, and the 3D ones serve
            // other players' pickups. Keeping them apart stops the positioning that Apply3D sets
            // on the 3D ones from carrying over to the local sounds.
            sfxGodMode = godMode.CreateInstance();
            sfxHealth = health.CreateInstance();
            sfxSpeedMode = speedBoost.CreateInstance();
            sfxWeaponPickup = weaponChange.CreateInstance();

            sfxHealth3D = health.CreateInstance();
            sfxWeaponPickup3D = weaponChange.CreateInstance();
            sfxGodModePickup3D = godModepickup.CreateInstance();
            sfxSpeedRunPickup3D = speedRunpickup.CreateInstance();
            #endregion

            target = content.Load<Texture2D>("Aim");
            menu.LoadContent(content);
            menu.Clicked += new InGameMenu.FiredEvent(menu_Clicked);

            gun.LoadContent(content);

            // Each slot gets a fresh Enemy placed 1.3 units apart along X at height 1.2. For
            // example, slot 2 starts at (2.6, 1.2, 0).
            for (int i = 0; i < enemies.Length; i++)
            {
                enemies[i] = new Enemy();
                enemies[i].LoadContent(content, false);
                enemies[i].CameraPosition = new Vector3(i * 1.3f, 1.2f, -0f);
            }
            // The network layer gets this same array, so it can fill and enable slots that Update
            // and the handlers then read.
            Main.Live.Enemies = enemies;

            // Sized to enemies.Length + 1, which is 4 with three slots.
            position = new Vector3[enemies.Length + 1];

            // Must run before the spawn index below is drawn, because it is the only shown code in
            // this method that fills SpawnPoints.
            SetupPowerupsAndSpawnPoints(content);

            debugFont = content.Load<SpriteFont>("Fonts/FPSCounter");

            // Each call to LoadContent adds these handlers again, so calling it twice would make
            // every handler run twice per event.
            Main.Live.NetworkGamerJoined += new LIVE.FiredNetworkGamerJoined(Live_NetworkGamerJoined);
            Main.Live.GameInfoReceived += new LIVE.FiredReceivedGameInfo(Live_GameInfoReceived);
            Main.Live.ItemPickedup += new LIVE.FiredItemPickup(Live_ItemPickedup);
            Main.Live.BeenShot += new LIVE.FiredShot(Live_BeenShot);
            localPlayer.Died += new Player.FiredDied(localPlayer_Died);
            Main.Live.Killed += new LIVE.FiredDeath(Live_Killed);
            Main.Live.NetworkGamerLeft += new LIVE.FiredNetworkGamerLeft(Live_NetworkGamerLeft);
            Main.Live.NewRound += new LIVE.FiredNewRound(Live_NewRound);
            hud.results.NextRound += new ShowResults.FiredNextRoundStarts(results_NextRound);

            
            // LoadContent needs at least one SpawnPoint entry in the power-up asset, because
            // SpawnPoints is filled only by SetupPowerupsAndSpawnPoints, which runs above.
            // Otherwise the index below is out of range.
            int spawnIndex = GameHelper.Random.Next(SpawnPoints.Count);
            
            // The eye is 3 units above the spawn point, and it looks at the eye minus the
            // horizontal (X, Z) part of the spawn rotation. For example, a spawn at (10, 0, 5)
            // with rotation (1, 0, 0) gives an eye at (10, 3, 5) looking toward (9, 3, 5), that is
            // along -X. The field of view is 45 degrees and the aspect ratio is width over height.
            Main.FPSCamera = new FPSCamera(SpawnPoints[spawnIndex].Position + new Vector3(0f, 3f, 0f), SpawnPoints[spawnIndex].Position + new Vector3(0f, 3f, 0f) + new Vector3(SpawnPoints[spawnIndex].Rotation.X, 0f, SpawnPoints[spawnIndex].Rotation.Z) * -1f, MathHelper.ToRadians(45f), (float)LGSE.Globals.ScreenSize.Width / (float)LGSE.Globals.ScreenSize.Height, 0.7f, 2.5f, 0.4f, 1.4f, 0f, 19.6f, 0.75f);

            // Shares the list itself, so pickups and visibility changes made here and in the
            // network layer act on the same Powerup objects.
            Main.Live.Powerups = Powerups;

            menu.Reset();
            // Stores the current setting as the saved baseline that menu_Clicked compares against.
            aimSpeed = Main.gameSettings.AimSpeed;
        }

                    /// <summary>
        /// Setup the level camera spawn points
        /// </summary>
        /// <param name="content"></param>
        private void SetupSpawnPoints(ContentManager content)
        {
            // Adds one spawn point per mesh part at the world translation of its mesh's parent
            // bone, so a mesh with two parts gives two points at the same place. Every point gets
            // the rotation (1, 1, 1), and multiplying by Identity leaves the transform unchanged.
            Model spawnPoints = content.Load<Model>("Level/PlayerSpawnPoints");

            Matrix[] modelTransforms = new Matrix[spawnPoints.Bones.Count];
            // Absolute transforms give each bone's world placement with its parent chain already
            // applied, so nested bones still land in the right position.
            spawnPoints.CopyAbsoluteBoneTransformsTo(modelTransforms);

            foreach (ModelMesh mesh in spawnPoints.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                   SpawnPoints.Add(new FPS.Entities.SpawnPoint((modelTransforms[mesh.ParentBone.Index] * Matrix.Identity).Translation, new Vector3(1f)));
                }
            }
        }

        private void SetupPowerupsAndSpawnPoints(ContentManager content)
        {
            // Replaces the shared static asset with the level's power-up list.
            PowerupEntities = content.Load<global::Powerups.Powerups>("Level/Powerups");

            // Counts up with each entry, so each Powerup's Id is its index in Powerups; it is a
            // short to match the id that Live_ItemPickedup receives.
            short id = 0;
            foreach (PowerupEntity e in PowerupEntities.PowerupEntities)
            {
                Powerup p = new Powerup(e.PowerupType, e.Position, e.Rotation);
                p.PickedUp += new Powerup.FiredPowerup(powerup_PickedUp);
                p.Id = id;

                p.LoadContent(content);

                // GodMode respawns after 90 and SpeedBoost after 60; every other type keeps the
                // Powerup default.
                switch (e.PowerupType)
                {
                    case powerupType.GodMode:
                        p.RespawnTime = 90;
                        break;
                    case powerupType.SpeedBoost:
                        p.RespawnTime = 60;
                        break;
                }
                Powerups.Add(p);

                // A SpawnPoint entry goes into Powerups with an Id like every other entry, and is
                // also added to SpawnPoints using the entry's position and rotation.
                if (e.PowerupType == powerupType.SpawnPoint)
                {
                    SpawnPoints.Add(new SpawnPoint(e.Position, e.Rotation));
                }
                id++;
            }
        }

        /// <summary>
        /// Handles a new round announced over the network. It hides the results screen, sets its
        /// countdown to 10, resets the HUD and clears the round-ended flag before running the
        /// shared restart.
        /// </summary>
        private void Live_NewRound(object sender)
        {
            hud.results.isVisible = false;
            hud.results.RemainingSeconds = 10;
            // Reset HUD
            hud.ResetRound();

            isRoundEnded = false;

            NewRoundStarted();
        }

        /// <summary>
        /// Raised by the results screen. It runs only the shared restart and leaves the HUD and
        /// isRoundEnded for the results code to manage.
        /// </summary>
        private void results_NextRound(object sender)
        {
            NewRoundStarted();
        }

        /// <summary>
        /// Only enabled slots have their score, god mode and death flag reset and their arms
        /// returned to the handgun animation; disabled slots are left as they are. The local score
        /// is zeroed and the player respawns.
        /// </summary>
        private void NewRoundStarted()
        {
            for (int i = 0; i < enemies.Length; i++)
            {
                if (enemies[i].isEnabled)
                {
                    enemies[i].Score = 0;
                    enemies[i].hasGodMode = false;
                    enemies[i].isDead = false;
                    enemies[i].PlayArmsAnimation(Enemy.AnimationType.Handgun, false);
                }
            }
            localPlayer.Score = 0;
            Spawn();
        }

        private void Live_NetworkGamerLeft(object sender, NetworkGamer networkGamer)
        {
            Main.ScoreMessageDisplay.ShowMessage(networkGamer.Gamertag + " has left", Color.White);
        }

        /// <summary>
        /// The kill goes to the local player when the first local gamer is the killer, and then the
        /// kill sound plays at half volume. Otherwise it goes to the first enabled slot whose gamer
        /// matches the killer.
        /// </summary>
        private void Live_Killed(object sender, NetworkGamer killer, NetworkGamer killed, Weapons bulletType, bool isHeadshot)
        {
            if (Main.Live.NetworkSession.LocalGamers[0] == killer)
            {
                localPlayer.Score++;

                // Play Kill Sound effect
                sfxKill.Volume = 0.5f;
                sfxKill.Play();
            }
            else
            {
                for (int i = 0; i < enemies.Length; i++)
                {
                    if (enemies[i].isEnabled && enemies[i].NetworkGamer == killer)
                    {
                        enemies[i].Score++;
                        break;
                    }
                }
            }

            // A killer who has already left the session has no gamertag to name.
            if (killer == null)
                return;

            // A headshot message replaces the weapon message. A weapon value not listed in the
            // switch shows no message, and the Chaingun is announced as an uzi.
            if(isHeadshot)
            {
                Main.ScoreMessageDisplay.ShowMessage(killer.Gamertag + " knocked out " + killed.Gamertag + " with a headshot", Color.Yellow, null);
            }
            else
            {
                switch (bulletType)
                {
                    case Weapons.HandGun:
                        Main.ScoreMessageDisplay.ShowMessage(killer.Gamertag + " knocked out " + killed.Gamertag + " with a handgun", Color.Yellow, null);
                        break;
                    case Weapons.Shotgun:
                        Main.ScoreMessageDisplay.ShowMessage(killer.Gamertag + " knocked out " + killed.Gamertag + " with a shotgun", Color.Yellow, null);
                        break;
                    case Weapons.Chaingun:
                        Main.ScoreMessageDisplay.ShowMessage(killer.Gamertag + " knocked out " + killed.Gamertag + " with an uzi", Color.Yellow, null);
                        break;
                    case Weapons.Crossbow:
                        Main.ScoreMessageDisplay.ShowMessage(killer.Gamertag + " knocked out " + killed.Gamertag + " with a crossbow", Color.Yellow, null);
                        break;

                }
            }
        }

        /// <summary>
        /// Ids outside the Powerups list are ignored completely. A PlayerId outside the enemy slots
        /// still hides the item and plays its sound, but sets no enemy flag.
        /// </summary>
        private void Live_ItemPickedup(object sender, int PlayerId, short id)
        {
            if (id < 0 || id >= Powerups.Count)
                return;

            bool isKnownPlayer = PlayerId >= 0 && PlayerId < enemies.Length;

            Powerups[id].isVisible = false;

            // The listener is refreshed here so the 3D sound is placed relative to where the
            // camera is now, not where it was at the last Update.
            listener.Position = Main.FPSCamera.WorldMatrix.Translation;
            listener.Forward = Main.FPSCamera.WorldMatrix.Forward;
            listener.Up = Main.FPSCamera.WorldMatrix.Up;

            AudioEmitter emitter = new AudioEmitter();
            emitter.Position = Powerups[id].Position;

            // Only GodMode and SpeedBoost change the enemy's state here. A Crossbow or SpawnPoint
            // pickup is hidden silently, because no case handles it.
            switch (Powerups[id].PowerupType)
            {
                case powerupType.GodMode:
                    sfxGodModePickup3D.Apply3D(listener, emitter);
                    sfxGodModePickup3D.Play();
                    if (isKnownPlayer)
                        enemies[PlayerId].hasGodMode = true;
                    break;
                case powerupType.Health:
                    sfxHealth3D.Apply3D(listener, emitter);
                    sfxHealth3D.Play();
                    break;
                case powerupType.Chaingun:
                    sfxWeaponPickup3D.Apply3D(listener, emitter);
                    sfxWeaponPickup3D.Play();
                    break;
                case powerupType.Shotgun:
                    sfxWeaponPickup3D.Apply3D(listener, emitter);
                    sfxWeaponPickup3D.Play();
                    break;
                case powerupType.SpeedBoost:
                    sfxSpeedRunPickup3D.Apply3D(listener, emitter);
                    if (isKnownPlayer)
                        enemies[PlayerId].hasSpeedBoost = true;
                    sfxSpeedRunPickup3D.Play();
                    break;
                case powerupType.Ammo:
                    sfxWeaponPickup3D.Apply3D(listener, emitter);
                    sfxWeaponPickup3D.Play();
                    break;
            }
        }

        private void localPlayer_Died(object sender)
        {
            // Every local death respawns at once through Spawn.
            Spawn();
        }

        /// <summary>
        /// Cutscene sync and end game sync
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="remainingTime"></param>
        private void Live_GameInfoReceived(object sender, TimeSpan remainingTime)
        {
            // Synchronises the match clock with the time the host reports.
            hud.remainingTime = remainingTime;
        }

        private void Live_BeenShot(object sender, Weapons bulletType, int PersonWhoShotYou, bool isHeadshot)
        {
            // Ignores shooters outside the enemy slots and slots with no gamer attached, so the
            // damage below always has a real gamer id.
            if (PersonWhoShotYou < 0 || PersonWhoShotYou >= enemies.Length || enemies[PersonWhoShotYou].NetworkGamer == null)
                return;

            localPlayer.GotHit(enemies[PersonWhoShotYou].NetworkGamer.Id, bulletType, isHeadshot, enemies);
        }

        private void Live_NetworkGamerJoined(object sender, NetworkGamer networkGamer)
        {
            // Local gamers joining need no data from this machine.
            if (networkGamer.IsLocal) return;

            // Every remote joiner is sent this player's avatar, weapon, death, god-mode and score
            // state. Only the host also sends the remaining time and the power-up states, so the
            // joiner gets those from one source.
            Main.Live.SendAvatarTo(networkGamer, Main.AvatarDescription, localPlayer.Weapon, localPlayer.isDead, localPlayer.hasGodMode, localPlayer.Score);

            if (Main.Live.NetworkSession.LocalGamers[0] == Main.Live.NetworkSession.Host)
                Main.Live.SendGameDetails(networkGamer, hud.remainingTime.Minutes, hud.remainingTime.Seconds, Powerups);
        }

        void menu_Clicked(object sender, int index)
        {
            // The index is the chosen menu row: 0 continue, 1 aim speed, 2 invite, 3 party invite,
            // 4 suicide and respawn, 5 help, 6 back to the main menu.
            switch (index)
            {
                case 0: //continue
                    menu.isPaused = false;
                    // Options are saved only when leaving the menu and only if the aim speed
                    // changed since the last save.
                    if (aimSpeed != Main.gameSettings.AimSpeed)
                    {
                        // User has changed aim speed
                        Main.SaveOptions();
                        aimSpeed = Main.gameSettings.AimSpeed;
                    }
                    break;
                case 1: //aim speed
                    Main.gameSettings.AimSpeed++;
                    // Cycles through 1 to 10, so pressing at 10 goes to 11 and wraps back to 1.
                    if (Main.gameSettings.AimSpeed > 10) Main.gameSettings.AimSpeed = 1;
                    break;
                case 2: //invite
                    menu.isPaused = false;
                    // A null session means free roam. Trial players are offered the purchase and
                    // everyone else gets an explanation; neither gets an invite.
                    if (Main.Live.NetworkSession == null)
                    {
                        if (Guide.IsTrialMode)
                        {
                            GameHelper.Purchase();
                        }
                        else
                        {
                            Main.MessageBoxManager.AddMessageBox(new MessageBox("Free Roam",
                                                                                "You can't invite players when in free roam, you need to play online to invite friends",
                                                                                MessageBoxButtons.OK,
                                                                                new Color(78, 146, 224)));
                        }
                        break;
                    }
                    
                    // Invites are offered only while there is room in the session. Any exception
                    // from the Guide is caught and dropped, so the menu keeps running.
                    if (Main.Live.NetworkSession.AllGamers.Count < Main.Live.NetworkSession.MaxGamers)
                    {
                        try
                        {
                            // Send a game invite
                            if (!Guide.IsVisible)
                                Guide.ShowGameInvite(GameHelper.ControllingPlayer.Value, null);
                        }
                        catch { }
                    }
                    else
                    {
                        Main.MessageBoxManager.AddMessageBox(new MessageBox("Session Full",
                                                                            "This game session is full, wait for someone to leave",
                                                                            MessageBoxButtons.OK,
                                                                            new Color(78, 146, 224)));
                    }
                    break;
                case 3: //xbl invite
                    menu.isPaused = false;
                    if (Main.Live.NetworkSession == null)
                    {
                        if (Guide.IsTrialMode)
                        {
                            GameHelper.Purchase();
                        }
                        else
                        {
                            Main.MessageBoxManager.AddMessageBox(new MessageBox("Free Roam",
                                                                                "You can't invite players when in free roam, you need to play online to invite friends",
                                                                                MessageBoxButtons.OK,
                                                                                new Color(78, 146, 224)));
                        }
                        break;
                    }
                    //Show the "invite friends dialog"
                    if (Main.Live.NetworkSession.AllGamers.Count < Main.Live.NetworkSession.MaxGamers)
                    {
                        try
                        {
                            if (!Guide.IsVisible)
                            {
                                // Are we in a party??
                                if (Gamer.SignedInGamers[GameHelper.ControllingPlayer.Value].PartySize > 0)
                                {
                                    foreach (LocalNetworkGamer gamer in Main.Live.NetworkSession.LocalGamers)
                                    {
                                        gamer.SendPartyInvites();
                                    }
                                }
                                else
                                {
                                    Guide.ShowParty(GameHelper.ControllingPlayer.Value);
                                }
                            }
                        }
                        catch { }
                    }
                    break;
                case 4: //reset
                    menu.isPaused = false;
                    
                    //Minus a point for sucide
                    localPlayer.Score--;

                    //Kill it!
                    Main.Live.Suicide();

                    Spawn();
                    break;
                case 5: //help
                    menu.showHelp = true;
                    break;
                case 6: //main menu
                    Main.Fade.FadeTo(Main.GameState.mainMenu, 1f);
                    break;
            }
            // Runs after every choice, including an index that no case handles.
            LGSE.Globals.InputState.Update();
        }

        /// <summary>
        /// Raised by the local player's pickups through the handler attached in
        /// SetupPowerupsAndSpawnPoints. Weapon pickups set the weapon flag before calling the
        /// matching Pickup method and play the weapon sound at 0.25 volume. Health plays at 0.05
        /// volume.
        /// </summary>
        private void powerup_PickedUp(object sender, global::Powerups.powerupType type)
        {
            switch (type)
            {
                case powerupType.GodMode:
                    sfxGodMode.Play();
                    break;
                case powerupType.Health:
                    sfxHealth.Volume = 0.05f;
                    sfxHealth.Play();
                    break;
                case powerupType.Shotgun:
                    localPlayer.hasShotgun = true;
                    sfxWeaponPickup.Volume = 0.25f;
                    sfxWeaponPickup.Play();

                    // New weapon - initialise
                    localPlayer.PickupShotgun();
                    break;
                case powerupType.Chaingun:
                    localPlayer.hasChaingun = true;
                    sfxWeaponPickup.Volume = 0.25f;
                    sfxWeaponPickup.Play();

                    // New weapon - initialise
                    localPlayer.PickupUzi();
                    break;
                case powerupType.Crossbow:
                    localPlayer.hasCrossbow = true;
                    sfxWeaponPickup.Volume = 0.25f;
                    sfxWeaponPickup.Play();

                    // New weapon - initialise
                    localPlayer.PickupCrossbow();
                    break;
                case powerupType.SpeedBoost:
                    sfxSpeedMode.Play();
                    break;
                case powerupType.Ammo:
                    localPlayer.AmmoPickup();
                    sfxWeaponPickup.Volume = 0.25f;
                    sfxWeaponPickup.Play();
                    break;
            }
        }

        /// <summary>
        /// Unlike NewRoundStarted, this clears every slot: it disables each one, detaches its
        /// gamer, and resets the local player as well as the menu.
        /// </summary>
        public void Reset()
        {
            menu.Reset();
            localPlayer.Reset();
            localPlayer.Score = 0;

            for (int i = 0; i < enemies.Length; i++)
            {
                enemies[i].Score = 0;
                enemies[i].isEnabled = false;
                enemies[i].NetworkGamer = null;
                enemies[i].Reset();
            }
        }

        public void LoadAvatarHead()
        {
            localPlayer.LoadHead(content);
        }

        public void Update(GameTime gameTime)
        {
            // Without a controlling player nothing is updated, including rumble, because later
            // code reads ControllingPlayer.Value.
            if (!GameHelper.ControllingPlayer.HasValue)
            {
                return;
            }

            // Lightning, rumble, level and the listener update in every game state; everything
            // after the state check runs only during gameplay.
            lightning.Update(gameTime);

            Rumble(gameTime);

            level.Update(gameTime);

            //Update audio listener - just to be safe
            listener.Position = Main.FPSCamera.WorldMatrix.Translation;
            listener.Forward = Main.FPSCamera.WorldMatrix.Forward;
            listener.Up = Main.FPSCamera.WorldMatrix.Up;

            if (Main.gameState != Main.GameState.gameplay) return;

            // Toggle in-game menu
            if (!Main.MessageBoxManager.isMessageDisplayed)
            {
                // Start is ignored while a message box is showing. When the help page is open,
                // Start closes help first and leaves the menu paused.
                if (Globals.InputState.IsNewButtonPress(Buttons.Start, GameHelper.ControllingPlayer))
                {
                    if (menu.isPaused && menu.showHelp)
                        menu.showHelp = false;
                    else
                        menu.isPaused = !menu.isPaused;
                }
            }
            gun.Update(gameTime, false);
            Main.purchaseGun = false;

            // Power-ups keep updating against the local player even while the menu is paused or
            // the round has ended.
            for (int i = 0; i < Powerups.Count; i++)
            {
                Powerups[i].Update(gameTime, localPlayer);
            }

            if (menu.isPaused)
            {
                // Updte main game menu
                menu.Update(gameTime, aimSpeed);
            }

            // After a round ends, only the HUD updates, and it can clear isRoundEnded through the
            // reference.
            if (isRoundEnded)
            {
                hud.Update(gameTime, ref isRoundEnded);
            }
            else
            {
                //Update camera
                localPlayer.isMenuShown = menu.isPaused;

                Main.FPSCamera.isInverted = Main.gameSettings.isInverted;
                Main.FPSCamera.isSpeedBoostOn = localPlayer.hasSpeedBoost;
                // The camera and player still update while the menu is open; isMenuShown tells the
                // player the menu is up.
                Main.FPSCamera.Update(gameTime, (level.LevelCollisionMask), Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value], enemies, true, localPlayer.isDead, localPlayer.Weapon);

                //Update player
                localPlayer.Update(gameTime, (level.LevelCollisionMask), enemies, sfxPop, bulletPosition);

                // A true flag skips this frame's send and is cleared. Otherwise the position is
                // sent every frame while the player is alive.
                if (!Main.hasSentPositionData)
                {
                    if (!localPlayer.isDead)
                    {
                        // Only the Y component of this rotation is sent. Sprinting is reported
                        // when the player sprints or has a speed boost.
                        rotation = GameOptions.GetMatrixRotation(ref Main.FPSCamera.WorldMatrix);
                        Boolean isSprinting = false;
                        if (Main.FPSCamera.isSprinting)
                        {
                            isSprinting = true;
                        }
                        if (Main.FPSCamera.isSpeedBoostOn)
                        {
                            isSprinting = true;
                        }
                        Main.Live.SendPlayerPosition(Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left, rotation.Y, Main.FPSCamera.transform, Main.FPSCamera.WorldMatrix.Forward, Main.FPSCamera.isCrouching, isSprinting);
                    }
                }
                else
                    Main.hasSentPositionData = false;

                if (Main.Live.NetworkSession != null)
                {
                    // Each remote gamer's tag holds their latest received state, which is copied
                    // into the enemy slot matching their Id.
                    foreach (NetworkGamer gamer in Main.Live.NetworkSession.RemoteGamers)
                    {
                        LivePlayer livePlayer = gamer.Tag as LivePlayer;
                        enemies[livePlayer.Id].LeftThumbstick = livePlayer.ThumbstickLeft;
                        enemies[livePlayer.Id].Rotation = livePlayer.LookAt;
                        enemies[livePlayer.Id].LookAngleX = livePlayer.Rotation;
                    }
                }

                #region Update enemies
                for (int i = 0; i < enemies.Length; i++)
                {

                    // Enemies closer than 15 units to the camera are flagged in range; all enemies
                    // update either way.
                    if (Vector3.Distance(Main.FPSCamera.WorldMatrix.Translation, enemies[i].Position) < 15f)
                    {
                        enemies[i].isInRange = true;
                    }
                    else
                    {
                        enemies[i].isInRange = false;
                    }

                    enemies[i].Update(gameTime, level.LevelCollisionMask, enemies, sfxPop, bulletPosition);
                }
                #endregion

                hud.Update(gameTime, ref isRoundEnded);

                Globals.InputState.IsNewButtonPress(Buttons.Back, null);

            }            
        }

        /// <summary>
        /// Spawn a new player
        /// </summary>
        private void Spawn()
        {
            //Re-jiggle the random
            GameHelper.Random = new Random((int)DateTime.Now.Ticks);

            // Reset player, bullets, rumble, etc
            localPlayer.Reset();

            // The looping god-mode and speed-boost sounds from the last life are stopped.
            if (sfxGodMode.State == SoundState.Playing)
                sfxGodMode.Stop();

            if (sfxSpeedMode.State == SoundState.Playing)
                sfxSpeedMode.Stop();

            // A visible enemy within 20 units of the current choice triggers one new draw. The new
            // index is tested only against the enemies after it in the array. For example, if
            // enemy 0 is near the first choice, the redraw is checked against enemies 1 and 2
            // only.
            int spawnIndex = GameHelper.Random.Next(SpawnPoints.Count);
           
            foreach (Enemy e in enemies)
            {
                if (e.isVisible && (Vector3.Distance(SpawnPoints[spawnIndex].Position, e.Position) < 20f))
                {
                    spawnIndex = GameHelper.Random.Next(SpawnPoints.Count);
                }
            }
            
            // Builds the camera exactly as LoadContent does, so a new camera replaces the old one
            // and its state.
            Main.FPSCamera = new FPSCamera(SpawnPoints[spawnIndex].Position + new Vector3(0f, 3f, 0f), SpawnPoints[spawnIndex].Position + new Vector3(0f, 3f, 0f) + new Vector3(SpawnPoints[spawnIndex].Rotation.X, 0f, SpawnPoints[spawnIndex].Rotation.Z) * -1f, MathHelper.ToRadians(45f), (float)Globals.ScreenSize.Width / (float)Globals.ScreenSize.Height, 0.7f, 2.5f, 0.4f, 1.4f, 0f, 19.6f, 0.75f);
        }

        #region Post effects
        /// <summary>
        /// Casts a ray from the camera 2 units straight down. On a hit, it adds a power-up of
        /// selectedType 0.25 units above the hit point, facing the camera's backward vector, to
        /// both the live list and the asset list, and returns true. With no hit it adds nothing.
        /// </summary>
        private bool isLevelCollisions(CollisionScene collision)
        {
            float distance;
            Vector3 point;
            Vector3 normal;
            Vector3 rayEnd = Main.FPSCamera.WorldMatrix.Translation + new Vector3(0f, -2f, 0f);

            Vector3 rayStart = Main.FPSCamera.WorldMatrix.Translation;
            if (collision.PointIntersect(rayStart, rayEnd, out distance,
                    out point, out normal))
            {
                // Gotcha!! Add it to the list ;)
                Powerup p = new Powerup(selectedType, point + new Vector3(0f, 0.25f, 0f), Main.FPSCamera.WorldMatrix.Backward);
                p.LoadContent(content);
                Powerups.Add(p);
                PowerupEntities.PowerupEntities.Add(new PowerupEntity(selectedType, point + new Vector3(0f, 0.25f, 0f), Main.FPSCamera.WorldMatrix.Backward));
                return true;
            }
            return false;
        }

        #endregion

        public void PreRender(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Head rendering comes first, then the back buffer is bound again so the overlay draws
            // to the screen.
            localPlayer.SetupHeadRender(gameTime, spriteBatch);
            Main.Graphics.GraphicsDevice.SetRenderTarget(null);

            if (Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Triggers.Left < 0.8f && localPlayer.Weapon == Weapons.Crossbow)
            {
                GameHelper.Enable3DDrawing(Main.Graphics.GraphicsDevice);
                localPlayer.DrawOverlay(gameTime, spriteBatch);
            }
            else
            {
                GameHelper.Enable3DDrawing(Main.Graphics.GraphicsDevice);
                localPlayer.DrawOverlay(gameTime, spriteBatch);
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Matrix Projection, Matrix View, Vector3 position)
        {
            // The order matters: the level first, then 3D states and wrap sampling, then the
            // actors.
            Main.Graphics.GraphicsDevice.Clear(Color.Black);
            level.Draw(gameTime, spriteBatch, Projection, View, position);

            GameHelper.Enable3DDrawing(Main.Graphics.GraphicsDevice);

            Main.Graphics.GraphicsDevice.SamplerStates[0] = mySamplerState;

            if (Main.gameState == Main.GameState.gameplay)
            {
                localPlayer.Draw(gameTime, spriteBatch);
                enemies[0].Draw(gameTime, spriteBatch);
                enemies[1].Draw(gameTime, spriteBatch);
                enemies[2].Draw(gameTime, spriteBatch);

                #region Draw Powerups
                for (int i = 0; i < Powerups.Count; i++)
                        Powerups[i].Draw(gameTime, spriteBatch);
                #endregion
            }
            else
            {
                Main.menuAvatar.Draw(gameTime, spriteBatch);
            }
            // Only depth is cleared, keeping the colour image, so the overlay drawn next is never
            // hidden behind scene geometry.
            Main.Graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Transparent, 1.0f, 0);
            localPlayer.DrawOverlay(gameTime, spriteBatch);
        }

        #region Post Process Effects

        private void UpdateNoiseVariables()
        {
            // A new random offset in the 20 to 22 range is picked every fifth call: calls 1 to 4
            // only count, and the fifth picks the offset and resets the counter.
            noiseFrameCount++;
            
            if (noiseFrameCount == 5)
            {
                noiseOffset = new Vector2(GameHelper.RandomNumberBetween(20f, 22f), GameHelper.RandomNumberBetween(20f, 22f));
                noiseFrameCount = 0;
            }
        }
        #endregion

        public void Draw2D(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Scales the 2D layer about (640, 360), treated here as the screen centre, by
            // SmoothStep(1, 1.05, Rumble.X * 2), whose amount is clamped to 0 to 1. Rumble.X at 0
            // gives scale 1, 0.25 gives 1.025, and 0.5 or more gives 1.05.
            Matrix transform = Matrix.CreateTranslation(new Vector3(-640f, -360f, 0)) *
                               Matrix.CreateScale(MathHelper.SmoothStep(1f, 1.05f, Main.Rumble.X * 2f)) *
                               Matrix.CreateTranslation(new Vector3(640f, 360f, 0));

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transform);

            #region global aim
            if (localPlayer.Weapon == Weapons.Crossbow)
            {
                // With the crossbow, the crosshair fades as the left trigger is pressed: trigger 0
                // draws it fully, 0.25 at 75 percent, and a full press hides it.
                spriteBatch.Draw(target, new Vector2(640 - (target.Width / 2), 360 - (target.Height / 2)), (Color.White * (1f - (Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Triggers.Left))));
            }
            else
            {
                spriteBatch.Draw(target, new Vector2(640 - (target.Width / 2), 360 - (target.Height / 2)), Color.White);
            }

            #endregion

            if (Main.gameState == Main.GameState.gameplay)
            {
                localPlayer.Draw2D(gameTime, spriteBatch);
            }

            #region Draw HUD

            // The HUD draws in every game state and receives the round flag by reference, as it
            // does in Update.
            hud.Draw(gameTime, spriteBatch, localPlayer, ref isRoundEnded, enemies);

            #endregion

            #region Game Menu
            if (menu.isPaused)
            {
                // Draw main game menu
                menu.Draw(gameTime, spriteBatch);
            }
            #endregion

            // The fade is drawn last inside the batch, so it covers the HUD and the menu.
            Main.Fade.Draw(gameTime, spriteBatch);

            spriteBatch.End();
        }

        #region Helpers

        /// <summary>
        /// Controller rumble
        /// </summary>
        /// <param name="gameTime"></param>
        private void Rumble(GameTime gameTime)
        {
            float left = Main.Rumble.X;
            float right = Main.Rumble.Y;

            // A decay rate of zero or less is set to 1 per second.
            if (Main.Rumble.Z <= 0f)
            {
                Main.Rumble.Z = 1f;
            }

            // Both motors lose Z per second of frame time. For example, X = 0.6 with Z = 1 over a
            // 1/60 s frame becomes about 0.583, then is clamped to 0 to 1.
            left -= Main.Rumble.Z * (float)gameTime.ElapsedGameTime.TotalSeconds;
            right -= Main.Rumble.Z * (float)gameTime.ElapsedGameTime.TotalSeconds;

            Main.Rumble.X = MathHelper.Clamp(left, 0, 1);
            Main.Rumble.Y = MathHelper.Clamp(right, 0, 1);

            // With rumble turned off, the motors are set to zero, but the Rumble values still
            // decay because Draw2D also reads them.
            if (Main.gameSettings.Rumble)
            {
                GamePad.SetVibration(GameHelper.ControllingPlayer.Value, Main.Rumble.X, Main.Rumble.Y);
            }
            else
            {
                GamePad.SetVibration(GameHelper.ControllingPlayer.Value, 0f, 0f);
            }
        }
        #endregion
    }
}
