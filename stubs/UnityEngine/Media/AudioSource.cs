// Stand-in for UnityEngine.AudioSource (headless): playback position advances with frame time times pitch; no sound.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        float position;
        bool isOn;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool loop;

        public bool isPlaying { get { return isOn; } }

        /// <summary>Playback position in seconds, kept within the clip.</summary>
        public float time
        {
            get { return position; }
            set { position = Mathf.Clamp(value, 0f, clip != null ? clip.length : 0f); }
        }

        /// <summary>Plays from the current position (0 after Stop or the end; where it was after Pause).</summary>
        public void Play()
        {
            if (clip != null) isOn = true;
        }
        public void Pause() { isOn = false; }
        public void Stop() { isOn = false; position = 0f; }

        /// <summary>Called once a frame by the frame loop with the unscaled frame time: every playing, enabled source on an active object advances.</summary>
        internal static void Step(float dt)
        {
            foreach (AudioSource s in FindObjectsOfType(typeof(AudioSource)))
            {
                if (s.clip == null) s.isOn = false;
                if (!s.isOn || !s.enabled) continue;
                s.position += dt * s.pitch;
                if (s.position < s.clip.length) continue;
                if (s.loop && s.clip.length > 0f) s.position %= s.clip.length;
                else s.Stop();
            }
        }
    }
}
