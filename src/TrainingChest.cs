using UnityEngine;

/// <summary>Chest placed just outside the grass ring, behind the tree, at the start of a run.</summary>
public class TrainingChest : MonoBehaviour
{
    /// <summary>Builds the chest standing on the ground at the position; a full world wipe removes it.</summary>
    public static void SpawnAt(Vector3 position)
    {
        GameObject chest = UIHelper.CreatePrimitive(PrimitiveType.Cube);
        chest.name = "TrainingChest";
        chest.transform.localScale = new Vector3(1.2f, 0.8f, 0.8f);
        chest.transform.position = position + Vector3.up * 0.4f;
        MaterialHelper.SetBaseColor(chest.GetComponent<Renderer>(), new Color(0.55f, 0.35f, 0.15f));

        GameObject lid = UIHelper.CreatePrimitive(PrimitiveType.Cube);
        lid.name = "Lid";
        lid.transform.SetParent(chest.transform, false);
        lid.transform.localScale = new Vector3(1.05f, 0.2f, 1.05f);
        lid.transform.localPosition = new Vector3(0f, 0.6f, 0f);
        Collider lidCol = lid.GetComponent<Collider>();
        if (lidCol != null) Destroy(lidCol);
        MaterialHelper.SetBaseColor(lid.GetComponent<Renderer>(), new Color(0.85f, 0.65f, 0.2f));

        chest.AddComponent<TrainingChest>();
        chest.AddComponent<PersistentCombatCleanupTag>();
    }
}
