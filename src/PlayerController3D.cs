using UnityEngine;

/// <summary>
/// Moves the player on the ground plane from keyboard, gamepad or the touch joystick, at
/// PlayerStats.GetMoveSpeed() times the speed multiplier, through the player's Rigidbody, and turns
/// it to face the way it walks. Nothing moves while the game is paused.
/// </summary>
public class PlayerController3D : MonoBehaviour
{
    public static PlayerController3D Instance { get; private set; }

    private Rigidbody body;
    private Vector3 moveDirection;
    private float speedMultiplier = 1f;
    private float rotationSpeed;
    private float inputDeadZone;
    private Vector3 spawnPosition;
    private Quaternion spawnRotation;

    private void Awake()
    {
        Instance = this;
        body = GetComponent<Rigidbody>();
        spawnPosition = transform.position;
        spawnRotation = transform.rotation;

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        rotationSpeed = cfg != null ? cfg.playerRotationSpeed : 720f;
        inputDeadZone = cfg != null ? cfg.playerInputDeadZone : 0.15f;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void Update()
    {
        if (PauseManager.Instance != null && PauseManager.Instance.IsPaused)
        {
            moveDirection = Vector3.zero;
            return;
        }

        // Keyboard or left stick, unless the touch joystick is pushed further.
        Vector2 input = GameInputManager.Instance != null ? GameInputManager.Instance.MoveInput : Vector2.zero;
        if (TouchJoystick.Instance != null && TouchJoystick.Instance.Direction.sqrMagnitude > input.sqrMagnitude)
            input = TouchJoystick.Instance.Direction;
        if (input.magnitude < inputDeadZone) input = Vector2.zero;

        moveDirection = new Vector3(input.x, 0f, input.y);
        if (moveDirection != Vector3.zero)
        {
            // Standing still keeps the last heading, which attacks aim along when nothing moves.
            Quaternion target = Quaternion.LookRotation(moveDirection);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, target, rotationSpeed * Time.deltaTime);
        }
    }

    private void FixedUpdate()
    {
        float speed = PlayerStats.Instance != null ? PlayerStats.Instance.GetMoveSpeed() * speedMultiplier : 0f;
        body.linearVelocity = moveDirection * speed;
    }

    /// <summary>The current move direction (length up to 1 with a partial stick push); zero when not moving.</summary>
    public Vector3 GetMoveDirection() => moveDirection;

    /// <summary>Scales the walk speed; the Sword and Shield sets it while equipped and puts back 1.</summary>
    public void SetSpeedMultiplier(float multiplier)
    {
        speedMultiplier = multiplier;
    }

    /// <summary>Stops the player where it stands; input still held is read again next frame.</summary>
    public void ClearInput()
    {
        moveDirection = Vector3.zero;
        body.linearVelocity = Vector3.zero;
    }

    /// <summary>Back at the spawn point, facing as the scene placed it, standing still.</summary>
    public void ResetForNewRun()
    {
        ClearInput();
        transform.position = spawnPosition;
        transform.rotation = spawnRotation;
    }
}
