using UnityEngine;

/// <summary>Health bar floating above a world object (portals, bosses).</summary>
public class WorldSpaceHealthBar : MonoBehaviour
{
    /// <summary>Builds a bar of the given world size, yOffset above target, as its child.</summary>
    public static WorldSpaceHealthBar Attach(Transform target, float yOffset, float width, float height) => null;

    public void SetSolidColor(Color color) { }

    public void SetHealth(float current, float max) { }

    /// <summary>Brief flash when the owner takes a hit.</summary>
    public void Flash() { }
}
