// Engine stand-in: Input reads a queue of frames that the host (from stdin lines) or a test fills. Each Engine.Frame
// takes the next queued input frame, if any: pointer position and button, keys pressed, typed text, scroll. A
// pressed button stays down until a queued frame releases it; keys and text last one frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        /// <summary>One frame of input (Engine stand-in).</summary>
        public class InputFrame
        {
            public Vector2? Pointer;
            public bool? Pressed;
            public KeyCode[] Keys = new KeyCode[0];
            public string Text = "";
            public Vector2 Scroll;
        }

        static readonly Queue<InputFrame> s_Queue = new Queue<InputFrame>();
        static Vector3 s_MousePosition;
        static bool s_Button, s_ButtonDown, s_ButtonUp;
        static HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        static string s_Text = "";
        static Vector2 s_Scroll;

        /// <summary>Engine stand-in: queues one frame of input.</summary>
        public static void Queue(InputFrame frame) { s_Queue.Enqueue(frame); }
        /// <summary>Engine stand-in: queues a frame that moves the pointer and presses (true) or releases (false) it.</summary>
        public static void QueuePointer(Vector2 position, bool pressed) { Queue(new InputFrame { Pointer = position, Pressed = pressed }); }
        /// <summary>Engine stand-in: queues a frame in which these keys go down.</summary>
        public static void QueueKeys(params KeyCode[] keys) { Queue(new InputFrame { Keys = keys }); }
        /// <summary>Engine stand-in: queues a frame in which this text is typed ("\n" is Return).</summary>
        public static void QueueText(string text) { Queue(new InputFrame { Text = text }); }

        internal static void Clear()
        {
            s_Queue.Clear();
            s_MousePosition = Vector3.zero;
            s_Button = s_ButtonDown = s_ButtonUp = false;
            s_KeysDown.Clear();
            s_Text = "";
            s_Scroll = Vector2.zero;
        }

        internal static void NextFrame()
        {
            bool was = s_Button;
            s_KeysDown.Clear();
            s_Text = "";
            s_Scroll = Vector2.zero;
            if (s_Queue.Count > 0)
            {
                InputFrame f = s_Queue.Dequeue();
                if (f.Pointer.HasValue)
                {
                    s_MousePosition = f.Pointer.Value;
                }
                if (f.Pressed.HasValue) s_Button = f.Pressed.Value;
                foreach (KeyCode k in f.Keys) s_KeysDown.Add(k);
                s_Text = f.Text ?? "";
                if (s_Text.Contains("\n")) s_KeysDown.Add(KeyCode.Return);
                s_Scroll = f.Scroll;
            }
            s_ButtonDown = s_Button && !was;
            s_ButtonUp = !s_Button && was;
        }

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static Vector2 mouseScrollDelta { get { return s_Scroll; } }
        public static bool GetMouseButton(int button) { return button == 0 && s_Button; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_ButtonDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_ButtonUp; }
        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key) || (key == KeyCode.Mouse0 && s_ButtonDown); }
        public static string inputString { get { return s_Text; } }
        public static bool multiTouchEnabled { get; set; } = true;
    }
}
