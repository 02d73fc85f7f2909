// Part of the stand-in for the Xbox 360 controller: the keyboard drives the virtual game pad.
// F8 and F9 belong to other stand-ins and are not used here.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace VirtualPad
{
    /// <summary>
    /// Each update turns the keys held into the virtual pad's buttons, sticks and triggers:
    /// WASD left stick (move), arrows right stick (look), Left Shift left stick click (sprint),
    /// V right stick click, Space A (jump, select), Escape or C B (back, crouch), R X (reload),
    /// Q Y (next weapon, purchase), Tab left shoulder (scores), E right shoulder (previous weapon),
    /// Left Ctrl left trigger (aim), F right trigger (shoot), Enter Start (pause), Backspace Back,
    /// I K J L the D-pad.
    /// </summary>
    sealed class KeyboardPad : GameComponent
    {
        static readonly (Keys Key, Buttons Button)[] buttonKeys =
        {
            (Keys.Space, Buttons.A), (Keys.Escape, Buttons.B), (Keys.C, Buttons.B), (Keys.R, Buttons.X),
            (Keys.Q, Buttons.Y), (Keys.Enter, Buttons.Start), (Keys.Back, Buttons.Back),
            (Keys.Tab, Buttons.LeftShoulder), (Keys.E, Buttons.RightShoulder),
            (Keys.LeftShift, Buttons.LeftStick), (Keys.V, Buttons.RightStick),
            (Keys.I, Buttons.DPadUp), (Keys.K, Buttons.DPadDown), (Keys.J, Buttons.DPadLeft), (Keys.L, Buttons.DPadRight)
        };

        public KeyboardPad(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            Buttons buttons = 0;
            foreach (var (key, button) in buttonKeys)
                if (keys.IsKeyDown(key))
                    buttons |= button;
            VirtualGamePad.SetKeyState(buttons,
                Stick(keys, Keys.A, Keys.D, Keys.S, Keys.W),
                Stick(keys, Keys.Left, Keys.Right, Keys.Down, Keys.Up),
                keys.IsKeyDown(Keys.LeftControl) ? 1f : 0f,
                keys.IsKeyDown(Keys.F) ? 1f : 0f);
        }

        /// <summary>A stick pushed by four keys; a diagonal stays on the stick's unit circle.</summary>
        static Vector2 Stick(KeyboardState keys, Keys left, Keys right, Keys down, Keys up)
        {
            Vector2 value = new Vector2((keys.IsKeyDown(right) ? 1 : 0) - (keys.IsKeyDown(left) ? 1 : 0),
                                        (keys.IsKeyDown(up) ? 1 : 0) - (keys.IsKeyDown(down) ? 1 : 0));
            if (value.LengthSquared() > 1)
                value.Normalize();
            return value;
        }
    }
}
