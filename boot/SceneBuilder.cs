// The game's scene, as the start builds it: the objects the scene holds and that no game code creates.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public static class SceneBuilder
{
    /// <summary>Registers the builder for scene reloads and builds the scene once.</summary>
    public static void Start()
    {
        // Registering Build with EngineLoop before the first build lets the loop run this same
        // builder again when the scene reloads.
        EngineLoop.SceneBuilder = Build;
        EngineLoop.BuildScene();
    }

    public static void Build()
    {
        new GameObject("GameManager", typeof(GameManager));
        new GameObject("WaveManager", typeof(WaveManager));

        // The tree is an empty object whose trunk is only a capsule collider of radius 1.5 and
        // height 6, with its health and healing effect beside it.
        GameObject tree = new GameObject("Tree");
        CapsuleCollider trunk = tree.AddComponent<CapsuleCollider>();
        trunk.radius = 1.5f;
        trunk.height = 6f;
        tree.AddComponent<TreeHealth>();
        tree.AddComponent<TreeHealingVFX>();

        GameObject player = new GameObject("Player");
        // The Player tag is how BaseEnemyAI.FindPlayer finds this object; with gravity off and
        // rotation frozen, the rigidbody neither falls nor tips over.
        player.tag = "Player";
        player.transform.position = new Vector3(0f, 0f, -6f);
        player.AddComponent<CapsuleCollider>();
        Rigidbody body = player.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.freezeRotation = true;
        player.AddComponent<PlayerStats>();
        player.AddComponent<PlayerHealth>();
        player.AddComponent<PlayerController3D>();
        // AttackSlotManager adds each equipped attack as a further component on this same player
        // object.
        player.AddComponent<AttackSlotManager>();

        GameObject cam = new GameObject("Main Camera");
        // The MainCamera tag makes this the camera Camera.main returns; it sits 18 up and 20 back
        // and looks at the world origin.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 18f, -20f);
        cam.transform.LookAt(Vector3.zero);

        GameObject ui = new GameObject("UICanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(RunHUD));
        ui.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

        // The input module feeds Input System events to the UI, so the canvas buttons can be
        // clicked.
        new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
        new GameObject("ResourceManager", typeof(ResourceManager));
        new GameObject("ExperienceSystem", typeof(ExperienceSystem));
        new GameObject("PerkManager", typeof(PerkManager));
        new GameObject("DamageNumbers", typeof(DamageNumbers));
        new GameObject("LevelUpUI", typeof(LevelUpUI));
        new GameObject("MusicManager", typeof(MusicManager));
        new GameObject("TitleScreen", typeof(TitleScreen));
    }
}
