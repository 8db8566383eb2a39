using UnityEngine;

public class StorageContainer : Interactable
{
	// Start is called before the first frame update
	protected override void Start()
	{
		base.Start();
		Inventory inventory = GetComponent<Inventory>();
		// Re-initializes the inventory with the size and title set on its own component.
		inventory.InitializeInventory(inventory.size, inventory.title, gameObject);
	}

	// Update is called once per frame
	protected override void Update()
	{
		base.Update();
	}

	public override void OnLeftClick()
	{
		game.inventoryUIManager.cursor.OnLeftClick(this);
	}
	
	public override void OnRightClick()
	{
		OpenInventory();
	}
}
