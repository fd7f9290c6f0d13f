/// <summary>How a punch kit draws its fist: one sprite rotated to the aim, or left/up/down sprites.</summary>
public enum PunchKitMode
{
    SinglePose,
    Directional
}
