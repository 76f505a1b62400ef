// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode (headless): input the host feeds frame by frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Space = 32, L = 108 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static readonly Queue<Touch[]> touchFrames = new Queue<Touch[]>();
        static readonly Queue<KeyCode> keyFrames = new Queue<KeyCode>();
        static Touch[] current = new Touch[0];
        static KeyCode keyDown;

        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == keyDown; }
        /// <summary>A device lying still, face up.</summary>
        public static Vector3 acceleration { get { return new Vector3(0, 0, -1); } }

        /// <summary>Queues a tap at screen pixels (x, y): a Began touch next frame, Ended the frame after.</summary>
        public static void Tap(float x, float y)
        {
            var pos = new Vector2(x, y);
            touchFrames.Enqueue(new[] { new Touch { fingerId = 0, position = pos, phase = TouchPhase.Began, tapCount = 1 } });
            touchFrames.Enqueue(new[] { new Touch { fingerId = 0, position = pos, phase = TouchPhase.Ended, tapCount = 1 } });
        }

        /// <summary>Queues a key held down for one frame.</summary>
        public static void PressKey(KeyCode key) { keyFrames.Enqueue(key); }

        internal static void NextFrame()
        {
            current = touchFrames.Count > 0 ? touchFrames.Dequeue() : new Touch[0];
            keyDown = keyFrames.Count > 0 ? keyFrames.Dequeue() : KeyCode.None;
        }

        internal static void Reset()
        {
            touchFrames.Clear();
            keyFrames.Clear();
            current = new Touch[0];
            keyDown = KeyCode.None;
        }
    }
}
