using UnityEngine;

/// <summary>On-screen joystick for touch movement.</summary>
public class TouchJoystick : MonoBehaviour
{
}
