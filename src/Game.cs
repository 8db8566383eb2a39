/*
 * Central scene object that other scripts reach for shared references. Each frame it spawns the
 * local player once, when the world is ready, and runs tick updates at a fixed interval. Ticks go
 * time, temperature, weather, then world and player, and the last two run only once a world
 * exists.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Game : MonoBehaviour
{
    public int seed = -1;
    public Player player;
    public World world;
    public Camera mainCamera;
    public InventoryUIManager inventoryUIManager;
    public HotbarUI hotbar;
    public ObjectPlacementManager objectPlacementManager;
    public TimeController timeController;
    public ObjectPrefabs[] objectPrefabs;
    public Dictionary<string, GameObject> spawnablePrefabs = new Dictionary<string, GameObject>();

    // Seconds between two ticks of the survival, time and weather updates.
    public float tickLength = 0.1f;

    private List<GameObject> playerList = new List<GameObject>();
    private float tickTimer;
    /// <summary>
    /// Keeps the spawn from repeating on later frames.
    /// </summary>
    private bool playerSpawned;

    void Awake()
    {
        timeController = GetComponent<TimeController>();
    }

    void Update()
    {
        if (!playerSpawned && player != null && world != null && world.isReady)
        {
            player.SetSpawnPoint(world.defaultSpawnPoint);
            player.SpawnPlayer();
            playerSpawned = true;
        }

        tickTimer += Time.deltaTime;
        // Subtracting keeps leftover time, but at most one tick runs per frame. A deltaTime of
        // 0.25 with a length of 0.1 runs one tick and leaves 0.15, so the next frame ticks at
        // once.
        if (tickTimer >= tickLength)
        {
            tickTimer -= tickLength;
            TickUpdate();
        }
    }

    void TickUpdate()
    {
        timeController.TickUpdate();
        GetComponent<TemperatureController>().TickUpdate();
        GetComponent<WeatherController>().TickUpdate();
        if (world != null)
        {
            world.TickUpdate();
            if (player != null)
            {
                player.TickUpdate();
            }
        }
    }

    public void SetWorld(GameObject worldObject)
    {
        world = worldObject.GetComponent<World>();
    }

    /// <summary>
    /// Expects hotbar and inventoryUIManager, with its cursor, to be set already, as Scene does.
    /// The hotbar is initialised before it gets the player's inventory.
    /// </summary>
    public void SetPlayer(GameObject playerObject)
    {
        Debug.Log("(Game) Setting local player: " + playerObject.name);
        player = playerObject.GetComponent<Player>();

        hotbar.player = player;
        hotbar.InitializeHotbarUI();
        hotbar.SetInventory(player.inventory);

        inventoryUIManager.cursor.player = playerObject;
        inventoryUIManager.cursor.InitializeContainer();
    }

    public void AddPlayerToPlayerList(GameObject playerObject)
    {
        playerList.Add(playerObject);
    }
}
