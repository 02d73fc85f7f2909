using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FPS
{
    /// <summary>
    /// Owns the menus and the font their buttons are written in; updates and draws every menu in
    /// the order added (each menu skips itself while hidden).
    /// </summary>
    class MenuManager
    {
        public List<Menu> Menus { get; private set; }
        public SpriteFont MenuFont { get; private set; }

        public MenuManager()
        {
            Menus = new List<Menu>();
        }

        public void LoadContent(Game game)
        {
            MenuFont = game.Content.Load<SpriteFont>("Fonts/MenuFont");
        }

        public void Update(GameTime gameTime)
        {
            foreach (Menu menu in Menus)
                menu.Update(gameTime);
        }

        /// <summary>
        /// Called inside the caller's SpriteBatch Begin/End.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (Menu menu in Menus)
                menu.Draw(gameTime, spriteBatch);
        }
    }
}
