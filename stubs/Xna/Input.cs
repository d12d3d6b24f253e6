// A stand-in for XNA Framework 3.1 (Microsoft.Xna.Framework.Input): the keys held down are those the game loop
// read from standard input for the current frame; every game pad has nothing pressed.
using System;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The values are XNA's own key codes, but only these sixteen names exist, so the game loop
    /// rejects a script line naming any other key.
    /// </summary>
    public enum Keys { Back = 8, Enter = 13, Escape = 27, Space = 32, Left = 37, Up = 38, Right = 39, Down = 40, Delete = 46, A = 65, D = 68, M = 77, S = 83, W = 87, F1 = 112, RightShift = 161 }

    public enum ButtonState { Released, Pressed }

    public static class Keyboard
    {
        internal static Keys[] down = new Keys[0];
        public static KeyboardState GetState() { return new KeyboardState(down); }
    }

    public struct KeyboardState
    {
        readonly Keys[] keys;
        internal KeyboardState(Keys[] keys) { this.keys = keys; }
        public bool IsKeyDown(Keys key) { return keys != null && Array.IndexOf(keys, key) >= 0; }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons { get { return new GamePadButtons(); } }
        public GamePadDPad DPad { get { return new GamePadDPad(); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
    }

    public struct GamePadButtons
    {
        public ButtonState A { get { return ButtonState.Released; } }
        public ButtonState B { get { return ButtonState.Released; } }
        public ButtonState Back { get { return ButtonState.Released; } }
        public ButtonState Start { get { return ButtonState.Released; } }
        public ButtonState Y { get { return ButtonState.Released; } }
        public ButtonState LeftShoulder { get { return ButtonState.Released; } }
        public ButtonState RightShoulder { get { return ButtonState.Released; } }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get { return ButtonState.Released; } }
        public ButtonState Down { get { return ButtonState.Released; } }
        public ButtonState Left { get { return ButtonState.Released; } }
        public ButtonState Right { get { return ButtonState.Released; } }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get { return new Vector2(); } }
        public Vector2 Right { get { return new Vector2(); } }
    }
}
