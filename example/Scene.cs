// The start's scene: what the Unity scene file would hold, built in code and wired as the scripts expect it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mirror;

/// <summary>
/// Builds in code the objects a loaded scene would hold and keeps the ones that Commands and
/// Program reach. Build must run before Host, which starts the game once the scene has had a frame.
/// </summary>
public class Scene
{
    public Game game;
    public MyNetworkManager networkManager;
    public InventoryUIManager inventoryUIManager;
    public HotbarUI hotbar;
    public Cursor cursor;
    public CanPickUp logPrefab;
    public CanPickUp leafPrefab;
    /// <summary>
    /// Parentless objects from Make, held inactive until the end of Create wakes them all at once.
    /// </summary>
    List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// Root that holds the templates. Create takes it out of roots right after making it, so it is
    /// never activated, and templates under it stay inactive in the hierarchy.
    /// </summary>
    Transform prefabs;
    /// <summary>
    /// One shared material, given to every renderer that Make adds.
    /// </summary>
    Material standard = new Material(Shader.Find("Standard"));

    // A fresh scene: the engine's and the network's state are reset first.
    public static Scene Build(int seed = -1)
    {
        Engine.Reset();
        NetworkServer.Shutdown();
        Scene scene = new Scene();
        scene.Create(seed);
        return scene;
    }

    // One frame runs, then the network HUD's Host button is pressed.
    public void Host()
    {
        Engine.RunFrame();
        // The two pick-up templates get their items only here, after the first frame and before
        // the host starts and spawns the networked objects.
        logPrefab.itemToPickUp = new Item(0);
        leafPrefab.itemToPickUp = new Item(1);
        networkManager.StartHost();
    }

