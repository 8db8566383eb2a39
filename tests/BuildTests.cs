/*
 * Checks the item table lookup and the two temperature formulas. The item test builds a scene and
 * runs a frame before reading item data. The damage and delta-temperature tests call the static
 * TemperatureController methods with no scene at all.
 */
using UnityEngine;
using Xunit;

public class BuildTests
{
    [Fact]
    public void ItemTableGivesNameSpriteAndStackSize()
    {
        // The scene is built and one frame is run before any Item is created, so item data and the
        // Resources sprite lookup are read inside a running engine.
        Scene.Build();
        Engine.RunFrame();
        Item log = new Item(0);
        Item leaf = new Item(1, 3);
        Assert.Equal("Log", log.internalData.name);
        Assert.Equal("ItemSprites/log", log.internalData.spritePath);
        Assert.Equal(5, log.internalData.maxStackSize);
        Assert.Equal("Leaf", leaf.internalData.name);
        Assert.Equal(3, leaf.instanceData.count);
        Assert.NotNull(Resources.Load(leaf.internalData.spritePath, typeof(Sprite)));
    }

    [Fact]
    public void DamageBandsHealWhenWarmAndHurtWhenColdOrWet()
    {
        // Positive results are damage and negative ones are healing. At 30, dry heals while wet
        // hurts by 0.0275, so wetness alone moves 30 into a damaging band.
        Assert.Equal(-0.0025f, TemperatureController.CalculateDamage(50, false), 5);
        Assert.Equal(0.0575f, TemperatureController.CalculateDamage(0, false), 5);
        Assert.Equal(-0.0425f, TemperatureController.CalculateDamage(100, false), 5);
        Assert.True(TemperatureController.CalculateDamage(30, false) < 0);
        Assert.Equal(0.0275f, TemperatureController.CalculateDamage(30, true), 5);
    }

    [Fact]
    public void DeltaTempWarmsAboveFreezingAndCoolsBelow()
    {
        // The expected values put the switch between 49 and 50: 50 warms by 0.05, 49 cools by
        // 0.01, and the extremes 100 and 0 give about +0.199 and -0.0993.
        Assert.Equal(0.05f, TemperatureController.CalculateDeltaTemp(50), 4);
        Assert.Equal(-0.01f, TemperatureController.CalculateDeltaTemp(49), 3);
        Assert.Equal(0.199f, TemperatureController.CalculateDeltaTemp(100), 3);
        Assert.Equal(-0.0993f, TemperatureController.CalculateDeltaTemp(0), 3);
    }
}
