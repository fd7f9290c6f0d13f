/*
 * The main menu's navigation layer: click handlers switch screens by hiding every panel, enabling
 * one, refreshing it and placing the selection arrow through SelectButton. While isShowing is
 * true, Update reads GameInputManager each frame. Vertical input steps currentButtonIndex through
 * whichever list GetActiveButtonList returns, submit invokes that button, and cancel returns to
 * the hub. The character panel uses its own selectedStatIndex (0–7 stat lines, 8 apply, 9 back)
 * instead of the button list. The file also builds the How To Play panel and a guild sync overlay,
 * which TriggerSync shows while it pulls progression from the server and applies it over local
 * meta progression; SyncPollLoop repeats that fetch silently on a real-time interval.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public partial class MainMenuUI : MonoBehaviour
{
    /// <summary>
    /// Disconnects the wallet if one exists, then reloads the active scene by build index, which
    /// rebuilds every scene object from scratch rather than resetting menu state by hand.
    /// </summary>
    void OnLogoutClicked()
    {
        if (WalletManager.Instance != null)
        {
            WalletManager.Instance.Disconnect();
        }
        // Direct reload
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Starts a fresh run with StartRun(0, false, false), warning first if ground loot would be
    /// lost. Each confirm callback hides the menu before starting, as the no-warning path does.
    /// </summary>
    void OnDefendClicked()
    {
        // Warn if there's loot on the ground
        bool lootActive = PoolManager.Instance != null && PoolManager.Instance.AnyLootActive;
        // Falls back to -1 when there is no GameManager, so the first warning branch cannot match
        // and only the checkpoint warning can apply.
        int lastWave = GameManager.Instance != null ? GameManager.Instance.GetLastExtractedWave() : -1;

        // Needs both active loot and a positive extracted wave; with loot but lastWave 0 or -1,
        // control falls to the checkpoint check below.
        if (lootActive && lastWave > 0)
        {
            ShowWarning(
                $"You have XP and Cores on the ground from Wave {lastWave}.\n\nStarting a Fresh Run will destroy it all!",
                () => { Hide(); if (GameManager.Instance != null) GameManager.Instance.StartRun(0, false, false); }
            );
        }
        else if (MetaProgression.Instance != null && MetaProgression.Instance.highestCheckpointWave > 0 && lootActive)
        {
            ShowWarning(
                "Starting a FRESH RUN will reset all run progress.\nYour checkpoint is safe but loot will be lost.\n\nAre you sure?",
                () => { Hide(); if (GameManager.Instance != null) GameManager.Instance.StartRun(0, false, false); }
            );
        }
        else
        {
            Hide();
            if (GameManager.Instance != null) GameManager.Instance.StartRun(0, false, false);
        }
    }

    /// <summary>
    /// SelectButton runs after RefreshCheckpoints, so its skip over null or inactive buttons sees
    /// the checkpoint list as just refreshed.
    /// </summary>
    void OnContinueClicked()
    {
        HideAll();
        checkpointPanel.SetActive(true);
        RefreshCheckpoints();
        SelectButton(checkpointNavButtons);
    }

    void OnShopClicked()
    {
        HideAll();
        shopPanel.SetActive(true);
        if (MusicManager.Instance != null) MusicManager.Instance.PlayShopMusic();
        // RefreshFromServerAsync is started but not awaited, so the shop display below is drawn
        // without waiting for quest data.
        if (QuestSystem.Instance != null) QuestSystem.Instance.RefreshFromServerAsync();
        RefreshShopDisplay();
        SelectButton(shopNavButtons);
    }

    /// <summary>
    /// Discards uncommitted stat points before showing the panel. Navigation here follows
    /// selectedStatIndex rather than SelectButton, so the index is reset to 0 and the arrow is
    /// placed on the first stat line.
    /// </summary>
    void OnCharacterClicked()
    {
        if (PlayerStats.Instance != null) PlayerStats.Instance.ResetPending();
        HideAll();
        characterPanel.SetActive(true);
        SwitchCharacterTab(false);
        RebuildSlotGrids();
        // Recreate the preview model every time the panel opens.
        if (previewModel != null) Destroy(previewModel);
        CreatePreviewModel();
        FramePreviewCamera();
        KickServerRefreshIfAuthed();
        if (previewCamera != null) previewCamera.enabled = true;
        RefreshCharacterScreen();
        selectedStatIndex = 0;
        RefreshStatHighlight();
        if (charStatNameTexts[0] != null) MoveArrowTo(charStatNameTexts[0].GetComponent<RectTransform>());
    }

    void OnHowToPlayClicked()
    {
        HideAll();
        howToPlayPanel.SetActive(true);
        SelectHowToPlayTab(0);
        SelectButton(howToPlayButtons);
    }

    /// <summary>
    /// Returns to the hub, dropping pending stat points and resetting currentButtonIndex so gamepad
    /// selection starts at the first hub button.
    /// </summary>
    void OnBackClicked()
    {
        if (PlayerStats.Instance != null) PlayerStats.Instance.ResetPending();
        HideAll();
        hubPanel.SetActive(true);
        RefreshHub();
        currentButtonIndex = 0;
        SelectButton(hubButtons, 0);
    }

    /// <summary>
    /// Choosing a checkpoint opens the boss prompt for that wave instead of starting a run
    /// directly.
    /// </summary>
    void OnCheckpointSelected(int wave)
    {
        ShowBossPrompt(wave);
    }

    /// <summary>
    /// Layout positions are anchor fractions of the panel (0 to 1), so the panel scales with the
    /// parent rect.
    /// </summary>
    void BuildHowToPlayPanel(Transform parent)
    {
        howToPlayPanel = MakePanel("HowToPlayPanel", parent);

        // Title
        MakeText("HTPTitle", howToPlayPanel.transform, 0.20f, 0.90f, 0.80f, 0.97f, "HOW TO PLAY", 40, TextAnchor.MiddleCenter,
            new Color(0.3f, 0.9f, 1f)).fontStyle = FontStyle.Bold;

        // 7 tabs
        float tabY = 0.84f;
        float tabHeight = 0.05f;
        float tabWidth = 0.115f;
        float tabGap = 0.010f;
        // With 7 tabs, total width is 7 × 0.115 + 6 × 0.010 = 0.865, so tabStartX = 0.5 − 0.4325 =
        // 0.0675. Tab i then starts at 0.0675 + i × 0.125, and the last tab spans 0.8175–0.9325,
        // centred on the panel.
        float totalTabsWidth = 7f * tabWidth + 6f * tabGap;
        float tabStartX = 0.5f - totalTabsWidth / 2f;

        for (int i = 0; i < HTP_TAB_COUNT; i++)
        {
            // Copies the loop counter so each click lambda captures its own tab index, not the
            // final value of i.
            int tabIndex = i;
            float xMin = tabStartX + i * (tabWidth + tabGap);
            var tabGo = MakeButton($"HTPTab_{i}", howToPlayPanel.transform,
                xMin, tabY, xMin + tabWidth, tabY + tabHeight,
                htpTabNames[i], htpTabInactiveColor, () => SelectHowToPlayTab(tabIndex), 20);
            htpTabBgs[i] = tabGo.GetComponent<Image>();
            var tabText = tabGo.GetComponentInChildren<Text>();
            // Sets the label size directly to 14 after creation, replacing the scaled size
            // MakeButton applied.
            if (tabText != null) tabText.fontSize = 14;
        }

        // Scrollable content area
        var scrollGo = new GameObject("HTPScrollView", typeof(RectTransform));
        scrollGo.transform.SetParent(howToPlayPanel.transform, false);
        var scrollRT = scrollGo.GetComponent<RectTransform>();
        scrollRT.anchorMin = new Vector2(0.05f, 0.13f);
        scrollRT.anchorMax = new Vector2(0.95f, 0.82f);
        scrollRT.offsetMin = Vector2.zero;
        scrollRT.offsetMax = Vector2.zero;

        var viewportGo = new GameObject("Viewport", typeof(RectTransform), typeof(Image), typeof(Mask));
        viewportGo.transform.SetParent(scrollGo.transform, false);
        var vpRT = viewportGo.GetComponent<RectTransform>();
        vpRT.anchorMin = Vector2.zero; vpRT.anchorMax = Vector2.one;
        vpRT.offsetMin = Vector2.zero; vpRT.offsetMax = Vector2.zero;
        // Mask clips children to this Image. showMaskGraphic false keeps the image itself from
        // drawing, so only the clipping remains.
        viewportGo.GetComponent<Image>().color = new Color(0, 0, 0, 0.01f);
        viewportGo.GetComponent<Mask>().showMaskGraphic = false;

        var contentGo = new GameObject("Content", typeof(RectTransform));
        contentGo.transform.SetParent(viewportGo.transform, false);
        var contentRT = contentGo.GetComponent<RectTransform>();
        // Content is anchored across the top with a top pivot, so it grows downward from the
        // viewport's top edge; its starting height of 0 is replaced by the size fitter.
        contentRT.anchorMin = new Vector2(0f, 1f); contentRT.anchorMax = new Vector2(1f, 1f);
        contentRT.pivot = new Vector2(0.5f, 1f); contentRT.sizeDelta = new Vector2(0f, 0f);

        var vlg = contentGo.AddComponent<VerticalLayoutGroup>();
        vlg.childForceExpandWidth = true; vlg.childForceExpandHeight = false;
        vlg.childControlWidth = true; vlg.childControlHeight = true;
        vlg.padding = new RectOffset(20, 20, 10, 10);

        // Sizes the content height to the layout group's preferred height, which gives the
        // ScrollRect the scrollable extent of the text.
        var csf = contentGo.AddComponent<ContentSizeFitter>();
        csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

        // Content text
        var textGo = new GameObject("HTPText", typeof(RectTransform), typeof(Text), typeof(ContentSizeFitter));
        textGo.transform.SetParent(contentGo.transform, false);
        var trt = textGo.GetComponent<RectTransform>();
        trt.anchorMin = new Vector2(0f, 1f); trt.anchorMax = new Vector2(1f, 1f);
        trt.pivot = new Vector2(0.5f, 1f);

        htpContentText = textGo.GetComponent<Text>();
        htpContentText.text = "";
        htpContentText.font = uiFont;
        htpContentText.fontSize = 26;
        htpContentText.alignment = TextAnchor.UpperLeft;
        htpContentText.color = Color.white;
        htpContentText.lineSpacing = 1.25f;
        htpContentText.horizontalOverflow = HorizontalWrapMode.Wrap;
        // Vertical overflow lets long tab text extend downward instead of being cut off; the
        // text's own fitter then grows its height to match.
        htpContentText.verticalOverflow = VerticalWrapMode.Overflow;
        htpContentText.raycastTarget = false;

        var tcsf = textGo.GetComponent<ContentSizeFitter>();
        tcsf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        tcsf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        htpScrollRect = scrollGo.AddComponent<ScrollRect>();
        htpScrollRect.viewport = vpRT;
        htpScrollRect.content = contentRT;
        htpScrollRect.horizontal = false;
        htpScrollRect.vertical = true;
        // Clamped movement stops scrolling past the content edges without elastic bounce.
        htpScrollRect.movementType = ScrollRect.MovementType.Clamped;
        htpScrollRect.scrollSensitivity = 30f;

        // BACK Button
        howToPlayButtons.Add(MakeButton("HTPBackBtn", howToPlayPanel.transform, 0.35f, 0.04f, 0.65f, 0.11f,
            "BACK", new Color(0.3f, 0.3f, 0.3f), OnBackClicked, 20).GetComponent<Button>());

        // Fills the text and tab colours at build time, so the panel is ready before it is first
        // shown.
        SelectHowToPlayTab(0);
    }

    /// <summary>
    /// Clamps the index to 0–6, swaps in that tab's text, and jumps the scroll to the top
    /// (normalized position 1 is the top). It then colours only the active tab with the highlight
    /// colour.
    /// </summary>
    void SelectHowToPlayTab(int index)
    {
        htpActiveTab = Mathf.Clamp(index, 0, 6);
        if (htpContentText != null)
            htpContentText.text = htpTabContent[htpActiveTab];

        if (htpScrollRect != null)
            htpScrollRect.verticalNormalizedPosition = 1f;

        for (int i = 0; i < HTP_TAB_COUNT; i++)
        {
            if (htpTabBgs[i] != null)
                htpTabBgs[i].color = (i == htpActiveTab) ? htpTabActiveColor : htpTabInactiveColor;
        }
    }

    /// <summary>
    /// Does nothing while the menu is hidden. Step order matters: a cancel that closes the quantity
    /// selector returns early, skipping tab, stat and preview handling for that frame.
    /// </summary>
    void Update()
    {
        if (!isShowing) return;
        TickQuestsToast();
        TickStatGemOverlay();
        UpdateWarningCountdown();

        // Refresh restock counter every frame
        if (shopPanel != null && shopPanel.activeSelf) UpdateRestockDisplay();

        // Orby card rainbow cycle — slow hue shift on the card's outline
        if (shopPanel != null && shopPanel.activeSelf
            && itemCardOutlines[7] != null && shopInventory[7].type == ShopItemType.Orby) {
            // Hue advances 0.4 per real second and wraps at 1, so one full rainbow cycle takes 2.5
            // s; unscaled time keeps it cycling when timeScale is 0.
            float hue = Mathf.Repeat(Time.unscaledTime * 0.4f, 1f);
            itemCardOutlines[7].effectColor = Color.HSVToRGB(hue, 0.8f, 1f);
        }

        float vertInput = GameInputManager.Instance != null ? GameInputManager.Instance.NavigateVertical : 0f;

        // Half-deflection threshold with a 0.2 s repeat delay. The character panel is excluded
        // because its stat navigation below reads the same axis.
        if (!characterPanel.activeSelf && Mathf.Abs(vertInput) > 0.5f && Time.unscaledTime > lastNavTime + 0.2f)
        {
            lastNavTime = Time.unscaledTime;
            var activeList = GetActiveButtonList();
            if (activeList != null && activeList.Count > 0)
            {
                // Up moves back and wraps to the end. For example, with 4 buttons at index 0, (0 −
                // 1 + 4) % 4 = 3.
                if (vertInput > 0)
                    currentButtonIndex = (currentButtonIndex - 1 + activeList.Count) % activeList.Count;
                else
                    currentButtonIndex = (currentButtonIndex + 1) % activeList.Count;

                MoveArrowTo(activeList[currentButtonIndex]);
                SFXManager.Instance?.Play(SFXType.UIDecline, 0.4f);
            }
        }

        if (GameInputManager.Instance != null && GameInputManager.Instance.GamepadSubmitPressed)
        {
            if (characterPanel.activeSelf)
            {
                // Apply / Back buttons in the character panel
                if (selectedStatIndex == 8 && PlayerStats.Instance != null && PlayerStats.Instance.pendingPointsUsed > 0)
                {
                    OnApplyStatsClicked();
                }
                else if (selectedStatIndex == 9)
                {
                    OnBackClicked();
                }
            }
            else
            {
                var activeList = GetActiveButtonList();
                // Bounds-checks because the active list depends on which panel or overlay is open
                // and may be shorter than the stored index.
                if (activeList != null && currentButtonIndex < activeList.Count)
                {
                    var btn = activeList[currentButtonIndex];
                    if (btn != null)
                    {
                        SFXManager.Instance?.Play(SFXType.UIHover, 0.5f);
                        btn.onClick.Invoke();
                    }
                }
            }
        }

        if (GameInputManager.Instance != null && GameInputManager.Instance.GamepadCancelPressed)
        {
            // Cancel acts only on sub-panels; on the hub it does nothing. An open quantity
            // selector takes priority and consumes the press.
            if (characterPanel.activeSelf || checkpointPanel.activeSelf || shopPanel.activeSelf || (howToPlayPanel != null && howToPlayPanel.activeSelf))
            {
                if (quantitySelectorOverlay != null && quantitySelectorOverlay.activeSelf)
                {
                    OnQuantityCancel();
                    return;
                }

                if (characterPanel.activeSelf && PlayerStats.Instance != null)
                {
                    PlayerStats.Instance.ResetPending();
                }
                OnBackClicked();
            }
        }

        // Stat navigation in character panel
        if (characterPanel.activeSelf)
        {
            float statVertInput = GameInputManager.Instance != null ? GameInputManager.Instance.NavigateVertical : 0f;
            if (Mathf.Abs(statVertInput) > 0.5f && Time.unscaledTime > lastStatNavTime + 0.2f)
            {
                lastStatNavTime = Time.unscaledTime;
                // Ten positions, 0–9. Moving up from 0 gives (0 − 1 + 10) % 10 = 9, the back
                // button; moving down from 9 wraps to 0.
                int maxStatIndex = 9; 
                if (statVertInput > 0)
                    selectedStatIndex = (selectedStatIndex - 1 + maxStatIndex + 1) % (maxStatIndex + 1);
                else
                    selectedStatIndex = (selectedStatIndex + 1) % (maxStatIndex + 1);

                RefreshStatHighlight();

                // Indices 0–7 point the arrow at a stat name, 8 at the apply button and 9 at the
                // back button.
                if (selectedStatIndex <= 7)
                {
                    var statTextRT = charStatNameTexts[selectedStatIndex].GetComponent<RectTransform>();
                    MoveArrowTo(statTextRT);
                }
                else if (selectedStatIndex == 8)
                {
                    MoveArrowTo(charApplyButton.GetComponent<RectTransform>());
                }
                else // 9
                {
                    MoveArrowTo(charBackButton);
                }
            }

            // Horizontal input (L/R) to add or remove stat points while selector sits on a stat line
            if (selectedStatIndex <= 7)
            {
                if (GameInputManager.Instance != null && GameInputManager.Instance.TabRightPressed)
                {
                    OnStatPlusClicked(selectedStatIndex);
                }
                if (GameInputManager.Instance != null && GameInputManager.Instance.TabLeftPressed)
                {
                    OnStatMinusClicked(selectedStatIndex);
                }
            }
        }

        // Tab navigation for how-to-play tabs and character tabs
        if (GameInputManager.Instance != null &&
            (GameInputManager.Instance.TabLeftPressed || GameInputManager.Instance.TabRightPressed))
        {
            // If both shoulders register in the same frame, right wins.
            bool isRight = GameInputManager.Instance.TabRightPressed;
            if (howToPlayPanel != null && howToPlayPanel.activeSelf)
            {
                // Wraps in both directions. For example, with 7 tabs and tab 0 active, left gives
                // (0 + 7 − 1) % 7 = 6.
                int nextTab = isRight
                    ? (htpActiveTab + 1) % HTP_TAB_COUNT
                    : (htpActiveTab + HTP_TAB_COUNT - 1) % HTP_TAB_COUNT;
                SelectHowToPlayTab(nextTab);
            }
            else if (characterPanel.activeSelf && selectedStatIndex > 7)
            {
                SwitchCharacterTab(!inventoryTabActive);
            }
        }

        // Right stick X rotation on preview model
        if (previewModel != null && characterPanel != null && characterPanel.activeSelf)
        {
            // 1. Right Stick (for gamepad)
            if (GameInputManager.Instance != null)
            {
                float rightStickX = GameInputManager.Instance.GamepadRightStick.x;
                // A 0.15 dead zone ignores stick drift. Full deflection turns the model 160
                // degrees per real second, independent of timeScale.
                if (Mathf.Abs(rightStickX) > 0.15f)
                {
                    previewModel.transform.Rotate(Vector3.up, -rightStickX * 160f * Time.unscaledDeltaTime, Space.Self);
                }
            }

            // 2. Pending drag rotation
            if (pendingPreviewDragX != 0f)
            {
                // Applies the accumulated drag as degrees in one rotation, then clears it so the
                // same drag is not applied again next frame.
                previewModel.transform.Rotate(Vector3.up, pendingPreviewDragX, Space.Self);
                pendingPreviewDragX = 0f;
            }
        }
    }

    // ==================== SELECTION ARROW ====================

    void MoveArrowTo(RectTransform targetRT)
    {
        if (targetRT == null)
        {
            selectionArrow.SetActive(false);
            return;
        }
        selectionArrow.SetActive(true);
        var arrowRT = selectionArrow.GetComponent<RectTransform>();
        Vector3 leftWorldPos = targetRT.TransformPoint(new Vector3(-targetRT.rect.width * 0.5f - 20f, 0f, 0f));
        arrowRT.position = leftWorldPos;
    }

    /// <summary>
    /// Button overload: hides the arrow for a null button, otherwise forwards the button's
    /// RectTransform.
    /// </summary>
    void MoveArrowTo(Button btn)
    {
        if (btn == null)
        {
            selectionArrow.SetActive(false);
            return;
        }
        MoveArrowTo(btn.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Gives each non-null button explicit up/down links that wrap. For example, with 3 buttons,
    /// button 0's up goes to 2 and button 2's down goes to 0.
    /// </summary>
    void SetupButtonNavigation(List<Button> buttons)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            if (buttons[i] == null) continue;
            var nav = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = buttons[i > 0 ? i - 1 : buttons.Count - 1],
                selectOnDown = buttons[i < buttons.Count - 1 ? i + 1 : 0]
            };
            buttons[i].navigation = nav;
        }
    }

    /// <summary>
    /// Clamps the requested index, then scans forward past null or inactive buttons without
    /// wrapping. For example, [inactive, active] from 0 lands on 1. If none are usable, the arrow
    /// is hidden and currentButtonIndex is left at Count.
    /// </summary>
    void SelectButton(List<Button> buttons, int index = 0)
    {
        if (buttons == null || buttons.Count == 0)
        {
            selectionArrow.SetActive(false);
            return;
        }

        currentButtonIndex = Mathf.Clamp(index, 0, buttons.Count - 1);
        while (currentButtonIndex < buttons.Count && (buttons[currentButtonIndex] == null || !buttons[currentButtonIndex].gameObject.activeSelf))
        {
            currentButtonIndex++;
        }
        
        if (currentButtonIndex >= buttons.Count)
        {
            selectionArrow.SetActive(false);
            return;
        }
        MoveArrowTo(buttons[currentButtonIndex]);
    }

    /// <summary>
    /// Checks modal overlays (warning, boss prompt, guild) before the main panels, so input goes to
    /// whatever sits on top. Returns null when no known panel is active, which Update treats as
    /// nothing to navigate.
    /// </summary>
    List<Button> GetActiveButtonList()
    {
        if (warningPanel != null && warningPanel.activeSelf) return confirmButtons;
        if (bossPromptPanel != null && bossPromptPanel.activeSelf) return bossPromptButtons;
        if (guildPanel != null && guildPanel.activeSelf) return guildButtons;
        if (hubPanel.activeSelf) return hubButtons;
        if (characterPanel.activeSelf) return inventoryTabActive ? inventoryButtons : characterButtons;
        if (checkpointPanel.activeSelf) return checkpointNavButtons;
        if (shopPanel.activeSelf) return shopNavButtons;
        if (howToPlayPanel != null && howToPlayPanel.activeSelf) return howToPlayButtons;
        return null;
    }

    /// <summary>
    /// Recolours the eight stat names only; when the selection is on apply or back (8 or 9), every
    /// stat shows its normal bar colour.
    /// </summary>
    void RefreshStatHighlight()
    {
        for (int i = 0; i < 8; i++)
        {
            if (charStatNameTexts[i] == null) continue;
            charStatNameTexts[i].color = (i == selectedStatIndex) ? Color.yellow : statBarColors[i];
        }
    }

    // ==================== UI BUILDERS ====================

    GameObject MakePanel(string name, Transform parent)
    {
        // Full-stretch, opaque black panel that fills its parent.
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var rt = go.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        var bg = go.AddComponent<Image>();
        bg.color = new Color(0, 0, 0, 1f);
        return go;
    }

    Text MakeText(string name, Transform parent, float xMin, float yMin, float xMax, float yMax,
        string text, int fontSize, TextAnchor align, Color color)
    {
        // Zero offsets make the rect exactly match the anchor fractions. The font size goes
        // through ScaledFont, and a 1, −1 black outline serves as a drop shadow.
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var rt = go.AddComponent<RectTransform>();
        rt.anchorMin = new Vector2(xMin, yMin);
        rt.anchorMax = new Vector2(xMax, yMax);
        rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        var t = go.AddComponent<Text>();
        t.font = uiFont; t.fontSize = ScaledFont(fontSize); t.text = text; t.color = color;
        t.alignment = align;
        var shadow = go.AddComponent<Outline>();
        shadow.effectColor = Color.black;
        shadow.effectDistance = new Vector2(1f, -1f);
        return t;
    }

    GameObject MakeButton(string name, Transform parent, float xMin, float yMin, float xMax, float yMax,
        string label, Color bgColor, UnityEngine.Events.UnityAction onClick, int fontSize = 20)
    {
        // Passes the shared font and a scaled font size to UITheme.MakeButton, so screen buttons
        // match the rest of the theme.
        return UITheme.MakeButton(name, parent, new Vector2(xMin, yMin), new Vector2(xMax, yMax),
            label, bgColor, onClick, uiFont, ScaledFont(fontSize));
    }

    // ==================== GUILD SYNC OVERLAY ====================

    void BuildSyncOverlay(Transform parent)
    {
        // Builds a full-screen, half-dark overlay whose raycast target blocks clicks on the menu
        // while it is visible; it starts hidden.
        syncOverlay = new GameObject("GuildSyncOverlay");
        syncOverlay.transform.SetParent(parent, false);
        var rt = syncOverlay.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;

        var bg = syncOverlay.AddComponent<Image>();
        bg.color = new Color(0f, 0f, 0f, 0.55f);
        bg.raycastTarget = true;

        // Centered label.
        syncOverlayText = MakeText("SyncLabel", syncOverlay.transform,
            0.10f, 0.44f, 0.90f, 0.56f,
            "SYNCING WITH GUILD…", 36, TextAnchor.MiddleCenter,
            new Color(0.85f, 0.95f, 1f));
        syncOverlayText.fontStyle = FontStyle.Bold;

        syncOverlay.SetActive(false);
    }

    IEnumerator SyncPollLoop()
    {
        // Waits one real-time interval per pass and rechecks isShowing after the wait, so no sync
        // fires once the menu has closed. On exit it clears syncPollCoroutine so the field no
        // longer refers to a finished loop.
        while (isShowing)
        {
            yield return new WaitForSecondsRealtime(SYNC_POLL_INTERVAL);
            if (!isShowing) break;
            TriggerSync(showOverlay: false); // silent background poll
        }
        syncPollCoroutine = null;
    }

    /// <summary>Run a single progression GET, silently reconcile, and decide whether
    /// the overlay should be shown. Skips the network entirely when unauthenticated.</summary>
    async void TriggerSync(bool showOverlay)
    {
        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated)
            return;

        // Captures the local balance before the fetch so the comparison below is against the
        // pre-sync value.
        long localMc = MetaProgression.Instance != null ? MetaProgression.Instance.permanentCores : 0;

        if (showOverlay && syncOverlay != null) syncOverlay.SetActive(true);
        syncLastPollAt = Time.unscaledTime;

        SupabaseClient.ProgressionResult prog = null;
        // Any exception leaves prog null, which skips reconciliation and hides the overlay at the
        // end.
        try { prog = await SupabaseClient.GetProgressionAsync(); } catch (System.Exception) { }

        if (prog != null && MetaProgression.Instance != null)
        {
            // Counts as recovered only when the server balance is lower than local, for example
            // server 80 against local 100. The server data is applied either way.
            bool recovered = prog.total_mc_balance < localMc;
            MetaProgression.Instance.OverrideFromServer(prog);
            RefreshHub();

            // Only show reconciliation text if we actually had to recover.
            if (recovered && syncOverlay != null)
            {
                syncOverlay.SetActive(true);
                if (syncOverlayText != null) syncOverlayText.text = "GUILD RECONCILED";
                // Shows "GUILD RECONCILED" for 0.9 s, then a coroutine hides the overlay and
                // restores its label; the return skips the immediate hide below.
                StartCoroutine(HideSyncOverlayAfter(0.9f));
                return;
            }
        }

        // Reached on fetch failure, on a missing MetaProgression, or when no recovery was needed.
        if (syncOverlay != null) syncOverlay.SetActive(false);
    }

    IEnumerator HideSyncOverlayAfter(float seconds)
    {
        // Hides the overlay after the delay and resets the label, so the next manual sync shows
        // the syncing text again.
        yield return new WaitForSecondsRealtime(seconds);
        if (syncOverlay != null) syncOverlay.SetActive(false);
        if (syncOverlayText != null) syncOverlayText.text = "SYNCING WITH GUILD…";
    }
}