    // Roots are built inactive and woken together at the end, as a loaded scene is.
    GameObject Make(string name, Transform parent, params Type[] types)
    {
        // A RectTransform asked for in types is passed to the constructor and skipped in the
        // AddComponent loop below.
        GameObject go = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent == null)
        {
            // A root is deactivated before its components are added. Under Unity's rules, their
            // Awake and OnEnable then wait until the root is activated.
            go.SetActive(false);
            roots.Add(go);
        }
        else
        {
            // Passing false for worldPositionStays keeps the local values. The child takes the
            // parent's layer, so a parent's layer must be set before its children are made.
            go.transform.SetParent(parent, false);
            go.layer = parent.gameObject.layer;
        }
        foreach (Type t in types)
        {
            if (t != typeof(RectTransform))
            {
                go.AddComponent(t);
            }
        }
        // Any renderer added through types gets the shared standard material.
        if (go.GetComponent<Renderer>() != null)
        {
            go.GetComponent<Renderer>().sharedMaterial = standard;
        }
        return go;
    }

    ParticleSystem Particles(string name, Transform parent)
    {
        ParticleSystem system = Make(name, parent, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        system.Play();
        return system;
    }

    T UI<T>(string name, Transform parent) where T : Component
    {
        return Make(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
    }

    // Icons and counts start hidden until an item is shown.
    T Hidden<T>(string name, Transform parent) where T : Behaviour
    {
        T ui = UI<T>(name, parent);
        ui.enabled = false;
        return ui;
    }

    BoxCollider Box(GameObject go, Vector3 size, Vector3 center)
    {
        // Reuses a collider already on the object, as on the Player template, and adds one
        // otherwise.
        BoxCollider box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
        box.size = size;
        box.center = center;
        return box;
    }

    /// <summary>
    /// Order matters here. Game exists before the UI that stores it, the cursor and slot template
    /// exist before the panes that take them, and every root is woken only at the very end.
    /// </summary>
    void Create(int seed)
    {
        // Layer 3 is named Ground here, and the chunk template is put on it below.
        LayerMask.AddLayer("Ground", 3);
        Resources.Add("ItemSprites/log", new Sprite { name = "log" });
        Resources.Add("ItemSprites/leaf", new Sprite { name = "leaf" });
        prefabs = Make("Prefabs", null).transform;
        roots.Clear();

        Light sun = Make("SunLight", null, typeof(Light)).GetComponent<Light>();
        GameObject cam = Make("Main Camera", null, typeof(Camera));
        cam.tag = "MainCamera";
        Make("MountainSkybox", null, typeof(MeshRenderer));
        ParticleSystem snow = Particles("SnowFX", null);
        ParticleSystem wind1 = Particles("WindFX1", null);
        ParticleSystem wind2 = Particles("WindFX2", null);
        GameObject hud = Make("HUD", null, typeof(RectTransform));
        // Layer 5 is set before the label and bars are made, so they inherit it through Make.
        hud.layer = 5;
        UI<Text>("HealthLabel", hud.transform);
        foreach (string bar in new[] { "HealthBar", "StaminaBar", "WarmthBar", "FoodBar" })
        {
            Slider slider = UI<Slider>(bar, hud.transform);
            slider.maxValue = 100;
            slider.value = 100;
        }

        // The Game object carries the controllers that Game and Commands fetch with GetComponent.
        // ItemDB is looked up by name in Game's assembly.
        GameObject gameObj = Make("Game", null, typeof(Game), typeof(TimeController), typeof(TemperatureController), typeof(WeatherController),
            typeof(Game).Assembly.GetType("ItemDB"), typeof(ObjectPlacementManager), typeof(ItemObjectManager), typeof(NetworkIdentity));
        game = gameObj.GetComponent<Game>();
        game.seed = seed;
        game.mainCamera = cam.GetComponent<Camera>();
        gameObj.GetComponent<TimeController>().sunLight = sun;
        gameObj.GetComponent<WeatherController>().snowFX = snow;
        gameObj.GetComponent<WeatherController>().windFXList = new[] { wind1, wind2 };
        game.objectPlacementManager = gameObj.GetComponent<ObjectPlacementManager>();
        // The placement manager gets a back-reference to Game.
        game.objectPlacementManager.game = game;

        GameObject screen = Make("InventoryScreen", null, typeof(RectTransform), typeof(InventoryUIManager));
        screen.layer = 5;
        inventoryUIManager = screen.GetComponent<InventoryUIManager>();
        inventoryUIManager.game = game;
        game.inventoryUIManager = inventoryUIManager;
        // The cursor lives under the inventory screen with its own Inventory and NetworkIdentity.
        // The panes and hotbar built below store it.
        GameObject cursorObj = Make("Cursor", screen.transform, typeof(RectTransform), typeof(Cursor), typeof(Inventory), typeof(NetworkIdentity));
        cursor = cursorObj.GetComponent<Cursor>();
        cursor.icon = Hidden<Image>("Icon", cursorObj.transform);
        cursor.itemCountText = Hidden<Text>("Count", cursorObj.transform);
        inventoryUIManager.cursor = cursor;
        // One slot template under the inactive prefabs root serves all three panes. Its layer is
        // set before its icon and count children are made, so they inherit 5.
        GameObject slot = Make("InventorySlot", prefabs, typeof(RectTransform), typeof(Image), typeof(InventorySlot));
        slot.layer = 5;
        slot.GetComponent<InventorySlot>().itemIcon = Hidden<Image>("Icon", slot.transform);
        slot.GetComponent<InventorySlot>().itemCountText = Hidden<Text>("Count", slot.transform);
        inventoryUIManager.paneLeft = Pane("PaneLeft", screen.transform, slot);
        inventoryUIManager.paneMiddle = Pane("PaneMiddle", screen.transform, slot);
        inventoryUIManager.paneRight = Pane("PaneRight", screen.transform, slot);

        // The hotbar is its own root, not under the inventory screen, and Commands' Rect places it
        // at the bottom of the screen.
        hotbar = Make("Hotbar", null, typeof(RectTransform), typeof(HotbarUI)).GetComponent<HotbarUI>();
        hotbar.gameObject.layer = 5;
        hotbar.cursor = cursor;
        game.hotbar = hotbar;
        GameObject hotbarSlot = Make("HotbarSlot", prefabs, typeof(RectTransform), typeof(Image), typeof(HotbarSlot));
        hotbarSlot.layer = 5;
        HotbarSlot hs = hotbarSlot.GetComponent<HotbarSlot>();
        // Two distinct sprite objects, so Show can tell the selected slot by comparing its image's
        // sprite with selectedSprite.
        hs.selectedSprite = new Sprite { name = "selected" };
        hs.unselectedSprite = new Sprite { name = "unselected" };
        hs.itemIcon = Hidden<Image>("Icon", hotbarSlot.transform);
        hs.hotbarNumber = UI<Text>("Number", hotbarSlot.transform);
        hs.itemCountText = Hidden<Text>("Count", hotbarSlot.transform);
        hotbar.hotbarSlotPrefab = hotbarSlot;

        // The Player template is on layer 2, Unity's built-in Ignore Raycast layer. Its equipment
        // child inherits that layer through Make.
        GameObject player = Make("Player", prefabs, typeof(Player), typeof(Inventory), typeof(Rigidbody), typeof(BoxCollider), typeof(SyncPositionScript), typeof(NetworkIdentity));
        player.tag = "Player";
        player.layer = 2;
        player.GetComponent<Player>().equipmentInventory = Make("Equipment", player.transform, typeof(Inventory)).GetComponent<Inventory>();
        player.GetComponent<Player>().splatBrush = Particles("SnowBrush", player.transform);

        // The chunk template goes on the Ground layer named above.
        GameObject chunk = Make("Chunk", prefabs, typeof(MeshRenderer), typeof(MeshFilter), typeof(MeshCollider), typeof(Chunk), typeof(NetworkIdentity));
        chunk.layer = 3;
        Chunk c = chunk.GetComponent<Chunk>();
        c.heightMapMeshFilter = Make("HeightMap", chunk.transform, typeof(MeshFilter)).GetComponent<MeshFilter>();
        c.waterPlane = Make("WaterPlane", chunk.transform, typeof(MeshRenderer));
        c.splatMapBackground = Make("SplatMapBackground", chunk.transform, typeof(MeshRenderer));
        c.splatMapBackgroundRender = Make("SplatMapBackgroundRender", chunk.transform, typeof(RectTransform), typeof(RawImage));
        c.splatCam = Make("SplatCam", chunk.transform, typeof(Camera));
        GameObject world = Make("World", prefabs, typeof(World), typeof(NetworkIdentity));
        world.GetComponent<World>().chunkPrefab = chunk;

        // Template for dropped items, also registered in Resources under ItemObjectPrefab. Its
        // name box and name text are UI children.
        GameObject item = Make("ItemObject", prefabs, typeof(ItemObject), typeof(MeshRenderer), typeof(Rigidbody), typeof(SyncPositionScript), typeof(NetworkIdentity));
        Box(item, new Vector3(0.5f, 0.5f, 0.5f), Vector3.zero);
        item.GetComponent<ItemObject>().itemNameBox = Make("NameBox", item.transform, typeof(RectTransform));
        item.GetComponent<ItemObject>().itemNameText = UI<Text>("Name", item.GetComponent<ItemObject>().itemNameBox.transform);
        // Each template's childObjects is set to an array, empty unless filled, rather than left
        // null.
        item.GetComponent<ItemObject>().childObjects = new GameObject[0];
        Resources.Add("ItemObjectPrefab", item);

        // The campfire's logs are a ChildInteractable that points back at its FireSource and is
        // listed in childObjects. Show leaves such parts out of its in-view list.
        GameObject campfire = Fire("Campfire", new Vector3(0.4f, 0.6f, 0.4f), new Vector3(0, 0.8f, 0));
        GameObject logs = Make("CampfireLogs", campfire.transform, typeof(ChildInteractable), typeof(MeshRenderer));
        Box(logs, new Vector3(1.2f, 0.3f, 1.2f), new Vector3(0, 0.15f, 0));
        logs.GetComponent<ChildInteractable>().parent = campfire.GetComponent<FireSource>();
        campfire.GetComponent<FireSource>().childObjects = new[] { logs };
        GameObject torch = Fire("StandingTorch", new Vector3(0.3f, 2, 0.3f), new Vector3(0, 1, 0));
        GameObject chest = Make("SmallChest", prefabs, typeof(StorageContainer), typeof(Inventory), typeof(MeshRenderer), typeof(NetworkIdentity));
        Box(chest, new Vector3(1, 0.8f, 0.6f), new Vector3(0, 0.4f, 0));
        // The chest's inventory gets 10 places and a title.
        chest.GetComponent<Inventory>().size = 10;
        chest.GetComponent<Inventory>().title = "Small Chest";
        chest.GetComponent<StorageContainer>().childObjects = new GameObject[0];
        game.spawnablePrefabs = new Dictionary<string, GameObject> { { "campfire", campfire }, { "standingTorch", torch }, { "smallChest", chest } };

        logPrefab = WorldObject("Log", new Vector3(0.4f, 0.4f, 1.6f));
        leafPrefab = WorldObject("Leaf", new Vector3(0.3f, 0.1f, 0.3f));
        SpawnRules logRules = new SpawnRules { threshold = 0.7f, spawnRelations = new SpawnRelation[0] };
        SpawnRules leafRules = new SpawnRules { threshold = 0.7f, spawnRelations = new[] { new SpawnRelation { prefabType = "log", maxDistance = 4 } } };
        game.objectPrefabs = new[]
        {
            new ObjectPrefabs { prefabType = "log", spawnRules = logRules, prefabs = new[] { new ObjectPrefab { prefab = logPrefab.gameObject } } },
            new ObjectPrefabs { prefabType = "leaf", spawnRules = leafRules, prefabs = new[] { new ObjectPrefab { prefab = leafPrefab.gameObject } } },
        };

        // The network manager root; Host calls StartHost on it after the first frame.
        GameObject manager = Make("NetworkManager", null, typeof(MyNetworkManager), typeof(MyNetworkManagerHUD));
        networkManager = manager.GetComponent<MyNetworkManager>();
        networkManager.gameObj = gameObj;
        networkManager.worldPrefab = world;
        networkManager.playerPrefab = player;

        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    /// <summary>
    /// Panes are children of the active inventory screen, so Make leaves them active and they are
    /// switched off by hand. They stay closed until something opens them.
    /// </summary>
    UIPane Pane(string name, Transform parent, GameObject slotPrefab)
    {
        GameObject pane = Make(name, parent, typeof(RectTransform), typeof(UIPane), typeof(InventoryUI));
        pane.SetActive(false);
        InventoryUI ui = pane.GetComponent<InventoryUI>();
        ui.game = game;
        ui.cursor = cursor;
        ui.title = "Inventory";
        ui.itemSlotPrefab = slotPrefab;
        ui.titleText = UI<Text>("Title", pane.transform);
        ui.grid = UI<GridLayoutGroup>("Grid", pane.transform);
        ui.itemSlotContainer = ui.grid.gameObject;
        pane.GetComponent<UIPane>().inventoryUIManager = inventoryUIManager;
        pane.GetComponent<UIPane>().containerUI = ui;
        return pane.GetComponent<UIPane>();
    }

    GameObject Fire(string name, Vector3 size, Vector3 center)
    {
        // The FireSource uses the particle system on its own object as fireFX, so it counts as lit
        // while that system plays. The Fire tag marks it.
        GameObject fire = Make(name, prefabs, typeof(FireSource), typeof(ParticleSystem), typeof(MeshRenderer), typeof(NetworkIdentity));
        fire.tag = "Fire";
        Box(fire, size, center);
        fire.GetComponent<FireSource>().fireFX = fire.GetComponent<ParticleSystem>();
        fire.GetComponent<FireSource>().childObjects = new GameObject[0];
        return fire;
    }

    CanPickUp WorldObject(string name, Vector3 size)
    {
        GameObject obj = Make(name, prefabs, typeof(CanPickUp), typeof(MeshRenderer), typeof(NetworkIdentity));
        // The collider is centred at half height so it rests on the origin: a log 0.4 high gets a
        // centre y of 0.2.
        Box(obj, size, new Vector3(0, size.y / 2, 0));
        obj.GetComponent<CanPickUp>().childObjects = new GameObject[0];
        return obj.GetComponent<CanPickUp>();
    }
}
