// Stand-in for the Unity engine's audio (AudioSource, AudioClip): state only, nothing is heard.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data = Array.Empty<float>();

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] source, int offsetSamples)
        {
            Array.Copy(source, 0, data, offsetSamples * channels, Math.Min(source.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip clipValue;
        [SerializeField] float volumeValue = 1f;
        [SerializeField] float pitchValue = 1f;
        [SerializeField] bool loopValue;
        [SerializeField] bool playOnAwakeValue = true;

        public AudioClip clip { get => clipValue; set => clipValue = value; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get => pitchValue; set => pitchValue = value; }
        public bool loop { get => loopValue; set => loopValue = value; }
        public bool playOnAwake { get => playOnAwakeValue; set => playOnAwakeValue = value; }
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>The last clip started by PlayOneShot (nothing is heard here).</summary>
        public AudioClip LastOneShot { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop here; in Unity it turns false once a non-looping clip
        /// has finished.
        /// </summary>
        public void Play() => isPlaying = clipValue != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale) => LastOneShot = clip;
    }
}
