using System;
using System.Reflection;
using FPS.Entities;
using LGSE.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// The game's own types: the uzi's clip and reserve as Player runs them, and the rotation
    /// helper that must agree with LIVE's.
    /// </summary>
    public class GameTypesTests
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static object Get(object owner, string name)
        {
            Type type = owner as Type ?? owner.GetType();
            return type.GetField(name, Any).GetValue(owner is Type ? null : owner);
        }

        /// <summary>
        /// A pickup adds one clip (20) to the reserve and switches to the uzi; twenty shots empty
        /// the clip and the reserve reloads it; pickups stop at a reserve of 40.
        /// </summary>
        [Fact]
        public void UziClipAndReserveThroughPlayer()
        {
            using (Game game = new Game())
            {
                typeof(Main).GetField("Graphics", Any).SetValue(null, new GraphicsDeviceManager(game));
                game.Content.RootDirectory = "Content";
                game.RunOneFrame();
                GameHelper.ControllingPlayer = PlayerIndex.One;
                typeof(Main).GetField("BloomComponent", Any).SetValue(null, new FPS.Effects.BloomComponent(game));
                typeof(Main).GetField("FPSCamera", Any).SetValue(null, new FPSCamera(new Vector3(0, 2, 0), new Vector3(0, 2, -1),
                    MathHelper.PiOver4, 16 / 9f, 0.7f, 2.5f, 0.4f, 1.4f, 0f, 19.6f, 0.75f));
                BoxCollider.CollisionScene scene = new BoxCollider.CollisionScene(new[]
                {
                    new Vector3(-50, -1, -50), new Vector3(50, -1, -50), new Vector3(0, -1, 50),
                });

                Player player = new Player();
                player.LoadContent(game.Content, true);
                player.LoadHead(game.Content);
                object uzi = Get(player, "chaingGun");
                Action<double> run = seconds =>
                {
                    for (double t = 0; t < seconds; t += 1 / 60.0)
                        player.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)), scene,
                            new Enemy[0], new SoundEffectInstance[3], new AudioEmitter());
                };

                player.PickupUzi();
                run(1.5);
                Assert.Equal(Weapons.Chaingun, player.Weapon);
                Assert.Equal(20, player.RemainingBulletsInClip);
                Assert.Equal(20, player.Totalbullets);

                for (int shot = 0; shot < 19; shot++)
                {
                    player.Shoot();
                    run(0.12);
                }
                Assert.Equal(1, player.RemainingBulletsInClip);
                player.Shoot();
                Assert.True((bool)Get(uzi, "isReloading"));
                run(3);
                Assert.False(player.isReloading);
                Assert.Equal(20, player.RemainingBulletsInClip);
                Assert.Equal(0, player.Totalbullets);

                player.PickupUzi();
                player.PickupUzi();
                player.PickupUzi();
                Assert.Equal(40, (int)Get(uzi, "TotalAmmo"));
            }
        }

        [Fact]
        public void GetMatrixRotationGivesWhatLiveGives()
        {
            object live = Get(typeof(Main), "Live");
            MethodInfo liveRotation = live.GetType().GetMethod("GetMatrixRotation", Any);
            MethodInfo gameRotation = typeof(Main).Assembly.GetType("FPS.GameOptions").GetMethod("GetMatrixRotation", Any);

            Matrix[] matrices =
            {
                Matrix.Identity,
                Matrix.CreateFromYawPitchRoll(0.7f, -0.3f, 0.1f) * Matrix.CreateTranslation(4, 1.9f, -7),
                Matrix.CreateWorld(new Vector3(-20, 13, -33), new Vector3(0.81f, -0.04f, 0.59f), Vector3.Up),
            };
            foreach (Matrix matrix in matrices)
            {
                Vector3 expected = (Vector3)liveRotation.Invoke(live, new object[] { matrix });
                Vector3 actual = (Vector3)gameRotation.Invoke(null, new object[] { matrix });
                Assert.Equal(expected, actual);
            }
            Assert.NotEqual(Vector3.Zero, (Vector3)gameRotation.Invoke(null, new object[] { matrices[1] }));
        }
    }
}
