// Stand-in for the Unity engine (UnityEngine): AudioClip, AudioSource (play state over time; no sound). Not Unity's code; written from what src calls.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1 }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    /// <summary>Plays in unscaled game time: isPlaying from Play/PlayDelayed until the clip's length (over pitch) has passed, unless looping, paused or stopped.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;
        public bool playOnAwake = true; // kept only: nothing plays on awake here
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

        [System.NonSerialized] bool playing, paused;
        [System.NonSerialized] float startAt, pausedAt; // startAt: unscaled time at which the clip position was 0

        float Now => Time.unscaledTime;
        float Duration => clip == null ? 0f : clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-4f);
        bool Ended => !loop && Now - startAt >= Duration;

        public bool isPlaying => playing && !paused && !Ended;

        public void Play() => PlayDelayed(0f);
        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            playing = true; paused = false; startAt = Now + delay;
        }
        public void Stop() { playing = false; paused = false; }
        public void Pause()
        {
            if (!isPlaying) return;
            paused = true; pausedAt = Now - startAt;
        }
        public void UnPause()
        {
            if (!paused) return;
            paused = false; startAt = Now - pausedAt;
        }
    }
}
