/*
 * Update writes fixed values on every call: scene lighting of 0.9 and sky lighting of 1.8 on every
 * channel, replacing whatever GlobalSettings held before.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;
using LGSE.Helpers;

namespace FPS.Effects
{
    class Lightning
    {
        FadeTimer lightningFade = new FadeTimer();
        FadeTimer lightningFade2 = new FadeTimer();
        FadeTimer timeToLightning = new FadeTimer();
        FadeTimer timeToLightning2 = new FadeTimer();

        FadeTimer timeToWait = new FadeTimer();

        int wait;
        int wait2;
        bool reHit;

        float lightning1Time = 8;
        float lightning2Time = 7;
        float randomTime = 0.2f;


        /// <summary>
        /// Reads no state, so calling it each frame keeps the lighting pinned at these values.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            GlobalSettings.Lighting = new Vector3(0.9f);
            GlobalSettings.SkyLighting = new Vector3(1.8f);
        }

    }
}
