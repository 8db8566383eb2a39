/*
 * Checks the time cycle, world temperature, wind and snow effects, and the per-tick survival rules
 * for warmth, wetness, food and health. Several tests call AdvanceTime or Player.TickUpdate
 * directly to measure one exact step, while others run frames through the command driver. Fire
 * instantiates a campfire, spawns it on the server, moves it into the chunk at the given position,
 * and lights it when asked.
 */
using Mirror;
using UnityEngine;
using Xunit;

public class SurvivalTests
{
    static FireSource Fire(Game game, Vector3 position, bool lit)
    {
        GameObject fire = Object.Instantiate(game.spawnablePrefabs["campfire"], position, Quaternion.identity);
        // The object is spawned on the server before the chunk move RPC is called on it.
        NetworkServer.Spawn(fire);
        // Puts the fire into the chunk at its position, where chunk object lists can find it.
        fire.GetComponent<ChunkObject>().RpcMoveToChunk(game.world.GetChunkFromCoord(position));
        FireSource source = fire.GetComponent<FireSource>();
        if (lit)
        {
            source.Activate();
        }
        return source;
    }

    [Fact]
    public void TimeAdvancesByDayAndNightSpeedEachTickAndTurnsTheSun()
    {
        Commands commands = Play.Start();
        TimeController time = commands.Game().timeController;
        Transform sun = time.sunLight.transform;
        // Separate day and night speeds let the test tell from the tick counts which speed each
        // step used.
        time.daySpeed = 4;
        time.nightSpeed = 9;
        commands.Run("wait 5");
        Assert.Equal(2504, time.ticks);
        Assert.True(Quaternion.Angle(sun.rotation, Quaternion.Euler(90, -30, 0)) < 1);
        // From 4984, four day steps of 4 reach exactly 5000. The following step uses night speed
        // 9, giving 5009.
        time.ticks = 4984;
        commands.Run("wait 20");
        Assert.Equal(5000, time.ticks);
        Assert.Contains("time: 5000 of 10000 (night)", commands.Show());
        Assert.True(Quaternion.Angle(sun.rotation, Quaternion.Euler(180, -30, 0)) < 1);
        commands.Run("wait 4");
        Assert.Equal(5009, time.ticks);
    }

    [Fact]
    public void DayIsTheFirstHalfOfEachCycleAndNightTheSecond()
    {
        TimeController time = Play.Start().Game().timeController;
        // Day covers ticks 0 to just under 5000 of each 10000-tick cycle, so 10000 and 14999.5
        // count as day again while 5000 and 19999.5 are night.
        foreach (float ticks in new float[] { 0, 4999, 10000, 14999.5f })
        {
            time.ticks = ticks;
            Assert.True(time.IsDay() && !time.IsNight(), "day at " + ticks);
        }
        foreach (float ticks in new float[] { 5000, 9999, 15000, 19999.5f })
        {
            time.ticks = ticks;
            Assert.True(time.IsNight() && !time.IsDay(), "night at " + ticks);
        }
    }

    [Fact]
    public void OneStepNeverPassesTheNext500TickBoundary()
    {
        TimeController time = Play.Start().Game().timeController;
        time.daySpeed = 1000;
        time.nightSpeed = 1;
        // Even at day speed 1000, a step from 2500, 2750 or 2999 stops at 3000, and 4999 stops at
        // 5000. The step after 5000 uses night speed 1, and 2700 at speed 30 lands on 2730 because
        // it stays below the boundary.
        foreach (float start in new float[] { 2500, 2750, 2999 })
        {
            time.ticks = start;
            time.AdvanceTime();
            Assert.Equal(3000, time.ticks);
        }
        time.ticks = 4999;
        time.AdvanceTime();
        Assert.Equal(5000, time.ticks);
        time.AdvanceTime();
        Assert.Equal(5001, time.ticks);
        time.daySpeed = 30;
        time.ticks = 2700;
        time.AdvanceTime();
        Assert.Equal(2730, time.ticks);
    }

