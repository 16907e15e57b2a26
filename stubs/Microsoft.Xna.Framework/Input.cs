// Stand-in for XNA's input on this machine: the four pads are read from standard input, a line a frame.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct GamePadButtons
    {
        public ButtonState A { get; internal set; }
        public ButtonState B { get; internal set; }
        public ButtonState X { get; internal set; }
        public ButtonState Y { get; internal set; }
        public ButtonState Start { get; internal set; }
        public ButtonState Back { get; internal set; }
        public ButtonState LeftShoulder { get; internal set; }
        public ButtonState RightShoulder { get; internal set; }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get; internal set; }
        public ButtonState Down { get; internal set; }
        public ButtonState Left { get; internal set; }
        public ButtonState Right { get; internal set; }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; internal set; }
        public Vector2 Right { get; internal set; }
    }

    public struct GamePadTriggers
    {
        public float Left { get; internal set; }
        public float Right { get; internal set; }
    }

    public struct GamePadState
    {
        public bool IsConnected { get; internal set; }
        public GamePadButtons Buttons;
        public GamePadDPad DPad;
        public GamePadThumbSticks ThumbSticks;
        public GamePadTriggers Triggers;
    }

    public static class GamePad
    {
        static GamePadState[] states = new GamePadState[4];
        static int holdFrames;

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return states[(int)playerIndex];
        }

        /// <summary>
        /// Reads the controls held during the next frame: space-separated tokens, a "2:" to "4:" prefix
        /// naming another pad than the first, and a last token "*N" holding the line for N frames.
        /// False at the end of the input.
        /// </summary>
        internal static bool ReadFrame()
        {
            // A last token of *1, *0 or below holds for just the one frame, since the countdown
            // only runs above 1.
            if (holdFrames > 1)
            {
                holdFrames--;
                return true;
            }
            string line = Console.In.ReadLine();
            if (line == null)
            {
                return false;
            }
            holdFrames = 1;
            for (int i = 0; i < 4; i++)
            {
                // All four pads read as connected every frame, even one never named in the input,
                // where XNA reports an absent pad as disconnected.
                states[i] = new GamePadState();
                states[i].IsConnected = true;
            }
            foreach (string item in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string token = item;
                if (token.StartsWith("*"))
                {
                    holdFrames = int.Parse(token.Substring(1));
                    continue;
                }
                int pad = 0;
                if (token.Length > 2 && token[1] == ':')
                {
                    pad = token[0] - '1';
                    token = token.Substring(2);
                }
                Press(ref states[pad], token);
            }
            return true;
        }

        static void Press(ref GamePadState s, string token)
        {
            string[] pair = token.Split('=');
            float[] v = pair.Length > 1 ? Array.ConvertAll(pair[1].Split(','), x => float.Parse(x, CultureInfo.InvariantCulture)) : null;
            switch (pair[0])
            {
                case "A": s.Buttons.A = ButtonState.Pressed; break;
                case "B": s.Buttons.B = ButtonState.Pressed; break;
                case "X": s.Buttons.X = ButtonState.Pressed; break;
                case "Y": s.Buttons.Y = ButtonState.Pressed; break;
                case "Start": s.Buttons.Start = ButtonState.Pressed; break;
                case "Back": s.Buttons.Back = ButtonState.Pressed; break;
                case "LeftShoulder": s.Buttons.LeftShoulder = ButtonState.Pressed; break;
                case "RightShoulder": s.Buttons.RightShoulder = ButtonState.Pressed; break;
                case "DPadUp": s.DPad.Up = ButtonState.Pressed; break;
                case "DPadDown": s.DPad.Down = ButtonState.Pressed; break;
                case "DPadLeft": s.DPad.Left = ButtonState.Pressed; break;
                case "DPadRight": s.DPad.Right = ButtonState.Pressed; break;
                // Stick and trigger values are kept as typed, with none of the dead zone XNA
                // applies by default; a stick or trigger token without "=" values throws.
                case "LeftThumb": s.ThumbSticks.Left = new Vector2(v[0], v[1]); break;
                case "RightThumb": s.ThumbSticks.Right = new Vector2(v[0], v[1]); break;
                case "LeftTrigger": s.Triggers.Left = v[0]; break;
                case "RightTrigger": s.Triggers.Right = v[0]; break;
                default: throw new FormatException("unknown pad control: " + token);
            }
        }
    }

    public struct MouseState
    {
    }

    public static class Mouse
    {
        /// <summary>
        /// Always an empty state here, with no members to read.
        /// </summary>
        public static MouseState GetState()
        {
            return new MouseState();
        }
    }
}
