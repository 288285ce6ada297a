using System;
using System.Reflection;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvaGlide.Tests
{
    /// <summary>
    /// A game controller that exists only in SDL, the library MonoGame reads pads from: an SDL
    /// virtual joystick of the game-controller type, handed to MonoGame's GamePad as a new device.
    /// GamePad.GetState, and so the game's InputManager, read it like a plugged-in pad.
    /// </summary>
    sealed class VirtualGamePad
    {
        // SDL_GameControllerButton and SDL_GameControllerAxis order, which SDL maps a virtual
        // game controller's buttons and axes in.
        static readonly Buttons[] ButtonOrder =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };
        const int LeftX = 0, LeftY = 1, RightX = 2, RightY = 3, TriggerLeft = 4, TriggerRight = 5, AxisCount = 6;
        const int SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr JoystickOpen(int deviceIndex);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int SetVirtualAxis(IntPtr joystick, int axis, short value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int SetVirtualButton(IntPtr joystick, int button, byte value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void GameControllerUpdate();

        readonly IntPtr joystick;
        readonly SetVirtualAxis setAxis;
        readonly SetVirtualButton setButton;
        readonly GameControllerUpdate update;

        VirtualGamePad(IntPtr joystick, SetVirtualAxis setAxis, SetVirtualButton setButton, GameControllerUpdate update)
        {
            this.joystick = joystick;
            this.setAxis = setAxis;
            this.setButton = setButton;
            this.update = update;
            Release();
        }

        /// <summary>
        /// Plugs a virtual pad in; it becomes the first free GamePad index (PlayerIndex.One when no
        /// real pad is present). Returns null where the SDL library lacks virtual joysticks.
        /// </summary>
        public static VirtualGamePad Attach()
        {
            try
            {
                // The SDL library MonoGame loaded, so the pad lives in the same SDL as MonoGame's.
                Assembly monoGame = typeof(Game).Assembly;
                IntPtr sdl = (IntPtr)monoGame.GetType("Sdl").GetField("NativeLibrary", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

                int device = Function<AttachVirtual>(sdl, "SDL_JoystickAttachVirtual")(
                    SDL_JOYSTICK_TYPE_GAMECONTROLLER, AxisCount, ButtonOrder.Length, 0);
                if (device < 0)
                    return null;
                IntPtr joystick = Function<JoystickOpen>(sdl, "SDL_JoystickOpen")(device);
                if (joystick == IntPtr.Zero)
                    return null;

                VirtualGamePad pad = new VirtualGamePad(joystick,
                    Function<SetVirtualAxis>(sdl, "SDL_JoystickSetVirtualAxis"),
                    Function<SetVirtualButton>(sdl, "SDL_JoystickSetVirtualButton"),
                    Function<GameControllerUpdate>(sdl, "SDL_GameControllerUpdate"));
                pad.Update();

                // What MonoGame does on SDL's "controller added" event.
                typeof(GamePad).GetMethod("AddDevice", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { device });
                return pad;
            }
            catch (EntryPointNotFoundException)
            {
                return null;
            }
        }

        static T Function<T>(IntPtr library, string name) where T : Delegate
        {
            IntPtr address;
            if (!NativeLibrary.TryGetExport(library, name, out address))
                throw new EntryPointNotFoundException(name);
            return Marshal.GetDelegateForFunctionPointer<T>(address);
        }

        /// <summary>
        /// Moves the pad's state into SDL's controller state, which GamePad.GetState reads.
        /// </summary>
        public void Update()
        {
            update();
        }

        public void SetButton(Buttons button, bool down)
        {
            int index = Array.IndexOf(ButtonOrder, button);
            if (index >= 0)
                setButton(joystick, index, (byte)(down ? 1 : 0));
            else if (button == Buttons.LeftTrigger)
                SetTrigger(TriggerLeft, down ? 1 : 0);
            else if (button == Buttons.RightTrigger)
                SetTrigger(TriggerRight, down ? 1 : 0);
            else
                throw new ArgumentException("No such button on the virtual pad: " + button);
        }

        /// <summary>
        /// Stick positions as XNA reads them: -1..1, +Y up.
        /// </summary>
        public void SetSticks(Vector2 left, Vector2 right)
        {
            setAxis(joystick, LeftX, Axis(left.X));
            setAxis(joystick, LeftY, Axis(-left.Y));
            setAxis(joystick, RightX, Axis(right.X));
            setAxis(joystick, RightY, Axis(-right.Y));
        }

        /// <summary>
        /// Trigger pulls 0..1.
        /// </summary>
        public void SetTriggers(float left, float right)
        {
            SetTrigger(TriggerLeft, left);
            SetTrigger(TriggerRight, right);
        }

        /// <summary>
        /// Lets go of every button, stick and trigger.
        /// </summary>
        public void Release()
        {
            for (int i = 0; i < ButtonOrder.Length; i++)
                setButton(joystick, i, 0);
            SetSticks(Vector2.Zero, Vector2.Zero);
            SetTriggers(0, 0);
        }

        void SetTrigger(int axis, float pull)
        {
            // SDL maps a virtual trigger's whole axis range onto the trigger's 0..1.
            setAxis(joystick, axis, (short)MathHelper.Clamp(-32768 + pull * 65535, -32768, 32767));
        }

        static short Axis(float value)
        {
            return (short)MathHelper.Clamp(value * 32767, -32768, 32767);
        }
    }
}
