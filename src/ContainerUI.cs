/*
 * Base for a pane that shows one inventory as a grid of slots. Subclasses open and refresh it.
 * This class holds the shared references, the slot list and the pixel layout numbers, which
 * Commands also reads to place slots on screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pane of item slots showing one inventory; the width of its RectTransform sizes the pane.
/// </summary>
public abstract class ContainerUI : MonoBehaviour
{
    public string title;
    public Text titleText;
    public Inventory inventory;
    public Cursor cursor;
    public GameObject itemSlotContainer;
    public List<InventorySlot> inventorySlots = new List<InventorySlot>();

    public int numItemsPerRow = 5;
    public int itemSpriteSize = 64;
    public int spacingX = 5;
    public int spacingY = 5;
    public int paddingLeft = 5;
    public int paddingRight = 5;
    public int paddingTop = 30;
    public int paddingBottom = 5;

    public abstract void OpenUI(Inventory inventoryToDisplay);

    public abstract void UpdateUI();

    public virtual void CloseUI()
    {
        // Closing only deactivates the pane's object.
        gameObject.SetActive(false);
    }

    public float GetUIWidth()
    {
        return GetComponent<RectTransform>().sizeDelta.x;
    }

    public void SetTitle(string title)
    {
        this.title = title;
        // The title is stored even when no text component is wired.
        if (titleText != null)
        {
            titleText.text = title;
        }
    }
}
