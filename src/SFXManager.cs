using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One-shot sound effects by SFXType. Each clip is loaded from Resources "SFX/&lt;type&gt;" or, when
/// absent, generated once as a short decaying tone.
/// </summary>
public class SFXManager : MonoBehaviour
{
    public static SFXManager Instance { get; private set; }

    private const int SampleRate = 44100;
    private const float ToneLength = 0.12f;

    [SerializeField, Range(0f, 1f)] private float masterVolume = 1f;

    private readonly Dictionary<SFXType, AudioClip> clips = new Dictionary<SFXType, AudioClip>();
    private AudioSource source;
    // Pitched sounds go through their own source, so a pitch never bends the plain one-shots.
    private AudioSource pitchedSource;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        source = CreateSource();
        pitchedSource = CreateSource();
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void Play(SFXType type, float volume)
    {
        source.PlayOneShot(GetClip(type), Mathf.Clamp01(volume) * masterVolume);
    }

    public void PlayPitched(SFXType type, float volume, float pitch)
    {
        pitchedSource.pitch = pitch;
        pitchedSource.PlayOneShot(GetClip(type), Mathf.Clamp01(volume) * masterVolume);
    }

    private AudioSource CreateSource()
    {
        AudioSource audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 0f;
        return audioSource;
    }

    private AudioClip GetClip(SFXType type)
    {
        if (clips.TryGetValue(type, out AudioClip clip) && clip != null) return clip;
        clip = Resources.Load<AudioClip>("SFX/" + type);
        if (clip == null) clip = CreateTone(type);
        clips[type] = clip;
        return clip;
    }

    /// <summary>A short sine blip whose pitch rises a semitone per SFXType value.</summary>
    private static AudioClip CreateTone(SFXType type)
    {
        int samples = Mathf.RoundToInt(SampleRate * ToneLength);
        float frequency = 220f * Mathf.Pow(2f, (int)type / 12f);
        var data = new float[samples];
        for (int i = 0; i < samples; i++)
        {
            float t = (float)i / SampleRate;
            float envelope = 1f - (float)i / samples;
            data[i] = Mathf.Sin(2f * Mathf.PI * frequency * t) * envelope * envelope * 0.5f;
        }
        AudioClip clip = AudioClip.Create("SFX_" + type, samples, 1, SampleRate, false);
        clip.SetData(data, 0);
        return clip;
    }
}
