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
        static readonly Queue<Vector3> accelerationFrames = new Queue<Vector3>();
        /// <summary>A device lying still, face up.</summary>
        static readonly Vector3 still = new Vector3(0, 0, -1);
        static Vector3 currentAcceleration = still;
        static Touch[] current = new Touch[0];
        static KeyCode keyDown;

        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == keyDown; }
        /// <summary>In g, device axes: still face up unless a shake is under way.</summary>
        public static Vector3 acceleration { get { return currentAcceleration; } }

        /// <summary>Queues a tap at screen pixels by one finger, or two at once (x, y, x2, y2): Began next frame, Ended the frame after.</summary>
        public static void Tap(params Vector2[] fingers)
        {
            foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
            {
                var frame = new Touch[fingers.Length];
                for (int i = 0; i < fingers.Length; i++) frame[i] = new Touch { fingerId = i, position = fingers[i], phase = phase, tapCount = 1 };
                touchFrames.Enqueue(frame);
            }
        }

        /// <summary>Queues a shake: for the given frames the device swings 2 g left and right, then lies still again.</summary>
        public static void Shake(int frames)
        {
            for (int i = 0; i < frames; i++) accelerationFrames.Enqueue(new Vector3(i % 2 == 0 ? 2f : -2f, 0, -1));
        }

        /// <summary>Queues a key held down for one frame.</summary>
        public static void PressKey(KeyCode key) { keyFrames.Enqueue(key); }

        internal static void NextFrame()
        {
            current = touchFrames.Count > 0 ? touchFrames.Dequeue() : new Touch[0];
            keyDown = keyFrames.Count > 0 ? keyFrames.Dequeue() : KeyCode.None;
            currentAcceleration = accelerationFrames.Count > 0 ? accelerationFrames.Dequeue() : still;
        }

        internal static void Reset()
        {
            touchFrames.Clear();
            keyFrames.Clear();
            accelerationFrames.Clear();
            currentAcceleration = still;
            current = new Touch[0];
            keyDown = KeyCode.None;
        }
    }
}
