/*
 * Builds and runs a full-screen level-up overlay that offers up to three choice cards plus a skip
 * button, all created in code at startup. The overlay is shown when AttackSlotManager raises
 * OnLevelUpChoicesReady, which ShowChoices handles by filling the cards, pushing a "levelUp" pause
 * and starting the sparkle and title effects. While it is shown, Update polls GameInputManager
 * each frame and converts held keys, gamepad buttons or mouse presses into timed holds that grow
 * fill images. When a hold completes it calls the choice or skip handler, and then Hide. Hide
 * either asks ExperienceSystem for the next pending level-up while keeping the pause, or pops the
 * pause. The hold timers and animations use unscaled time so they keep running while gameplay is
 * paused.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using System.Collections;
using System.Collections.Generic;

/// Level-up card UI with hold-to-select and sparkle animations
/// Hold 1/2/3, LB+X/A/B gamepad buttons or the mouse over a card to select it
/// Hold Shift+S, LB+RB gamepad buttons or the mouse over the skip button to skip
/// Pauses gameplay on show, resumes on hide
public class LevelUpUI : MonoBehaviour
{
    /// <summary>
    /// Single live instance, assigned in Awake; later copies destroy their own GameObject before
    /// building any UI.
    /// </summary>
    public static LevelUpUI Instance { get; private set; }

    [Header("UI References")]
    GameObject panel;
    /// <summary>
    /// The per-card arrays below are all sized 3 and indexed by card slot 0–2, matching the three
    /// cards BuildUI creates and the three choices ShowChoices can display.
    /// </summary>
    GameObject[] cardObjects = new GameObject[3];
    Text titleText;
    Text[] cardTitles = new Text[3];
    Text[] cardDescriptions = new Text[3];
    Text[] cardStats = new Text[3];
    Image[] cardBackgrounds = new Image[3];
    Button[] cardButtons = new Button[3];
    Image[] cardBorders = new Image[3];
    Image[] cardIcons = new Image[3];
    Text statPointText;
    GameObject skipButton;

    // State
    List<LevelUpChoice> currentChoices;
    /// <summary>
    /// True from a successful ShowChoices until Hide; Update, the sparkle loop and both click
    /// handlers do nothing while it is false.
    /// </summary>
    bool isShowing;
    /// <summary>
    /// Records that this component holds a "levelUp" pause, so exactly one PushPause is matched by
    /// one PopPause even when several level-ups are shown back to back.
    /// </summary>
    bool levelUpPauseActive;

    // Hold-to-select state
    int holdingCardIndex = -1;           // -1 = none, 0-2 = holding to select
    /// <summary>
    /// Time a card must be held; the keyboard Shift+S and gamepad LB+RB skip also use this shorter
    /// duration. For example, 0.75 s into a hold the fill reads 0.75 / 1.5 = 0.5.
    /// </summary>
    float cardHoldDuration = 1.5f;       // seconds to hold to select
    bool holdingSkip = false;
    float holdStartTime = 0f;
    /// <summary>
    /// Only the mouse-held skip waits this long; a keyboard or gamepad skip uses cardHoldDuration.
    /// </summary>
    float skipHoldDuration = 3f;         // seconds to hold the mouse on skip
    Image[] cardHoldFills = new Image[3];
    Image skipHoldFill;
    Sprite holdSprite;

    // Sparkle effects
    RectTransform sparkleContainer;
    Coroutine sparkleRoutine;
    Sprite sparkleSprite;

    // Font
    Font uiFont;
    
    
    /// <summary>
    /// Runs before Start, so the UI already exists and the panel is hidden before any subscription
    /// can call ShowChoices.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
        { Destroy(gameObject); return; }

        // The legacy built-in font name is tried first and the older built-in Arial is the
        // fallback, so uiFont is set whichever of the two the running Unity version provides.
        uiFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (uiFont == null)
            uiFont = Resources.GetBuiltinResource<Font>("Arial.ttf");

        // BuildUI assigns panel, so the panel can only be deactivated after it returns.
        BuildUI();
        panel.SetActive(false);
    }
    
    /// <summary>
    /// If AttackSlotManager has no instance yet, possibly because its own Awake or Start order
    /// differs, subscription is retried a little later.
    /// </summary>
    void Start()
    {
        if (AttackSlotManager.Instance != null)
            AttackSlotManager.Instance.OnLevelUpChoicesReady += ShowChoices;
        else
            StartCoroutine(LateSubscribe());
    }
    
    /// <summary>
    /// Waits two frames for AttackSlotManager to appear; if it is still absent then, no
    /// subscription is made and the overlay never opens by itself.
    /// </summary>
    IEnumerator LateSubscribe()
    {
        yield return null;
        yield return null;
        if (AttackSlotManager.Instance != null)
            AttackSlotManager.Instance.OnLevelUpChoicesReady += ShowChoices;
    }
    
    /// <summary>
    /// Creates the whole overlay hierarchy under a shared canvas: panel, title, subtitle,
    /// stat-point line, three cards, skip button with its fill, and the sparkle container. Siblings
    /// are added in this order, so later ones draw on top.
    /// </summary>
    void BuildUI()
    {
        /// Create a solid white sprite for the hold fills
        var tex = new Texture2D(4, 4);
        // A 4x4 texture filled with white; Filled Image types need a sprite to show fill progress,
        // and the color of each fill image tints it.
        var pixels = new Color[16];
        for (int i = 0; i < 16; i++) pixels[i] = Color.white;
        tex.SetPixels(pixels);
        tex.Apply();
        holdSprite = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

        // Built once here and reused by every sparkle spawned later.
        sparkleSprite = CreateSparkleSprite();

        /// Use shared canvas to prevent GUI overlaps
        Canvas canvas = UIHelper.FindUICanvas("LevelUpUI");

        /// Level-up overlay sorts above the other panels in the GUI canvas
        canvas.sortingOrder = Mathf.Max(canvas.sortingOrder, 100);

        /// Setup event system and raycaster
        if (Object.FindFirstObjectByType<UnityEngine.EventSystems.EventSystem>() == null)
        {
            // Without an EventSystem the card Buttons get no pointer highlight; the module added
            // is the Input System one, matching the input package this component reads.
            var eventSystemObj = new GameObject("EventSystem");
            eventSystemObj.AddComponent<UnityEngine.EventSystems.EventSystem>();
            eventSystemObj.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
        }
        // The GraphicRaycaster is what lets the canvas graphics receive pointer events through the
        // EventSystem.
        if (canvas.GetComponent<GraphicRaycaster>() == null)
        {
            canvas.gameObject.AddComponent<GraphicRaycaster>();
        }
        
        /// Full screen overlay
        panel = CreateUIObject("LevelUpPanel", canvas.transform);
        // Stretching anchors to 0–1 with zero offsets makes the panel fill the whole canvas
        // whatever the screen size; every element below uses the same anchor-only layout pattern.
        RectTransform panelRT = panel.GetComponent<RectTransform>();
        panelRT.anchorMin = Vector2.zero;
        panelRT.anchorMax = Vector2.one;
        panelRT.offsetMin = Vector2.zero;
        panelRT.offsetMax = Vector2.zero;
        
        Image panelBg = panel.AddComponent<Image>();
        // Semi-transparent black backdrop (alpha 0.75) that dims the paused game behind the cards.
        panelBg.color = new Color(0f, 0f, 0f, 0.75f);
        
        /// ========== TITLE SECTION ==========
        GameObject titleObj = CreateUIObject("Title", panel.transform);
        RectTransform titleRT = titleObj.GetComponent<RectTransform>();
        titleRT.anchorMin = new Vector2(0.2f, 0.72f);
        titleRT.anchorMax = new Vector2(0.8f, 0.88f);
        titleRT.offsetMin = Vector2.zero;
        titleRT.offsetMax = Vector2.zero;
        
        titleText = titleObj.AddComponent<Text>();
        titleText.text = "LEVEL UP!";
        titleText.font = uiFont;
        titleText.fontSize = 62;
        titleText.alignment = TextAnchor.MiddleCenter;
        titleText.color = new Color(1f, 0.9f, 0.3f);
        titleText.fontStyle = FontStyle.Bold;
        
        /// Subtitle
        GameObject subtitleObj = CreateUIObject("Subtitle", panel.transform);
        RectTransform subRT = subtitleObj.GetComponent<RectTransform>();
        subRT.anchorMin = new Vector2(0.3f, 0.66f);
        subRT.anchorMax = new Vector2(0.7f, 0.72f);
        subRT.offsetMin = Vector2.zero;
        subRT.offsetMax = Vector2.zero;
        
        Text subtitleText = subtitleObj.AddComponent<Text>();
        subtitleText.text = "Hold to select (1 / 2 / 3)";
        subtitleText.font = uiFont;
        subtitleText.fontSize = 22;
        subtitleText.alignment = TextAnchor.MiddleCenter;
        subtitleText.color = new Color(0.8f, 0.8f, 0.8f);
        
        /// ========== STAT POINT DISPLAY ==========
        GameObject statObj = CreateUIObject("StatPoints", panel.transform);
        RectTransform statRT = statObj.GetComponent<RectTransform>();
        statRT.anchorMin = new Vector2(0.35f, 0.12f);
        statRT.anchorMax = new Vector2(0.65f, 0.18f);
        statRT.offsetMin = Vector2.zero;
        statRT.offsetMax = Vector2.zero;
        
        statPointText = statObj.AddComponent<Text>();
        statPointText.text = "+1 Stat Point";
        statPointText.font = uiFont;
        statPointText.fontSize = 20;
        statPointText.alignment = TextAnchor.MiddleCenter;
        statPointText.color = new Color(0.5f, 1f, 0.5f);
        
        /// ========== CARDS CONTAINER ==========
        float cardWidth = 0.22f;
        float cardSpacing = 0.04f;
        // Three cards and two gaps take 3 × 0.22 + 2 × 0.04 = 0.74 of the screen width, leaving (1
        // − 0.74) / 2 = 0.13 on each side.
        float totalCardsWidth = (cardWidth * 3f) + (cardSpacing * 2f);
        float cardsStartX = (1f - totalCardsWidth) / 2f;
        
        for (int i = 0; i < 3; i++)
        {
            // Card left edges land at 0.13, 0.39 and 0.65, with right edges at 0.35, 0.61 and
            // 0.87.
            float xPos = cardsStartX + (i * (cardWidth + cardSpacing));
            BuildCard(i, panel.transform, xPos, cardWidth);
        }
        
        /// ========== SKIP BUTTON ==========
        skipButton = CreateUIObject("SkipButton", panel.transform);
        RectTransform skipRT = skipButton.GetComponent<RectTransform>();
        skipRT.anchorMin = new Vector2(0.38f, 0.06f);
        skipRT.anchorMax = new Vector2(0.62f, 0.12f);
        skipRT.offsetMin = Vector2.zero;
        skipRT.offsetMax = Vector2.zero;
        
        Image skipBg = skipButton.AddComponent<Image>();
        skipBg.color = new Color(0.2f, 0.2f, 0.25f, 0.9f);
        
        GameObject skipLabelObj = CreateUIObject("SkipLabel", skipButton.transform);
        RectTransform skipLabelRT = skipLabelObj.GetComponent<RectTransform>();
        skipLabelRT.anchorMin = Vector2.zero;
        skipLabelRT.anchorMax = Vector2.one;
        skipLabelRT.offsetMin = Vector2.zero;
        skipLabelRT.offsetMax = Vector2.zero;
        
        Text skipText = skipLabelObj.AddComponent<Text>();
        skipText.text = "HOLD SKIP (+XP)  [Shift+S]";
        skipText.font = uiFont;
        skipText.fontSize = 18;
        skipText.alignment = TextAnchor.MiddleCenter;
        skipText.color = new Color(0.7f, 0.7f, 0.7f);
        skipText.fontStyle = FontStyle.Bold;
        
        GameObject skipFillObj = CreateUIObject("SkipHoldFill", skipButton.transform);
        RectTransform skipFillRT = skipFillObj.GetComponent<RectTransform>();
        skipFillRT.anchorMin = Vector2.zero;
        skipFillRT.anchorMax = Vector2.one;
        skipFillRT.offsetMin = Vector2.zero;
        skipFillRT.offsetMax = Vector2.zero;
        skipHoldFill = skipFillObj.AddComponent<Image>();
        skipHoldFill.sprite = holdSprite;
        skipHoldFill.type = Image.Type.Filled;
        skipHoldFill.fillMethod = Image.FillMethod.Horizontal;
        skipHoldFill.fillAmount = 0f;
        skipHoldFill.color = new Color(0.5f, 1f, 0.5f, 0.3f);
        skipHoldFill.raycastTarget = false;

        /// ========== SPARKLE CONTAINER ==========
        /// Shared target area for the sparkle spawn loop; inset from panel edge so sparkles
        /// stay inside the visible card area instead of the margin.
        GameObject sparkleContainerObj = CreateUIObject("SparkleContainer", panel.transform);
        // Its inset anchors (0.08–0.92 horizontally, 0.18–0.92 vertically) bound where
        // SpawnOneSparkle places sparkles.
        sparkleContainer = sparkleContainerObj.GetComponent<RectTransform>();
        sparkleContainer.anchorMin = new Vector2(0.08f, 0.18f);
        sparkleContainer.anchorMax = new Vector2(0.92f, 0.92f);
        sparkleContainer.offsetMin = Vector2.zero;
        sparkleContainer.offsetMax = Vector2.zero;
        // Keeps the container last among the panel's children even if it is not created last, so
        // sparkles draw above the cards and the skip button.
        sparkleContainer.SetAsLastSibling(); /// Render above card backgrounds
    }
    
    /// <summary>
    /// Creates one card at a horizontal anchor range from xStart to xStart + width and fills the
    /// per-card arrays at index. PopulateCard later looks up the "Stripe", "Type" and "Border"
    /// children by these exact names, so renaming them here leaves those parts uncolored.
    /// </summary>
    void BuildCard(int index, Transform parent, float xStart, float width)
    {
        GameObject card = CreateUIObject($"Card_{index}", parent);
        RectTransform cardRT = card.GetComponent<RectTransform>();
        cardRT.anchorMin = new Vector2(xStart, 0.22f);
        cardRT.anchorMax = new Vector2(xStart + width, 0.70f);
        cardRT.offsetMin = Vector2.zero;
        cardRT.offsetMax = Vector2.zero;
        
        cardObjects[index] = card;
        
        /// Card background
        Image bg = card.AddComponent<Image>();
        // Placeholder background color; PopulateCard replaces it with a tint derived from the
        // choice color.
        bg.color = new Color(0.12f, 0.12f, 0.18f, 0.95f);
        cardBackgrounds[index] = bg;
        
        /// Border
        GameObject borderObj = CreateUIObject("Border", card.transform);
        RectTransform borderRT = borderObj.GetComponent<RectTransform>();
        borderRT.anchorMin = Vector2.zero;
        borderRT.anchorMax = Vector2.one;
        borderRT.offsetMin = Vector2.zero;
        borderRT.offsetMax = Vector2.zero;
        
        Image border = borderObj.AddComponent<Image>();
        border.color = Color.white;
        border.type = Image.Type.Sliced;
        
        /// Use Outline for border
        Outline outline = borderObj.AddComponent<Outline>();
        // The Outline draws the colored edge; PopulateCard later sets its effectColor to the
        // choice color.
        outline.effectColor = Color.white;
        outline.effectDistance = new Vector2(2f, 2f);
        // The border Image itself is made fully transparent, leaving only the Outline effect to
        // carry the border color.
        border.color = new Color(0f, 0f, 0f, 0f);
        cardBorders[index] = border;
        
        /// Top color stripe
        GameObject stripe = CreateUIObject("Stripe", card.transform);
        RectTransform stripeRT = stripe.GetComponent<RectTransform>();
        stripeRT.anchorMin = new Vector2(0f, 0.85f);
        stripeRT.anchorMax = new Vector2(1f, 1f);
        stripeRT.offsetMin = Vector2.zero;
        stripeRT.offsetMax = Vector2.zero;
        
        Image stripeImg = stripe.AddComponent<Image>();
        stripeImg.color = Color.white;
        
        /// Card icon (perk icon from PerkManager for perks, transparent for non-perks)
        GameObject iconObj = CreateUIObject("CardIcon", card.transform);
        RectTransform iconRT = iconObj.GetComponent<RectTransform>();
        iconRT.anchorMin = new Vector2(0.2f, 0.65f);
        iconRT.anchorMax = new Vector2(0.8f, 0.83f);
        iconRT.offsetMin = Vector2.zero;
        iconRT.offsetMax = Vector2.zero;
        
        Image iconImg = iconObj.AddComponent<Image>();
        iconImg.preserveAspect = true;
        iconImg.color = new Color(1f, 1f, 1f, 0f); /// Hidden by default, shown for perks
        iconImg.raycastTarget = false;
        cardIcons[index] = iconImg;

        /// Type label
        GameObject typeObj = CreateUIObject("Type", card.transform);
        RectTransform typeRT = typeObj.GetComponent<RectTransform>();
        typeRT.anchorMin = new Vector2(0.05f, 0.88f);
        typeRT.anchorMax = new Vector2(0.95f, 0.98f);
        typeRT.offsetMin = Vector2.zero;
        typeRT.offsetMax = Vector2.zero;
        
        Text typeText = typeObj.AddComponent<Text>();
        typeText.font = uiFont;
        typeText.fontSize = 14;
        typeText.alignment = TextAnchor.MiddleCenter;
        typeText.color = new Color(0.1f, 0.1f, 0.1f);
        typeText.fontStyle = FontStyle.Bold;
        
        /// Attack name/title
        GameObject titleObj = CreateUIObject("CardTitle", card.transform);
        RectTransform titleRT = titleObj.GetComponent<RectTransform>();
        titleRT.anchorMin = new Vector2(0.05f, 0.50f);
        titleRT.anchorMax = new Vector2(0.95f, 0.70f);
        titleRT.offsetMin = Vector2.zero;
        titleRT.offsetMax = Vector2.zero;
        
        cardTitles[index] = titleObj.AddComponent<Text>();
        cardTitles[index].font = uiFont;
        cardTitles[index].fontSize = 38;
        cardTitles[index].alignment = TextAnchor.MiddleCenter;
        cardTitles[index].color = Color.white;
        cardTitles[index].fontStyle = FontStyle.Bold;
        
        /// Description
        GameObject descObj = CreateUIObject("CardDesc", card.transform);
        RectTransform descRT = descObj.GetComponent<RectTransform>();
        descRT.anchorMin = new Vector2(0.06f, 0.18f);
        descRT.anchorMax = new Vector2(0.94f, 0.50f);
        descRT.offsetMin = Vector2.zero;
        descRT.offsetMax = Vector2.zero;
        
        cardDescriptions[index] = descObj.AddComponent<Text>();
        cardDescriptions[index].font = uiFont;
        cardDescriptions[index].fontSize = 34;
        cardDescriptions[index].alignment = TextAnchor.MiddleCenter;
        cardDescriptions[index].horizontalOverflow = HorizontalWrapMode.Wrap;
        cardDescriptions[index].verticalOverflow = VerticalWrapMode.Overflow;
        cardDescriptions[index].color = new Color(0.75f, 0.75f, 0.75f);
        
        /// Stats preview
        GameObject statsObj = CreateUIObject("CardStats", card.transform);
        RectTransform statsRT = statsObj.GetComponent<RectTransform>();
        statsRT.anchorMin = new Vector2(0.06f, 0.04f);
        statsRT.anchorMax = new Vector2(0.94f, 0.18f);
        statsRT.offsetMin = Vector2.zero;
        statsRT.offsetMax = Vector2.zero;
        
        cardStats[index] = statsObj.AddComponent<Text>();
        cardStats[index].font = uiFont;
        cardStats[index].fontSize = 28;
        cardStats[index].alignment = TextAnchor.MiddleCenter;
        cardStats[index].color = new Color(0.6f, 0.9f, 0.6f);
        
        /// Button for click detection
        Button btn = card.AddComponent<Button>();
        // No click listener is attached here; selection goes through the hold logic in Update, and
        // this ColorBlock only controls the hover and press tint.
        ColorBlock cb = btn.colors;
        cb.normalColor = Color.white;
        cb.highlightedColor = new Color(1.2f, 1.2f, 1.2f, 1f);
        cb.pressedColor = new Color(0.8f, 0.8f, 0.8f, 1f);
        btn.colors = cb;
        cardButtons[index] = btn;
        
        /// ========== RADIAL FILL OVERLAY (for hold-to-select) ==========
        GameObject fillObj = CreateUIObject("HoldFill", card.transform);
        // The hold fill covers the whole card and is added last among the card's children, so the
        // radial sweep draws above the card text.
        RectTransform fillRT = fillObj.GetComponent<RectTransform>();
        fillRT.anchorMin = Vector2.zero;
        fillRT.anchorMax = Vector2.one;
        fillRT.offsetMin = Vector2.zero;
        fillRT.offsetMax = Vector2.zero;

        // Radial360 fill driven by Update from 0 to 1 as a card hold progresses; raycastTarget is
        // off so the overlay does not take pointer hits.
        cardHoldFills[index] = fillObj.AddComponent<Image>();
        cardHoldFills[index].sprite = holdSprite;
        cardHoldFills[index].type = Image.Type.Filled;
        cardHoldFills[index].fillMethod = Image.FillMethod.Radial360;
        cardHoldFills[index].fillAmount = 0f;
        cardHoldFills[index].color = new Color(1f, 1f, 1f, 0.3f);
        cardHoldFills[index].raycastTarget = false;
    }
    
    /// <summary>
    /// Each frame while shown, decides which card (if any) is held and whether skip is held,
    /// advances the matching timer and fires the choice or skip once its progress reaches 1.
    /// </summary>
    void Update()
    {
        // The early return keeps input from being read while the overlay is hidden, so digit keys
        // and gamepad buttons behave normally in gameplay.
        if (!isShowing) return;

        // −1 means no card is held; because the checks below run in order, a gamepad LB
        // combination overrides a digit key, and the mouse is considered only when neither is
        // active.
        int heldIndex = -1;
        bool heldSkip = false;

        /// Read held state from GameInputManager (continuous, not edge events)
        GameInputManager gim = GameInputManager.Instance;
        // All input is read as held state each frame, not as press events, so a hold keeps
        // progressing for as long as the button stays down.
        if (gim != null)
        {
            /// Digit keyboard: 1/2/3 held (continuous read, not edge)
            if (gim.IsDigitKeyHeld(1)) heldIndex = 0;
            else if (gim.IsDigitKeyHeld(2)) heldIndex = 1;
            else if (gim.IsDigitKeyHeld(3)) heldIndex = 2;

            /// Gamepad held: LB + X/A/B
            if (gim.GamepadLBHeld)
            {
                // X, A and B map to cards 0, 1 and 2 only while LB is also held, so these face
                // buttons alone never start a card hold.
                if (gim.GamepadXHeld) heldIndex = 0;
                else if (gim.GamepadAHeld) heldIndex = 1;
                else if (gim.GamepadBHeld) heldIndex = 2;
            }

            /// Mouse hold
            if (gim.MouseHeld && heldIndex == -1)
            {
                // The mouse must be held down and inside a card's rectangle; the hovered card
                // becomes the held one.
                int cardUnderMouse = GetCardUnderMouse();
                if (cardUnderMouse >= 0) heldIndex = cardUnderMouse;
            }
        }

        /// Skip hold detection
        bool shiftHeld = gim != null && gim.ShiftHeld;
        // Skip input counts only while the skip button is active, and ShowChoices hides that
        // button until the loadout is full.
        if (skipButton != null && skipButton.activeSelf && gim != null)
        {
            // Any one of three inputs can hold skip: Shift+S, LB+RB, or the mouse held over the
            // skip button.
            if (shiftHeld && gim.SKeyHeld)
                heldSkip = true;
            if (gim.GamepadLBHeld && gim.GamepadRBHeld)
                heldSkip = true;
            // The skip button sits below the card area, so a mouse over skip and a mouse over a
            // card cannot both be true.
            if (gim.MouseHeld && IsMouseOverSkip())
                heldSkip = true;
        }

        /// Process card hold
        if (heldIndex >= 0 && heldIndex < (currentChoices?.Count ?? 0))
        {
            // A valid card hold wins over any skip input held at the same moment; checking the
            // index against the choice count ignores, for example, key 3 when only two cards are
            // shown.
            heldSkip = false;

            // Switching to a different card restarts the timer and clears every fill, so hold time
            // is never carried from one card to another.
            if (holdingCardIndex != heldIndex)
            {
                ResetHoldState();
                holdingCardIndex = heldIndex;
                // Unscaled time keeps the hold measurable whatever the time scale while gameplay
                // is paused.
                holdStartTime = Time.unscaledTime;
            }

            float elapsed = Time.unscaledTime - holdStartTime;
            // Raw progress can go past 1 by a frame's worth of time; the fill is clamped and the
            // threshold check below treats anything at or above 1 as complete.
            float progress = elapsed / cardHoldDuration;

            if (cardHoldFills[holdingCardIndex] != null)
                cardHoldFills[holdingCardIndex].fillAmount = Mathf.Clamp01(progress);

            // The hold state is cleared before the choice is applied so no fill stays visible or
            // carries over if the overlay shows again for a chained level-up.
            if (progress >= 1f)
            {
                ResetHoldState();
                OnCardClicked(heldIndex);
                return;
            }

            // Returning here skips the reset at the end of Update, so the hold continues next
            // frame.
            return;
        }

        /// Process skip hold (skips card phase)
        if (heldSkip)
        {
            // The timer starts only on the first skip frame; while skip stays held it keeps
            // running.
            if (!holdingSkip)
            {
                ResetHoldState();
                holdingSkip = true;
                holdStartTime = Time.unscaledTime;
            }

            // Holding Shift, or LB+RB, selects the 1.5 s duration; otherwise (mouse only) 3 s is
            // used. A mouse hold of 1.5 s therefore shows the skip fill at 0.5.
            float holdDuration = shiftHeld || (gim != null && gim.GamepadLBHeld && gim.GamepadRBHeld)
                ? cardHoldDuration : skipHoldDuration;

            float skipElapsed = Time.unscaledTime - holdStartTime;
            float skipProgress = skipElapsed / holdDuration;

            if (skipHoldFill != null)
                skipHoldFill.fillAmount = Mathf.Clamp01(skipProgress);

            // On completion the skip is handled and the overlay hides.
            if (skipProgress >= 1f)
            {
                ResetHoldState();
                OnSkipClicked();
                return;
            }
            return;
        }

        // Reached only when nothing is held this frame; any hold in progress is dropped and its
        // fill emptied, so releasing early never keeps partial progress.
        if (holdingCardIndex >= 0 || holdingSkip)
            ResetHoldState();
    }

    /// <summary>
    /// Clears which card or skip is held and empties every fill image; called before a new hold
    /// starts, on completion, on release and when the overlay opens.
    /// </summary>
    void ResetHoldState()
    {
        holdingCardIndex = -1;
        holdingSkip = false;
        holdStartTime = 0f;
        for (int i = 0; i < 3; i++)
        {
            if (cardHoldFills[i] != null)
                cardHoldFills[i].fillAmount = 0f;
        }
        if (skipHoldFill != null)
            skipHoldFill.fillAmount = 0f;
    }

    /// <summary>
    /// Returns the index of the first active card whose screen rectangle contains the mouse, or −1
    /// if none does or no input manager exists.
    /// </summary>
    int GetCardUnderMouse()
    {
        // With no GameInputManager the position falls back to the screen origin, which lies
        // outside every card's anchor range.
        Vector2 mousePos = GameInputManager.Instance != null ? GameInputManager.Instance.MousePosition : Vector2.zero;

        for (int i = 0; i < 3; i++)
        {
            if (cardObjects[i] != null && cardObjects[i].activeSelf)
            {
                RectTransform cardRT = cardObjects[i].GetComponent<RectTransform>();
                // Passing no camera makes the containment test treat the rectangle as screen-space
                // overlay coordinates.
                if (cardRT != null && RectTransformUtility.RectangleContainsScreenPoint(cardRT, mousePos, null))
                    return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Same screen-point test as GetCardUnderMouse, applied to the skip button; a hidden skip
    /// button never counts as hovered.
    /// </summary>
    bool IsMouseOverSkip()
    {
        if (skipButton == null || !skipButton.activeSelf) return false;
        RectTransform skipRT = skipButton.GetComponent<RectTransform>();
        Vector2 mousePos = GameInputManager.Instance != null ? GameInputManager.Instance.MousePosition : Vector2.zero;
        // A missing RectTransform also yields false, so the skip is never triggered by a mouse
        // hold in that case.
        return skipRT != null && RectTransformUtility.RectangleContainsScreenPoint(skipRT, mousePos, null);
    }
    
    /// ========== PUBLIC INTERFACE ==========
    
    public void ShowChoices(List<LevelUpChoice> choices)
    {
        // Opens the overlay for the given choices; a null or empty list returns without showing
        // anything or pausing, so the caller's pause state is left unchanged.
        if (choices == null || choices.Count == 0) return;
        
        currentChoices = choices;
        isShowing = true;
        ResetHoldState();

        /// Stop player movement when level-up opens
        if (PlayerController3D.Instance != null)
            PlayerController3D.Instance.ClearInput();

        /// Pause all other gameplay, pushing the level-up tag only once
        if (!levelUpPauseActive && PauseManager.Instance != null)
        {
            // Pushed only when no pause is already held, because ShowChoices also runs again for
            // chained level-ups while the previous pause is still active.
            PauseManager.Instance.PushPause("levelUp");
            levelUpPauseActive = true;
        }
        
        // Defaults to level 1 when ExperienceSystem has no instance, so the title still reads
        // "LEVEL 1!".
        int level = ExperienceSystem.Instance != null ? ExperienceSystem.Instance.CurrentLevel : 1;
        titleText.text = $"LEVEL {level}!";
        
        if (AttackSlotManager.Instance != null)
        {
            int points = AttackSlotManager.Instance.GetPendingStatPoints();
            // One point shows "+1 Stat Point", three show "+3 Stat Points", and zero leaves the
            // line empty.
            statPointText.text = points > 0 ? $"+{points} Stat Point{(points > 1 ? "s" : "")}" : "";
        }
        
        // Cards beyond the number of choices are deactivated, which also removes them from mouse
        // hit tests in GetCardUnderMouse.
        for (int i = 0; i < 3; i++)
        {
            if (i < choices.Count)
            {
                cardObjects[i].SetActive(true);
                PopulateCard(i, choices[i]);
            }
            else
            {
                cardObjects[i].SetActive(false);
            }
        }
        
        /// Skip restricted until all active attack slots and all active perk slots are filled.
        /// Until then players must pick something each level-up so the loadout actually grows.
        bool canSkip = true;
        // Without an AttackSlotManager instance canSkip stays true and the skip button is shown.
        if (AttackSlotManager.Instance != null)
        {
            int attackCap = AttackSlotManager.Instance.GetActiveAttackSlots();

            // Any empty slot among the first attackCap slots blocks skipping; for example, with 3
            // active slots and slot 1 empty, canSkip becomes false.
            for (int i = 0; i < attackCap; i++)
            {
                if (AttackSlotManager.Instance.GetAttackInSlot(i) == null)
                {
                    canSkip = false;
                    break;
                }
            }

            if (canSkip && PerkManager.Instance != null)
            {
                // Even with all attack slots filled, skipping needs the active perk count to reach
                // the number of active perk slots.
                canSkip = PerkManager.Instance.GetActivePerkCount() >= AttackSlotManager.Instance.GetActivePerkSlots();
            }
        }

        // Hiding the button also disables every skip input, since Update checks activeSelf before
        // reading skip keys.
        if (skipButton != null)
            skipButton.SetActive(canSkip);

        panel.SetActive(true);
        SFXManager.Instance?.Play(SFXType.LevelUp, 0.6f);

        // Any running spawner is stopped first so repeated calls never run two spawn loops at
        // once.
        if (sparkleRoutine != null)
            StopCoroutine(sparkleRoutine);
        sparkleRoutine = StartCoroutine(SparkleSpawnLoop());

        // The title effect is not tracked; it lasts only 0.4 s and restores the title's scale and
        // color when it ends.
        StartCoroutine(TitleSparkle());

        // The cursor is made visible and unlocked so the mouse hold over a card or the skip button
        // can be used.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }
    
    /// <summary>
    /// Writes one choice into card slot index: texts, icon, and the choice color applied to the
    /// stripe, type label, border and background.
    /// </summary>
    void PopulateCard(int index, LevelUpChoice choice)
    {
        cardTitles[index].text = choice.displayName;
        cardDescriptions[index].text = choice.description;
        // A null stats preview becomes an empty string, clearing whatever the previous level-up
        // left in that card.
        cardStats[index].text = choice.statsPreview ?? "";
        
        /// Set icon
        if (cardIcons[index] != null)
        {
            // The icon is shown only for perks that have a sprite; in every other case it stays
            // transparent with no sprite, so no placeholder image appears.
            if (choice.isPerk)
            {
                /// Perk icon (real sprite from PerkManager)
                Sprite perkIcon = PerkManager.GetPerkIcon(choice.perkType);
                if (perkIcon != null)
                {
                    cardIcons[index].sprite = perkIcon;
                    cardIcons[index].color = Color.white;
                }
                else
                {
                    /// No icon sprite — hide so no X appears
                    cardIcons[index].sprite = null;
                    cardIcons[index].color = new Color(1f, 1f, 1f, 0f);
                }
            }
            else
            {
                /// Non-perk card — no sprite, hide icon (no X)
                cardIcons[index].sprite = null;
                cardIcons[index].color = new Color(1f, 1f, 1f, 0f);
            }
        }
        
        // This single color drives the stripe, the border outline and the background tint below.
        Color typeColor = choice.color;
        
        /// Set stripe color
        Transform stripeT = cardObjects[index].transform.Find("Stripe");
        if (stripeT != null)
        {
            Image stripe = stripeT.GetComponent<Image>();
            if (stripe != null) stripe.color = typeColor;
        }
        
        /// Set type label
        Transform typeT = cardObjects[index].transform.Find("Type");
        if (typeT != null)
        {
            Text typeText = typeT.GetComponent<Text>();
            if (typeText != null)
            {
                // Label precedence: perk first (new or stack), then weapon swap, then new attack,
                // then the Skip type with a grey label, and anything else reads as upgrade.
                if (choice.isPerk)
                {
                    if (choice.choiceType == LevelUpChoiceType.New)
                    {
                        typeText.text = "◆ NEW PERK";
                        typeText.color = new Color(0.1f, 0.1f, 0.1f);
                    }
                    else
                    {
                        typeText.text = "▲ STACK PERK";
                        typeText.color = new Color(0.1f, 0.1f, 0.1f);
                    }
                }
                else if (choice.isWeaponSwap)
                {
                    typeText.text = "⚔ SWAP WEAPON";
                    typeText.color = new Color(0.1f, 0.1f, 0.1f);
                }
                else if (choice.choiceType == LevelUpChoiceType.New)
                {
                    typeText.text = "★ NEW ATTACK";
                    typeText.color = new Color(0.1f, 0.1f, 0.1f);
                }
                else if (choice.choiceType == LevelUpChoiceType.Skip)
                {
                    typeText.text = "- NO ROLL -";
                    typeText.color = new Color(0.5f, 0.5f, 0.5f);
                }
                else
                {
                    typeText.text = "▲ UPGRADE";
                    typeText.color = new Color(0.1f, 0.1f, 0.1f);
                }
            }
        }
        
        /// Set border color
        Transform borderT = cardObjects[index].transform.Find("Border");
        if (borderT != null)
        {
            Outline outline = borderT.GetComponent<Outline>();
            // Recoloring the Outline component, not the transparent border Image, is what changes
            // the visible border.
            if (outline != null) outline.effectColor = typeColor;
        }
        
        /// Card background tint
        Color bgTint = new Color(
            typeColor.r * 0.15f + 0.1f,
            typeColor.g * 0.15f + 0.1f,
            typeColor.b * 0.15f + 0.1f,
            0.95f
        );
        // Each channel is scaled to 15% and lifted by 0.1; a pure red choice (1, 0, 0) gives a
        // dark tint of (0.25, 0.1, 0.1) at alpha 0.95.
        cardBackgrounds[index].color = bgTint;
    }
    
    /// <summary>
    /// Applies the chosen card through AttackSlotManager, grants Favor XP, plays a confirm sound
    /// and hides the overlay.
    /// </summary>
    void OnCardClicked(int index)
    {
        // Guards against calls after Hide has cleared currentChoices or with an out-of-range
        // index.
        if (!isShowing || currentChoices == null) return;
        if (index < 0 || index >= currentChoices.Count) return;
        
        LevelUpChoice choice = currentChoices[index];
        if (AttackSlotManager.Instance != null)
            AttackSlotManager.Instance.ApplyChoice(choice);

        /// Favor XP per card selection
        if (PlayerStats.Instance != null)
            PlayerStats.Instance.AddFavorXPFromCardSelection();

        SFXManager.Instance?.Play(SFXType.UIConfirm, 0.6f);
        Hide();
    }
    
    /// <summary>
    /// Skipping grants XP equal to a fraction of the XP needed for the next level, grants the same
    /// Favor XP as a card selection, and then hides.
    /// </summary>
    void OnSkipClicked()
    {
        if (!isShowing) return;
        if (ExperienceSystem.Instance != null)
        {
            GameBalanceConfig cfg = GameBalanceConfig.Instance;
            // The fraction comes from GameBalanceConfig, or 0.10 if none exists; with 200 XP
            // required, the result is RoundToInt(200 × 0.10) = 20.
            int xpAmount = Mathf.RoundToInt(ExperienceSystem.Instance.XPRequiredForNextLevel * (cfg != null ? cfg.skipXPPercent : 0.10f));
            ExperienceSystem.Instance.AddXPDirect(xpAmount);
        }

        /// Skip counts as a card selection, so Favor XP still applies
        if (PlayerStats.Instance != null)
            PlayerStats.Instance.AddFavorXPFromCardSelection();

        SFXManager.Instance?.Play(SFXType.UIClick, 0.5f);
        Hide();
    }
    
    /// <summary>
    /// Closes the overlay, clears choices and sparkles, and then either hands off to the next
    /// pending level-up or releases the level-up pause.
    /// </summary>
    public void Hide()
    {
        isShowing = false;
        // Clearing isShowing first also ends the sparkle loop's while condition and stops Update
        // from reading input.
        currentChoices = null;

        /// Stop sparkle spawner and purge sparkle children
        if (sparkleRoutine != null)
        {
            // The sparkle loop is stopped explicitly so it cannot spawn once more before its next
            // isShowing check.
            StopCoroutine(sparkleRoutine);
            sparkleRoutine = null;
        }
        if (sparkleContainer != null)
        {
            // Iterates from the last child down so destroying children does not disturb the
            // remaining indices; sparkle animations then find their objects gone and end.
            for (int i = sparkleContainer.childCount - 1; i >= 0; i--)
                Object.Destroy(sparkleContainer.GetChild(i).gameObject);
        }

        // Player input is cleared again so keys held to make the selection do not carry into
        // movement.
        panel.SetActive(false);

        if (PlayerController3D.Instance != null)
            PlayerController3D.Instance.ClearInput();

        /// Check for pending multiple level-ups first, keeping the pause active
        if (ExperienceSystem.Instance != null && ExperienceSystem.Instance.PendingLevelUps > 0)
        {
            // With more level-ups pending, control passes to ExperienceSystem and the pause stays
            // pushed; levelUpPauseActive remains true so the next ShowChoices does not push it a
            // second time.
            ExperienceSystem.Instance.ProcessNextPendingLevelUp();
            return;
        }

        /// No more level-ups — release our pause guard
        if (levelUpPauseActive && PauseManager.Instance != null)
        {
            // The pause is popped only when this component pushed it, keeping push and pop
            // balanced.
            PauseManager.Instance.PopPause("levelUp");
            levelUpPauseActive = false;
        }
    }
    
    /// ========== SPARKLE EFFECTS ==========
    
    IEnumerator TitleSparkle()
    {
        // If the title does not exist, the coroutine ends at once.
        if (titleText == null) yield break;

        Transform t = titleText.transform;
        Color baseColor = new Color(1f, 0.9f, 0.3f);
        Color shimmerColor = Color.white;
        float elapsed = 0f;
        float duration = 0.4f;

        // Runs for 0.4 s of unscaled time; sin(p·π) rises from 0 to 1 at the midpoint and back to
        // 0.
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float p = elapsed / duration;

            /// Scale pulse
            float scale = 1f + Mathf.Sin(p * Mathf.PI) * 0.2f;
            // Scale peaks at 1.2 when p is 0.5, that is 0.2 s in.
            t.localScale = Vector3.one * scale;

            /// Color shimmer
            titleText.color = Color.Lerp(baseColor, shimmerColor, Mathf.Sin(p * Mathf.PI));

            yield return null;
        }

        // The last frame can overshoot p = 1, so scale and color are set back to their base values
        // exactly.
        t.localScale = Vector3.one;
        titleText.color = baseColor;
    }

    /// <summary>
    /// Paints a 16x16 soft four-pointed star in white with varying alpha, so each sparkle Image can
    /// tint it freely.
    /// </summary>
    Sprite CreateSparkleSprite()
    {
        var tex = new Texture2D(16, 16, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Bilinear;
        tex.wrapMode = TextureWrapMode.Clamp;

        var pixels = new Color[16 * 16];
        // Center 7.5 lies between the middle pixels, so dx and dy run from −1 at the left and
        // bottom edges to +1 at the right and top edges.
        float center = 7.5f;
        for (int y = 0; y < 16; y++)
        {
            for (int x = 0; x < 16; x++)
            {
                // Coordinates are normalized to −1..1 so the shape constants below do not depend
                // on the texture size.
                float dx = (x - center) / center;
                float dy = (y - center) / center;

                /// Four-pointed star = two thin perpendicular ellipses + soft round core
                float barH = Mathf.Max(0f, 1f - Mathf.Abs(dy) * 5f) * Mathf.Max(0f, 1f - Mathf.Abs(dx) * 1.2f);
                // Each bar is narrow across its axis (fading to zero at 0.2 of the half-width) and
                // long along it (fading out at about 0.83).
                float barV = Mathf.Max(0f, 1f - Mathf.Abs(dx) * 5f) * Mathf.Max(0f, 1f - Mathf.Abs(dy) * 1.2f);
                // Core falls to zero at radius 0.5; the corner pixel (0,0) has dx = dy = −1, so
                // both bars and the core are 0 and its alpha is 0.
                float core = Mathf.Max(0f, 1f - (dx * dx + dy * dy) * 4f);

                // Near the center, dx = dy ≈ −0.067 gives bars ≈ 0.61 and core ≈ 0.96, so alpha ≈
                // 0.61 + 0.24 = 0.85.
                float alpha = Mathf.Clamp01(Mathf.Max(barH, barV) + core * 0.25f);
                pixels[y * 16 + x] = new Color(1f, 1f, 1f, alpha);
            }
        }
        tex.SetPixels(pixels);
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Spawns one sparkle every 0.05 s of real time while the overlay is shown, about 20 per
    /// second; with lifetimes of 1.0–1.8 s, roughly 20–36 are alive at once.
    /// </summary>
    IEnumerator SparkleSpawnLoop()
    {
        // Real-time waiting, like the rest of the effects, keeps sparkles spawning whatever the
        // time scale.
        var wait = new WaitForSecondsRealtime(0.05f);
        // The loop ends on its own after Hide clears isShowing; Hide also stops it directly.
        while (isShowing)
        {
            SpawnOneSparkle();
            yield return wait;
        }
    }

    /// <summary>
    /// Creates one sparkle Image at a random point inside the sparkle container and starts its
    /// animation.
    /// </summary>
    void SpawnOneSparkle()
    {
        if (sparkleContainer == null || sparkleSprite == null) return;

        // The rect is expressed relative to the container's pivot; with the sparkle anchored at
        // the container center, a random point between xMin and xMax maps straight onto
        // anchoredPosition.
        Rect rect = sparkleContainer.rect;
        var sparkleObj = new GameObject("Sparkle");
        var rt = sparkleObj.AddComponent<RectTransform>();
        // Passing false keeps the local layout values instead of converting from a world position.
        rt.SetParent(sparkleContainer, false);
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);

        Image img = sparkleObj.AddComponent<Image>();
        img.sprite = sparkleSprite;
        img.raycastTarget = false;
        // Position is chosen after the Image is added; size is set each frame by AnimateSparkle.
        rt.anchoredPosition = new Vector2(
            Random.Range(rect.xMin, rect.xMax),
            Random.Range(rect.yMin, rect.yMax)
        );

        StartCoroutine(AnimateSparkle(sparkleObj, rt, img));
    }

    /// <summary>
    /// Animates one sparkle over a random lifetime: upward drift, rotation, growth and a fade in
    /// then out, then destroys it.
    /// </summary>
    IEnumerator AnimateSparkle(GameObject go, RectTransform rt, Image img)
    {
        // Lifetime, start size and growth factor are randomized per sparkle; a 16-unit start grown
        // by 2.0 ends at 32 units.
        float duration = Random.Range(1.0f, 1.8f);
        float startSize = Random.Range(10f, 22f);
        // The end size is 1.5 to 2.4 times the start size, so every sparkle grows.
        float endSize = startSize * Random.Range(1.5f, 2.4f);

        Vector2 startPos = rt.anchoredPosition;
        // Vertical drift is always positive (30 to 70 units over the lifetime), so sparkles float
        // upward with some sideways spread.
        Vector2 drift = new Vector2(Random.Range(-28f, 28f), Random.Range(30f, 70f));

        Color tint = Color.Lerp(new Color(1f, 0.88f, 0.45f), Color.white, Random.value);
        float rotStart = Random.Range(0f, 360f);
        float rotSpeed = Random.Range(-200f, 200f);

        float elapsed = 0f;
        // Checking the objects each frame ends the loop cleanly when Hide destroys the sparkle
        // first.
        while (elapsed < duration && go != null && rt != null && img != null)
        {
            elapsed += Time.unscaledDeltaTime;
            float p = elapsed / duration;

            // Position, rotation and size move linearly with progress p from 0 to 1.
            rt.anchoredPosition = startPos + drift * p;
            rt.localRotation = Quaternion.Euler(0, 0, rotStart + rotSpeed * p);

            float size = Mathf.Lerp(startSize, endSize, p);
            rt.sizeDelta = new Vector2(size, size);
            // Alpha follows sin(p·π): 0 at spawn, fully opaque at mid-life, and back near 0 at the
            // end.
            img.color = new Color(tint.r, tint.g, tint.b, Mathf.Sin(p * Mathf.PI));

            yield return null;
        }

        // Destroys the sparkle when its time runs out, unless Hide has already destroyed it.
        if (go != null) Object.Destroy(go);
    }

    /// ========== HELPER ==========
    
    GameObject CreateUIObject(string name, Transform parent)
    {
        // Creates an empty named object with a RectTransform under the given parent; every UI
        // element in BuildUI and BuildCard is made this way.
        GameObject obj = new GameObject(name);
        // Passing false keeps local values, so the anchors and offsets set afterwards are
        // interpreted relative to the parent.
        obj.transform.SetParent(parent, false);
        obj.AddComponent<RectTransform>();
        return obj;
    }
    
    /// <summary>
    /// Unsubscribes from AttackSlotManager so its event no longer calls into this destroyed
    /// component.
    /// </summary>
    void OnDestroy()
    {
        if (AttackSlotManager.Instance != null)
            AttackSlotManager.Instance.OnLevelUpChoicesReady -= ShowChoices;
    }
}
