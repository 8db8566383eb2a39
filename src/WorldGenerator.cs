/*
 * Serializable data that configures object spawning. Each ObjectPrefabs group pairs a prefab type
 * name with its SpawnRules and its list of prefabs. SpawnRules holds height, slope, density,
 * threshold, scale and water-distance settings, plus SpawnRelation entries that limit distance to
 * other prefab types.
 */
using UnityEngine;

[System.Serializable]
public class SpawnRules
{
	public float minHeight = 22;
	public float maxHeight = -1;
	public float maxSlope = 0.5f;
	public float minSlope = 0;
	public float scale = 0.5f;
	public float density = 0.25f;
	public float threshold = 0.6f;
	public bool spawnNormal = false;
	public float minDistanceWater = -1;
	public float maxDistanceWater = -1;
	
	public bool ignoreSpawnRelations = false;	
	public SpawnRelation[] spawnRelations;
}

[System.Serializable]
public class SpawnRelation
{
	public string prefabType;
	public bool cannotSpawn = false;
	public float minDistance = -1;
	public float maxDistance = -1;
}

[System.Serializable]
public class ObjectPrefabs
{
	public string prefabType;
	public SpawnRules spawnRules;
	public ObjectPrefab[] prefabs;
}

[System.Serializable]
public class ObjectPrefab
{
	public GameObject prefab;
}
