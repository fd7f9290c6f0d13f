using UnityEngine;

/// <summary>Marks the inventory's destroy bin; a drag that ends over it destroys the dragged item.</summary>
public class DestroyBinTarget : MonoBehaviour
{
}
