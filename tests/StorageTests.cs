using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using EasyStorage;
using Microsoft.Xna.Framework;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// The save device keeps Main's settings file the way Main writes and reads it.
    /// </summary>
    public class StorageTests
    {
        [Fact]
        public void SettingsSavedAndLoadedComeBackEqual()
        {
            // A folder of its own unless the run names one; a fresh container either way.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FPS_SAVE_DIR")))
                Environment.SetEnvironmentVariable("FPS_SAVE_DIR", Path.Combine(Path.GetTempPath(), "fps-tests-save"));
            string container = "Test" + Guid.NewGuid().ToString("N");

            SharedSaveDevice device = new SharedSaveDevice();
            bool selected = false, saved = false, loaded = false;
            device.DeviceSelected += delegate { selected = true; };
            device.SaveCompleted += delegate(object s, FileActionCompletedEventArgs e) { saved = e.Error == null; };
            device.LoadCompleted += delegate(object s, FileActionCompletedEventArgs e) { loaded = e.Error == null; };
            device.PromptForDevice();
            Pump(device, () => selected);
            Assert.True(device.IsReady);
            Assert.False(device.FileExists(container, "Settings.xml"));

            GameSettings original = new GameSettings { isInverted = true, Rumble = false, Music = false, AimSpeed = 7 };
            device.SaveAsync(container, "Settings.xml", delegate(Stream stream)
            {
                using (StreamWriter writer = new StreamWriter(stream))
                    new XmlSerializer(typeof(GameSettings)).Serialize(stream, original);
            });
            Pump(device, () => saved);
            Assert.True(device.FileExists(container, "Settings.xml"));

            GameSettings copy = null;
            device.LoadAsync(container, "Settings.xml", delegate(Stream stream)
            {
                using (StreamWriter writer = new StreamWriter(stream))
                    copy = (GameSettings)new XmlSerializer(typeof(GameSettings)).Deserialize(stream);
            });
            Pump(device, () => loaded);
            Directory.Delete(Path.Combine(Environment.GetEnvironmentVariable("FPS_SAVE_DIR"), container), true);

            Assert.Equal(original.isInverted, copy.isInverted);
            Assert.Equal(original.Rumble, copy.Rumble);
            Assert.Equal(original.Music, copy.Music);
            Assert.Equal(original.AimSpeed, copy.AimSpeed);
        }

        /// <summary>
        /// Updates the device as the game loop does until done holds (at most five seconds).
        /// </summary>
        private static void Pump(SharedSaveDevice device, Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                device.Update(new GameTime());
                Thread.Sleep(10);
            }
            Assert.True(done());
        }
    }
}
