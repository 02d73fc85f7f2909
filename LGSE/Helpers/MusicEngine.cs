using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace LGSE.Helpers
{
    /// <summary>
    /// Plays one song at a time, looped, loaded as a SoundEffect by its content name, and fades its
    /// volume toward a target.
    /// </summary>
    public class MusicEngine
    {
        ContentManager content;
        string songName;
        SoundEffectInstance song;
        float volume, targetVolume;

        /// <summary>
        /// Volume change per second while fading.
        /// </summary>
        float fadeSpeed;

        public void LoadContent(Game game)
        {
            content = game.Content;
        }

        /// <summary>
        /// Starts the named song looping at the volume; a song already playing under that name goes on
        /// and only takes the volume.
        /// </summary>
        public void PlaySong(string name, float volume)
        {
            if (name != songName || song == null)
            {
                if (song != null)
                {
                    song.Dispose();
                }
                song = content.Load<SoundEffect>(name).CreateInstance();
                song.IsLooped = true;
                songName = name;
            }

            this.volume = targetVolume = MathHelper.Clamp(volume, 0, 1);
            song.Volume = this.volume;
            if (song.State != SoundState.Playing)
            {
                song.Play();
            }
        }

        /// <summary>
        /// Fades the volume toward targetVolume by speed per second from now on.
        /// </summary>
        public void UpdateVolume(float targetVolume, float speed)
        {
            this.targetVolume = MathHelper.Clamp(targetVolume, 0, 1);
            fadeSpeed = speed;
        }

        public void Update(GameTime gameTime)
        {
            if (song == null || volume == targetVolume)
            {
                return;
            }

            float step = fadeSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (volume < targetVolume)
            {
                volume = MathHelper.Min(volume + step, targetVolume);
            }
            else
            {
                volume = MathHelper.Max(volume - step, targetVolume);
            }
            song.Volume = volume;
        }
    }
}
