/*
 * Shared static tuning values for player stats, rates, ranges and inventory sizes, read directly
 * by Player. Because they are static, changing one affects every player at once.
 */
using UnityEngine;

public static class PlayerData
{
	public static float playerHeight = 1f;
	public static float maxHealth = 100;
	public static float baseSpeed = 1;
	public static float basePlayerTemp = 80;
	public static float coldDamageTemp = 0.2f;
	public static float baseHealRate = 0.05f;
	public static float baseColdDamageRate = 0.05f;
	public static float coldDamageReductionNearFire = 0.5f;
	public static float dryRate = 1;
	public static float dryRateFire = 5;
	public static float addWetRate = 2;
	/// <summary>
	/// 60 * 80 = 4800 is the ceiling for wetTimer. At a dryRate of 1 per tick, a fully soaked
	/// player away from fires needs 4800 ticks to dry.
	/// </summary>
	public static float maxWetTimer = 60 * 80; 
	
	public static float startingHealth = 100;
	public static float startingTemperature = 80;
	public static float startingFood = 100;
	public static float startingWater = 100;
		
	public static float respawnHealth = 80;
	public static float respawnTemperature = 80;
	public static float respawnFood = 60;
	public static float respawnWater = 60;
	
	public static float maxFood = 100;
	public static float maxWater = 100;
	public static float maxStamina = 100;
	
	//Drain rates
	public static float foodDrainRate = 0.008f;
	public static float staminaDrainRate = 0.05f;
	
	//Range
	public static float interactRange = 3f;
	
	//Inventory
	public static int defaultInventorySize = 5;
	public static int defaultHotbarSize = 5;
}
