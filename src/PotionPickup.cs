/*
 * Spawns a health potion pickup that builds its own glass, liquid and cork from primitives. It
 * arcs upward under hand-rolled gravity, settles at a fixed height, then bobs and spins until the
 * player's trigger contact collects it. SpawnAt prefers a pooled instance reset through
 * ReinitFromPool, else it creates a bare object whose Start builds the visuals. Collection reports
 * the InventoryManager outcome, then returns the object to PoolManager or destroys it. The
 * isCollected flag gates Update, trigger handling and repeat collection.
 */
using UnityEngine;

/// <summary>
/// Health potion item. Red glass container filled to 55%.
/// Drops from enemies, flies out with bounce, collected when the player touches it.
/// </summary>
public class PotionPickup : MonoBehaviour, IPoolable
{
    private float collectRange = 0.6f;
    private float spawnBounceForce = 3.5f;
    private float spinSpeed = 150f;
    private float bobSpeed = 2.5f;
    private float bobHeight = 0.15f;

    /// <summary>
    /// Shared by every potion instance, so the tag search runs at most once while the player
    /// exists; while it stays null, each AcquirePlayer call searches again.
    /// </summary>
    private static Transform cachedPlayer;
    private Transform playerTransform;
    private Vector3 basePosition;
    private bool isCollected;
    private bool isMagneting;

    // Spawn animation
    private Vector3 spawnVelocity;
    private bool hasLanded;
    private float landTime;

    // Build flag — prevents double construction on pool reuse
    private bool visualBuilt;

    private void Awake()
    {
        AcquirePlayer();
    }

    private void Start()
    {
        // Objects made by the SpawnAt fallback arrive here with visualBuilt false and get their
        // visuals one frame after creation.
        if (!visualBuilt)
            BuildVisualAndLayer();
    }

    private void AcquirePlayer()
    {
        if (cachedPlayer == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
                cachedPlayer = player.transform;
        }
        playerTransform = cachedPlayer;
    }

    /// <summary>
    /// Build visuals and set layer once. Safe to call multiple times.
    /// </summary>
    public void BuildVisualAndLayer()
    {
        if (visualBuilt) return;
        BuildVisual();
        int pickupLayer = LayerMask.NameToLayer("Pickups");
        UIHelper.SetLayerRecursive(gameObject, pickupLayer);
        visualBuilt = true;
    }

    private void BuildVisual()
    {
        // Strips any existing meshes, renderers and rigidbody so only the generated parts remain
        // and movement comes from Update rather than physics; Destroy is deferred, and the new
        // children are created after this scan, so they are untouched.
        MeshFilter oldMf = GetComponent<MeshFilter>();
        MeshRenderer oldMr = GetComponent<MeshRenderer>();
        if (oldMf != null) Destroy(oldMf);
        if (oldMr != null) Destroy(oldMr);
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            if (r.gameObject != gameObject) Destroy(r.gameObject);
            else Destroy(r);
        }
        Rigidbody oldRb = GetComponent<Rigidbody>();
        if (oldRb != null) Destroy(oldRb);

        // --- Bottle proportions ---
        float bottleHeight = 0.35f;
        float bodyRadius = 0.14f;
        float liquidFill = 0.55f;
        float bottomThick = 0.04f;
        float neckRadius = bodyRadius * 0.65f; // narrower cork

        // Glass bottle — simple transparent cylinder
        GameObject bottle = UIHelper.CreatePrimitive(PrimitiveType.Cylinder);
        bottle.name = "Bottle";
        bottle.transform.SetParent(transform, false);
        // Unity's cylinder primitive is 2 units tall and 1 unit across, so a Y scale of 0.175
        // gives a 0.35-tall bottle 0.14 across; raising it by half its height puts its base at
        // local y = 0.
        bottle.transform.localScale = new Vector3(bodyRadius, bottleHeight / 2f, bodyRadius);
        bottle.transform.localPosition = new Vector3(0f, bottleHeight / 2f, 0f);
        DestroyCollider(bottle);
        Renderer bottleRend = bottle.GetComponent<Renderer>();
        if (bottleRend != null)
        {
            Material m = bottleRend.material;
            // Transparent surface
            m.SetFloat("_Surface", 1f);
            m.SetOverrideTag("RenderType", "Transparent");
            m.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            m.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            m.SetFloat("_ZWrite", 0f);
            m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            m.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            m.SetColor("_BaseColor", new Color(0.8f, 0.92f, 1f, 0.22f));
        }

        // Liquid — height proportional to fill ratio (55%)
        float liquidHeight = bottleHeight * liquidFill;
        float liquidRadius = bodyRadius * 0.88f;

        GameObject liquid = UIHelper.CreatePrimitive(PrimitiveType.Cylinder);
        liquid.name = "Liquid";
        liquid.transform.SetParent(transform, false);
        liquid.transform.localScale = new Vector3(liquidRadius, liquidHeight / 2f, liquidRadius);
        liquid.transform.localPosition = new Vector3(0f, liquidHeight / 2f, 0f);
        DestroyCollider(liquid);
        Renderer liquidRend = liquid.GetComponent<Renderer>();
        if (liquidRend != null)
        {
            UIHelper.MakeMaterialOpaque(liquidRend);
            MaterialHelper.SetBaseColor(liquidRend, new Color(0.85f, 0.12f, 0.12f));
        }

