/*
 * Drives one networked player: input, movement, hover and click handling, placement shortcuts,
 * survival stats and the HUD. Every copy handles ground tracks, but only the local player reads
 * input in Update; LateUpdate then turns the stored axes into velocity. OnStartAuthority registers
 * the local player with Game, asks the server to add it to the player list, and moves the camera,
 * skybox and weather effects under it. TickUpdate recomputes warmth, wetness, damage and food,
 * then refreshes the HUD. The nearby fires found in the warmth step also feed the damage step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class Player : NetworkBehaviour
{
	public Game game;
	public GameObject chunk;
	private Rigidbody rigidBody;
	/// <summary>
	/// Base speed in units per second, multiplied by movementSpeedModifier and the input axis.
	/// </summary>
	private float MOVEMENT_SPEED_CONSTANT = 10f;
	private Transform cam;
	private float horizontal;
	private float vertical;
	private float direction;
	public Vector3 spawnPoint = new Vector3(0, 0, 0);
	
	//Attributes
	public float movementSpeedModifier = 1f;
	/// <summary>
	/// Mirror synchronizes this value from the server to clients.
	/// </summary>
	[SyncVar]
	public float health = PlayerData.startingHealth;
	public float stamina = PlayerData.maxStamina;
	public float temperature = PlayerData.startingTemperature;
	public float food = PlayerData.startingFood;
	public float cameraDistance = 20;
	public int hotbarSize = PlayerData.defaultHotbarSize;
	public float wetTimer;
	/// <summary>
	/// Fires within interactRange. ManageWarmth refreshes this list each tick, and DryPlayer and
	/// CalculateDamage reuse it.
	/// </summary>
	private List<GameObject> nearestFires = new List<GameObject>();
	
	public List<GameObject> authObjects = new List<GameObject>();
	
	
	//UI
	private Text healthText;
	private Slider healthSlider;
	private Slider staminaSlider;
	private Slider warmthSlider;
	private Slider foodSlider;
	
	//Inventory
	public Inventory inventory;
	public Inventory equipmentInventory;
	private Interactable previousHoverObject;

	//FX
	public ParticleSystem snowFX;
	public ParticleSystem windFX1;
	public ParticleSystem windFX2;
	public ParticleSystem splatBrush;

	public Item[] itemsToAdd;

	/// <summary>
	/// Both inventories are set up here before any input can touch them. equipmentInventory is not
	/// fetched with GetComponent, so it has to be assigned on the object beforehand.
	/// </summary>
	void Awake()
	{
		game= GameObject.Find("Game").GetComponent<Game>();
		rigidBody = GetComponent<Rigidbody>();
		name = "Player";
		
		inventory = GetComponent<Inventory>();
		inventory.InitializeInventory(PlayerData.defaultInventorySize, "Inventory", this.gameObject);
		equipmentInventory.InitializeInventory(6, "Equipment", this.gameObject);
	}
	
	// Start is called before the first frame update
	void Start()
	{
		//If the object is somebody else's, disable physics for it
		if(!isLocalPlayer)
		{
			// Remote copies are made kinematic and lose gravity, so local physics does not move
			// them.
			rigidBody.isKinematic = true;
			rigidBody.useGravity = false;
		}
	}

	public override void OnStartAuthority()
	{
		base.OnStartAuthority();
		Debug.Log("(Authority) Conn: " + GetComponent<NetworkIdentity>().connectionToClient);
		Debug.Log("(Player) Creating player");
		name = "Local Player";
		InitializeUI();
		game.SetPlayer(this.gameObject);
		// Runs on the server through a Command, so the player list is kept on the server.
		CmdAddSelfToPlayerList();
		AttachObjects();
		spawnPoint = new Vector3(0, 0, 0);
	}	
	
	[Command]
	void CmdAddSelfToPlayerList()
	{
		game.AddPlayerToPlayerList(this.gameObject);
	}

	// Update is called once per frame
	void Update()
	{
		// Runs for every player copy, so remote players also leave tracks.
		ManageTracks();

		if(!isLocalPlayer)
			return;
        ManageAuthObjects();
		HandleMovementInputs();
		ManageMouseHover();
		HandleInputs();

		if(Input.GetKeyDown("`"))
		{
			inventory.AddItem(new Item(0, 1, "", false), -1);
		}
		else if(Input.GetKeyDown("1"))
		{
			inventory.AddItem(new Item(1, 1, "", false), -1);
		} 

	}
	
	void LateUpdate()
	{
		// Velocity is set after every Update has run, so it uses this frame's input axes. x and z
		// come from input, while y is kept so gravity and jumps carry on.
		MoveCharacter();
	} 
	
	public void TickUpdate()
	{
		// Order matters: ManageWarmth refreshes nearestFires before CalculateDamage reads its
		// count.
		ManageWarmth();
		CalculateDamage();
		UpdateFood();
		UpdateUI();
	}

    void FixedUpdate()
    { }

    void ManageAuthObjects()
	{
	}
	
	public int PickUp(Item item)
	{
		return inventory.AddItem(item);
	}
	
	void HandleInputs()
	{
		// Because this is an else-if chain, at most one of these actions fires per frame. Each
		// placement key toggles the ghost on or off.
		if(Input.GetKeyDown("tab"))
		{
			OpenInventory();
		}
		else if(Input.GetKeyDown("i"))
		{
			if(!game.objectPlacementManager.IsPlacingObject())
			{
				game.objectPlacementManager.StartPlaceObject("campfire");
			}
			else
			{
				game.objectPlacementManager.StopPlaceObject();
			}	
		} 			
		else if(Input.GetKeyDown("o"))
		{
			if(!game.objectPlacementManager.IsPlacingObject())
			{
				game.objectPlacementManager.StartPlaceObject("standingTorch");
			}
			else
			{
				game.objectPlacementManager.StopPlaceObject();
			}	
		} 
		else if(Input.GetKeyDown("u"))
		{
			if(!game.objectPlacementManager.IsPlacingObject())
			{
				game.objectPlacementManager.StartPlaceObject("smallChest");
			}
			else
			{
				game.objectPlacementManager.StopPlaceObject();
			}	
		} 
		else if(Input.GetMouseButtonDown(0))
		{
			if(game.objectPlacementManager.IsPlacingObject())
			{
				game.objectPlacementManager.PlaceObject();
			}	
		}
		else if(Input.GetMouseButtonDown(1))
		{
			if(game.objectPlacementManager.IsPlacingObject())
			{
				game.objectPlacementManager.StopPlaceObject();
			}	
		}
		else if(Input.GetAxis("Mouse ScrollWheel") < 0) // back
		{
			if(game.objectPlacementManager.IsPlacingObject())
			{
				// Scrolling back turns the ghost 15 degrees about its up axis. When no ghost is
				// active, scrolling moves the hotbar selection instead.
				game.objectPlacementManager.RotateGhost(15);
			}
			else
			{
				game.hotbar.SetNextSlot();
			}
		}
		else if(Input.GetAxis("Mouse ScrollWheel") > 0) // forward
		{
			if(game.objectPlacementManager.IsPlacingObject())
			{
				game.objectPlacementManager.RotateGhost(-15);
			}
			else
			{
				game.hotbar.SetPrevSlot();

			}
		} 	
		else if(Input.GetKeyDown("escape"))
		{
			game.inventoryUIManager.cursor.PutItemBack();
		}	
	}

	private void ManageTracks()
	{
		if(IsGrounded())
		{
			splatBrush.Play();
		}
		else
		{
			splatBrush.Stop();
		}

	}
	private bool IsGrounded()
	{
		RaycastHit hit;
		// The player counts as grounded when anything lies within 0.75 units straight below its
		// pivot.
		return (Physics.Raycast(new Ray(transform.position, Vector3.down), out hit, 0.75f));	
	}
	
	
	void OpenInventory()
	{
		// Placement stops first, so no ghost remains while the inventory is open.
		if(game.objectPlacementManager.IsPlacingObject())
		{
			game.objectPlacementManager.StopPlaceObject();
		}

		game.inventoryUIManager.OpenCloseInventory();
	}
	
	void AddItemToInventory(Item item)
	{
	}
	
	void Equip(Item item, int slot)
	{
		
	}
	
	void UpdateFood()
	{
		food -= PlayerData.foodDrainRate;	
	} 
	
	void ManageMouseHover()
	{
		// Hover and clicks are skipped while placing, so placement clicks do not also activate
		// objects.
		if(!game.objectPlacementManager.IsPlacingObject())
		{
			RaycastHit hit;
			// On a miss, hit.transform stays null, and the checks below treat that as nothing
			// hovered.
			Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100, ~LayerMask.GetMask("Ignore Raycast"));
			GameObject hitObj = null;
			if(hit.transform)
				hitObj = hit.transform.gameObject;
			if(hit.transform && hitObj && hitObj.GetComponent<Interactable>() && DistToObject(hitObj) <= PlayerData.interactRange)
			{
				//Hover object part
				Interactable newHoverObject = hitObj.GetComponent<Interactable>();
				// OnMouseUnHover fires on the old object and OnMouseHover on the new one only when
				// the target changes, so each callback runs once per transition.
				if(previousHoverObject != newHoverObject)
				{
					if(previousHoverObject)
					{	
						previousHoverObject.OnMouseUnHover();
					}
					newHoverObject.OnMouseHover();
				}
				previousHoverObject = newHoverObject;
			} 
			else
			{
				if(previousHoverObject != null)
				{	
					previousHoverObject.OnMouseUnHover();
				}
				previousHoverObject = null;
			}
			//Clicking objects
			if(previousHoverObject && DistToObject(previousHoverObject.gameObject) < PlayerData.interactRange)
			{
				if(Input.GetMouseButtonDown(0))
				{
					previousHoverObject.OnLeftClick();
				} 
				else if(Input.GetMouseButtonDown(1))
				{
					previousHoverObject.OnRightClick();
				}
			}  	
		}
	}

	void HandleMovementInputs()
	{
		horizontal = Input.GetAxis("Horizontal");
		vertical = Input.GetAxis("Vertical");
		direction = Mathf.Atan2(vertical, horizontal) * Mathf.Rad2Deg;

        if (Input.GetKey("space"))
        {
            // Jumping overwrites the whole velocity with 5 upward; MoveCharacter then restores x
            // and z from input in LateUpdate.
            rigidBody.velocity = new Vector3(0, 5, 0);
        }
    }
	
	void MoveCharacter()
	{
		rigidBody.velocity = new Vector3(horizontal * MOVEMENT_SPEED_CONSTANT * movementSpeedModifier, rigidBody.velocity.y, rigidBody.velocity.z);	
		rigidBody.velocity = new Vector3(rigidBody.velocity.x, rigidBody.velocity.y, vertical * MOVEMENT_SPEED_CONSTANT * movementSpeedModifier);	
		
		transform.position = transform.position;
	}

	void AttachObjects()
	{
		cam = game.mainCamera.transform;
		cam.transform.SetParent(transform);
		// The camera sits behind and above the player: a cameraDistance of 20 gives a local offset
		// of (0, 16, -20), and the camera then looks at the player.
		cam.transform.localPosition = new Vector3(0, cameraDistance * 0.8f, -cameraDistance);
		cam.transform.LookAt(transform); 
		GameObject skybox = GameObject.Find("MountainSkybox");
		skybox.transform.SetParent(transform);
		skybox.transform.localPosition = new Vector3(0, 100, 0);
		
		snowFX = GameObject.Find("SnowFX").GetComponent<ParticleSystem>();
		snowFX.transform.SetParent(transform);
		snowFX.transform.localPosition = new Vector3(0, 10, 0);
		
		windFX1 = GameObject.Find("WindFX1").GetComponent<ParticleSystem>();
		windFX1.transform.SetParent(transform);
		windFX1.transform.localPosition = new Vector3(0, 6, 0);
		
		windFX2 = GameObject.Find("WindFX2").GetComponent<ParticleSystem>();
		windFX2.transform.SetParent(transform);
		windFX2.transform.localPosition = new Vector3(0, 6, 0);
	}
	
	public void SpawnPlayer()
	{
		Debug.Log("(Player) Spawning player at " + spawnPoint);
		transform.position = spawnPoint;
	}
	
	public void SetSpawnPoint(Vector3 spawnPoint)
	{
		this.spawnPoint = spawnPoint;
	}
	
	public override void OnStopClient()
	{
		if(cam != null)
		{
			// Moves the camera out of the player, so destroying this object does not destroy the
			// camera with it.
			cam.transform.SetParent(transform.parent);
		}
		base.OnStopClient();
	}
	
	void ManageWarmth()
	{
		nearestFires = GetNearestFires();
		
		AddWet();
		DryPlayer();
		
		float totalWarmth = game.world.temperature;
		int nFires = 0;
		foreach(var f in nearestFires)
		{
			FireSource fs = f.GetComponent<FireSource>(); 
			if(DistToObject(f) < fs.warmthDistance && fs.IsActivated()) {
				totalWarmth += fs.temperature;
				nFires++;
			}
		}
		// Averages the world temperature with each active fire in warmth range. For example, a
		// world at -10 and one fire at 50 give (-10 + 50) / 2 = 20, which is then clamped to the
		// controller's range.
		totalWarmth /= (1 + nFires);
		totalWarmth = totalWarmth < TemperatureController.minTemp ? TemperatureController.minTemp : totalWarmth;
		totalWarmth = totalWarmth > TemperatureController.maxTemp ? TemperatureController.maxTemp : totalWarmth;

		// Applies the controller's per-tick change for this environment value, then clamps the
		// body temperature to the same min..max range.
		float deltaTemp = TemperatureController.CalculateDeltaTemp(totalWarmth);
		temperature += deltaTemp;
		temperature = temperature < TemperatureController.minTemp ? TemperatureController.minTemp : temperature;
		temperature = temperature > TemperatureController.maxTemp ? TemperatureController.maxTemp : temperature;
	}
	
	float CalculateDamage()
	{
		float damage = TemperatureController.CalculateDamage(temperature, IsWet());		
		// Positive damage is halved when any fire is within interactRange, whether active or not;
		// for example, 2 becomes 1.
		damage *= damage > 0 && nearestFires.Count > 0 ? PlayerData.coldDamageReductionNearFire : 1;
		// Negative damage raises health, capped at maxHealth, and health never drops below 0.
		health = health - damage;
		health = health < 0 ? 0 : health;
		health = health > PlayerData.maxHealth ? PlayerData.maxHealth : health;
		return damage;
	}
	
	bool IsWet()
	{
		return wetTimer > 0;
	}
	
	bool IsInWater()
	{
		// Everything at or below height 21.45 counts as water; GetDepthInWater measures depth from
		// the same level.
		return transform.position.y <= 21.45f;
	}
	
	void AddWet()
	{
		if(IsInWater())
		{
			float addWetRate;
			float depth = GetDepthInWater();
			// Wetting grows with depth. At y 21.0 the depth is 0.45, which adds 2 * 0.45 = 0.9,
			// and wetTimer is capped at maxWetTimer.
			addWetRate = PlayerData.addWetRate * depth;
			wetTimer += addWetRate;
			wetTimer = wetTimer > PlayerData.maxWetTimer ? PlayerData.maxWetTimer : wetTimer;
		}
	}
	
	float GetDepthInWater()
	{
		float depth = 21.45f - transform.position.y;
		depth = depth < 0 ? 0 : depth;
		// Depth is clamped to 0..playerHeight, so deep water wets no faster than full submersion.
		depth = depth > PlayerData.playerHeight ? PlayerData.playerHeight : depth;
		return depth;
	}
	
	List<GameObject> GetNearestFires()
	{
		return game.world.RequestNearbyObjects(transform.position, PlayerData.interactRange, "Fire");
	}
	
	void DryPlayer()
	{
		// There is no drying while the player is in water, so AddWet and DryPlayer never cancel
		// out in the same tick.
		if(!IsWet() || IsInWater())
			return;
		
		float dryRate = PlayerData.dryRate;
		
		bool nearFire = false;
		foreach(GameObject fire in nearestFires)
		{
			if(DistToObject(fire) < fire.GetComponent<FireSource>().warmthDistance && fire.GetComponent<FireSource>().IsActivated())
			{
				nearFire = true;
				break;
			}		
		}
		// An active fire within its warmthDistance raises drying from 1 to 5 per tick with the
		// default PlayerData values.
		if(nearFire)
		{
			dryRate = PlayerData.dryRateFire;
		}
		
		wetTimer -= dryRate;
		wetTimer = wetTimer < 0 ? 0 : wetTimer;
	}
	
	void InitializeUI()
	{
		healthText = GameObject.Find("HealthLabel").GetComponent<Text>();
		healthSlider = GameObject.Find("HealthBar").GetComponent<Slider>();
		healthSlider.minValue = 0;
		healthSlider.maxValue = PlayerData.maxHealth;

		staminaSlider = GameObject.Find("StaminaBar").GetComponent<Slider>();
		staminaSlider.minValue = 0;
		staminaSlider.maxValue = PlayerData.maxStamina;

		warmthSlider = GameObject.Find("WarmthBar").GetComponent<Slider>();
		warmthSlider.minValue = TemperatureController.minTemp;
		warmthSlider.maxValue = TemperatureController.maxTemp;
		
		foodSlider = GameObject.Find("FoodBar").GetComponent<Slider>();
		foodSlider.minValue = 0;
		foodSlider.maxValue = PlayerData.maxFood;
	}
	
	void UpdateUI()
	{
		healthText.text = Mathf.Round(health) + " HP";
		healthSlider.value = health;
		warmthSlider.value = temperature;
		foodSlider.value = food;
	}
	
	public void SetChunk(GameObject newChunk)
	{
		if(chunk != null)
		{
			chunk.GetComponent<Chunk>().RemoveObjectFromChunk(this.gameObject);
		}
		newChunk.GetComponent<Chunk>().AddObjectToChunk(this.gameObject);	
		// The local player always stays active, while other players follow their chunk's active
		// state.
		if(!isLocalPlayer)
		{
			//Means the player is on a chunk that the local client has deactivated
			gameObject.SetActive(newChunk.activeSelf);
		}
		chunk = newChunk;
	}

	float DistToObject(GameObject obj)
	{
		if(!obj)
		{
			// Returns -1 for a missing object, so callers must check the object before comparing
			// the result against a range.
			return -1;
		}
		return Vector3.Distance(transform.position, obj.transform.position);
	}
}