    [Fact]
    public void WorldTemperatureCarriesTheControllersAndFollowsTheTimeOfDay()
    {
        Commands commands = Play.Start();
        Game game = commands.Game();
        TemperatureController controller = game.GetComponent<TemperatureController>();
        // Zero speeds hold the time still, so the temperature reading is stable between frames.
        game.timeController.daySpeed = 0;
        game.timeController.nightSpeed = 0;
        commands.Run("wait 5");
        float noon = game.world.temperature;
        Assert.Equal(controller.temperature, noon);
        Assert.InRange(noon, 20, 50);
        Assert.Contains("world temperature " + noon.ToString("0.0"), commands.Show());
        // Shrinking ticksInCycle moves the same tick to another point of the cycle. The expected
        // 20-degree drop shows world temperature follows that position.
        game.timeController.ticksInCycle = 3334;
        commands.Run("wait 5");
        Assert.Equal(controller.temperature, game.world.temperature);
        Assert.Equal(noon - 20, game.world.temperature, 1);
    }

    [Fact]
    public void WindDirectionWalksAndSnowAndWindEffectsFollowIt()
    {
        Commands commands = Play.Start();
        WeatherController weather = commands.Game().GetComponent<WeatherController>();
        // Over 25 frames the direction moves away from 90 but by no more than half a degree.
        weather.windDirection = 90;
        weather.windFXList[0].transform.rotation = Quaternion.Euler(30, 0, 0);
        commands.Run("wait 25");
        float direction = weather.windDirection;
        Assert.NotEqual(90, direction);
        Assert.InRange(direction, 89.5f, 90.5f);
        // Expected snow drift is the wind direction's unit vector times 2 times 0.5, spread by
        // ±0.5. Near 90 degrees x is about 0 and z about -1, so x spans about -0.5..0.5 and z
        // about -1.5..-0.5.
        ParticleSystem.VelocityOverLifetimeModule drift = weather.snowFX.velocityOverLifetime;
        float x = 2 * Mathf.Cos(direction * Mathf.Deg2Rad) * 0.5f;
        float z = -2 * Mathf.Sin(direction * Mathf.Deg2Rad) * 0.5f;
        Assert.Equal(x - 0.5f, drift.x.constantMin, 4);
        Assert.Equal(x + 0.5f, drift.x.constantMax, 4);
        Assert.Equal(z - 0.5f, drift.z.constantMin, 4);
        Assert.Equal(z + 0.5f, drift.z.constantMax, 4);
        Assert.Equal(200, weather.snowFX.emission.rateOverTime.constantMax);
        // The wind effect keeps its x tilt of 30, while every wind effect's yaw follows the wind
        // direction.
        Assert.Equal(30, weather.windFXList[0].transform.rotation.eulerAngles.x, 1);
        foreach (ParticleSystem wind in weather.windFXList)
        {
            Assert.Equal(direction, wind.transform.rotation.eulerAngles.y, 1);
            Assert.Equal(1.5f, wind.emission.rateOverTime.constantMin);
            Assert.Equal(2.5f, wind.emission.rateOverTime.constantMax);
        }
    }

    [Fact]
    public void SurvivalTicksCoolDrainFoodHurtWhenColdAndShowOnTheHud()
    {
        Commands commands = Play.Start();
        Player player = commands.Game().player;
        // Starting from health 50, after 50 frames warmth has dropped into 79.x, health has risen,
        // and food has fallen by ten drain steps.
        player.health = 50;
        commands.Run("wait 50");
        Assert.InRange(player.temperature, 79, 79.99f);
        Assert.True(player.health > 50);
        Assert.Equal(100 - 10 * PlayerData.foodDrainRate, player.food, 4);
        // At warmth 10 the damage band hurts. Health falls by between 0.45 and 0.5 over the next
        // 50 frames while warmth keeps dropping.
        player.temperature = 10;
        float health = player.health;
        commands.Run("wait 50");
        Assert.True(player.temperature < 10);
        Assert.InRange(player.health, health - 0.5f, health - 0.45f);
        string screen = commands.Show();
        // The HUD shows health rounded to a whole number next to one-decimal health, warmth and
        // food.
        Assert.Contains("HUD: " + Mathf.Round(player.health) + " HP | health " + player.health.ToString("0.0"), screen);
        Assert.Contains("warmth " + player.temperature.ToString("0.0") + " | food " + player.food.ToString("0.0"), screen);
    }

