/*
 * Drives the main menu's character screen. It builds an off-screen 3D preview of the player model,
 * which is rendered into a RenderTexture shown in a UI display. It fills the per-stat bars,
 * buttons and labels from PlayerStats, and it lays out the unlocks view with a boss-wave grid and
 * a row of skin cards. SetupCharacterPreview must run before CreatePreviewModel and
 * FramePreviewCamera, because it creates the previewRoot and previewCamera they use. Stat edits
 * are held as pending points in PlayerStats and redrawn by RefreshCharacterScreen after each
 * change; on apply they are committed locally and then sent to the server without waiting. Skin
 * ownership is read from MetaProgression, and an unowned skin sends the player to the store.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public partial class MainMenuUI : MonoBehaviour
{
    // ── SLOT UNLOCK LOGIC (level-gated) ───────────────────────
    bool GetPerkSlotUnlocked(int index)
    {
        // When PlayerStats is missing, two slots are assumed, so only indices 0 and 1 count as
        // unlocked.
        int maxPerkSlots = PlayerStats.Instance != null ? PlayerStats.Instance.GetMaxPerkSlots() : 2;
        return index < maxPerkSlots;
    }

    /// <summary>
    /// Unlocked slots show a dash; locked ones show a cross over their unlock level. For example,
    /// index 4 gives 15 + (4 - 2) * 10 = Lv35 and index 3 gives Lv25.
    /// </summary>
    string GetPerkSlotLabel(int index)
    {
        if (GetPerkSlotUnlocked(index)) return "-";
        int unlockLevel;
        if (index == 2) unlockLevel = 15;
        else unlockLevel = 15 + (index - 2) * 10;
        return $"×\nLv{unlockLevel}";
    }

    /// <summary>
    /// The colour only depends on whether the slot is unlocked, so it follows the same level gate
    /// as the label.
    /// </summary>
    Color GetPerkSlotColor(int index)
    {
        if (GetPerkSlotUnlocked(index)) return new Color(0.60f, 0.30f, 0.80f);
        return new Color(0.30f, 0.10f, 0.10f);
    }

    string GetItemSlotLabel(int index)
    {
        // Only item slot 0 is usable; every other index is drawn as a locked "Soon" slot, whatever
        // the player's level.
        return index == 0 ? "EMPTY" : "×\nSoon";
    }

    Color GetItemSlotColor(int index)
    {
        return index == 0 ? new Color(0.40f, 0.60f, 0.30f) : new Color(0.30f, 0.10f, 0.10f);
    }

    /// <summary>
    /// Maps the UI row index 0–7 to a total stat, and returns 0 for any other index. The same index
    /// is cast to StatType for pending lookups and the click handlers, so this case order must
    /// match StatType's order for bars and pending points to line up.
    /// </summary>
    int GetCharStatTotal(PlayerStats ps, int i)
    {
        switch (i)
        {
            case 0: return ps.TotalSTR;
            case 1: return ps.TotalVIT;
            case 2: return ps.TotalSPD;
            case 3: return ps.TotalDEX;
            case 4: return ps.TotalINT;
            case 5: return ps.TotalDEF;
            case 6: return ps.TotalEVA;
            case 7: return ps.TotalFAVOR;
            default: return 0;
        }
    }

    /// <summary>
    /// Builds the whole preview rig once: the render target, the hidden root, the model, the camera
    /// and two lights. It must run before any skin-change rebuild, because CreatePreviewModel and
    /// FramePreviewCamera both rely on previewRoot and previewCamera existing.
    /// </summary>
    void SetupCharacterPreview()
    {
        // Create RenderTexture for the preview
        charPreviewRT = new RenderTexture(512, 512, 24, RenderTextureFormat.ARGB32);
        // Create allocates the GPU texture now rather than on first use, so the UI display already
        // has a valid texture when it is assigned below.
        charPreviewRT.Create();

        if (charModelDisplay != null)
            charModelDisplay.texture = charPreviewRT;

        // Hidden world position, far away from the scene
        previewRoot = new GameObject("CharPreviewRoot");
        // The model, camera and lights are all parented to this root, so moving it moves the whole
        // rig together and keeps local offsets meaningful.
        previewRoot.transform.position = new Vector3(0f, -500f, 0f);

        // Create appropriate model
        CreatePreviewModel();

        // Create preview camera
        GameObject camGo = new GameObject("PreviewCamera");
        camGo.transform.SetParent(previewRoot.transform, false);
        previewCamera = camGo.AddComponent<Camera>();

        // Configure camera
        previewCamera.targetTexture = charPreviewRT;
        previewCamera.clearFlags = CameraClearFlags.SolidColor;
        previewCamera.backgroundColor = new Color(0f, 0f, 0f, 1f);
        previewCamera.cullingMask = ~0;  // Show everything
        previewCamera.nearClipPlane = 0.1f;
        previewCamera.farClipPlane = 20f;
        previewCamera.depth = -10f;
        previewCamera.enabled = false;  // Disable auto-rendering
        previewCamera.aspect = 1f;

        // URP stores its per-camera settings in this extra component; it is fetched or added so
        // that post-processing and shadows can be turned off for the preview.
        var camData = camGo.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>();
        if (camData == null)
            camData = camGo.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>();
        camData.renderType = UnityEngine.Rendering.Universal.CameraRenderType.Base;
        camData.renderPostProcessing = false;
        camData.renderShadows = false;  // DISABLE shadows completely

        // Position camera — framed by FramePreviewCamera so it fits the model.
        camGo.transform.localRotation = Quaternion.identity;
        // Framing happens after the model exists, because the fit is computed from the model's
        // renderer bounds.
        FramePreviewCamera();

        // Add lights
        GameObject lightGo = new GameObject("PreviewLight");
        lightGo.transform.SetParent(previewRoot.transform, false);
        // The directional light's direction comes only from its rotation; the local position just
        // places the object inside the rig.
        lightGo.transform.localPosition = new Vector3(2f, 4f, -3f);
        lightGo.transform.localRotation = Quaternion.Euler(40f, -30f, 0f);
        Light light = lightGo.AddComponent<Light>();
        light.type = LightType.Directional;
        light.color = new Color(1f, 0.95f, 0.9f);
        light.intensity = 1.2f;

        // Fill light (opposite side)
        GameObject fillGo = new GameObject("PreviewFillLight");
        fillGo.transform.SetParent(previewRoot.transform, false);
        fillGo.transform.localPosition = new Vector3(-2f, 2f, -2f);
        fillGo.transform.localRotation = Quaternion.Euler(20f, 150f, 0f);
        Light fill = fillGo.AddComponent<Light>();
        fill.type = LightType.Directional;
        fill.color = new Color(0.6f, 0.7f, 1f);
        fill.intensity = 0.5f;
    }

    /// <summary>
    /// Frame the preview camera around the current preview model, using its combined Renderer-bounds
    /// centre and simple silhouette fit at the configured distance/rotation.
    /// </summary>
    void FramePreviewCamera()
    {
        // Without a camera there is nothing to frame, which is the case if SetupCharacterPreview
        // has not run yet.
        if (previewCamera == null) return;

        // The renderers are collected from the whole model hierarchy, so both an instantiated
        // prefab and the copied player pieces are measured the same way.
        Renderer[] renderers = previewModel != null ? previewModel.GetComponentsInChildren<Renderer>() : new Renderer[0];
        if (renderers.Length == 0)
        {
            // No renderers — fall back to the raw offset approach:
            // the offset is added to the root's pivot in root-local space so rotation stays sensible.
            previewCamera.transform.localPosition = previewCamOffset;
            previewCamera.transform.localRotation = Quaternion.Euler(previewCamRotation);
            previewCamera.fieldOfView = previewCamFOV > 0f ? previewCamFOV : 30f;
            return;
        }

        // Combine all renderer bounds
        Bounds b = renderers[0].bounds;
        // Renderer bounds are world-space boxes, so the combined box covers every visible piece,
        // including the pieces that hang below the pivot.
        for (int i = 1; i < renderers.Length; i++) b.Encapsulate(renderers[i].bounds);

        // Convert to preview root-local space.
        Vector3 localCenter = previewRoot.transform.InverseTransformPoint(b.center);

        // The camera is placed relative to the model's visual centre rather than its pivot, so the
        // configured offset stays the same however the mesh is centred.
        previewCamera.transform.localPosition = localCenter + previewCamOffset;
        previewCamera.transform.localRotation = Quaternion.Euler(previewCamRotation);

        if (previewCamFOV > 0f)
        {
            previewCamera.fieldOfView = previewCamFOV;
            return;
        }

        // Auto-fit: open the lens just enough for the model's silhouette at the configured distance.
        float distance = Mathf.Abs(previewCamOffset.z);
        // The 1.2 factor leaves a 20% margin around the silhouette. The larger half-extent is used
        // because the camera aspect is fixed at 1. For example, extents of (0.5, 1) at distance 3
        // give halfSize 1.2 and a field of view of 2·atan(1.2/3) ≈ 43.6°, which lies inside the
        // 10–60° clamp.
        float halfHeight = b.extents.y * 1.2f;
        float halfWidth = b.extents.x * 1.2f;
        float halfSize = Mathf.Max(halfHeight, halfWidth);
        float fitFov = 2f * Mathf.Atan2(halfSize, distance) * Mathf.Rad2Deg;
        previewCamera.fieldOfView = Mathf.Clamp(fitFov, 10f, 60f);
    }

    /// <summary>
    /// Preview model — uses the current skin's model prefab when available, otherwise copies of the
    /// live player's visual pieces, otherwise a neutral placeholder.
    /// </summary>
    void CreatePreviewModel()
    {
        // A fresh container is made on every call, so callers must destroy the previous
        // previewModel first; HandlePreviewSkinChanged and OnSkinButtonClicked do this.
        previewModel = new GameObject("PreviewModel");
        previewModel.transform.SetParent(previewRoot.transform, false);
        previewModel.transform.localPosition = Vector3.zero;
        // The container is turned 180° about Y relative to the root, and every spawned visual
        // inherits that turn.
        previewModel.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

        bool spawned = false;

        // Sources are tried in order: the skin prefab, then copies of the tagged live player, then
        // a placeholder cylinder. The spawned flag records whether either of the first two
        // produced anything.
        CharacterSkinDef currentSkin = CharacterSkinManager.Instance != null ? CharacterSkinManager.Instance.CurrentSkin : null;

        // Use modelPrefab first
        if (currentSkin != null && currentSkin.modelPrefab != null)
        {
            // Instantiating with a parent puts the model under the rotated container, and its pose
            // is then reset to sit exactly at the container's origin.
            GameObject model = Instantiate(currentSkin.modelPrefab, previewModel.transform);
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;

            // Strip gameplay/physics — keep only the visual assembly for the camera.
            foreach (var col in model.GetComponentsInChildren<Collider>())
                Destroy(col);
            foreach (var rb in model.GetComponentsInChildren<Rigidbody>())
                Destroy(rb);

            // Copy Animator setup from skin
            foreach (var anim in model.GetComponentsInChildren<Animator>())
            {
                // Copy controller and avatar from CharacterSkinDef
                anim.applyRootMotion = false;
                // Each Animator takes the skin's controller and avatar only when the skin defines
                // them; otherwise it keeps what the prefab has.
                if (currentSkin.controller != null)
                    anim.runtimeAnimatorController = currentSkin.controller;
                if (currentSkin.avatarOverride != null)
                    anim.avatar = currentSkin.avatarOverride;
                anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                // Unscaled time keeps the preview animating even when the game's timeScale is
                // zero, for example while a menu pauses play.
                anim.updateMode = AnimatorUpdateMode.UnscaledTime;
                anim.enabled = true;  // MUST be enabled to update
            }

            // Keep skinned meshes updating even when off screen
            foreach (var skinnedMesh in model.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                // The preview sits far from the main camera, so without this setting the skinned
                // meshes could stop updating their pose and bounds.
                skinnedMesh.updateWhenOffscreen = true;
            }

            spawned = true;
        }
        else if (GameObject.FindGameObjectWithTag("Player") != null)
        {
            // Fallback: copy the live player's visual pieces minus gameplay scripts.
            GameObject livePlayer = GameObject.FindGameObjectWithTag("Player");
            // FindGameObjectWithTag runs again here, after the check in the condition, to get the
            // reference.
            foreach (var r in livePlayer.GetComponentsInChildren<Renderer>())
            {
                // Skinned meshes are skipped, so this path copies only the rigid renderers. If the
                // player has only skinned renderers, spawned stays false and the placeholder is
                // used.
                if (r is SkinnedMeshRenderer) continue;
                GameObject copy = Instantiate(r.gameObject);
                copy.transform.SetParent(previewModel.transform, false);
                // Each copy is given its pose relative to the live player's root, so the pieces
                // reassemble in the same arrangement under the preview container.
                copy.transform.localPosition = livePlayer.transform.InverseTransformPoint(r.transform.position);
                copy.transform.localRotation = Quaternion.Inverse(livePlayer.transform.rotation) * r.transform.rotation;
                copy.transform.localScale = r.transform.lossyScale;
                foreach (var col in copy.GetComponentsInChildren<Collider>()) Destroy(col);
                foreach (var mb in copy.GetComponentsInChildren<MonoBehaviour>()) Destroy(mb);
                spawned = true;
            }
        }

        // This also covers the case where a tagged player exists but none of its renderers
        // qualified.
        if (!spawned)
        {
            // Last resort: neutral silver cylinder placeholder.
            GameObject placeholder = UIHelper.CreatePrimitive(PrimitiveType.Cylinder);
            placeholder.name = "FallbackCylinder";
            placeholder.transform.SetParent(previewModel.transform, false);
            placeholder.transform.localPosition = Vector3.zero;
            Collider col = placeholder.GetComponent<Collider>();
            if (col != null) Destroy(col);
            Renderer rend = placeholder.GetComponent<Renderer>();
            if (rend != null)
            {
                // The placeholder falls back to a legacy unlit shader when the URP one cannot be
                // found. If neither is found, the primitive keeps its default material and only
                // the base colour is set.
                Shader sh = Shader.Find("Universal Render Pipeline/Unlit");
                if (sh == null) sh = Shader.Find("Unlit/Color");
                if (sh != null) rend.material = new Material(sh);
                MaterialHelper.SetBaseColor(rend, new Color(0.85f, 0.85f, 0.90f));
            }
        }
    }

    /// <summary>
    /// Recomputes every visual on the character screen from PlayerStats, so it is called after any
    /// stat change. It returns early if PlayerStats is missing.
    /// </summary>
    void RefreshCharacterScreen()
    {
        if (PlayerStats.Instance == null) return;

        // Points still spendable are the unspent points minus those already placed as pending. For
        // example, 5 unspent with 2 pending leaves 3.
        int totalAvailable = PlayerStats.Instance.unspentStatPoints - PlayerStats.Instance.pendingPointsUsed;
        float statAverage = 0f;

        for (int i = 0; i < 8; i++)
        {
            int total = GetCharStatTotal(PlayerStats.Instance, i);
            // Stats are drawn on a 0–100 scale. A total of 45 gives 0.45, which fills the orange
            // bar to 45% of its width.
            float normalized = total / 100f;
            statAverage += normalized;

            // ── GLOW BAR: Stretch orange fill based on total stat value ──
            if (charStatBarFills[i] != null)
            {
                RectTransform fillRT = charStatBarFills[i].GetComponent<RectTransform>();
                // The bar width is driven through its right anchor, so the fill stretches with the
                // parent and needs no size calculation.
                fillRT.anchorMax = new Vector2(Mathf.Clamp01(normalized), 1f);
            }

            // ── PENDING APPEND: Lavender fill after orange glow ──
            StatType statType = (StatType)i;
            int pending = PlayerStats.Instance.GetPendingStat(statType);
            if (charStatPendingFills[i] != null)
            {
                RectTransform pendingRT = charStatPendingFills[i].GetComponent<RectTransform>();
                if (pending > 0)
                {
                    // The pending segment starts where the committed fill ends. For example, a
                    // total of 45 with 10 pending spans 0.45 to 0.55, and both ends are clamped to
                    // the bar.
                    float pendingNorm = Mathf.Clamp01((total + pending) / 100f);
                    pendingRT.anchorMin = new Vector2(Mathf.Clamp01(normalized), 0f);
                    pendingRT.anchorMax = new Vector2(pendingNorm, 1f);
                }
                else
                {
                    // A zero-width anchor range hides the segment without deactivating its object.
                    pendingRT.anchorMin = Vector2.zero;
                    pendingRT.anchorMax = new Vector2(0f, 1f);  // Hidden
                }
            }

            // ── STAT NUMBER ──
            if (charStatLevelTexts[i] != null)
            {
                // Show actual stat value out of 100
                if (total >= PlayerStats.MAX_STAT_POINTS)
                    charStatLevelTexts[i].text = "MAX";
                else
                    charStatLevelTexts[i].text = total.ToString();
            }

            // ── + BUTTON: visible when points are available or pending, interactable only when available ──
            if (charStatPlusButtons[i] != null)
            {
                // The plus button stays visible when only pending points remain, so the row keeps
                // its layout, but it cannot be clicked until points are available again.
                charStatPlusButtons[i].gameObject.SetActive(totalAvailable > 0 || pending > 0);
                charStatPlusButtons[i].interactable = totalAvailable > 0;
            }
            // Minus button only when pending points exist
            if (charStatMinusButtons[i] != null)
            {
                charStatMinusButtons[i].gameObject.SetActive(pending > 0);
                charStatMinusButtons[i].interactable = pending > 0;
            }
        }

        // The average of the eight normalized totals is used below as the interpolation factor for
        // the glow colour.
        statAverage /= 8f;

        // ── Pending text: "+X point(s) pending" ──
        int pendingCount = PlayerStats.Instance.pendingPointsUsed;
        // The plural is chosen by the count, so 1 gives "+1 point pending" and 3 gives "+3 points
        // pending".
        if (pendingCount > 0)
        {
            charPendingText.text = $"+{pendingCount} point{(pendingCount > 1 ? "s" : "")} pending";
            charPendingText.color = new Color(1f, 1f, 0.3f);
        }
        else charPendingText.text = "";

        // ── Apply button: Only clickable when pending points > 0 ──
        if (charApplyButton != null)
            charApplyButton.interactable = pendingCount > 0;

        // ── Figure glow: Lerp gray→orange based on average stat value ──
        Color grayBase = new Color(0.3f, 0.3f, 0.4f);
        Color orangeMax = new Color(1f, 0.85f, 0.2f);
        // Color.Lerp clamps its factor to 0–1, so an average stat of 0.5 gives the midpoint
        // between the gray and the orange.
        Color glowColor = Color.Lerp(grayBase, orangeMax, statAverage);

        if (charModelDisplay != null)
        {
            // Tint the 3D preview toward gold as the average stat value increases
            Color tint = Color.Lerp(Color.white, glowColor, 0.2f);
            charModelDisplay.color = tint;
        }
        if (charGlow != null)
        {
            // The glow's alpha rises with the average stat; an average of 0.5 gives 0.2 + 0.15 =
            // 0.35.
            charGlow.color = new Color(glowColor.r, glowColor.g, glowColor.b, 0.2f + statAverage * 0.3f);
        }

        // ── POINTS LEFT ──
        int unspent = PlayerStats.Instance.unspentStatPoints;
        // The count shows the raw unspent points, not the total minus pending, so it does not drop
        // while points sit pending.
        if (charPointsText != null) charPointsText.text = "STAT POINTS";
        if (charPointsCountText != null)
        {
            charPointsCountText.text = $"{unspent}";
            charPointsCountText.color = unspent > 0 ? new Color(0.5f, 1f, 0.5f) : new Color(0.5f, 0.5f, 0.5f);
        } if (charPointsText != null)
        {
            charPointsText.color = unspent > 0 ? new Color(0.5f, 1f, 0.5f) : new Color(0.5f, 0.5f, 0.5f);
        } // ── Career identity stats (lifetime bests) ──
        // The lifetime career numbers come from MetaProgression; the N0 format adds thousands
        // separators to the kill count.
        if (charIdentityText != null && MetaProgression.Instance != null)
        {
            int wave = MetaProgression.Instance.highestWaveReached;
            int kills = MetaProgression.Instance.lifetimeEnemiesKilled;
            int credLv = MetaProgression.Instance.creditedLevel;
            charIdentityText.text = string.Format(
                "Highest Wave: {0}   |   Enemies Defeated: {1:N0}   |   Credited Lv: {2}",
                wave, kills, credLv);
        }

        // Refresh the stat-block highlight for the current stat.
        RefreshStatHighlight();

        // Refresh inventory if inventory tab is active
        if (inventoryTabActive) RefreshInventoryView();
    }

    void OnStatPlusClicked(int charIndex)
    {
        // Indices outside the eight stat rows are ignored before the cast to StatType.
        if (charIndex < 0 || charIndex >= 8) return;
        StatType st = (StatType)charIndex;
        if (PlayerStats.Instance != null)
        {
            // The screen is only redrawn when PlayerStats accepts the point; a refused add leaves
            // the UI unchanged.
            if (PlayerStats.Instance.AddPendingPoint(st))
            {
                RefreshCharacterScreen();
            }
        }
    }

    void OnStatMinusClicked(int charIndex)
    {
        if (charIndex < 0 || charIndex >= 8) return;
        StatType st = (StatType)charIndex;
        if (PlayerStats.Instance != null)
        {
            if (PlayerStats.Instance.RemovePendingPoint(st))
            {
                RefreshCharacterScreen();
            }
        }
    }

    void OnApplyStatsClicked()
    {
        // Commit pending points to target stats
        if (PlayerStats.Instance != null)
        {
            PlayerStats.Instance.ApplyPendingStats();
            RefreshCharacterScreen();
            // The server sync is started but not awaited, so the click handler returns straight
            // away and the local state is already applied.
            _ = SyncStatsToServerAsync();
        }
    }

    async Task SyncStatsToServerAsync()
    {
        var ps = PlayerStats.Instance;
        if (ps == null) return;
        // Only authenticated wallet sessions sync; otherwise the apply stays local.
        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated) return;
        
        // A new GUID is generated for each sync call and passed along with the stat values as a
        // reference id.
        string refId = Guid.NewGuid().ToString();
        // The full permanent stat set and the remaining unspent points are sent, not a difference,
        // so each call carries the complete current values.
        await SupabaseClient.SpendStatPointsAsync(
            ps.permanentSTR, ps.permanentVIT, ps.permanentSPD,
            ps.permanentDEX, ps.permanentINT, ps.permanentPER, ps.permanentDEF,
            ps.permanentEVA, ps.permanentFAVOR, ps.unspentStatPoints, refId);
    }

    // Preview skin changed — rebuild 3D preview
    void HandlePreviewSkinChanged(CharacterSkinDef skin)
    {
        // Rebuild preview model with new skin
        if (previewModel != null)
        {
            // Destroy takes effect at the end of the frame, but CreatePreviewModel reassigns
            // previewModel first, so the framing below measures only the new model.
            Destroy(previewModel);
        }
        CreatePreviewModel();
        FramePreviewCamera();
    }

    /// <summary>
    /// Builds the static layout of the unlocks view once, entirely with normalized anchors inside
    /// unlocksViewContainer. It keeps references to the license badge, boss cells and skins row so
    /// later code can recolour them or fill them in.
    /// </summary>
    void BuildUnlocksView()
    {
        var content = unlocksViewContainer.transform;

        // Title
        var title = MakeText("UnlocksTitle", content, 0.05f, 0.85f, 0.95f, 0.91f, "UNLOCKS", 32, TextAnchor.MiddleLeft, Color.white);
        title.fontStyle = FontStyle.Bold;

        // Subtitle hint
        MakeText("UnlocksHint", content, 0.05f, 0.81f, 0.95f, 0.85f, "Everything you have earned across runs.", 16, TextAnchor.MiddleLeft, new Color(0.65f, 0.70f, 0.80f)).fontStyle = FontStyle.Italic;

        // "ADVENTURER'S LICENSE" header. Badge below it, full width.
        MakeText("LicenseHeader", content, 0.05f, 0.74f, 0.95f, 0.79f, "ADVENTURER'S LICENSE", 20, TextAnchor.MiddleLeft, new Color(0.85f, 0.65f, 1f)).fontStyle = FontStyle.Bold;

        // The badge is a separate object, so its text can be parented to it and drawn over its
        // image.
        unlocksLicenseBadge = new GameObject("LicenseBadge");
        unlocksLicenseBadge.transform.SetParent(content, false);
        var licenseRT = unlocksLicenseBadge.AddComponent<RectTransform>();
        licenseRT.anchorMin = new Vector2(0.05f, 0.66f);
        licenseRT.anchorMax = new Vector2(0.95f, 0.74f);
        licenseRT.offsetMin = Vector2.zero;
        licenseRT.offsetMax = Vector2.zero;

        var licenseBg = unlocksLicenseBadge.AddComponent<Image>();
        licenseBg.color = UNLOCKS_LOCKED_COLOR;
        var licenseOutline = unlocksLicenseBadge.AddComponent<Outline>();
        licenseOutline.effectColor = UNLOCKS_BORDER_DIM;
        licenseOutline.effectDistance = new Vector2(2f, -2f);

        // Text renders on top of the badge image as a child of it.
        unlocksLicenseText = MakeText("LicenseText", unlocksLicenseBadge.transform, 0.02f, 0f, 0.98f, 1f, "G LICENSE — LOCKED", 22, TextAnchor.MiddleLeft, new Color(0.7f, 0.7f, 0.75f));
        unlocksLicenseText.fontStyle = FontStyle.Bold;

        // Boss Wave Milestones header (left) + summary (right)
        MakeText("BossHeader", content, 0.05f, 0.59f, 0.65f, 0.64f, "BOSS WAVE MILESTONES", 20, TextAnchor.MiddleLeft, new Color(0.85f, 0.65f, 1f)).fontStyle = FontStyle.Bold;
        // The summary starts at "0 / 40", matching the 40 cells built below, and is stored so it
        // can be rewritten later.
        unlocksBossSummary = MakeText("BossSummary", content, 0.65f, 0.59f, 0.95f, 0.64f, "0 / 40 cleared", 18, TextAnchor.MiddleRight, new Color(0.65f, 0.70f, 0.80f));

        // 5 rows × 8 cells grid below header
        unlocksBossGrid = new GameObject("BossGrid");
        unlocksBossGrid.transform.SetParent(content, false);
        var gridRT = unlocksBossGrid.AddComponent<RectTransform>();
        gridRT.anchorMin = new Vector2(0.05f, 0.20f);
        gridRT.anchorMax = new Vector2(0.95f, 0.58f);
        gridRT.offsetMin = Vector2.zero;
        gridRT.offsetMax = Vector2.zero;

        // Each cell stands for every fifth wave, from 5 to 200, in rows of eight filled top to
        // bottom.
        for (int i = 0; i < 40; i++)
        {
            int row = i / 8;
            int col = i % 8;
            int waveNum = (i + 1) * 5;

            // UI anchors grow upward, so row 0 takes the top fifth. For example, i = 9 is row 1,
            // column 1, wave 50, with x from 0.125 to 0.25 and y from 0.6 to 0.8.
            float xMin = col / 8f, xMax = (col + 1) / 8f;
            float yTopAnchor = 1f - (row + 1) / 5f, yBotAnchor = 1f - row / 5f;

            var cellGo = new GameObject($"BossCell_{waveNum}");
            cellGo.transform.SetParent(unlocksBossGrid.transform, false);
            var cellRT = cellGo.AddComponent<RectTransform>();
            // The small insets leave a gap between neighbouring cells.
            cellRT.anchorMin = new Vector2(xMin + 0.005f, yTopAnchor + 0.01f);
            cellRT.anchorMax = new Vector2(xMax - 0.005f, yBotAnchor - 0.01f);
            cellRT.offsetMin = Vector2.zero;
            cellRT.offsetMax = Vector2.zero;

            var cellBg = cellGo.AddComponent<Image>();
            cellBg.color = UNLOCKS_LOCKED_COLOR;
            var cellOutline = cellGo.AddComponent<Outline>();
            cellOutline.effectColor = UNLOCKS_BORDER_DIM;
            cellOutline.effectDistance = new Vector2(1.5f, -1.5f);

            var cellLabel = MakeText("Label", cellGo.transform, 0f, 0f, 1f, 1f, $"W{waveNum}", 14, TextAnchor.MiddleCenter, new Color(0.55f, 0.55f, 0.60f));
            cellLabel.fontStyle = FontStyle.Bold;
            cellLabel.raycastTarget = false;

            // Cells and labels are keyed by wave number rather than loop index, so callers can
            // look them up by the wave they track.
            unlocksBossCells[waveNum] = cellBg;
            unlocksBossLabels[waveNum] = cellLabel;
        }

        // Character Skins header + row of cards at the bottom
        MakeText("SkinsHeader", content, 0.05f, 0.13f, 0.95f, 0.18f, "CHARACTER SKINS", 20, TextAnchor.MiddleLeft, new Color(0.85f, 0.65f, 1f)).fontStyle = FontStyle.Bold;

        unlocksSkinsRow = new GameObject("SkinsRow");
        unlocksSkinsRow.transform.SetParent(content, false);
        var skinsRT = unlocksSkinsRow.AddComponent<RectTransform>();
        skinsRT.anchorMin = new Vector2(0.05f, 0.04f);
        skinsRT.anchorMax = new Vector2(0.95f, 0.13f);
        skinsRT.offsetMin = Vector2.zero;
        skinsRT.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Rebuilds the skin cards from scratch each time, so ownership or equip changes show up after
    /// a call.
    /// </summary>
    private void RebuildSkinsRow()
    {
        if (unlocksSkinsRow == null) return;

        // Children are destroyed back to front. Destroy is deferred, so the old cards still exist
        // until the end of the frame while the new ones are added.
        for (int i = unlocksSkinsRow.transform.childCount - 1; i >= 0; i--)
            UnityEngine.Object.Destroy(unlocksSkinsRow.transform.GetChild(i).gameObject);

        var sm = CharacterSkinManager.Instance;
        var skins = sm != null ? sm.LoadAllSkins() : new CharacterSkinDef[0];
        if (skins == null || skins.Length == 0) {
            MakeText("SkinsEmpty", unlocksSkinsRow.transform, 0f, 0f, 1f, 1f, "No skins loaded.", 16, TextAnchor.MiddleLeft, new Color(0.55f, 0.55f, 0.60f));
            return;
        }

        string currentSkinId = sm != null && sm.CurrentSkin != null ? sm.CurrentSkin.id : "";
        // The row is split evenly among the skins. With 3 skins, card 1 spans 0.338 to 0.662 after
        // the 0.005 gaps, and Mathf.Max keeps the divisor at least 1.
        float cardWidth = 1f / Mathf.Max(1, skins.Length);

        for (int i = 0; i < skins.Length; i++)
        {
            var skin = skins[i];
            bool isEquipped = skin.id == currentSkinId;
            // Skins unlocked by default count as owned without asking MetaProgression.
            bool ownedSkin  = skin.unlockedByDefault || IsSkinOwned(skin.id);

            float xMin = i * cardWidth + 0.005f;
            float xMax = (i + 1) * cardWidth - 0.005f;

            Color bg = isEquipped
                ? new Color(0.30f, 0.95f, 0.55f, 0.95f)
                : ownedSkin
                    ? new Color(0.25f, 0.55f, 0.85f, 0.95f)  // blue = owned but not equipped
                    : new Color(0.45f, 0.30f, 0.55f, 0.95f);

            string label = isEquipped
                ? $"{skin.displayName.ToUpperInvariant()}\n✓ EQUIPPED"
                : ownedSkin
                    ? $"{skin.displayName.ToUpperInvariant()}\n✓ OWNED — TAP TO EQUIP"
                    : $"{skin.displayName.ToUpperInvariant()}\n{skin.unlockCost} CC";

            // The closure binds this iteration's skin, so each button reports its own card.
            var captured = skin;
            MakeButton("SkinBtn_" + skin.id, unlocksSkinsRow.transform, xMin, 0.05f, xMax, 0.95f,
                label, bg, () => OnSkinButtonClicked(captured), 20);
        }
    }

    // Owned-skin lookup, backed by MetaProgression.
    private bool IsSkinOwned(string skinId)
    {
        // Without MetaProgression, only skins unlocked by default count as owned.
        return MetaProgression.Instance != null && MetaProgression.Instance.IsSkinOwned(skinId);
    }

    /// <summary>
    /// Records an unlock in MetaProgression so IsSkinOwned reports it straight away; it does
    /// nothing when MetaProgression is missing.
    /// </summary>
    public void MarkSkinOwnedLocally(string skinId)
    {
        if (MetaProgression.Instance != null)
            MetaProgression.Instance.ApplyLocalSkinUnlock(skinId);
    }

    private void OnSkinButtonClicked(CharacterSkinDef skin)
    {
        if (skin == null) return;

        // Owned skins are equipped, after which the preview and the card row are rebuilt so the
        // model and the "EQUIPPED" label match the new choice.
        if (skin.unlockedByDefault || IsSkinOwned(skin.id))
        {
            if (CharacterSkinManager.Instance != null)
                CharacterSkinManager.Instance.EquipSkin(skin);
            if (previewModel != null) Destroy(previewModel);
            CreatePreviewModel();
            FramePreviewCamera();
            RebuildSkinsRow();
        }
        else
        {
            // Not owned: send the player to the Store so they can buy it.
            OnStoreClicked();                  // switches content card to the Store tab
            // Section 1 of the store is opened so the player lands where skins are sold.
            SwitchStoreSection(1);             // jumps to the Cargo section
        }
    }
}
