using UnityEngine;

/// <summary>
/// Background music: one looping track at a time (title, run or shop). The shop track is an
/// overlay: stopping it returns to the track that played before it.
/// </summary>
public class MusicManager : MonoBehaviour
{
    public static MusicManager Instance { get; private set; }

    private const string TitleTrack = "Title";
    private const string RunTrack = "Run";
    private const string ShopTrack = "Shop";

    [SerializeField, Range(0f, 1f)] private float volume = 0.5f;

    /// <summary>The track now selected, or null when none is.</summary>
    public string CurrentTrack { get; private set; }

    private string trackBeforeShop;
    private AudioSource source;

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
        source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = true;
        source.volume = volume;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void PlayTitleMusic()
    {
        PlayTrack(TitleTrack);
    }

    public void PlayRunMusic()
    {
        PlayTrack(RunTrack);
    }

    public void PlayShopMusic()
    {
        if (CurrentTrack == ShopTrack) return;
        trackBeforeShop = CurrentTrack;
        PlayTrack(ShopTrack);
    }

    public void StopShopMusic()
    {
        if (CurrentTrack != ShopTrack) return;
        if (trackBeforeShop != null)
        {
            PlayTrack(trackBeforeShop);
        }
        else
        {
            source.Stop();
            CurrentTrack = null;
        }
    }

    private void PlayTrack(string track)
    {
        if (CurrentTrack == track && source.isPlaying) return;
        CurrentTrack = track;
        source.Stop();
        source.clip = Resources.Load<AudioClip>("Music/" + track);
        source.volume = volume;
        source.Play();
    }
}
