/*
 * Shows a transaction progress bar that is built hidden by Create, animated through timed phases
 * by Begin, and ended by Complete or Fail. Begin starts a coroutine that advances the fill and
 * label by elapsed time alone, then holds at 90% with a pulsing label until Complete or Fail
 * replaces it. Complete sweeps the fill to full in emerald and, if given a URL, makes the bar
 * tappable to open it. Fail recolors it red. Both end with a timed fade-out. The runRoutine and
 * hideRoutine handles are shared, and every public entry calls StopAll first so animations never
 * overlap. All timing uses unscaled delta time, so the bar keeps moving when the time scale is
 * zero.
 */
using System.Collections; using UnityEngine; using UnityEngine.UI; public class SolanaTxBar : MonoBehaviour { private const float PREP_END_T=0.4f,SEND_END_T=1.2f,CONFIRM_END_T=4.2f,PREP_FRACTION=0.12f,SEND_FRACTION=0.45f,HOLD_FRACTION=0.90f,FINISH_DUR=0.3f,FADE_DUR=0.3f,HIDE_AFTER_OK=8f,HIDE_AFTER_FAIL=6f; private CanvasGroup group; private Text label; private RectTransform fill; private Image fillImg, trackImg; private Button tapButton; private Image tapCatcher; private Coroutine runRoutine, hideRoutine; private string explorerUrl; private float fraction;
    /// <summary>
    /// Zeroed offsets make the bar fill exactly its anchor rectangle. Build must run before any
    /// public method, because it creates the group, label and fill that those methods use.
    /// </summary>
    public static SolanaTxBar Create(Transform parent,Vector2 anchorMin,Vector2 anchorMax,bool withBackdrop=false){ var go=new GameObject("SolanaTxBar",typeof(RectTransform)); go.transform.SetParent(parent,false); var rt=go.GetComponent<RectTransform>(); rt.anchorMin=anchorMin; rt.anchorMax=anchorMax; rt.offsetMin=Vector2.zero; rt.offsetMax=Vector2.zero; var b=go.AddComponent<SolanaTxBar>(); b.Build(withBackdrop); return b; }
    /// <summary>
    /// The bar starts transparent and lets clicks pass through; SetTappable later toggles the same
    /// group flags.
    /// </summary>
    private void Build(bool withBackdrop){ group = gameObject.AddComponent<CanvasGroup>(); group.alpha=0f; group.interactable=false; group.blocksRaycasts=false;
        // The negative and positive offsets extend the backdrop 14 px past each side and 12 px
        // above and below the bar.
        if(withBackdrop){ var bd=new GameObject("Backdrop",typeof(RectTransform),typeof(Image)); bd.transform.SetParent(transform,false); var brt=bd.GetComponent<RectTransform>(); brt.anchorMin=Vector2.zero; brt.anchorMax=Vector2.one; brt.offsetMin=new Vector2(-14,-12); brt.offsetMax=new Vector2(14,12); var bimg=bd.GetComponent<Image>(); bimg.sprite=UITheme.GetRoundedRect(16); bimg.type=Image.Type.Sliced; bimg.color=UITheme.BgPanel; bimg.raycastTarget=false; }
        // An invisible full-size image is the button's hit area; its raycast stays off until a URL
        // makes the bar tappable.
        var catcher=new GameObject("TapCatcher",typeof(RectTransform),typeof(Image)); catcher.transform.SetParent(transform,false); StretchFull(catcher.GetComponent<RectTransform>()); tapCatcher=catcher.GetComponent<Image>(); tapCatcher.color=new Color(1,1,1,0); tapCatcher.raycastTarget=false; tapButton=catcher.AddComponent<Button>(); tapButton.transition=Selectable.Transition.None; tapButton.targetGraphic=tapCatcher; tapButton.interactable=false; tapButton.onClick.AddListener(OnTapped);
        // The label takes the top 58% of the bar, from 0.42 up to full height.
        label=UITheme.MakeText(transform,"Label","",13,TextAnchor.MiddleCenter,UITheme.TextSecondary,true,FontStyle.Normal); var lrt=label.GetComponent<RectTransform>(); lrt.anchorMin=new Vector2(0f,0.42f); lrt.anchorMax=new Vector2(1f,1f); lrt.offsetMin=Vector2.zero; lrt.offsetMax=Vector2.zero;
        var track=new GameObject("Track",typeof(RectTransform),typeof(Image)); track.transform.SetParent(transform,false); var trt=track.GetComponent<RectTransform>(); trt.anchorMin=new Vector2(0.04f,0.10f); trt.anchorMax=new Vector2(0.96f,0.36f); trt.offsetMin=Vector2.zero; trt.offsetMax=Vector2.zero; trackImg=track.GetComponent<Image>(); trackImg.sprite=UITheme.GetRoundedRect(8); trackImg.type=Image.Type.Sliced; trackImg.color=UITheme.BgCardLocked; trackImg.raycastTarget=false;
        // The fill is pinned to the track's left edge and its width comes only from anchorMax.x,
        // so a fraction of 0.5 covers the left half of the track.
        var fl=new GameObject("Fill",typeof(RectTransform),typeof(Image)); fl.transform.SetParent(track.transform,false); fill=fl.GetComponent<RectTransform>(); fill.anchorMin=new Vector2(0f,0f); fill.anchorMax=new Vector2(0f,1f); fill.offsetMin=Vector2.zero; fill.offsetMax=Vector2.zero; fillImg=fl.GetComponent<Image>(); fillImg.sprite=UITheme.GetRoundedRect(8); fillImg.type=Image.Type.Sliced; fillImg.color=UITheme.AccentPrimary; fillImg.raycastTarget=false;
        SetFraction(0f); gameObject.SetActive(false); }

    /// <summary>
    /// The label text is not reset here because RunToHold writes it on its first frame.
    /// </summary>
    public void Begin(){ StopAll(); explorerUrl=null; SetTappable(false); gameObject.SetActive(true); group.alpha=1f; fillImg.color=UITheme.AccentPrimary; SetFraction(0f); runRoutine=StartCoroutine(RunToHold()); }
    /// <summary>
    /// FinishFill starts from the current fraction, so a Complete without a prior Begin sweeps from
    /// 0. The fade begins 8 s later, long after the 0.3 s fill ends.
    /// </summary>
    public void Complete(string line,string url){ StopAll(); gameObject.SetActive(true); group.alpha=1f; explorerUrl=url; fillImg.color=UITheme.AccentEmerald; bool hasUrl=!string.IsNullOrEmpty(url); if(label!=null){ label.text=hasUrl? line+"  ✓   ·   tap to view on explorer" : line+"  ✓"; label.color=UITheme.AccentEmerald; } SetTappable(hasUrl); if(WalletManager.Instance!=null) WalletManager.Instance.RefreshCcoreBalanceAsync(true); runRoutine=StartCoroutine(FinishFill()); hideRoutine=StartCoroutine(AutoHideAfter(HIDE_AFTER_OK)); }
    /// <summary>
    /// The fill keeps its current length and only changes color; no fill animation runs.
    /// </summary>
    public void Fail(string line){ StopAll(); gameObject.SetActive(true); group.alpha=1f; explorerUrl=null; SetTappable(false); fillImg.color=UITheme.AccentRed; if(label!=null){ label.text=line; label.color=UITheme.AccentRed; } hideRoutine=StartCoroutine(AutoHideAfter(HIDE_AFTER_FAIL)); }
    public void HideImmediate(){ StopAll(); explorerUrl=null; SetTappable(false); if(group!=null) group.alpha=0f; SetFraction(0f); gameObject.SetActive(false); }

    /// <summary>
    /// This loop never exits by itself; it runs until StopAll stops it.
    /// </summary>
    private IEnumerator RunToHold(){ float t=0f; while(true){ t+=Time.unscaledDeltaTime; string msg; float target;
            // Worked example: at t=0.8 the send phase applies, (0.8-0.4)/0.8=0.5, and the fill is
            // 0.12+0.33*0.5=0.285. The confirm phase eases from 0.45 to 0.90 over 3 s.
            if(t<PREP_END_T){ msg="Preparing transaction…"; target=Mathf.Lerp(0f,PREP_FRACTION,t/PREP_END_T); }
            else if(t<SEND_END_T){ msg="Sending to Solana…"; target=Mathf.Lerp(PREP_FRACTION,SEND_FRACTION,(t-PREP_END_T)/(SEND_END_T-PREP_END_T)); }
            else if(t<CONFIRM_END_T){ msg="Confirming on-chain…"; float k=(t-SEND_END_T)/(CONFIRM_END_T-SEND_END_T); target=Mathf.Lerp(SEND_FRACTION,HOLD_FRACTION,Mathf.SmoothStep(0f,1f,k)); }
            else { msg="Confirming on-chain…"; target=HOLD_FRACTION; float pulse=0.65f+0.35f*Mathf.Abs(Mathf.Sin((t-CONFIRM_END_T)*2f)); if(label!=null){ var c=UITheme.TextSecondary; c.a=pulse; label.color=c; } }
            // After 4.2 s the text is left alone so the pulse alpha set above (0.65 to 1.0) is not
            // overwritten.
            if(t<=CONFIRM_END_T && label!=null){ label.text=msg; label.color=UITheme.TextSecondary; }
            SetFraction(target); yield return null; } }
    /// <summary>
    /// The last step can overshoot past 1; Lerp clamps it, and the final SetFraction(1) guarantees
    /// a full bar.
    /// </summary>
    private IEnumerator FinishFill(){ float start=fraction,t=0f; while(t<FINISH_DUR){ t+=Time.unscaledDeltaTime; SetFraction(Mathf.Lerp(start,1f,t/FINISH_DUR)); yield return null; } SetFraction(1f); runRoutine=null; }
    /// <summary>
    /// hideRoutine is cleared first so the StopAll inside HideImmediate does not stop this running
    /// coroutine. Tapping is disabled as soon as the fade begins.
    /// </summary>
    private IEnumerator AutoHideAfter(float delay){ float t=0f; while(t<delay){ t+=Time.unscaledDeltaTime; yield return null; } float f=0f,startAlpha=(group!=null)?group.alpha:1f; SetTappable(false); while(f<FADE_DUR){ f+=Time.unscaledDeltaTime; if(group!=null) group.alpha=Mathf.Lerp(startAlpha,0f,f/FADE_DUR); yield return null; } hideRoutine=null; HideImmediate(); }

    /// <summary>
    /// The clamped value is stored so that FinishFill can resume from it.
    /// </summary>
    private void SetFraction(float f){ fraction=Mathf.Clamp01(f); if(fill!=null) fill.anchorMax=new Vector2(fraction,1f); }
    /// <summary>
    /// While not tappable, the group blocks no raycasts, so the bar never swallows clicks meant for
    /// UI beneath it.
    /// </summary>
    private void SetTappable(bool on){ if(tapButton!=null) tapButton.interactable=on; if(tapCatcher!=null) tapCatcher.raycastTarget=on; if(group!=null){ group.interactable=on; group.blocksRaycasts=on; } }
    private void OnTapped(){ if(!string.IsNullOrEmpty(explorerUrl)) Application.OpenURL(explorerUrl); }
    private void StopAll(){ if(runRoutine!=null){StopCoroutine(runRoutine);runRoutine=null;} if(hideRoutine!=null){StopCoroutine(hideRoutine);hideRoutine=null;} }
    private static void StretchFull(RectTransform rt){ rt.anchorMin=Vector2.zero; rt.anchorMax=Vector2.one; rt.offsetMin=Vector2.zero; rt.offsetMax=Vector2.zero; }
}
