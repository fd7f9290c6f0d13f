using UnityEngine;

/// <summary>
/// Allocation-free overlap queries into one shared buffer. Results are valid only until the next
/// query, so callers read HitBuffer[0..count) right away.
/// </summary>
public static class PhysicsHelper
{
    public static readonly Collider[] HitBuffer = new Collider[256];

    public static int OverlapSphere(Vector3 center, float radius)
    {
        return Physics.OverlapSphereNonAlloc(center, radius, HitBuffer);
    }

    public static int OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
    {
        return Physics.OverlapBoxNonAlloc(center, halfExtents, HitBuffer, orientation);
    }
}
