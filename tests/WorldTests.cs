/*
 * Checks world generation, chunk streaming, movement, spawn rules and chunk ownership of objects,
 * mostly through a game started with seed 42. Helpers fetch a chunk by coordinate, compare vectors
 * within 0.001, measure ground distance by raycast, recompute a mesh's normals without neighbour
 * blending, and check which chunks are active around a centre. Spawned builds a bare scene, runs
 * WorldGeneration's spawn pass over three fixed points and one log, and returns the floored x of
 * each spawned leaf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldTests
{
    static Chunk ChunkAt(World world, int x, int z)
    {
        return world.chunks[new ChunkCoord(x, z)].GetComponent<Chunk>();
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.001f, expected + " != " + actual);
    }

    static float GroundBelow(Transform t)
    {
        Assert.True(Physics.Raycast(new Ray(t.position, Vector3.down), out RaycastHit hit, 5));
        return hit.distance;
    }

    static Vector3[] UnblendedNormals(Chunk chunk)
    {
        Mesh mesh = new Mesh();
        // A new mesh with only the vertices and triangles, with normals recalculated, gives the
        // chunk's own normals without the blending the live mesh carries.
        mesh.vertices = chunk.meshFilter.mesh.vertices;
        mesh.triangles = chunk.meshFilter.mesh.triangles;
        mesh.RecalculateNormals();
        return mesh.normals;
    }

    static void AssertViewAround(World world, int x, int z)
    {
        foreach (KeyValuePair<ChunkCoord, GameObject> chunk in world.chunks)
        {
            // A chunk is in view when both coordinate differences are within viewDistanceInChunks,
            // a square rather than a circle. Its active state and its presence in activeChunks
            // must both agree with that.
            bool inView = Math.Abs(chunk.Key.x - x) <= world.viewDistanceInChunks && Math.Abs(chunk.Key.z - z) <= world.viewDistanceInChunks;
            Assert.Equal(inView, chunk.Value.activeSelf);
            Assert.Equal(inView, world.activeChunks.Contains(chunk.Key));
        }
        // 81 active chunks is a 9-by-9 square, which matches a view distance of 4.
        Assert.Equal(81, world.activeChunks.Count);
    }

    // Points at x 0, 3 and 7 with heights 10, 22 and 30; a log lies at the origin.
    static string Spawned(SpawnRules rules, params SpawnRelation[] relations)
    {
        Scene scene = Scene.Build();
        // Threshold 0 and density 1 are fixed for every case, so the results differ only by the
        // height limits and relations passed in.
        rules.threshold = 0;
        rules.density = 1;
        rules.spawnRelations = relations;
        GameObject log = UnityEngine.Object.Instantiate(scene.logPrefab.gameObject, new Vector3(0, 22, 0), Quaternion.identity);
        // The log is given objectType "log" so relations naming "log" find it at the origin.
        log.GetComponent<ChunkObject>().objectType = "log";
        WorldGeneration.InitializeWorldGeneration(7, new[] { new ObjectPrefabs { prefabType = "leaf", spawnRules = rules, prefabs = new[] { new ObjectPrefab { prefab = scene.leafPrefab.gameObject } } } });
        List<Vector3> points = new List<Vector3> { new Vector3(0, 10, 0), new Vector3(3, 22, 0), new Vector3(7, 30, 0) };
        // Passes the candidate points, the existing objects that relations are checked against,
        // and the log's collider. "0 3" in the result means the points at x 0 and 3 spawned.
        List<GameObject> spawned = WorldGeneration.TrySpawnObjects(points, new List<GameObject> { log }, log.GetComponent<Collider>());
        return string.Join(" ", spawned.Select(o => Mathf.FloorToInt(o.transform.position.x)));
    }

    [Fact]
    public void HostCreatesWorldAndPutsLocalPlayerOnGroundWithCameraEffectsHudHotbarAndCursor()
    {
        Commands commands = Play.Start();
        Game game = commands.Game();
        Assert.Same(game.world, GameObject.Find("World").GetComponent<World>());
        Player player = GameObject.Find("Local Player").GetComponent<Player>();
        Assert.Same(game.player, player);
        Chunk origin = ChunkAt(game.world, 0, 0);
        // Index 16*33+16 is row 16, column 16 of the 33-by-33 vertex grid, the chunk centre. The
        // player is expected 0.5 above it.
        Vector3 ground = new Vector3(16, origin.meshFilter.mesh.vertices[16 * 33 + 16].y, 16);
        Assert.True(Physics.Raycast(new Ray(player.transform.position, Vector3.down), out RaycastHit hit, 5));
        Assert.Same(origin.transform, hit.transform);
        Near(ground, hit.point);
        Assert.Equal(0.5f, hit.distance, 3);
        // The skybox and the weather effects are children of the local player, so they move with
        // it.
        foreach (string name in new[] { "MountainSkybox", "SnowFX", "WindFX1", "WindFX2" })
        {
            Assert.Same(player.transform, GameObject.Find(name).transform.parent);
        }
        Assert.Same(player.transform, game.mainCamera.transform.parent);
        Assert.Equal(5, game.hotbar.hotbarSlots.Length);
        // The cursor's container must be initialised with a single slot.
        Assert.True(game.inventoryUIManager.cursor.container.Initialized());
        Assert.Equal(1, game.inventoryUIManager.cursor.container.size);

        commands.Run("wait 10");
        Func<string, float> bar = name => GameObject.Find(name).GetComponent<Slider>().value;
        Assert.Equal("100 HP", GameObject.Find("HealthLabel").GetComponent<Text>().text);
        Assert.Equal(player.health, bar("HealthBar"));
        Assert.Equal(player.temperature, bar("WarmthBar"));
        Assert.Equal(player.food, bar("FoodBar"));
        Assert.Equal(player.stamina, bar("StaminaBar"));

        // A wait with no argument returns an error message. The slot 9 pointing that follows has
        // no assertion, so only its not throwing is tested.
        Assert.Equal("bad arguments: wait\n", commands.Execute("wait"));
        commands.Run("point slot middle 9", "point slot hotbar 9");
    }

    [Fact]
    public void WorldBuildsNineByNineSeededChunksWithWaterSnowObjectsAndSpawnPoint()
    {
        World world = Play.Start().Game().world;
        Assert.Equal(42, world.seed);
        Assert.Equal(81, world.chunks.Count);
        foreach (Chunk chunk in world.chunks.Values.Select(c => c.GetComponent<Chunk>()))
        {
            // A chunk's world origin is its coord times 32, and its 33-by-33 vertices span 0..32.
            // Vertex i sits at x i%33, z i/33 with GenerateHeight of the world point; for example,
            // i=34 gives x 1, z 1.
            Vector3 origin = new Vector3(chunk.coord.x * 32, 0, chunk.coord.z * 32);
            Assert.Equal(origin, chunk.transform.position);
            Vector3[] vertices = chunk.meshFilter.mesh.vertices;
            Assert.Equal(33 * 33, vertices.Length);
            for (int i = 0; i < vertices.Length; i++)
            {
                Assert.Equal(new Vector3(i % 33, WorldGeneration.GenerateHeight(origin + new Vector3(i % 33, 0, i / 33)), i / 33), vertices[i]);
            }
            Assert.Same(chunk.transform, chunk.waterPlane.transform.parent);
            // The water plane is at local 16,21,16 above the chunk centre, and the height-map
            // filter shares the same mesh.
            Assert.Equal(new Vector3(16, 21, 16), chunk.waterPlane.transform.localPosition);
            Assert.Same(chunk.meshFilter.mesh, chunk.heightMapMeshFilter.mesh);
            Assert.Equal(1024f / 1025 / 32, chunk.meshRenderer.material.mainTextureScale.x, 6);
            Assert.All(chunk.GetObjects(), o => Assert.Equal(chunk.coord, world.GetChunkCoordFromVector3(o.transform.position)));
        }

        ILookup<string, Vector3> byType = world.chunks.Values.SelectMany(c => c.GetComponent<Chunk>().GetObjects()).ToLookup(o => o.GetComponent<ChunkObject>().objectType, o => o.transform.position);
        Assert.Equal(new[] { "leaf", "log" }, byType.Select(g => g.Key).OrderBy(k => k));
        // Every leaf must have a log within 4 units horizontally, with 0.0001 of slack for float
        // error.
        Assert.All(byType["leaf"], leaf => Assert.Contains(byType["log"], log => new Vector3(leaf.x - log.x, 0, leaf.z - log.z).magnitude <= 4.0001f));

        // The spawn point is 0.2 above the centre vertex of chunk 0,0. Seed -1 is expected to give
        // a seed in 0..int.MaxValue.
        Assert.Equal(new Vector3(16, ChunkAt(world, 0, 0).meshFilter.mesh.vertices[16 * 33 + 16].y + 0.2f, 16), world.defaultSpawnPoint);
        Assert.InRange(Play.Start(-1).Game().world.seed, 0, int.MaxValue);
    }

    [Fact]
    public void NeighbourNormalsAreAveragedAlongEverySharedEdge()
    {
        World world = Play.Start().Game().world;
        Chunk centre = ChunkAt(world, 0, 0);
        Vector3[] normals = centre.meshFilter.mesh.normals;
        Vector3[] unblended = UnblendedNormals(centre);
        foreach ((int dx, int dz) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
        {
            Chunk neighbour = ChunkAt(world, dx, dz);
            Vector3[] neighbourNormals = neighbour.meshFilter.mesh.normals;
            Vector3[] neighbourUnblended = UnblendedNormals(neighbour);
            // Corners are shared by four chunks and blended pairwise, so only the 31 inner vertices of an edge.
            for (int i = 1; i < 32; i++)
            {
                // For dx 1 the right column of row i (i*33+32) meets the neighbour's left column
                // (i*33), and for dz 1 the top row (32*33+i) meets its bottom row (i). For
                // example, i=5 with dx 1 pairs index 197 with 165.
                int mine = dx == 1 ? i * 33 + 32 : dx == -1 ? i * 33 : dz == 1 ? 32 * 33 + i : i;
                int theirs = dx == 1 ? i * 33 : dx == -1 ? i * 33 + 32 : dz == 1 ? i : 32 * 33 + i;
                Assert.Equal(normals[mine], neighbourNormals[theirs]);
                // Shared edge vertices carry identical normals, equal to the mean of the two
                // chunks' unblended normals.
                Near((unblended[mine] + neighbourUnblended[theirs]) / 2, normals[mine]);
            }
        }
    }

    [Fact]
    public void SpawnHeightLimitsAreInclusiveAndMinusOneLiftsThem()
    {
        // With heights 10, 22 and 30 at x 0, 3 and 7, limits of 22..22 keep only x 3, so both
        // bounds are inclusive. A minimum of -1 drops the lower bound (admits 10) and a maximum of
        // -1 drops the upper (admits 30).
        Assert.Equal("3", Spawned(new SpawnRules { minHeight = 22, maxHeight = 22 }));
        Assert.Equal("0 3", Spawned(new SpawnRules { minHeight = -1, maxHeight = 22 }));
        Assert.Equal("3 7", Spawned(new SpawnRules { minHeight = 22, maxHeight = -1 }));
    }

    [Fact]
    public void SpawnRelationsNeedEveryRelatedTypeWithinItsDistances()
    {
        // Horizontal distances to the log are 0, 3 and 7. minDistance 2 drops x 0, maxDistance 5
        // drops x 7, and both together leave 3.
        Assert.Equal("3 7", Spawned(new SpawnRules { minHeight = -1 }, new SpawnRelation { prefabType = "log", minDistance = 2 }));
        Assert.Equal("0 3", Spawned(new SpawnRules { minHeight = -1 }, new SpawnRelation { prefabType = "log", maxDistance = 5 }));
        Assert.Equal("3", Spawned(new SpawnRules { minHeight = -1 }, new SpawnRelation { prefabType = "log", minDistance = 2 }, new SpawnRelation { prefabType = "log", maxDistance = 5 }));
        // A relation to a type with no objects, such as rock, blocks every point. cannotSpawn
        // forbids points within maxDistance 5, leaving 7, and ignoreSpawnRelations skips relations
        // entirely.
        Assert.Equal("", Spawned(new SpawnRules { minHeight = -1 }, new SpawnRelation { prefabType = "rock" }));
        Assert.Equal("7", Spawned(new SpawnRules { minHeight = -1 }, new SpawnRelation { prefabType = "log", cannotSpawn = true, maxDistance = 5 }));
        Assert.Equal("0 3 7", Spawned(new SpawnRules { minHeight = -1, ignoreSpawnRelations = true }, new SpawnRelation { prefabType = "rock" }));
    }

    [Fact]
    public void CrossingAChunkBorderCreatesChunksInViewHidesThoseLeftAndShowsThemOnReturn()
    {
        Commands commands = Play.Start();
        World world = commands.Game().world;
        Transform player = commands.Game().player.transform;
        AssertViewAround(world, 0, 0);

        // Walking right past x 32.2 enters chunk 1,0 and creates one new 9-chunk column, taking
        // the count from 81 to 90.
        commands.Run("hold Horizontal 1");
        while (player.position.x < 32.2f)
        {
            Engine.RunFrame();
        }
        Assert.Equal(90, world.chunks.Count);
        AssertViewAround(world, 1, 0);

        // Walking back keeps all 90 chunks but deactivates the far column.
        commands.Run("hold Horizontal -1");
        while (player.position.x > 31.8f)
        {
            Engine.RunFrame();
        }
        Assert.Equal(90, world.chunks.Count);
        AssertViewAround(world, 0, 0);

        // After DeleteChunks, crossing again creates only the 81 chunks in view.
        world.DeleteChunks();
        commands.Run("wait 1", "hold Horizontal 1");
        while (player.position.x < 32.2f)
        {
            Engine.RunFrame();
        }
        Assert.Equal(81, world.chunks.Count);
        AssertViewAround(world, 1, 0);
    }

    [Fact]
    public void AxesMoveThePlayerAtTenUnitsPerSecondOnTheGroundSpaceJumpsAndTheCameraFollows()
    {
        Commands commands = Play.Start();
        Transform player = commands.Game().player.transform;
        // Two frames pass before the start position is taken.
        commands.Run("hold Horizontal 1", "hold Vertical -1", "wait 2");
        Vector3 start = player.position;
        commands.Run("wait 10");
        // 10 frames of 0.02 s at 10 units/s
        Assert.Equal(start.x + 2, player.position.x, 3);
        Assert.Equal(start.z - 2, player.position.z, 3);
        Assert.Equal(0.5f, GroundBelow(player), 3);
        // The camera is expected 16 above and 20 behind the player.
        Near(player.position + new Vector3(0, 16, -20), commands.Game().mainCamera.transform.position);

        // After a jump the ground is over 1 below after 10 frames and back to 0.5 after 50 more.
        commands.Run("hold Horizontal 0", "hold Vertical 0", "key space", "wait 10");
        Assert.True(GroundBelow(player) > 1);
        commands.Run("wait 50");
        Assert.Equal(0.5f, GroundBelow(player), 3);
    }

    [Fact]
    public void ChunkObjectMovesBetweenChunkListsAndDestroyRemovesItFromWorldAndChunk()
    {
        Commands commands = Play.Start();
        // Places a campfire at 960,470, which the test finds under chunk 0,0.
        commands.Run("key i", "point 960 470", "click 0");
        World world = commands.Game().world;
        Chunk home = ChunkAt(world, 0, 0);
        Chunk next = ChunkAt(world, 1, 0);
        GameObject fire = home.GetObjects("Fire").Single();
        ChunkObject chunkObject = fire.GetComponent<ChunkObject>();
        Assert.Same(home.gameObject, chunkObject.parentChunk);

        // Moving to coord 1,0 takes the fire out of the old chunk's lists, adds it to the new
        // chunk's, and reparents it.
        chunkObject.CmdMoveChunks(new ChunkCoord(1, 0));
        Assert.Empty(home.GetObjects("Fire"));
        Assert.DoesNotContain(fire, home.GetObjects());
        Assert.Same(fire, next.GetObjects("Fire").Single());
        Assert.Contains(fire, next.GetObjects());
        Assert.Same(next.transform, fire.transform.parent);
        Assert.Same(next.gameObject, chunkObject.parentChunk);

        // A coord with no chunk (40,40) and a null chunk RPC both leave the fire where it was.
        chunkObject.CmdMoveChunks(new ChunkCoord(40, 40));
        chunkObject.RpcMoveToChunk(null);
        Assert.Same(next.gameObject, chunkObject.parentChunk);
        Assert.Same(fire, next.GetObjects("Fire").Single());

        // After a frame the fire is destroyed, gone from the chunk lists, and no FireSource
        // remains.
        chunkObject.DestroyObject();
        commands.Run("wait 1");
        Assert.True(fire == null);
        Assert.Empty(next.GetObjects("Fire"));
        Assert.DoesNotContain(fire, next.GetObjects());
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<FireSource>());
    }

    [Fact]
    public void SyncPositionGivesHostAuthorityAndReparentsItemToTheChunkItIsOver()
    {
        Commands commands = Play.Start();
        // Drops a log at screen 100,100 so an ItemObject exists; the host holds authority over it.
        commands.Run("key `", "key tab", "point slot middle 0", "click 0", "point 100 100", "click 0", "wait 2");
        World world = commands.Game().world;
        ItemObject item = UnityEngine.Object.FindObjectsOfType<ItemObject>().Single();
        SyncPositionScript sync = item.GetComponent<SyncPositionScript>();
        Assert.True(item.hasAuthority);
        Assert.Same(ChunkAt(world, 0, 0).transform, item.transform.parent);

        Chunk next = ChunkAt(world, 1, 0);
        // 0.25 is half the item's box, so it rests on the ground
        Vector3 spot = new Vector3(40, WorldGeneration.GenerateHeight(new Vector3(40, 0, 10)) + 0.25f, 10);
        // Moving it over chunk 1,0 reparents it and updates sync.coord within 2 frames.
        item.transform.position = spot;
        commands.Run("wait 2");
        Assert.Same(next.transform, item.transform.parent);
        Assert.Equal(new ChunkCoord(1, 0), sync.coord);

        // Deactivating the chunk removes the item's authority. Reactivating restores it with the
        // position and parent unchanged.
        next.gameObject.SetActive(false);
        Assert.False(item.hasAuthority);
        next.gameObject.SetActive(true);
        Assert.True(item.hasAuthority);
        Near(spot, item.transform.position);
        Assert.Same(next.transform, item.transform.parent);

        // At 20,40,20, above chunk 0,0, the item is reparented back within a frame.
        item.transform.position = new Vector3(20, 40, 20);
        commands.Run("wait 1");
        Assert.Same(ChunkAt(world, 0, 0).transform, item.transform.parent);
        Assert.Equal(new ChunkCoord(0, 0), sync.coord);
    }
}
