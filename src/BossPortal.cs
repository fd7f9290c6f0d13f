/*
 * Offers a two-way choice after a boss wave by spawning an extract portal and a continue portal
 * beside the tree. BossPortal is a single live instance: ShowPortals builds both markers once, and
 * the first completed choice saves a checkpoint, destroys both markers and raises one of two
 * events. Each marker carries glowing cylinders, a trigger box, a kinematic Rigidbody and a
 * floating label with a bouncing arrow and a hold bar. PortalTrigger counts how long the player
 * stays inside, fills the bar and calls back into BossPortal. BillboardUI and BouncingUI animate
 * the labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossPortal : MonoBehaviour
{
    /// <summary>
    /// These statics start with defaults and are overwritten from GameBalanceConfig in Awake.
    /// Because they are static, the values apply to every marker built afterwards.
    /// </summary>
    static float MARKER_DISTANCE = 8f;
    static float TRIGGER_RADIUS = 2.5f;
    static float ACTIVATE_TIME = 5f;

    const float GROUND_Y = 0.05f;
    const float BOUNCE_SPEED = 2.5f;

    /// <summary>
    /// One lazily created material is shared by every marker cylinder, so it is built at most once
    /// per run.
    /// </summary>
    static Material sharedEmissiveCylinderMat;

    /// <summary>
    /// Prefers the URP Lit shader. If that cannot be found, it takes the shader from a temporary
    /// cube's default material and then destroys the cube. Returns null when neither works, and
    /// callers then keep the primitive's own material. Emission is enabled and flagged realtime so
    /// the glow colours set later can show.
    /// </summary>
    static Material EnsureEmissiveCylinderMaterial()
    {
        if (sharedEmissiveCylinderMat != null) return sharedEmissiveCylinderMat;
        Shader s = Shader.Find("Universal Render Pipeline/Lit");
        if (s == null)
        {
            GameObject probe = UIHelper.CreatePrimitive(PrimitiveType.Cube);
            Renderer pr = probe != null ? probe.GetComponent<Renderer>() : null;
            if (pr != null && pr.sharedMaterial != null && pr.sharedMaterial.shader != null)
                s = pr.sharedMaterial.shader;
            if (probe != null) Object.Destroy(probe);
        }
        if (s == null) return null;
        sharedEmissiveCylinderMat = new Material(s);
        sharedEmissiveCylinderMat.EnableKeyword("_EMISSION");
        sharedEmissiveCylinderMat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
        return sharedEmissiveCylinderMat;
    }

    RunHUD cachedHud;
    bool cachedHudSearched;

    /// <summary>
    /// The search runs only once. If no RunHUD exists at that moment, null is cached and a HUD
    /// created later is never found by this component.
    /// </summary>
    RunHUD GetHud()
    {
        if (!cachedHudSearched)
        {
            cachedHud = Object.FindFirstObjectByType<RunHUD>();
            cachedHudSearched = true;
        }
        return cachedHud;
    }

    public static BossPortal Instance { get; private set; }

    GameObject extractMarker;
    GameObject continueMarker;

    bool isActive;
    int bossWave;

    public System.Action OnPlayerExtract;
    public System.Action OnPlayerContinue;

    void Awake()
    {
        // A second BossPortal destroys its whole GameObject and returns before reading the config,
        // so only the first instance applies config values.
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); return; }

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg != null)
        {
            MARKER_DISTANCE = cfg.portalMarkerDistance;
            TRIGGER_RADIUS = cfg.portalTriggerRadius;
            ACTIVATE_TIME = cfg.portalActivateTime;
        }
    }

    public void ShowPortals(int wave)
    {
        // Repeated calls while portals are already shown are ignored, so the wave recorded by the
        // first call is kept.
        if (isActive) return;
        bossWave = wave;
        isActive = true;

        Vector3 treePos = Vector3.zero;
        if (TreeHealth.Instance != null) treePos = TreeHealth.Instance.transform.position;

        // Both portals sit 22 units toward negative z from the tree, 12 units apart. For example,
        // with the tree at (10, 0, 30), extract is at (4, 0, 8) and continue at (16, 0, 8).
        // Without a tree the origin is used.
        Vector3 extractPos = new Vector3(treePos.x - 6f, 0f, treePos.z - 22f);
        Vector3 continuePos = new Vector3(treePos.x + 6f, 0f, treePos.z - 22f);

        extractMarker = CreateMarker("ExtractPortal", extractPos, 
            new Color(0.2f, 0.8f, 1f), "EXTRACT", new Color(0.3f, 0.9f, 1f), true);
            
        continueMarker = CreateMarker("ContinuePortal", continuePos, 
            new Color(1f, 0.7f, 0.2f), "CONTINUE", new Color(1f, 0.8f, 0.3f), false);

        RunHUD hud = GetHud();
        if (hud != null)
        {
            hud.ShowCheckpointHint(wave);
        }
    }

    public void HidePortals()
    {
        // Clears isActive, so ShowPortals can run again after this.
        if (extractMarker != null) Destroy(extractMarker);
        if (continueMarker != null) Destroy(continueMarker);
        isActive = false;
        
        RunHUD hud = GetHud();
        if (hud != null) hud.HideCheckpointHint();
    }

    GameObject CreateMarker(string name, Vector3 position, Color glowColor, string label, Color textColor, bool isExtract)
    {
        GameObject marker = new GameObject(name);
        marker.transform.position = position;

        // Base glow disc
        GameObject baseDisc = UIHelper.CreatePrimitive(PrimitiveType.Cylinder);
        baseDisc.name = "Base";
        baseDisc.transform.SetParent(marker.transform);
        baseDisc.transform.localPosition = new Vector3(0f, 0.025f, 0f);
        // A Unity cylinder is 1 unit wide and 2 units tall at scale 1. With a radius of 2.5 this
        // disc is 5 units across and 0.05 tall. Centred at 0.025, it rests on the ground. The
        // collider is removed so only the trigger box below detects the player.
        baseDisc.transform.localScale = new Vector3(TRIGGER_RADIUS * 2f, 0.025f, TRIGGER_RADIUS * 2f);
        Collider baseCol = baseDisc.GetComponent<Collider>(); if (baseCol != null) Destroy(baseCol);
        
        Renderer baseRend = baseDisc.GetComponent<Renderer>();
        if (baseRend != null)
        {
            Material baseMat = EnsureEmissiveCylinderMaterial();
            if (baseMat != null) baseRend.sharedMaterial = baseMat;
            MaterialHelper.SetBaseAndEmission(baseRend,
                new Color(glowColor.r, glowColor.g, glowColor.b, 0.5f),
                glowColor * 0.6f);
        }

        // Inner lit ring
        GameObject innerRing = UIHelper.CreatePrimitive(PrimitiveType.Cylinder);
        innerRing.name = "InnerRing";
        innerRing.transform.SetParent(marker.transform);
        innerRing.transform.localPosition = new Vector3(0f, GROUND_Y, 0f);
        // Width is 1.2 times the radius, so a 2.5 radius gives a 3-unit ring inside the 5-unit
        // base disc.
        innerRing.transform.localScale = new Vector3(TRIGGER_RADIUS * 1.2f, 0.02f, TRIGGER_RADIUS * 1.2f);
        Collider innerCol = innerRing.GetComponent<Collider>(); if (innerCol != null) Destroy(innerCol);
        
        Renderer innerRend = innerRing.GetComponent<Renderer>();
        if (innerRend != null)
        {
            Material innerMat = EnsureEmissiveCylinderMaterial();
            if (innerMat != null) innerRend.sharedMaterial = innerMat;
            MaterialHelper.SetBaseAndEmission(innerRend,
                new Color(glowColor.r, glowColor.g, glowColor.b, 0.8f),
                glowColor * 1.2f);
        }

        // Tall beam
        GameObject beam = UIHelper.CreatePrimitive(PrimitiveType.Cylinder);
        beam.name = "Beam";
        beam.transform.SetParent(marker.transform);
        beam.transform.localPosition = new Vector3(0f, 2.5f, 0f);
        // A y scale of 2.5 makes the beam 5 units tall. Centred at 2.5, it runs from the ground to
        // a height of 5.
        beam.transform.localScale = new Vector3(0.2f, 2.5f, 0.2f);
        Collider beamCol = beam.GetComponent<Collider>(); if (beamCol != null) Destroy(beamCol);
        
        Renderer beamRend = beam.GetComponent<Renderer>();
        if (beamRend != null)
        {
            Material beamMat = EnsureEmissiveCylinderMaterial();
            if (beamMat != null) beamRend.sharedMaterial = beamMat;
            MaterialHelper.SetBaseAndEmission(beamRend,
                new Color(glowColor.r, glowColor.g, glowColor.b, 0.2f),
                glowColor * 0.8f);
        }

        // Trigger collider area
        BoxCollider trigger = marker.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.center = new Vector3(0f, 1.5f, 0f);
        // The box covers the base disc's 5 by 5 footprint for a radius of 2.5 and spans a height
        // of 0 to 3.
        trigger.size = new Vector3(TRIGGER_RADIUS * 2f, 3f, TRIGGER_RADIUS * 2f);
        
        // Unity sends trigger messages only when one of the two colliders has a Rigidbody. A
        // kinematic body lets the marker detect the player without the marker being moved by
        // physics.
        Rigidbody markerBody = marker.AddComponent<Rigidbody>();
        markerBody.isKinematic = true;
        markerBody.useGravity = false;

        // Portal Trigger component
        PortalTrigger portalTrigger = marker.AddComponent<PortalTrigger>();
        portalTrigger.isExtract = isExtract;
        portalTrigger.portal = this;
        portalTrigger.activateTime = ACTIVATE_TIME;

        // World space label canvas
        GameObject canvasObj = new GameObject("LabelCanvas");
        canvasObj.transform.SetParent(marker.transform);
        canvasObj.transform.localPosition = new Vector3(0f, 3.5f, 0f);
        
        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.sortingOrder = 10;
        
        RectTransform rect = canvasObj.GetComponent<RectTransform>();
        // 240 by 120 canvas units at a scale of 0.02 make a label 4.8 by 2.4 world units, placed
        // 3.5 units above the marker.
        rect.sizeDelta = new Vector2(240, 120);
        rect.localScale = Vector3.one * 0.02f;
        
        canvasObj.AddComponent<BillboardUI>();
        
        // Arrow
        GameObject arrowObj = new GameObject("Triangle");
        arrowObj.transform.SetParent(canvasObj.transform, false);
        RectTransform arrowRect = arrowObj.AddComponent<RectTransform>();
        arrowRect.anchoredPosition = new Vector2(0f, 30f);
        arrowRect.sizeDelta = new Vector2(40, 30);
        
        Text arrowText = arrowObj.AddComponent<Text>();
        arrowText.text = "▼";
        arrowText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        // Falls back to Arial only when the LegacyRuntime lookup returns null.
        if (arrowText.font == null) arrowText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        arrowText.fontSize = 36;
        arrowText.alignment = TextAnchor.MiddleCenter;
        arrowText.color = textColor;
        arrowText.fontStyle = FontStyle.Bold;
        
        Outline arrowOutline = arrowObj.AddComponent<Outline>();
        arrowOutline.effectColor = Color.black;
        arrowOutline.effectDistance = new Vector2(2f, -2f);
        
        BouncingUI arrowBounce = arrowObj.AddComponent<BouncingUI>();
        // BouncingUI records its start position in Start, which runs after this method sets the
        // anchored position of (0, 30). The arrow therefore bobs around that point.
        arrowBounce.speed = BOUNCE_SPEED; arrowBounce.height = 12f;

        // Label
        GameObject textObj = new GameObject("Label");
        textObj.transform.SetParent(canvasObj.transform, false);
        RectTransform textRect = textObj.AddComponent<RectTransform>();
        textRect.anchoredPosition = new Vector2(0f, -5f);
        textRect.sizeDelta = new Vector2(200, 40);
        
        Text text = textObj.AddComponent<Text>();
        text.text = label;
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (text.font == null) text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        text.fontSize = 28;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = textColor;
        text.fontStyle = FontStyle.Bold;
        
        Outline outline = textObj.AddComponent<Outline>();
        outline.effectColor = Color.black;
        outline.effectDistance = new Vector2(2f, -2f);

        // Hold Bar
        GameObject barGo = new GameObject("BarBg");
        barGo.transform.SetParent(canvasObj.transform, false);
        RectTransform barRect = barGo.AddComponent<RectTransform>();
        barRect.anchoredPosition = new Vector2(0f, -35f);
        barRect.sizeDelta = new Vector2(160, 14);
        
        Image barBg = barGo.AddComponent<Image>();
        barBg.color = new Color(0.1f, 0.1f, 0.1f, 0.7f);
        
        GameObject barFillGo = new GameObject("BarFill");
        barFillGo.transform.SetParent(barGo.transform, false);
        RectTransform barFillRect = barFillGo.AddComponent<RectTransform>();
        barFillRect.anchorMin = Vector2.zero;
        // With anchorMin and anchorMax both at x = 0 and zero offsets, the fill starts with no
        // width. PortalTrigger widens it by moving anchorMax.x to the hold fraction, so at 0.5 the
        // fill covers 80 of the bar's 160 units.
        barFillRect.anchorMax = new Vector2(0, 1);
        barFillRect.offsetMin = Vector2.zero;
        barFillRect.offsetMax = Vector2.zero;
        
        Image barFill = barFillGo.AddComponent<Image>();
        barFill.color = textColor;

        // This hands the bar to the trigger, the only code that changes the bar afterwards.
        portalTrigger.progressFillRect = barFillRect;

        return marker;
    }

    /// <summary>
    /// The isActive check makes only the first completed hold count. If both portals finish in the
    /// same step, the second one returns here. The checkpoint is saved before HidePortals destroys
    /// the markers and before listeners are notified.
    /// </summary>
    public void OnExtractTriggered()
    {
        if (!isActive) return;
        isActive = false;

        if (MetaProgression.Instance != null)
            MetaProgression.Instance.TrySaveCheckpoint(bossWave);

        HidePortals();
        OnPlayerExtract?.Invoke();
    }

    public void OnContinueTriggered()
    {
        if (!isActive) return;
        isActive = false;

        if (MetaProgression.Instance != null)
            MetaProgression.Instance.TrySaveCheckpoint(bossWave);

        HidePortals();
        OnPlayerContinue?.Invoke();
    }

    /// <summary>
    /// Both getters report state set by ShowPortals. The wave value remains after the portals
    /// close.
    /// </summary>
    public bool IsActive() { return isActive; }
    public int GetBossWave() { return bossWave; }
}

public class PortalTrigger : MonoBehaviour
{
    public bool isExtract;
    public BossPortal portal;
    public float activateTime = 5f;
    
    public RectTransform progressFillRect;
    
    private float holdTimer = 0f;
    private bool playerInside = false;
    
    /// <summary>
    /// Progress needs both playerInside and a player collider. A collider whose object or parent
    /// has a PlayerController3D counts as the player.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (!playerInside) return;
        if (other.GetComponent<PlayerController3D>() == null && 
            other.GetComponentInParent<PlayerController3D>() == null) return;
            
        // In physics callbacks, Time.deltaTime equals the fixed timestep. The timer therefore adds
        // one step per stay call, for example 250 calls of 0.02 to reach 5 seconds.
        holdTimer += Time.deltaTime;
        
        // For example, 2 seconds held of 5 gives a fill of 0.4, so the bar shows 40 percent.
        float fill = Mathf.Clamp01(holdTimer / activateTime);
        if (progressFillRect != null)
        {
            progressFillRect.anchorMax = new Vector2(fill, 1);
        }
        
        // Activate once the hold timer completes
        if (holdTimer >= activateTime)
        {
            // After firing, progress stops until the player leaves and re-enters, which resets the
            // timer. Normally the marker is destroyed by HidePortals first.
            playerInside = false; // Prevent retrigger
            holdTimer = 0f;
            if (isExtract) portal.OnExtractTriggered();
            else portal.OnContinueTriggered();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<PlayerController3D>() != null || 
            other.GetComponentInParent<PlayerController3D>() != null)
        {
            playerInside = true;
            // Re-entering always restarts the hold from zero.
            holdTimer = 0f;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<PlayerController3D>() != null || 
            other.GetComponentInParent<PlayerController3D>() != null)
        {
            playerInside = false;
            holdTimer = 0f;
            // Leaving resets the bar to zero width as well as the timer.
            if (progressFillRect != null) progressFillRect.anchorMax = new Vector2(0, 1);
        }
    }
}

/// <summary>
/// Copying the camera's rotation keeps the canvas parallel to the view plane, so the label reads
/// the same from any angle. The camera is looked up once in Start, so a later change of main camera
/// is not followed.
/// </summary>
public class BillboardUI : MonoBehaviour
{
    Camera mainCam;
    void Start() { mainCam = Camera.main; }
    void LateUpdate()
    {
        if (mainCam == null) return;
        transform.rotation = mainCam.transform.rotation;
    }
}

public class BouncingUI : MonoBehaviour
{
    public float speed = 2.5f;
    public float height = 12f;
    Vector2 startPos;
    RectTransform rt;

    void Start()
    {
        rt = GetComponent<RectTransform>();
        if (rt != null) startPos = rt.anchoredPosition;
    }

    void Update()
    {
        if (rt == null) return;
        // A sine of time gives an offset of plus or minus height. With a speed of 2.5 the period
        // is about 2.5 seconds. Twelve canvas units at the label's 0.02 scale is 0.24 world units.
        float offset = Mathf.Sin(Time.time * speed) * height;
        rt.anchoredPosition = startPos + new Vector2(0f, offset);
    }
}
