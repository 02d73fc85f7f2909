using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace LGSE.Globals
{
    /// <summary>
    /// The input of the four pads and keyboards, read once a frame by Update, each array indexed by
    /// (int)PlayerIndex. The current and last pad states tell a new press from a held button.
    /// </summary>
    public static class InputState
    {
        const int MaxInputs = 4;

        public static GamePadState[] CurrentGamePadStates { get; } = new GamePadState[MaxInputs];

        public static GamePadState[] LastGamePadStates { get; } = new GamePadState[MaxInputs];

        /// <summary>
        /// The desktop has one keyboard, so every slot holds the same state.
        /// </summary>
        public static KeyboardState[] CurrentKeyboardStates { get; } = new KeyboardState[MaxInputs];

        /// <summary>
        /// True reads the sticks with a circular dead zone, false with independent axes.
        /// </summary>
        public static bool useCircular { get; set; }

        /// <summary>
        /// Keeps this frame's states as the last ones and reads the pads and the keyboard again.
        /// </summary>
        public static void Update()
        {
            GamePadDeadZone deadZone = useCircular ? GamePadDeadZone.Circular : GamePadDeadZone.IndependentAxes;
            KeyboardState keyboard = Keyboard.GetState();

            for (int i = 0; i < MaxInputs; i++)
            {
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i, deadZone);
                CurrentKeyboardStates[i] = keyboard;
            }
        }

        /// <summary>
        /// True when the button is down now and was up at the last update, on the given pad or, with
        /// null, on any pad.
        /// </summary>
        public static bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewButtonPress(button, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// As the other overload; playerIndex is the pad that pressed it (the first in pad order when
        /// several did, PlayerIndex.One when none did).
        /// </summary>
        public static bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;
                int i = (int)playerIndex;
                return CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button);
            }

            for (int i = 0; i < MaxInputs; i++)
            {
                if (IsNewButtonPress(button, (PlayerIndex)i, out playerIndex))
                {
                    return true;
                }
            }

            playerIndex = PlayerIndex.One;
            return false;
        }
    }
}
