using UnityEngine;

/// <summary>Moves the player from keyboard, gamepad or the touch joystick.</summary>
public class PlayerController3D : MonoBehaviour
{
    public static PlayerController3D Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>The current move direction; zero when not moving.</summary>
    public Vector3 GetMoveDirection() => Vector3.zero;

    public void SetSpeedMultiplier(float multiplier) { }

    public void ClearInput() { }

    public void ResetForNewRun() { }
}
