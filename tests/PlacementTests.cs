/*
 * Exercises object placement from ghosts, hover highlighting and fire state through the command
 * driver, reading per-object summaries from the "in view:" line of Show(). Entry picks one
 * object's summary by name. Tick waits for the player's food to change so a survival tick has run
 * before temperature and wetness are compared with the TemperatureController formulas. The last
 * test builds a bare scene to check CustomMaterial on its own.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlacementTests
{
    static string Entry(Commands commands, string name)
    {
        // Drops the 8-character "in view:" prefix and splits entries on semicolons. Matching name
        // plus " at " keeps "Campfire" from matching the ghost "Campfire(Clone)", and an absent
        // object gives "", which tests use to assert removal.
        string line = commands.Show().Split('\n').First(l => l.StartsWith("in view:")).Substring(8);
        return line.Split(';').Select(e => e.Trim()).FirstOrDefault(e => e.StartsWith(name + " at ")) ?? "";
    }

    static void Tick(Commands commands, Player player)
    {
        float food = player.food;
        // Runs at most 10 single waits and stops as soon as food changes. If food never changes,
        // it returns after the 10th wait anyway.
        for (int i = 0; i < 10 && player.food == food; i++)
        {
            commands.Execute("wait 1");
        }
    }

    [Fact]
    public void PlacedCampfireSitsInItsChunkNamedAfterItsPrefab()
    {
        Commands commands = Play.Start();
        Game game = commands.Game();
        // Key i starts a campfire ghost at the pointer. The scroll during placement bears on the
        // yaw checked on the placed fire below.
        commands.Run("key i", "point 960 480", "scroll 1");
        Assert.Contains("ghost valid", Entry(commands, "Campfire(Clone)"));
        commands.Run("click 0", "wait 2");
        Assert.False(game.objectPlacementManager.IsPlacingObject());
        // The ghost summary is gone, and a real object named without "(Clone)" stands at the
        // pointer.
        Assert.Equal("", Entry(commands, "Campfire(Clone)"));
        Assert.StartsWith("Campfire at 960,480 (2.0 away", Entry(commands, "Campfire"));
        GameObject campfire = GameObject.Find("Campfire");
        Assert.Equal(345f, campfire.transform.rotation.eulerAngles.y, 1);
        // The fire must be parented under the chunk containing its position, be listed both
        // unfiltered and under "Fire", and be found by the world's nearby search within
        // interactRange.
        Chunk chunk = game.world.GetChunkFromCoord(campfire.transform.position).GetComponent<Chunk>();
        Assert.Same(chunk.transform, campfire.transform.parent);
        Assert.Contains(campfire, chunk.GetObjects());
        Assert.Contains(campfire, chunk.GetObjects("Fire"));
        Assert.Contains(campfire, game.world.RequestNearbyObjects(game.player.transform.position, PlayerData.interactRange, "Fire"));
    }

    [Fact]
    public void EachKeyStartsItsGhostAndSameKeyOrRightClickCancels()
    {
        Commands commands = Play.Start();
        commands.Run("point 960 480");
        // Each triple is the key, the object name and the cancel action: the same key again for
        // the torch and the chest, a right-click for the campfire.
        foreach (string[] ghost in new[] { new[] { "o", "StandingTorch", "key o" }, new[] { "u", "SmallChest", "key u" }, new[] { "i", "Campfire", "click 1" } })
        {
            commands.Run("key " + ghost[0], "wait 1");
            Assert.Contains("ghost valid", Entry(commands, ghost[1] + "(Clone)"));
            commands.Run(ghost[2], "wait 1");
            Assert.False(commands.Game().objectPlacementManager.IsPlacingObject());
            Assert.Equal("", Entry(commands, ghost[1] + "(Clone)"));
            Assert.Null(GameObject.Find(ghost[1]));
        }
    }

    [Fact]
    public void GhostOutOfReachOnAnObjectOrTooSteepIsInvalidAndNotPlaced()
    {
        Commands commands = Play.Start();
        Game game = commands.Game();
        ObjectPlacementManager placement = game.objectPlacementManager;
        // At 960,650 the ghost is 6.6 away and marked invalid.
        commands.Run("key i", "point 960 650");
        Assert.Contains("6.6 away, ghost invalid", Entry(commands, "Campfire(Clone)"));
        // 1008,575 is where the hover test finds a log, so here the ghost sits on an object and is
        // also invalid.
        commands.Run("click 0", "point 1008 575");
        Assert.Contains("ghost invalid", Entry(commands, "Campfire(Clone)"));
        // Clicking an invalid ghost places nothing and keeps placement mode on.
        commands.Run("click 0");
        Assert.True(placement.IsPlacingObject());
        Assert.Null(GameObject.Find("Campfire"));

        // Pressing the same key cancels the pending ghost, per the previous test, so the next key
        // i starts fresh.
        commands.Run("key i");
        // Measures the terrain slope under 960,480 while skipping the Ignore Raycast layer. The
        // test needs a slope strictly between 0.1 and 50 degrees to mean anything.
        Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(960, 480, 0)), out RaycastHit hit, 100, ~LayerMask.GetMask("Ignore Raycast"));
        float slope = Vector3.Angle(hit.normal, Vector3.up);
        Assert.True(slope > 0.1f && slope < 50);
        // Setting spawnNormal on the prefab in spawnablePrefabs is what the final assertion
        // checks: the placed campfire tilts to the ground.
        game.spawnablePrefabs["campfire"].GetComponent<ChunkObject>().spawnNormal = true;
        // Half the measured slope as the limit makes the same spot too steep.
        placement.maxSlope = slope / 2;
        commands.Run("key i", "point 960 480");
        Assert.Contains("ghost invalid", Entry(commands, "Campfire(Clone)"));
        commands.Run("click 0");
        Assert.Null(GameObject.Find("Campfire"));
        // Raising the limit back to 50 makes the spot valid after a frame, and the placed
        // campfire's up vector then leans by the measured slope.
        placement.maxSlope = 50;
        commands.Run("wait 1");
        Assert.Contains("ghost valid", Entry(commands, "Campfire(Clone)"));
        commands.Run("click 0");
        Assert.Equal(slope, Vector3.Angle(GameObject.Find("Campfire").transform.up, Vector3.up), 1);
    }

    [Fact]
    public void UnknownPrefabKeyPlacesNothingAndLogsAnError()
    {
        Commands commands = Play.Start();
        // Console.Error is swapped for a StringWriter to capture the logged error and is restored
        // in finally, even if a step throws.
        TextWriter console = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try
        {
            commands.Game().objectPlacementManager.StartPlaceObject("bonfire");
            commands.Run("point 960 480", "click 0");
        }
        finally
        {
            Console.SetError(console);
        }
        // An unknown key must log the error, leave placement mode off and create no clone.
        Assert.Contains("Error: Attempted to spawn object that doesn't exist in list of spawnables. Key: bonfire", log.ToString());
        Assert.False(commands.Game().objectPlacementManager.IsPlacingObject());
        Assert.DoesNotContain("Clone", commands.Show());
    }

    [Fact]
    public void HoverHighlightsWithinReachShowsItemNameAndChildPassesToParent()
    {
        Commands commands = Play.Start();
        // At 1008,575 the log 2.6 away is highlighted. Pointing at a leaf clears the log's
        // highlight, and the leaf 3.4 away shows no highlight.
        commands.Run("point 1008 575");
        Assert.StartsWith("Log at 1008,571 (2.6 away, highlighted)", Entry(commands, "Log"));
        commands.Run("point leaf");
        Assert.DoesNotContain("highlighted", Entry(commands, "Log"));
        Assert.StartsWith("Leaf at 869,565 (3.4 away)", Entry(commands, "Leaf"));

        // Drops a log as an ItemObject at 960,480. Its label appears only while it is hovered, and
        // pointing away keeps the item text but drops the highlight.
        commands.Run("key `", "key tab", "point slot middle 0", "click 0", "key tab", "point 960 480", "click 0", "wait 2");
        Assert.DoesNotContain("label", Entry(commands, "ItemObject(Clone)"));
        commands.Run("point itemobject");
        Assert.Contains("highlighted, Log x1, label Log", Entry(commands, "ItemObject(Clone)"));
        commands.Run("point 960 300");
        Assert.EndsWith("away, Log x1)", Entry(commands, "ItemObject(Clone)"));

        // Places a campfire and points at its child logs. Hovering the child highlights the parent
        // Campfire, and the click lights it; it stays lit as hover moves between child, parent and
        // away.
        commands.Run("key i", "point 960 480", "click 0", "point 960 300", "point campfirelogs");
        Assert.Contains("highlighted, out", Entry(commands, "Campfire"));
        commands.Run("click 0");
        Assert.Contains("highlighted, lit", Entry(commands, "Campfire"));
        commands.Run("point campfire");
        Assert.Contains("highlighted, lit", Entry(commands, "Campfire"));
        commands.Run("point campfirelogs");
        Assert.Contains("highlighted, lit", Entry(commands, "Campfire"));
        commands.Run("point 960 300");
        Assert.EndsWith("away, lit)", Entry(commands, "Campfire"));
    }

    [Fact]
    public void ClickedFireStaysLitOrOutAndOnlyLitFireWarmsAndDries()
    {
        Commands commands = Play.Start();
        Game game = commands.Game();
        Player player = game.player;
        // Places a standing torch in front of the player and clicks it lit. Wetness is then set to
        // 100 before one tick.
        commands.Run("key o", "point 960 480", "click 0", "point standingtorch", "click 0", "wait 10");
        Assert.Contains("lit", Entry(commands, "StandingTorch"));
        player.wetTimer = 100;
        float temperature = player.temperature;
        Tick(commands, player);
        // A lit fire counts as 80 alongside the world temperature in the target warmth, and
        // wetness drops by 5 in the tick.
        float expected = temperature + TemperatureController.CalculateDeltaTemp((game.world.temperature + 80) / 2);
        Assert.Equal(expected, player.temperature, 3);
        Assert.True(player.temperature > temperature);
        Assert.Equal(95, player.wetTimer, 3);

        // Clicking again puts the torch out. Only world temperature then drives the change, and
        // wetness drops by just 1.
        commands.Run("click 0", "wait 10");
        Assert.Contains("out", Entry(commands, "StandingTorch"));
        player.wetTimer = 100;
        temperature = player.temperature;
        Tick(commands, player);
        Assert.Equal(temperature + TemperatureController.CalculateDeltaTemp(game.world.temperature), player.temperature, 3);
        Assert.True(player.temperature < temperature);
        Assert.Equal(99, player.wetTimer, 3);
    }

    [Fact]
    public void CustomMaterialPutsItsMaterialInWhiteOnItsRawImage()
    {
        Scene.Build();
        GameObject go = new GameObject("Custom", typeof(RectTransform));
        RawImage image = go.AddComponent<RawImage>();
        // The red material is expected to be set to white once a frame runs, and the RawImage
        // takes this same material instance.
        Material material = new Material(Shader.Find("Standard")) { color = Color.red };
        go.AddComponent<CustomMaterial>().material = material;
        Engine.RunFrame();
        Assert.Same(material, image.material);
        Assert.Equal(Color.white, material.color);
    }
}
