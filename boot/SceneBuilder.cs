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
        EngineLoop.SceneBuilder = Build;
        EngineLoop.BuildScene();
    }

    /// <summary>As a scene load does, every object is made first and woken after, GameManager (execution order -1000) first.</summary>
    public static void Build()
    {
        var roots = new System.Collections.Generic.List<GameObject>();
        GameObject Make(string name, params System.Type[] components)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            foreach (System.Type t in components) go.AddComponent(t);
            roots.Add(go);
            return go;
        }

        Make("GameManager", typeof(GameManager));
        Make("WaveManager", typeof(WaveManager));

        GameObject tree = Make("Tree");
        CapsuleCollider trunk = tree.AddComponent<CapsuleCollider>();
        trunk.radius = 1.5f;
        trunk.height = 6f;
        tree.AddComponent<TreeHealth>();
        tree.AddComponent<TreeHealingVFX>();

        GameObject player = Make("Player");
        player.tag = "Player";
        player.transform.position = new Vector3(0f, 0f, -6f);
        player.AddComponent<CapsuleCollider>();
        Rigidbody body = player.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.freezeRotation = true;
        player.AddComponent<PlayerStats>();
        player.AddComponent<PlayerHealth>();
        player.AddComponent<PlayerController3D>();
        player.AddComponent<AttackSlotManager>();

        GameObject cam = Make("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 18f, -20f);
        cam.transform.LookAt(Vector3.zero);

        GameObject ui = Make("UICanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(RunHUD));
        ui.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

        Make("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
        Make("ResourceManager", typeof(ResourceManager));
        Make("ExperienceSystem", typeof(ExperienceSystem));
        Make("PerkManager", typeof(PerkManager));
        Make("DamageNumbers", typeof(DamageNumbers));
        Make("LevelUpUI", typeof(LevelUpUI));
        Make("MusicManager", typeof(MusicManager));
        Make("TitleScreen", typeof(TitleScreen));

        foreach (GameObject go in roots) go.SetActive(true);
    }
}
