// Stands in for the Xbox 360 controller, which these machines lack: an SDL virtual game controller,
// attached in the SDL library MonoGame itself loaded, so MonoGame's GamePad reads it as pad one.
// While the game runs the keyboard drives it (KeyboardPad); tests press its buttons directly.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace VirtualPad
{
    /// <summary>
    /// The virtual game pad. What it reports is what the tests set combined with what the keyboard
    /// holds: a button is down when either holds it, a stick follows the keys while any of its keys
    /// is down and the test's value otherwise, a trigger takes the larger of the two.
    /// </summary>
    public static unsafe class VirtualGamePad
    {
        /// <summary>The controller's buttons in SDL's order (the virtual button index).</summary>
        static readonly Buttons[] sdlButtons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };

        /// <summary>SDL_VirtualJoystickDesc (SDL 2.24 and later, version 1).</summary>
        [StructLayout(LayoutKind.Sequential)]
        struct VirtualJoystickDesc
        {
            public ushort Version, Type, Axes, ButtonCount, Hats, VendorId, ProductId, Padding;
            public uint ButtonMask, AxisMask;
            public byte* Name;
            public IntPtr UserData, Update, SetPlayerIndex;
            public delegate* unmanaged[Cdecl]<IntPtr, ushort, ushort, int> Rumble, RumbleTriggers;
            public IntPtr SetLED, SendEffect;
        }

        static IntPtr joystick;
        static delegate* unmanaged[Cdecl]<IntPtr, int, short, int> setVirtualAxis;
        static delegate* unmanaged[Cdecl]<IntPtr, int, byte, int> setVirtualButton;
        static delegate* unmanaged[Cdecl]<void> joystickUpdate;

        static Buttons testButtons, keyButtons;
        static Vector2 testLeft, testRight, keyLeft, keyRight;
        static float testLeftTrigger, testRightTrigger, keyLeftTrigger, keyRightTrigger;

        /// <summary>
        /// Plugs the virtual controller into the SDL that the game's platform initialised, and adds the
        /// keyboard driver to the game's components. MonoGame opens the pad when it handles SDL's
        /// controller-added event, in the first frame's event loop.
        /// </summary>
        public static void Attach(Game game)
        {
            // MonoGame's own handle of its SDL library, so the pad lives in the same SDL instance.
            IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
            var attachVirtual = (delegate* unmanaged[Cdecl]<VirtualJoystickDesc*, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickAttachVirtualEx");
            var open = (delegate* unmanaged[Cdecl]<int, IntPtr>)NativeLibrary.GetExport(sdl, "SDL_JoystickOpen");
            var getError = (delegate* unmanaged[Cdecl]<IntPtr>)NativeLibrary.GetExport(sdl, "SDL_GetError");
            setVirtualAxis = (delegate* unmanaged[Cdecl]<IntPtr, int, short, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualAxis");
            setVirtualButton = (delegate* unmanaged[Cdecl]<IntPtr, int, byte, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualButton");
            joystickUpdate = (delegate* unmanaged[Cdecl]<void>)NativeLibrary.GetExport(sdl, "SDL_JoystickUpdate");

            fixed (byte* name = "Virtual Xbox 360 Controller"u8)
            {
                VirtualJoystickDesc desc = new VirtualJoystickDesc
                {
                    Version = 1,
                    Type = 1, // SDL_JOYSTICK_TYPE_GAMECONTROLLER: SDL makes the standard mapping itself
                    Axes = 6,
                    ButtonCount = (ushort)sdlButtons.Length,
                    Name = name,
                    Rumble = &AcceptRumble,
                    RumbleTriggers = &AcceptRumble,
                };
                int deviceIndex = attachVirtual(&desc);
                if (deviceIndex >= 0)
                    joystick = open(deviceIndex);
            }
            if (joystick == IntPtr.Zero)
                throw new InvalidOperationException("SDL could not attach the virtual game pad: " + Marshal.PtrToStringUTF8(getError()));

            Apply();
            game.Components.Add(new KeyboardPad(game));
        }

        /// <summary>Holds (or lets go of) buttons of the pad, as a test's finger would.</summary>
        public static void SetButton(Buttons button, bool down)
        {
            testButtons = down ? testButtons | button : testButtons & ~button;
            Apply();
        }

        /// <summary>Moves the left stick (X right, Y up, each -1..1) as a test's thumb would.</summary>
        public static void SetLeftStick(Vector2 value)
        {
            testLeft = value;
            Apply();
        }

        /// <summary>Moves the right stick (X right, Y up, each -1..1) as a test's thumb would.</summary>
        public static void SetRightStick(Vector2 value)
        {
            testRight = value;
            Apply();
        }

        /// <summary>Pulls the triggers (each 0..1) as a test's fingers would.</summary>
        public static void SetTriggers(float left, float right)
        {
            testLeftTrigger = left;
            testRightTrigger = right;
            Apply();
        }

        /// <summary>The keyboard driver's part of the pad's state.</summary>
        internal static void SetKeyState(Buttons buttons, Vector2 left, Vector2 right, float leftTrigger, float rightTrigger)
        {
            keyButtons = buttons;
            keyLeft = left;
            keyRight = right;
            keyLeftTrigger = leftTrigger;
            keyRightTrigger = rightTrigger;
            Apply();
        }

        /// <summary>
        /// Writes the combined state into the virtual controller and has SDL take it in at once, so the
        /// next GamePad.GetState reads it even where frames are stepped without SDL's event pump
        /// (Game.RunOneFrame).
        /// </summary>
        static void Apply()
        {
            Buttons down = testButtons | keyButtons;
            for (int i = 0; i < sdlButtons.Length; i++)
                setVirtualButton(joystick, i, (byte)((down & sdlButtons[i]) != 0 ? 1 : 0));

            Vector2 left = keyLeft != Vector2.Zero ? keyLeft : testLeft;
            Vector2 right = keyRight != Vector2.Zero ? keyRight : testRight;
            // SDL's axes: LX, LY, RX, RY, LT, RT; down is positive on the stick Y axes.
            setVirtualAxis(joystick, 0, StickAxis(left.X));
            setVirtualAxis(joystick, 1, StickAxis(-left.Y));
            setVirtualAxis(joystick, 2, StickAxis(right.X));
            setVirtualAxis(joystick, 3, StickAxis(-right.Y));
            setVirtualAxis(joystick, 4, TriggerAxis(Math.Max(testLeftTrigger, keyLeftTrigger)));
            setVirtualAxis(joystick, 5, TriggerAxis(Math.Max(testRightTrigger, keyRightTrigger)));
            joystickUpdate();
        }

        static short StickAxis(float value)
        {
            return (short)(MathHelper.Clamp(value, -1f, 1f) * 32767f);
        }

        /// <summary>A trigger rests at the axis minimum and is fully pulled at its maximum.</summary>
        static short TriggerAxis(float value)
        {
            return (short)(MathHelper.Clamp(value, 0f, 1f) * 65535f - 32768f);
        }

        /// <summary>Vibration: the pad has no motors, it takes the request and does nothing.</summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        static int AcceptRumble(IntPtr userData, ushort low, ushort high)
        {
            return 0;
        }
    }
}
