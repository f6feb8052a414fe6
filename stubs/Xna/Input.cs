// Stands in for Microsoft XNA Framework 3.1, which runs only on Windows with DirectX and which no registry
// serves: the pads and the keyboard. No pad is connected and no key is down unless a caller sets a state;
// when the program runs in a terminal, a key typed there is down for one frame. Vibration rumbles nothing.
using System;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }
    public enum GamePadDeadZone { None, IndependentAxes, Circular }

    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32,
        LeftShoulder = 64, RightShoulder = 128, A = 256, B = 512, X = 1024, Y = 2048
    }

    // The values are the keys' virtual-key codes, which ConsoleKey shares.
    public enum Keys
    {
        None = 0, Back = 8, Enter = 13, Left = 37, Up = 38, Right = 39, Down = 40,
        A = 65, D = 68, I = 73, J = 74, K = 75, L = 76, S = 83, W = 87,
        NumPad1 = 97, NumPad2 = 98, NumPad3 = 99, NumPad5 = 101
    }

    public static class GamePad
    {
        private static readonly GamePadState[] states = new GamePadState[4];

        public static GamePadState GetState(PlayerIndex playerIndex) => states[(int)playerIndex];
        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZoneMode) => states[(int)playerIndex];
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) => false;

        // Stand-in only: sets what the pad reports.
        public static void SetState(PlayerIndex playerIndex, GamePadState state) => states[(int)playerIndex] = state;
    }

    public struct GamePadState
    {
        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
        {
            Buttons pressed = buttons.Aggregate((Buttons)0, (all, button) => all | button);
            Buttons = new GamePadButtons(pressed);
            DPad = new GamePadDPad(pressed);
            ThumbSticks = new GamePadThumbSticks(leftThumbStick, rightThumbStick);
            Triggers = new GamePadTriggers(leftTrigger, rightTrigger);
        }

        public GamePadButtons Buttons { get; }
        public GamePadDPad DPad { get; }
        public GamePadThumbSticks ThumbSticks { get; }
        public GamePadTriggers Triggers { get; }

        internal static ButtonState Of(Buttons pressed, Buttons button) => (pressed & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
    }

    public struct GamePadButtons
    {
        private readonly Buttons pressed;

        internal GamePadButtons(Buttons pressed) { this.pressed = pressed; }

        public ButtonState A => GamePadState.Of(pressed, Buttons.A);
        public ButtonState B => GamePadState.Of(pressed, Buttons.B);
        public ButtonState X => GamePadState.Of(pressed, Buttons.X);
        public ButtonState Y => GamePadState.Of(pressed, Buttons.Y);
        public ButtonState Start => GamePadState.Of(pressed, Buttons.Start);
        public ButtonState Back => GamePadState.Of(pressed, Buttons.Back);
        public ButtonState LeftShoulder => GamePadState.Of(pressed, Buttons.LeftShoulder);
        public ButtonState RightShoulder => GamePadState.Of(pressed, Buttons.RightShoulder);
    }

    public struct GamePadDPad
    {
        private readonly Buttons pressed;

        internal GamePadDPad(Buttons pressed) { this.pressed = pressed; }

        public ButtonState Up => GamePadState.Of(pressed, Buttons.DPadUp);
        public ButtonState Down => GamePadState.Of(pressed, Buttons.DPadDown);
        public ButtonState Left => GamePadState.Of(pressed, Buttons.DPadLeft);
        public ButtonState Right => GamePadState.Of(pressed, Buttons.DPadRight);
    }

    public struct GamePadThumbSticks
    {
        internal GamePadThumbSticks(Vector2 left, Vector2 right) { Left = left; Right = right; }

        public Vector2 Left { get; }
        public Vector2 Right { get; }
    }

    public struct GamePadTriggers
    {
        internal GamePadTriggers(float left, float right) { Left = left; Right = right; }

        public float Left { get; }
        public float Right { get; }
    }

    public static class Keyboard
    {
        private static KeyboardState state;
        private static bool typedLastFrame;

        public static KeyboardState GetState()
        {
            Keys typed = ReadTypedKey();
            return typed == Keys.None ? state : new KeyboardState((state.pressed ?? new Keys[0]).Append(typed).ToArray());
        }

        // Stand-in only: sets which keys are down.
        public static void SetState(KeyboardState keyboardState) => state = keyboardState;

        // A key typed at the terminal is down for one frame, then up for at least one.
        private static Keys ReadTypedKey()
        {
            bool typed = !typedLastFrame && !Console.IsInputRedirected && Console.KeyAvailable;
            typedLastFrame = typed;
            return typed ? (Keys)Console.ReadKey(true).Key : Keys.None;
        }
    }

    public struct KeyboardState
    {
        internal readonly Keys[] pressed;

        public KeyboardState(params Keys[] keys) { pressed = keys; }

        public bool IsKeyDown(Keys key) => pressed != null && pressed.Contains(key);
    }
}
