// Stand-in for the Microsoft XNA Framework 1.0: keyboard (fed from the terminal) and game pad (never connected).
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Keyboard keys, with the values of the Windows virtual key codes (as ConsoleKey).
    /// </summary>
    public enum Keys
    {
        None = 0,
        Escape = 27, Space = 32, PageUp = 33, PageDown = 34,
        Left = 37, Up = 38, Right = 39, Down = 40,
        A = 65, B = 66, C = 67, D = 68, E = 69, F = 70, G = 71, H = 72, I = 73, J = 74, K = 75, L = 76, M = 77,
        N = 78, O = 79, P = 80, Q = 81, R = 82, S = 83, T = 84, U = 85, V = 86, W = 87, X = 88, Y = 89, Z = 90,
        NumPad1 = 97, NumPad2 = 98, NumPad3 = 99, NumPad4 = 100,
        F1 = 112, F4 = 115, F5 = 116, F6 = 117,
        LeftShift = 160, LeftControl = 162,
        OemPlus = 187, OemMinus = 189,
    }

    /// <summary>
    /// The keys held down in a frame.
    /// </summary>
    public struct KeyboardState
    {
        private Keys[] m_Keys;

        public KeyboardState(params Keys[] keys) { m_Keys = (Keys[])keys.Clone(); }

        public bool IsKeyDown(Keys key) { return m_Keys != null && Array.IndexOf(m_Keys, key) >= 0; }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
        public Keys[] GetPressedKeys() { return m_Keys == null ? new Keys[0] : (Keys[])m_Keys.Clone(); }
    }

    /// <summary>
    /// The keyboard. Keys typed into the terminal (read by a thread that Game.Run starts) or passed to
    /// Press count as held down for the whole next frame: Game.Tick latches them at its start and
    /// releases them at its end.
    /// </summary>
    public static class Keyboard
    {
        private static readonly object s_Lock = new object();
        private static List<Keys> s_Pressed = new List<Keys>();
        private static KeyboardState s_State;
        private static Thread s_Reader;

        public static KeyboardState GetState() { return s_State; }

        /// <summary>Presses a key: it is down during the next frame.</summary>
        public static void Press(Keys key) { lock (s_Lock) s_Pressed.Add(key); }

        /// <summary>Start of a frame: the keys pressed since the last frame become down.</summary>
        internal static void LatchFrame() { lock (s_Lock) { s_State = new KeyboardState(s_Pressed.ToArray()); s_Pressed.Clear(); } }

        /// <summary>End of a frame: every key is up again.</summary>
        internal static void ReleaseFrame() { s_State = new KeyboardState(); }

        /// <summary>Starts the terminal reader once, unless the input is redirected.</summary>
        internal static void StartTerminalReader()
        {
            if (s_Reader != null || Console.IsInputRedirected) return;
            s_Reader = new Thread(ReadTerminal);
            s_Reader.IsBackground = true;
            s_Reader.Name = "Terminal keyboard";
            s_Reader.Start();
        }

        private static void ReadTerminal()
        {
            while (true)
            {
                ConsoleKeyInfo info;
                try { info = Console.ReadKey(true); }
                catch (InvalidOperationException) { return; }
                if ((info.Modifiers & ConsoleModifiers.Control) != 0) Press(Keys.LeftControl);
                if ((info.Modifiers & ConsoleModifiers.Shift) != 0) Press(Keys.LeftShift);
                Keys key = MapKey(info);
                if (key != Keys.None) Press(key);
            }
        }

        private static Keys MapKey(ConsoleKeyInfo info)
        {
            switch (info.KeyChar)
            {
                case '+': case '=': return Keys.OemPlus;
                case '-': return Keys.OemMinus;
                case '1': case '2': case '3': case '4': return Keys.NumPad1 + (info.KeyChar - '1');
            }
            return Enum.IsDefined(typeof(Keys), (int)info.Key) ? (Keys)(int)info.Key : Keys.None;
        }
    }

    /// <summary>Whether a button is down; default is Released.</summary>
    public enum ButtonState { Released = 0, Pressed = 1 }

    /// <summary>The buttons of a game pad (all released).</summary>
    public struct GamePadButtons
    {
        public ButtonState A { get { return ButtonState.Released; } }
        public ButtonState B { get { return ButtonState.Released; } }
        public ButtonState X { get { return ButtonState.Released; } }
        public ButtonState Y { get { return ButtonState.Released; } }
        public ButtonState Back { get { return ButtonState.Released; } }
        public ButtonState Start { get { return ButtonState.Released; } }
        public ButtonState LeftShoulder { get { return ButtonState.Released; } }
        public ButtonState RightShoulder { get { return ButtonState.Released; } }
        public ButtonState LeftStick { get { return ButtonState.Released; } }
        public ButtonState RightStick { get { return ButtonState.Released; } }
    }

    /// <summary>The directional pad of a game pad (all released).</summary>
    public struct GamePadDPad
    {
        public ButtonState Up { get { return ButtonState.Released; } }
        public ButtonState Down { get { return ButtonState.Released; } }
        public ButtonState Left { get { return ButtonState.Released; } }
        public ButtonState Right { get { return ButtonState.Released; } }
    }

    /// <summary>The thumb sticks of a game pad (centred).</summary>
    public struct GamePadThumbSticks
    {
        public Vector2 Left { get { return Vector2.Zero; } }
        public Vector2 Right { get { return Vector2.Zero; } }
    }

    /// <summary>The triggers of a game pad (released).</summary>
    public struct GamePadTriggers
    {
        public float Left { get { return 0.0f; } }
        public float Right { get { return 0.0f; } }
    }

    /// <summary>The state of a game pad: disconnected, nothing pressed.</summary>
    public struct GamePadState
    {
        public bool IsConnected { get { return false; } }
        public GamePadButtons Buttons { get { return new GamePadButtons(); } }
        public GamePadDPad DPad { get { return new GamePadDPad(); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(); } }
    }

    /// <summary>
    /// Game pads; none is connected.
    /// </summary>
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
    }
}