        // Cork top — small cube sitting on top of bottle
        GameObject cork = UIHelper.CreatePrimitive(PrimitiveType.Cube);
        cork.name = "Cork";
        cork.transform.SetParent(transform, false);
        cork.transform.localScale = new Vector3(neckRadius, bottomThick, neckRadius);
        // The cube is 0.04 tall and 0.091 wide, centred at 0.35 + 0.02 = 0.37, so its underside
        // rests exactly on the bottle top.
        cork.transform.localPosition = new Vector3(0f, bottleHeight + bottomThick * 0.5f, 0f);
        DestroyCollider(cork);
        Renderer corkRend = cork.GetComponent<Renderer>();
        if (corkRend != null)
        {
            UIHelper.MakeMaterialOpaque(corkRend);
            MaterialHelper.SetBaseColor(corkRend, new Color(0.52f, 0.33f, 0.14f));
        }

        // Pickup collider on parent
        SphereCollider col = GetComponent<SphereCollider>();
        // Reuses an existing SphereCollider if present; the trigger radius of 0.6 in local units
        // sets how close the player must come to collect.
        if (col == null) col = gameObject.AddComponent<SphereCollider>();
        col.isTrigger = true;
        col.radius = collectRange;
    }

    /// <summary>
    /// Primitive colliders are removed so the parent sphere is the only trigger that can fire
    /// OnTriggerEnter.
    /// </summary>
    private static void DestroyCollider(GameObject go)
    {
        Collider c = go.GetComponent<Collider>();
        if (c != null) Destroy(c);
    }

    public void ReinitFromPool(Vector3 position)
    {
        // Starts 0.5 above the drop point and launches with X and Z in ±1.5 and an upward speed
        // between 2 and spawnBounceForce (3.5).
        transform.position = position + Vector3.up * 0.5f;
        isCollected = false;
        isMagneting = false;
        hasLanded = false;
        AcquirePlayer();
        spawnVelocity = new Vector3(
            UnityEngine.Random.Range(-1.5f, 1.5f),
            UnityEngine.Random.Range(2f, spawnBounceForce),
            UnityEngine.Random.Range(-1.5f, 1.5f)
        );
    }

    public void OnPoolSpawn() { }

    public void OnPoolReturn()
    {
        // Marks the instance as collected so a pooled object ignores Update and trigger contacts
        // until ReinitFromPool clears the flag.
        isCollected = true;
    }

    private void Update()
    {
        if (isCollected) return;

        // Simple Euler step: upward speed falls by 9.81 per second; once the height drops to 0.3,
        // the position snaps there and the bob phase starts.
        if (!hasLanded)
        {
            float gravity = 9.81f;
            spawnVelocity.y -= gravity * Time.deltaTime;
            transform.position += spawnVelocity * Time.deltaTime;

            float targetY = 0.3f;
            if (transform.position.y <= targetY)
            {
                Vector3 pos = transform.position;
                pos.y = targetY;
                transform.position = pos;
                hasLanded = true;
                landTime = Time.time;
                // Recording landTime and basePosition here makes the bob start at sin(0) = 0, so
                // there is no jump on landing.
                basePosition = pos;
            }
        }
        else if (!isMagneting)
        {
            // Bobs ±0.15 around the landing point with a period of 2π / 2.5 ≈ 2.5 seconds.
            float floatOffset = Mathf.Sin((Time.time - landTime) * bobSpeed) * bobHeight;
            transform.position = basePosition + Vector3.up * floatOffset;
        }

        // Spin applies in flight and while bobbing: 150 degrees per second about world up.
        transform.Rotate(Vector3.up, spinSpeed * Time.deltaTime, Space.World);
    }

    private void Collect()
    {
        // Guards against several trigger contacts in the same frame each granting a potion.
        if (isCollected) return;
        isCollected = true;

        // Route via inventory
        if (InventoryManager.Instance != null)
        {
            PickupResult result = InventoryManager.Instance.TryPickupItem(ShopItemType.HealthPotion);
            // AddedToBag shows no label, and results not listed do nothing; if InventoryManager is
            // absent, the potion is still removed without being granted.
            switch (result)
            {
                case PickupResult.AddedToBag:
                    break;
                case PickupResult.AddedToInventory:
                    DamageNumbers.SpawnStatUp(transform.position, "-> Inventory");
                    break;
                case PickupResult.AutoSold:
                    DamageNumbers.SpawnStatUp(transform.position, "-> Pending");
                    break;
            }
        }

        if (PoolManager.Instance != null)
            PoolManager.Instance.ReturnPotion(gameObject);
        else
            Destroy(gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isCollected) return;

        if (other.CompareTag("Player"))
            Collect();
    }

    public static void SpawnAt(Vector3 position)
    {
        // Always use pool — potions are enemy drops (high frequency)
        if (PoolManager.Instance != null)
        {
            // A null result from the pool falls through to creating a fresh object.
            GameObject pooled = PoolManager.Instance.GetPotion();
            if (pooled != null)
            {
                PotionPickup pp = pooled.GetComponent<PotionPickup>();
                pp.ReinitFromPool(position);
                // Activated only after ReinitFromPool so the first Update sees the reset flags and
                // new velocity.
                pooled.SetActive(true);
                return;
            }
        }

        // Fallback: create manually (will self-heal via Start())
        GameObject potionObj = new GameObject("PotionPickup");
        // The fallback object keeps a zero spawnVelocity, so it drops straight from 0.5 above the
        // drop point to the 0.3 landing height.
        potionObj.transform.position = position + Vector3.up * 0.5f;
        potionObj.AddComponent<PotionPickup>();
    }
}