    [Fact]
    public void WarmthMovesTowardTheAverageOfWorldAndLitFiresInReach()
    {
        Game game = Play.Start().Game();
        Player player = game.player;
        Vector3 at = player.transform.position;
        // With the world at -40, one lit fire gives a target of 20 and two give 40, matching
        // (-40+80)/2 and (-40+80+80)/3. The unlit fire changes nothing, and the last fire, about
        // 2.24 away with warmthDistance 2, is out of reach.
        game.world.temperature = -40;
        float[] expected = { 0, 0, 20, 40, 40 };
        for (int i = 0; i < expected.Length; i++)
        {
            if (i > 0)
            {
                Fire(game, at + new Vector3(i - 2, 0, 1), i > 1).warmthDistance = i == 4 ? 2 : 3;
            }
            player.temperature = 60;
            // TickUpdate is called once, from warmth 60 each time, so exactly one step of
            // CalculateDeltaTemp is compared.
            player.TickUpdate();
            Assert.Equal(60 + TemperatureController.CalculateDeltaTemp(expected[i]), player.temperature, 4);
        }
    }

    [Fact]
    public void WetnessGrowsWithDepthAndDriesFasterOnlyByALitFireInReach()
    {
        Game game = Play.Start().Game();
        Player player = game.player;
        Vector3 ground = player.transform.position;
        foreach (float depth in new float[] { 0.25f, 0.75f, 3 })
        {
            player.wetTimer = 10;
            player.temperature = 30;
            player.health = 50;
            // The player is lowered by depth below 21.45. Wetness grows by 2 times the depth
            // capped at 1, so 0.25 adds 0.5, 0.75 adds 1.5 and 3 adds 2, and health takes the wet
            // damage.
            player.transform.position = new Vector3(ground.x, 21.45f - depth, ground.z);
            player.TickUpdate();
            Assert.Equal(10 + 2 * Mathf.Min(depth, 1), player.wetTimer, 4);
            Assert.Equal(50 - TemperatureController.CalculateDamage(player.temperature, true), player.health, 4);
        }
        player.transform.position = ground;
        // From 12 on dry ground wetness dries by 1 to 11, and an unlit fire still dries only 1, to
        // 10.
        player.TickUpdate();
        Assert.Equal(11, player.wetTimer, 4);
        FireSource fire = Fire(game, ground + new Vector3(1, 0, 0), false);
        player.TickUpdate();
        Assert.Equal(10, player.wetTimer, 4);
        // A lit fire speeds drying only within warmthDistance. At 0.5 the fire 1 unit away does
        // not count (9), at 3 it does, drying 5 (4), and the next tick stops at 0 instead of -1.
        fire.Activate();
        fire.warmthDistance = 0.5f;
        player.TickUpdate();
        Assert.Equal(9, player.wetTimer, 4);
        fire.warmthDistance = 3;
        player.TickUpdate();
        Assert.Equal(4, player.wetTimer, 4);
        player.TickUpdate();
        Assert.Equal(0, player.wetTimer);
    }

    [Fact]
    public void ColdDamageIsHalvedNearAFireButHealingIsNot()
    {
        Game game = Play.Start().Game();
        Player player = game.player;
        // Tries warmth 10 (damage) and 100 (healing, negative damage) first without and then with
        // a lit fire 1 unit away. Only positive damage is halved.
        for (int i = 0; i < 2; i++)
        {
            if (i == 1)
            {
                Fire(game, player.transform.position + new Vector3(1, 0, 0), true);
            }
            foreach (float temperature in new float[] { 10, 100 })
            {
                player.health = 50;
                player.temperature = temperature;
                player.TickUpdate();
                float damage = TemperatureController.CalculateDamage(player.temperature, false);
                Assert.Equal(50 - damage * (i == 1 && damage > 0 ? 0.5f : 1), player.health, 4);
            }
        }
    }
}
