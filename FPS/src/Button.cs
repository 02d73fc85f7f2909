/*
 * A menu entry that slides in from the left and fades in over 0.6 seconds, drawn with a drop
 * shadow and highlighted in yellow when its index matches the selected index. Update moves
 * elapsedTime toward 0.6 or back toward 0 depending on FadeIn. Draw turns elapsedTime into an x
 * offset and an opacity. LoadContent must supply the MenuManager before the Draw overload without
 * one is used.
 */
using System;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using LGSE.Globals;

namespace FPS
{
    class Button
	{
        public String Name;
        public bool isSelected = false;
        public int Index;

        private MenuManager menuManager;

        float posX;
        public bool FadeIn = true;

        /// <summary>
        /// Seconds into the transition, held between 0 and 0.6.
        /// </summary>
        float elapsedTime = 0.0f;
        float transitionOffset = 0.0f;
        public Button(String name, int index)
		{
            this.Name = name;
            this.Index = index;
        }

        public void LoadContent(Game game,MenuManager menuManager)
		{
            this.menuManager = menuManager;
        }

        /// <summary>
        /// With FadeIn false the same clock runs backward, so the entry slides back and fades out.
        /// </summary>
        public void Update(GameTime gameTime, int selectedIndex)
        {
            if(FadeIn)
                 elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            else
                elapsedTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;


            // make sure that the elapsed time cannot go beyond the transition time
            if (elapsedTime > 0.6f)
                elapsedTime = 0.6f;
            if (elapsedTime < 0.0f)
                elapsedTime = 0;

            // highlight entry if selected
            if (selectedIndex == this.Index)
                isSelected = true;
            else
                isSelected = false;
        }

		public void Draw(GameTime gameTime,SpriteBatch spriteBatch,int posY)
		{
            Draw(gameTime,spriteBatch,menuManager, posY);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, MenuManager menuManager, int PosY)
        {
            // An exponent of 1 leaves the ratio unchanged, so the slide is linear: 0.3 s gives 0.5
            // and a posX of 75.
            transitionOffset = (float)Math.Pow((elapsedTime / 0.6f), 1);
            posX = MathHelper.Lerp(0, 150, transitionOffset);

            if (isSelected)
            {


                // Rows are stacked LineSpacing × Index below PosY. Shadow opacity follows
                // SmoothStep, while unselected white text fades linearly with transitionOffset.
                spriteBatch.DrawString(menuManager.MenuFont, Name, new Vector2(posX, PosY + (menuManager.MenuFont.LineSpacing * Index)), Color.Black * MathHelper.SmoothStep(0, 1, elapsedTime / 0.6f));
                
                // The yellow text sits 2 px right of and 2 px above its shadow.
                spriteBatch.DrawString(menuManager.MenuFont, Name, new Vector2(posX+2, PosY-2 + (menuManager.MenuFont.LineSpacing * Index)), Color.Yellow * MathHelper.SmoothStep(0, 1, elapsedTime / 0.6f));
            }
            else
            {
                spriteBatch.DrawString(menuManager.MenuFont, Name, new Vector2(posX-2, PosY+2 + (menuManager.MenuFont.LineSpacing * Index)), Color.Black * MathHelper.SmoothStep(0, 1, elapsedTime / 0.6f));
                
                spriteBatch.DrawString(menuManager.MenuFont, Name, new Vector2(posX, PosY + (menuManager.MenuFont.LineSpacing * Index)), Color.White*transitionOffset);

            }
        }

    }


}
