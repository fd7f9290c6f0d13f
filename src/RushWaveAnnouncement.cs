/*
 * Creates itself on the first Trigger under the canvas UIHelper finds, then reuses that instance.
 * Each Trigger restarts the banner's clock, and Update derives scale and fade from the banner's
 * age. Scaled time drives it, so the banner freezes while time is stopped.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>On-screen banner announcing a rush wave: it pops in on the HUD, holds, then fades out.</summary>
public class RushWaveAnnouncement : MonoBehaviour
{
    private const float ShowDuration = 2.5f;
    private const float FadeDuration = 0.5f;

    private static RushWaveAnnouncement instance;

    private Text banner;
    private float shownAt = -999f;

    public static void Trigger()
    {
        if (instance == null)
        {
            GameObject go = new GameObject("RushWaveAnnouncement", typeof(RectTransform));
            go.transform.SetParent(UIHelper.FindUICanvas("RushWaveAnnouncement").transform, false);
            instance = go.AddComponent<RushWaveAnnouncement>();
            instance.Build();
        }
        // A trigger during a showing restarts the pop and the fade.
        instance.shownAt = Time.time;
        instance.banner.gameObject.SetActive(true);
    }

    private void Build()
    {
        RectTransform rt = GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0f, 0.62f);
        rt.anchorMax = new Vector2(1f, 0.78f);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        banner = UITheme.MakeText(transform, "Banner", "RUSH WAVE!", 72, TextAnchor.MiddleCenter, UITheme.AccentRed, true);
        banner.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (!banner.gameObject.activeSelf) return;
        float age = Time.time - shownAt;
        // A quick pop: the banner starts 30% larger and settles over the first fifth of a second.
        transform.localScale = Vector3.one * (1f + 0.3f * Mathf.Clamp01(1f - age / 0.2f));
        Color color = banner.color;
        // Alpha is (2.5 − age) / 0.5, clamped: fully visible until 2.0 s, half at 2.25 s, and gone
        // at 2.5 s.
        color.a = Mathf.Clamp01((ShowDuration - age) / FadeDuration);
        banner.color = color;
        // The banner child switches off while this component stays active, so Update keeps running
        // but returns early until the next Trigger.
        if (age >= ShowDuration) banner.gameObject.SetActive(false);
    }
}
