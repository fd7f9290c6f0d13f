/*
 * Moves a transform one frame toward a target, faster when nearer, and returns the distance left.
 */
using UnityEngine;

public static class MagnetMover
{
    public static float Step(Transform self, Vector3 targetPos, float range, float baseSpeed)
    {
        float dist = Vector3.Distance(self.position, targetPos);
        // The 0.1 floor keeps the division finite when range is zero or negative.
        float normDist = Mathf.Max(0.1f, range);
        // With range 5, distance 0 gives twice baseSpeed, 5 gives baseSpeed, 10 gives zero, and
        // beyond 10 the speed turns negative.
        float speed = baseSpeed * (1f + (normDist - dist) / normDist);

        Vector3 dir = (targetPos - self.position).normalized;
        self.position += dir * speed * Time.deltaTime;
        return Vector3.Distance(self.position, targetPos);
    }
}
