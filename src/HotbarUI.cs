/*
 * Builds and drives a row of hotbar slots for the player's inventory. InitializeHotbarUI must run
 * once a player is assigned: it sizes the panel, spawns one slot per hotbar position, and only
 * then lets UpdateUI work. UpdateUI copies inventory entries 0 to hotbarSize-1 into the slots and
 * marks the selected one. The selection is a single index, with -1 meaning none, changed by
 * stepping with wrap-around or by direct setting; each change redraws every slot, and
 * GetSelectedItem reads the selected entry straight from the inventory.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HotbarUI : ContainerUI
{

    public Player player;

    bool playerInitialized;
    /// <summary>
    /// Index of the selected slot; -1 means nothing is selected.
    /// </summary>
    int currentSlot = -1;

    float iconSize = 64f;
    float paddingX = 5f;
    float paddingY = 5f;
  
    [SerializeField]
    public HotbarSlot[] hotbarSlots;
    public GameObject hotbarSlotPrefab;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void InitializeHotbarUI()
    {
        if (this.player == null) { return; }

        this.inventory = this.player.inventory;

        this.ResizeUI();

        hotbarSlots = new HotbarSlot[this.player.hotbarSize];

        for (int i = 0; i < this.hotbarSlots.Length; i++)
        {
            GameObject slotObject = Instantiate(this.hotbarSlotPrefab);
            HotbarSlot slot = slotObject.GetComponent<HotbarSlot>();
            // Parenting with worldPositionStays false keeps the prefab's local placement under the
            // hotbar.
            slot.transform.SetParent(this.transform, worldPositionStays: false);
            slot.hotbarNumber.text = "" + (i+1);

            this.hotbarSlots[i] = slot;
        }

        this.playerInitialized = true;
        this.UpdateUI();
    }


    private void ResizeUI()
    {

        RectTransform parentRT = GetComponent<RectTransform>();

        // With hotbarSize 9 this is 10 + 576 + 40 = 626 wide, and the height is 74, leaving
        // paddingX around and between the icons.
        float width = 2 * this.paddingX + 
            this.iconSize * this.player.hotbarSize + (this.player.hotbarSize - 1)*paddingX;

        float height = 2 * this.paddingY + this.iconSize;

        parentRT.sizeDelta = new Vector2(width, height);
    }

    public void SetInventory(Inventory inventoryToDisplay)
    {
        this.inventory = inventoryToDisplay;
        this.inventory.containerUI = this;

        Debug.Log("(Hotbar) Setting hotbar inventory");

        this.UpdateUI();
    }

    public override void UpdateUI()
    {
        // Calls made before InitializeHotbarUI, such as from SetInventory, do nothing because the
        // slots don't exist yet.
        if (!this.playerInitialized) { return; }

        for (int i = 0; i < this.hotbarSlots.Length; i++)
        {
            this.hotbarSlots[i].AddItem(this.inventory.GetItem(i));
            if (i == this.currentSlot)
            {
                this.hotbarSlots[i].SetSelected();
            }
            else
            {
                this.hotbarSlots[i].SetUnselected();
            }
        }
    }

    public void SetNextSlot()
    {
        // From no selection the first step lands on 0; with size 9, slot 8 wraps to 0.
        this.currentSlot = 
            (this.currentSlot == -1) ? 
            0 : (this.currentSlot+1) % this.player.hotbarSize;

        Debug.Log("(Hotbar) Set next current hotbar slot to: " + this.currentSlot);

        this.UpdateUI();
    }

    public void SetPrevSlot()
    {
        // Both no selection (-1) and slot 0 step back to the last slot.
        this.currentSlot = 
            (this.currentSlot <= 0) ?
            this.player.hotbarSize-1 : this.currentSlot - 1;

        Debug.Log("(Hotbar) Set previous current hotbar slot to: " + this.currentSlot);

        this.UpdateUI();
    }

    public int SetSlot(int index = -1)
    {

        if (index == -1)
        {
            this.currentSlot = -1;
        }
        else if (index >= 0 && index < this.player.hotbarSize)
        {
            this.currentSlot = index;
        }
        else
        {
            // An out-of-range index keeps the old selection and skips the redraw.
            Debug.Log("Failed to set selected hotbar item. " +
                        "Index was not within range.");
            return this.currentSlot;
        }

        this.UpdateUI();
        return this.currentSlot;
    }

    // Gets the currently selected item in the hotbar, 
    // or returns empty item if nothing is selected
    public Item GetSelectedItem()
    {
        if (this.currentSlot == -1 || 
            this.currentSlot >= this.player.hotbarSize || 
            !this.hotbarSlots[this.currentSlot].HasItem())
        {
            return new Item();
        }

        return this.inventory.inventory[this.currentSlot];
    }

    public override void OpenUI(Inventory inventoryToDisplay)
    {
    }
}
