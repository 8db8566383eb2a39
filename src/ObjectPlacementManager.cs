/*
 * Lets the local player preview a prefab as a see-through ghost that has no collider, and then
 * place it on the network. StartPlaceObject records the prefab key and builds the ghost. On each
 * Update the ghost moves to the mouse raycast hit, and the validity result is written into every
 * ghost renderer's material. PlaceObject passes the ghost's pose to ServerPlaceObject directly on
 * the host, or through CmdPlaceObject from a client; CmdPlaceObject checks the key, a finite
 * position, the slope and the distance before it spawns anything. ghostObject, prefabKey,
 * objectRenderers and hitLayer are shared across these calls, and DestroyGhost resets them.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using UnityEngine.SceneManagement;

public class ObjectPlacementManager : NetworkBehaviour
{
	public Game game;
	public float maxPlacementDistance = 4;
	public float maxSlope = 50;
	private GameObject ghostObject;
	private string prefabKey = "";
	private List<Renderer> objectRenderers = new List<Renderer>(); 
	/// <summary>
	/// Layer the mouse ray must hit for a placement to be valid; a value of -1 turns the layer test
	/// off in IsValidPlacement.
	/// </summary>
	private int targetLayer = 3;
	public float minPlacementDistance;
	/// <summary>
	/// Layer of the object under the last raycast hit, read by IsValidPlacement.
	/// </summary>
	private int hitLayer;
	
	// Start is called before the first frame update
	void Start()
	{
			
	}

	// Update is called once per frame
	void Update()
	{
		if(!IsReady())
			return;
		if(ghostObject != null)
		{
			UpdateGhostPosition();	
			UpdateValidPlacement();
		}
	}
	
	void UpdateGhostPosition()
	{
		RaycastHit hit;
		if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100, ~LayerMask.GetMask("Ignore Raycast")))
		{
			if(game.objectPlacementManager.IsPlacingObject())
			{
				ghostObject.transform.position = hit.point;
				hitLayer = hit.transform.gameObject.layer;
				if(ghostObject.GetComponent<ChunkObject>().spawnNormal)
				{
					// Tilts the ghost so its up axis matches the surface normal, applied on top of
					// its current rotation so the ghost keeps its facing about that axis as it
					// realigns each frame.
					ghostObject.transform.rotation = Quaternion.FromToRotation(ghostObject.transform.up, hit.normal) * ghostObject.transform.rotation;
				}
			}
		}
	}
	
	public void StartPlaceObject(string prefabKey)
	{
		if(!IsReady())
			return;
		if(!game.spawnablePrefabs.ContainsKey(prefabKey))
		{
			Debug.LogError("Attempted to spawn object that doesn't exist in list of spawnables. Key: " + prefabKey);
			return;
		}	
		this.prefabKey = prefabKey;
		CreateGhost();	
	}

	public void StopPlaceObject()
	{
		DestroyGhost();	
	}	

	public bool IsPlacingObject()
	{
		return (ghostObject != null);
	}
	
	void CreateGhost()
	{
		ghostObject = Instantiate(game.spawnablePrefabs[prefabKey]);
		List<GameObject> ghostParts = new List<GameObject>();
		ghostParts.Add(ghostObject);
		// The ghost and all its child objects get the same treatment, so the whole preview looks
		// and behaves the same way.
		foreach(GameObject child in ghostObject.GetComponent<ChunkObject>().childObjects)
		{
			ghostParts.Add(child);
		}	
		ghostObject.GetComponent<Interactable>().isLocal = true;
		foreach(GameObject obj in ghostParts)
		{
			Renderer rend = obj.GetComponent<Renderer>();
			objectRenderers.Add(rend);
			// Layer 2 is Unity's built-in Ignore Raycast layer, which the mouse raycasts exclude,
			// so the rays pass through the ghost instead of hitting it.
			obj.layer = 2;
			obj.GetComponent<Collider>().enabled = false;
			rend.material.shader = Shader.Find("Shader Graphs/PlacementShader");
			rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
	}
	
	public void PlaceObject()
	{	
		if(IsPlacingObject() && IsValidPlacement())
		{
			if(isServer)
			{
				ServerPlaceObject(prefabKey, ghostObject.transform.position, ghostObject.transform.rotation);
			}	
			else
			{
				CmdPlaceObject(prefabKey, ghostObject.transform.position, ghostObject.transform.rotation);
			}
			DestroyGhost();
		}
	}

	[Command(ignoreAuthority=true)]
	void CmdPlaceObject(string prefabKey, Vector3 position, Quaternion rotation, NetworkConnectionToClient sender = null)
	{
		Debug.Log($"PrefabKey: {prefabKey} position: {position} rotation: {rotation}");
		if(prefabKey == null || !game.spawnablePrefabs.ContainsKey(prefabKey))
		{
			Debug.LogError("Attempted to spawn object that doesn't exist in list of spawnables. Key: " + prefabKey);
			return;
		}
		if(float.IsNaN(position.x) || float.IsNaN(position.y) || float.IsNaN(position.z) || float.IsInfinity(position.x) || float.IsInfinity(position.y) || float.IsInfinity(position.z))
		{
			return;
		}
		// Measures the angle between the placed object's up axis and world up; with maxSlope 50, a
		// pose tilted 60 degrees is dropped.
		if(Vector3.Angle(rotation * Vector3.up, Vector3.up) > maxSlope)
		{
			return;
		}
		// Distance is measured from the sending connection's player object, the same range test
		// IsValidPlacement applies on the client.
		float distPlayer = Vector3.Distance(position, sender.identity.transform.position);
		if(distPlayer < minPlacementDistance || distPlayer > maxPlacementDistance)
		{
			return;
		}
		ServerPlaceObject(prefabKey, position, rotation);
	}

	[Server]
	void ServerPlaceObject(string prefabKey, Vector3 position, Quaternion rotation)
	{
		GameObject placedObject = Instantiate(game.spawnablePrefabs[prefabKey], position, rotation);
		NetworkServer.Spawn(placedObject);
		// Instantiate appends "(Clone)" to the name; copying the prefab's name removes it.
		placedObject.name = game.spawnablePrefabs[prefabKey].name;
		placedObject.GetComponent<ChunkObject>().RpcMoveToChunk(game.world.GetChunkFromCoord(placedObject.transform.position));
	}
		
	public void RotateGhost(float amount)
	{
		ghostObject.transform.Rotate(new Vector3(0, amount, 0));
	}
	
	void UpdateValidPlacement()
	{
		if(IsValidPlacement())
		{
			foreach(Renderer rend in objectRenderers)
			{
				rend.material.SetInt("Boolean_23949A52", 1);
			}
		}
		else
		{
			foreach(Renderer rend in objectRenderers)
			{
				rend.material.SetInt("Boolean_23949A52", 0);
			}
		}
	}
	
	bool IsValidPlacement()
	{
		float distPlayer = GetDistToPlayer();
		float terrainNormalAngle = Vector3.Angle(ghostObject.transform.up, Vector3.up);
		// Example with minPlacementDistance 0 and maxPlacementDistance 4: a ghost 3.5 units away,
		// tilted 20 degrees, over layer 3 passes, while the same ghost over any other layer fails.
		return ((distPlayer >= minPlacementDistance && distPlayer <= maxPlacementDistance) && (terrainNormalAngle <= maxSlope) && (targetLayer == -1 || hitLayer == targetLayer));
	}
	
	bool IsReady()
	{
		return (game && game.player && game.world);
	}
	
	float GetDistToPlayer()
	{
		return Vector3.Distance(ghostObject.transform.position, game.player.transform.position);
	}
	
	void DestroyGhost()
	{
		Destroy(ghostObject);
		prefabKey = "";
		ghostObject = null;
		objectRenderers.Clear();
	}	
}
