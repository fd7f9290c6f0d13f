using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.UI;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

/// <summary>
/// On-screen joystick for touch movement. A touch that begins on the left half of the screen (the
/// right half is the attack tap) and not over UI takes the stick, which appears where it landed; the
/// finger's offset from there, over the stick radius, is the Direction until the finger lifts.
/// </summary>
public class TouchJoystick : MonoBehaviour
{
    public static TouchJoystick Instance { get; private set; }

    [Tooltip("Screen pixels of finger travel for a full push.")]
    [SerializeField] private float radius = 120f;

    /// <summary>Stick push: x right, y up the screen (forward), length at most 1; zero when no finger holds it.</summary>
    public Vector2 Direction { get; private set; }

    private bool holding;
    private int fingerTouchId;
    private Vector2 origin;

    private GameObject stickBase;
    private RectTransform knob;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    // Enhanced Touch must be enabled or Touch.activeTouches throws; each enable pairs with one disable.
    private void OnEnable()
    {
        EnhancedTouchSupport.Enable();
    }

    private void OnDisable()
    {
        EnhancedTouchSupport.Disable();
        Release();
    }

    private void Start()
    {
        Canvas canvas = UITheme.MakeOverlayCanvas("TouchJoystickCanvas", transform, 50);
        stickBase = MakeCircle("StickBase", canvas.transform, radius * 2f, new Color(1f, 1f, 1f, 0.18f));
        knob = MakeCircle("StickKnob", stickBase.transform, radius, new Color(1f, 1f, 1f, 0.45f)).GetComponent<RectTransform>();
        stickBase.SetActive(false);
    }

    private static GameObject MakeCircle(string name, Transform parent, float size, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(size, size);
        Image img = go.GetComponent<Image>();
        img.sprite = UITheme.GetRoundedRect((int)(size * 0.5f));
        img.color = color;
        // The stick must never count as UI under the finger.
        img.raycastTarget = false;
        return go;
    }

    private void Update()
    {
        var touches = Touch.activeTouches;

        if (holding)
        {
            bool found = false;
            for (int i = 0; i < touches.Count; i++)
            {
                Touch touch = touches[i];
                if (touch.touchId != fingerTouchId) continue;
                found = true;
                if (touch.ended) Release();
                else Direction = Vector2.ClampMagnitude((touch.screenPosition - origin) / radius, 1f);
                break;
            }
            if (!found) Release();
        }

        if (!holding)
        {
            for (int i = 0; i < touches.Count; i++)
            {
                Touch touch = touches[i];
                if (touch.phase != UnityEngine.InputSystem.TouchPhase.Began) continue;
                if (touch.screenPosition.x > Screen.width * 0.5f) continue;
                if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(touch.touchId)) continue;
                holding = true;
                fingerTouchId = touch.touchId;
                origin = touch.screenPosition;
                Direction = Vector2.zero;
                ShowAt(origin);
                break;
            }
        }

        if (holding && knob != null) knob.anchoredPosition = Direction * radius;
    }

    private void ShowAt(Vector2 screenPosition)
    {
        if (stickBase == null) return;
        RectTransform rt = stickBase.GetComponent<RectTransform>();
        Vector2 anchor = new Vector2(screenPosition.x / Screen.width, screenPosition.y / Screen.height);
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.anchoredPosition = Vector2.zero;
        stickBase.SetActive(true);
    }

    private void Release()
    {
        holding = false;
        Direction = Vector2.zero;
        if (stickBase != null) stickBase.SetActive(false);
    }
}
